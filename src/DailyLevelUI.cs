/*
 * Adds a mm:ss clock to the level UI for daily levels. setCurrentLevel resets the clock and starts
 * it, Update adds frame time while it ticks, and StopTime freezes it. The millisecond getter and
 * setter let the elapsed time be saved and restored. Both hide methods disable the clock text.
 */
using TMPro;
using UnityEngine;

public class DailyLevelUI : LevelUI
{
    float clock;
    public TextMeshPro clockTmp;
    bool ticking;

    void Start()
    {
        clockTmp.enabled = false;
    }

    public override void setCurrentLevel(Grid lvl, bool isDaily = true, int tier = 0)
    {
        // isDaily is always passed on as true, whatever the caller gives.
        base.setCurrentLevel(lvl, true, tier);
        clock = 0;
        ticking = true;
        clockTmp.enabled = true;
        star.enabled = true;

        // Places the star left of the level text, 0.6 units per character plus 0.6. Three
        // characters put it at -2.4.
        star.transform.localPosition = new Vector3(tmp.text.Length * -0.6f - 0.6f, 0, 0);
    }

    protected override void Update()
    {
        base.Update();
        if (ticking)
        {
            clock += Time.deltaTime;

            System.TimeSpan t = System.TimeSpan.FromSeconds(clock);

            // "mm" is only the minutes part, so after an hour the display starts again from 00:00.
            clockTmp.text = t.ToString(@"mm\:ss");
        }

    }

    public void StopTime()
    {
        ticking = false;
    }

    public int GetTimeMillis()
    {
        return Mathf.RoundToInt(clock * 1000);
    }

    public void SetTimeMillis(int timeMillis)
    {
        // Restoring the time does not change whether the clock is ticking.
        clock = timeMillis / 1000f;

        System.TimeSpan t = System.TimeSpan.FromSeconds(clock);
        clockTmp.text = t.ToString(@"mm\:ss");
    }


    public override void Hide()
    {
        base.Hide();
        clockTmp.enabled = false;

    }

    public override void HideInstant()
    {
        base.HideInstant();
        clockTmp.enabled = false;

    }
}
