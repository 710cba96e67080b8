/*
 * Holds one tile of a generated board: position, value, solve time, solved flag and pick weight.
 * Clone copies all five fields into a new instance, so cloned boards share no tiles.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class GenLevelTile
{
    public Vector2Int pos;
    public string value;
    public int solveTime;
    public bool solved;
    public int rngWeight;

    public GenLevelTile(Vector2Int pos, string value, int solveTime, bool solved,int rngWeight = 1)
    {
        this.pos = pos;
        this.value = value;
        this.solveTime = solveTime;
        this.solved = solved;
        this.rngWeight = rngWeight;
    }

    public GenLevelTile Clone()
    {
        return new GenLevelTile(pos, value, solveTime, solved, rngWeight);
    }
}
