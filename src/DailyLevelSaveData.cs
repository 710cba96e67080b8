/*
 * Holds one daily level's saved result: its date as DateTime ticks, its id, a completion flag and
 * a time in milliseconds.
 */
using UnityEngine;

[System.Serializable]
public class DailyLevelSaveData
{
    public long date;
    public string id;
    public bool completed;
    public int timeMillis;
}
