/*
 * An undoable command that swaps two grid tiles and blacks out the first; undo heals that tile,
 * swaps back and restores the previous word status.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwapTilesCommand : Command
{
    GridObject tile1;
    GridObject tile2;
    Grid grid;
    private string previousWord;
    public SwapTilesCommand(Grid grid, GridObject tile1, GridObject tile2, string previousWord)
    {
        this.tile1 = tile1;
        this.tile2 = tile2;
        this.grid = grid;
        this.previousWord = previousWord;
    }


    public void Do()
    {
        // The first position is saved before moving, so tile2 goes to tile1's starting cell.
        Vector2Int pos1 = tile1.pos;
        grid.MoveTile(tile1, tile2.pos);
        grid.MoveTile(tile2, pos1);
        tile1.Blackout(true);
    }

    public string GetString() { return "SWAP"; }

    public bool ShouldPassThrough() { return false; }

    public void Undo(bool stopHere=false)
    {
        tile1.HealForOne(true);

        // A swap is its own inverse, so undo repeats it.
        Vector2Int pos1 = tile1.pos;
        grid.MoveTile(tile1, tile2.pos);
        grid.MoveTile(tile2, pos1);

        List<GridObject> gos = new List<GridObject>();
        gos.Add(tile1);
        grid.SetCurrentStatus(gos, previousWord, null, stopHere);
    }
}
