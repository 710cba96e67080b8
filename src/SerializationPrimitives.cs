/*
 * Serializable save records for worlds and levels, each identified by an id string and holding
 * boolean state flags.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldSaveData
{
    public string id;
    public bool unlocked;
    public bool blacked;
    public bool isOlkoFound;
}

[Serializable]
public class LevelSaveData
{
    public string id;
    public bool completed;
    public bool let;
    public bool unlocked;
}
