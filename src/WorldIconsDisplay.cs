/*
 * Builds and moves the horizontal strip of WorldIcons, either for main worlds or for expansions
 * depending on expansions. Setup creates one icon per world, only once. ShowDisplay sets each
 * icon's unlocked and completed look and slides the strip in. Select enlarges one icon and slides
 * iconsTransform so that icon sits at the local origin. An icon click comes back through
 * ClickWorldIcon and travels the WorldMap.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Steamworks;
using UnityEngine;

public class WorldIconsDisplay : MonoBehaviour
{
    public GameObject worldIcon_prefab;
    List<WorldIcon> icons = new List<WorldIcon>();

    public bool expansions;

    bool hidden = true;

    Vector2 startPos;

    public Sprite demoSpriteW6;
    private void Start()
    {
        // The show and hide offsets are all measured from this captured local position.
        startPos = iconsTransform.localPosition;
    }

    bool setup;
    WorldMap wm;

    public void Setup(WorldMap wm, List<World> worlds)
    {
        if (worlds.Count == 0)
            return;
        
        // An empty world list returns before the guard, so Setup can be retried; once icons exist,
        // later calls do nothing.
        if (setup) return;
        this.wm = wm;
        for (int i = 0; i < worlds.Count; i++)
        {
            var iconObject = Instantiate(worldIcon_prefab, iconsTransform);
            var wi = iconObject.GetComponent<WorldIcon>();

            wi.SetImages(worlds[i].worldIcon, worlds[i].worldIconCompleted);
            wi.SetupWorldIcon(this, worlds[i].getIndex());

            icons.Add(wi);
            wi.Hide();
        }

        // Shifts the strip so the first icon starts at the origin.
        iconsTransform.localPosition = new Vector3(-icons[0].transform.localPosition.x,iconsTransform.localPosition.y, iconsTransform.localPosition.z);

        // In demo builds the main strip's fourth icon gets the demo sprite and world id 3.
        if(PersistenceSystem.DEMO && !expansions)
        {
            icons[3].SetSprite(demoSpriteW6);
            icons[3].SetupWorldIcon(this, 3);
        }
        
        setup = true;
    }


    public void Select(int index, bool instant=false)
    {
        if (!setup)
            return;

        if(index == -1)
            return;

        this.index = index;
        for(int i = 0; i < icons.Count; i++)
        {
            if (i == index)
            {
                icons[i].Select();
            }
            else
            {
                icons[i].Deselect();
            }
        }

        // Running tweens are killed first so a pending slide cannot move the strip after the
        // instant jump.
        if (instant)
        {
            iconsTransform.DOKill();
            iconsTransform.localPosition = startPos;
            
            iconsTransform.localPosition = new Vector2(-icons[index].transform.localPosition.x,iconsTransform.localPosition.y);
        }else
            iconsTransform.DOLocalMoveX(-icons[index].transform.localPosition.x, 0.3f);
    }

    public void SetInverted(bool inverted)
    {
        foreach(WorldIcon wi in icons)
        {
            wi.SetInverted(inverted);
        }
    }

    int index;
    int unlockedAmount;
    public void ShowDisplay()
    {
        int actualIndex = 0;
        unlockedAmount = 0;
        print("SHOW DISPLAY " + icons.Count);
        for(int i = 0; i < icons.Count; i++)
        {
            // Expansion unlock is checked with index i, but the blacked and feather flags use
            // persistence id i + 9.
            if ((PersistenceSystem.instance.GetGameData().isWorldUnlocked(i) && !expansions) || (expansions && PersistenceSystem.instance.GetGameData().isExpansionUnlockable(i)))
            {
                if (expansions)
                {
                    icons[i].SetCompleted(PersistenceSystem.instance.GetGameData().isWorldBlacked(i + 9), PersistenceSystem.instance.GetGameData().isOlkoFound(i + 9));
                    icons[i].Show();
                }
                else
                {
                    icons[i].SetCompleted(PersistenceSystem.instance.GetGameData().isWorldBlacked(i), PersistenceSystem.instance.GetGameData().isOlkoFound(i));
                    icons[i].Show();
                }
                    
                // Locked icons also advance actualIndex, so each unlocked icon sits at i * 0.8 and
                // locked slots leave gaps.
                icons[i].transform.localPosition = new Vector3(actualIndex * 0.8f,0,0);
                actualIndex++;

                unlockedAmount++;
            }
            else
            {
                icons[i].HideInstant();
                actualIndex++;
            }
        }

        // When the strip was hidden, it slides in from one unit below for expansions or one unit
        // above for main worlds.
        if (hidden)
        {
            if (expansions)
            {
                iconsTransform.localPosition = startPos + Vector2.down;
                iconsTransform.DOLocalMove(startPos, 0.2f);
            }
            else
            {
                iconsTransform.localPosition = startPos + Vector2.up;
                iconsTransform.DOLocalMove(startPos, 0.2f);
            }
                
        }

            
        hidden = false;
    }

    public void HideDisplay()
    {
        if (!hidden)
        {
            foreach(WorldIcon wi in icons)
            {
                wi.Hide();
            }

            hidden = true;

            // Local position, as in ShowDisplay, since startPos is the strip's local start.
            if (expansions)
                iconsTransform.DOLocalMove(startPos + Vector2.down,0.2f);
            else
                iconsTransform.DOLocalMove(startPos + Vector2.up, 0.2f);
        }
    }

    public Transform iconsTransform;

    public void ClickWorldIcon(int id)
    {
        print("CLICK WORLD ICON " + id);
        if (!expansions)
            wm.travelToWorld(id);
        else
            wm.travelToExpansion(id);
    }

    /// <summary>
    /// Compares the selected index with the number of unlocked icons; with 4 unlocked, index 2
    /// gives true and index 3 gives false.
    /// </summary>
    public bool HasNext()
    {
        if (index < unlockedAmount-1)
            return true;

        return false;
    }
}
