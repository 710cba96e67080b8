/*
 * A letter picker that sits at a fixed place near the bottom of the view and draws a line to the
 * chosen tile. Its letters are picked by world, not from the string given to Setup. The number of
 * letters decides which option slots are shown and how wide the background is. Show hands the
 * options to the gamepad cursor through hotspotGroup, and Hide dismisses that group.
 */
using UnityEngine;
using DG.Tweening;

public class SelectorFixed : Selector
{
    public LineRenderer line;
    private Vector2 targetPos;
    public GamepadHotspotGroup hotspotGroup;

    public SpriteRenderer back;
    public Transform positioner;
    public Transform scaler;

    Vector2 optionsDefaultTransform;

    public override void SetTile(GridObject tile)
    {
        // A new tile restarts the line at zero width so that Update grows it back in.
        if (this.tile != tile)
        {
            line.widthMultiplier = 0;
            this.tile = tile;
        }

        Position();
    }

    /// <summary>
    /// With a null tile Position does nothing, so the picker keeps its place and only the line is
    /// hidden.
    /// </summary>
    public void SetNoTile() {
        Position();
        line.enabled = false;
    }

    void Update()
    {
        // Each frame closes 20% of the gap to width 0.5: from 0 the width goes to 0.1, then 0.18,
        // then 0.244.
        line.widthMultiplier = Mathf.Lerp(line.widthMultiplier, 0.5f, 0.2f);
    }

    public override void Hide()
    {
        if (shown)
        {
            line.enabled = false;
            hotspotGroup.Dismiss();
        }
        
        base.Hide();
    }

    public override void Show()
    {
        if (!shown) {
            line.enabled = true;    
        }

        base.Show();

        // Every Show call points the gamepad cursor at this group and resets the option
        // highlights, even when the picker is already shown.
        GamepadCursorManager.instance.SetHotspotGroup(hotspotGroup);
        foreach (SelectorOption option in options) {
            option.Cleanup();
        }
    }

    protected override void SetOptions(string letterList) {
        // This is the default set; '#' and '%' mark the slots for the level's duds.
        letterList = "XLOK#TABE%";

        print("CURRENT WORLD: " + MainNavigation.instance.GetCurrentWorld().ToString());

        if (MainNavigation.instance.GetCurrentWorld() == 8) {
            letterList = "XLOK?GRTABEIVN";
        } else if (MainNavigation.instance.GetCurrentWorld() == 13) {
            letterList = "XLOKW#TABE?%";
        } else if (MainNavigation.instance.GetCurrentWorld() == 11) {
            letterList = "><XLOKG^vTABE?";
        } else if (PersistenceSystem.instance.GetGameData().isWorldUnlocked(7)) {
            letterList = "XLOK?#TABEI%";
        } 

        Grid level = MainNavigation.instance.GetCurrentLevel();

        string duds = "";
		if (level != null) {
			duds = MainNavigation.instance.GetCurrentLevel().GetDuds();
		}

        // Without duds both markers are dropped, so "XLOK#TABE%" becomes eight letters. With duds,
        // their first two characters take those places and the length stays the same.
        if (duds == "" || duds == null) {
			letterList = letterList.Replace("#","");
			letterList = letterList.Replace("%","");
		} else {
			letterList = letterList.Replace("#",duds[0].ToString());
			letterList = letterList.Replace("%",duds[1].ToString());
		}

        // Each length hides some slots, and the letters fill the rest in index order. The same
        // positions are hidden in 0..7 and 8..15; for example, eight letters use slots 2..5 and
        // 10..13. Any length other than 8, 10, 12, 14 or 16 leaves the slots as they were.
        if (letterList.Length == 8) {
            back.size = new Vector2(3.2f, 3f);
            int count = 0;
            for (int i = 0; i < options.Count; i++)
            {
                if (i == 0 || i == 1 || i == 6 || i == 7 || i == 8 || i == 9 || i == 14 || i == 15) {
                    options[i].Deactivate();
                } else
                {
                    options[i].Reactivate();
                    options[i].SetLetter(letterList[count].ToString());
                    count++;
                }
                
                    
            }

            positioner.localPosition = Vector3.zero;
        } else if (letterList.Length == 10) {
            back.size = new Vector2(4.0f, 3f);
            int count = 0;
            for (int i = 0; i < options.Count; i++)
            {
                if (i == 0 || i == 6 || i == 7 || i == 8 || i == 14 || i == 15) {
                    options[i].Deactivate();
                } else
                {
                    options[i].Reactivate();
                    options[i].SetLetter(letterList[count].ToString());
                    count++;
                }
                
            }

            positioner.localPosition = new Vector3(0.36f, 0f, -0.5f);
        }
        else if (letterList.Length == 12) {
            back.size = new Vector2(4.8f,3f);
            int count = 0;
            for (int i = 0; i < options.Count; i++)
            {
                if (i == 0 || i == 7 || i == 8 || i == 15) {
                    options[i].Deactivate();
                } else {
                    options[i].Reactivate();
                    options[i].SetLetter(letterList[count].ToString());
                    count++;
                }
                    
            }

            positioner.localPosition = new Vector3(0f, 0f, 0f);
        } else if (letterList.Length == 14) {
            back.size = new Vector2(5.2f,3f);
            int count = 0;
            for (int i = 0; i < options.Count; i++)
            {
                if (i == 7 || i == 15) {
                    options[i].Deactivate();
                } else {
                    options[i].Reactivate();
                    options[i].SetLetter(letterList[count].ToString());
                    count++;
                }
                    
            }

            positioner.localPosition = new Vector3(0.36f, 0f, -0.5f);
        } else if (letterList.Length == 16) {
            back.size = new Vector2(6.4f,3f);
            int count = 0;
            for (int i = 0; i < options.Count; i++)
            {
                options[i].Reactivate();
                options[i].SetLetter(letterList[count].ToString());
                count++;
                    
            }

            positioner.localPosition = new Vector3(0.36f, 0f, -0.5f);
        }

        if (PersistenceSystem.MOBILE) {
            scaler.localScale = Vector3.one * 2f;
        } else {
            scaler.localScale = Vector3.one * 1.5f;
        }
        

        
    }

    void Position()
    {
		print("POSITION");
        if (tile == null) {
            return;
        }
        

        float height = Camera.main.orthographicSize;

        // With an orthographic size of 5, landscape puts the picker at y -3.5 and portrait at
        // -2.25, higher up on tall screens.
        Vector3 offset = new Vector3(0, -height + 1.25f, 0);

        if (Camera.main.aspect < 1) {
            transform.localPosition = offset + Vector3.up * height * 0.3f;
				 
        } else {
            transform.localPosition = offset + Vector3.up * height * 0.05f;
        }
			
        // The line runs from the picker to the tile and is re-enabled whenever a tile is
        // positioned.
        targetPos = tile.transform.position;
        line.enabled = true;
        line.SetPosition(0, transform.position);
        line.SetPosition(1, targetPos);
    }

    /// <summary>
    /// Runs Position again so that placement follows the current camera size and aspect.
    /// </summary>
    public override void FitToScreen() {
        Position();
    }
}
