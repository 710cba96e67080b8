/*
 * Holds the GamepadHotspot components a controller can move between and picks which one gets
 * focus. Hotspots are gathered once from hotspotObj or replaced through ForceHotspotList, and
 * GetFirst, GetLastHovered and GetNext choose among the selectable ones. Setup starts an input
 * delay that Update counts down, and Dismiss notifies a listener and unselects every hotspot.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamepadHotspotGroup : MonoBehaviour
{
    List<GamepadHotspot> hotspots = new List<GamepadHotspot>();
    public List<GameObject> hotspotObj;

    public delegate void OnHotspotDismiss();
    public OnHotspotDismiss onHotspotDismissCallback;

    public bool keepsLastHovered = true;

    bool hotspotsGathered;

    GamepadHotspot lastHotspotHovered;
    
    public bool hasEcho;
    public bool showTileCursor;
    
    float t = 0f;

    public float inputDelay = 0.2f;
    /// <summary>
    /// Starts true and stays true until Setup starts the countdown, because Update only clears it
    /// while t is positive.
    /// </summary>
    public bool isInInputDelay = true;

    void Awake()
    {
        GatherHotspots();
    }

    void GatherHotspots()
    {
        // Gathering runs once until Regather is called, which also stops a list set by
        // ForceHotspotList from being overwritten.
        if (hotspotsGathered)
        {   return; }

        hotspotsGathered = true;
        hotspots.Clear();

        print("GATHER: " + hotspotObj.Count);

        for (int o = 0; o < hotspotObj.Count; o++)
        {
            // Every component on each object is checked, so one object can contribute several
            // hotspots.
            Component[] comps = hotspotObj[o].GetComponents(typeof(Component));
            foreach (Component c in comps)
            {
                if (c!= null)
                if (c is GamepadHotspot)
                {
                    hotspots.Add(c as GamepadHotspot);
                }
            }
        }
    }

    public GamepadHotspot GetFirst()
    {
        print("GET FIRST: " + hotspots.Count);
        print("GET FIRST: " + hotspotsGathered);
        GatherHotspots();
        print("GET FIRST: " + hotspots.Count);
        for (int i = 0; i < hotspots.Count; i++)
        {
            if (hotspots[i].IsSelectable())
                return hotspots[i];
        }

        // Falls back to the first hotspot when none is selectable, so the list must not be empty.
        return hotspots[0];
    }

    public GamepadHotspot GetLastHovered()
    {
        if (keepsLastHovered)
        {
            print("KEEP: " + lastHotspotHovered);
            if (lastHotspotHovered != null)
            {
                if (lastHotspotHovered.IsSelectable())
                {
                    return lastHotspotHovered;
                }
            }
        }

        return GetFirst();
    }

    public void SetLastHovered(GamepadHotspot lsh)
    {
        lastHotspotHovered = lsh;
    }

    public GamepadHotspot GetNext(GamepadHotspot current, Vector2 dir)
    {
        GamepadHotspot closest = current;
        float bestScore = 1000;

        for (int i = 0; i < hotspots.Count; i++)
        {
            if (!hotspots[i].IsSelectable())
                continue;
            if (hotspots[i] == current)
                continue;

            float angle = Vector2.Angle(dir, hotspots[i].GetPosition() - current.GetPosition());
            float dist = (hotspots[i].GetPosition() - current.GetPosition()).magnitude;

            // The score adds the angle in degrees to the distance times 25. An angle of 10 at
            // distance 2 scores 60 and beats an angle of 0 at distance 3, which scores 75.
            // Candidates beyond 60 degrees or scoring 1000 or more are skipped, and current is
            // returned if nothing qualifies.
            float score = angle + dist * 25;

            if (score < bestScore && angle < 60)
            {
                bestScore = score;
                closest = hotspots[i];
            }
        }

        return closest;
    }

    public void Dismiss()
    {
        print("DISMISS");
        // The callback fires before the hotspots are unselected.
        onHotspotDismissCallback?.Invoke();
        foreach (GamepadHotspot h in hotspots)
        {
            h.Unselect();
        }
    }

    public void ForceHotspotList(List<GamepadHotspot> hs)
    {
        print("FORCE HOTSPOT GROUP");
        hotspots = hs;
        hotspotsGathered = true;
    }

    void SnapToFirst()
    {
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (GamepadHotspot h in hotspots)
        {
            Gizmos.DrawSphere(h.GetPosition(), 0.2f);
        }
    }

    public void Regather()
    {
        print("REGATHER");
        hotspotsGathered = false;

        GatherHotspots();
    }

    void Update()
    {
        if (t > 0)
        {
            t -= Time.deltaTime;
            if (t <= 0) {
                isInInputDelay = false;
            }
        }
    }

    public void Setup()
    {
        // Input counts as delayed until inputDelay seconds pass in Update; no delay at all when
        // inputDelay is not positive.
        isInInputDelay = inputDelay > 0;
        t = inputDelay;
    }

    public List<GamepadHotspot> getHotspotList()
    {
        return hotspots;
    }
}
