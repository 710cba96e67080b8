/*
 * Records a push that slides a tile, and the unbroken line of tiles ahead of it, one cell in a
 * direction, then blacks out the pushed tile. DoPush recurses to the end of the line and moves
 * tiles from the far end back, so each target cell is left before a tile moves in. Undo heals the
 * tile, moves every pushed tile back and resets the grid's current status.
 */
using System.Collections.Generic;
using UnityEngine;

public class PushCommand : Command
{
    GridObject tile;
    /// <summary>
    /// Filled in move order, farthest tile first and the pushed tile last.
    /// </summary>
    List<GridObject> pushedTiles = new List<GridObject>();
    Vector2Int dir;
    Grid grid;
    string previousWord;
    List<string> previousQuestionWord;

    bool keepTileSelectedOnUndo;

    public PushCommand(Grid grid, GridObject tile, Vector2Int dir, string previousWord, List<string> previousQuestionWord, bool keepTileSelectedOnUndo = false)
    {
        this.tile = tile;
        this.dir = dir;
        this.grid = grid;
        this.previousWord = previousWord;
        // This list is kept by reference, not copied, so later changes by the caller show up on
        // undo.
        this.previousQuestionWord = previousQuestionWord;
        this.keepTileSelectedOnUndo = keepTileSelectedOnUndo;
    }

    public void Do()
    {
        DoFirstPush(dir);
    }

    
    private void DoFirstPush(Vector2Int dir)
    {
        
        DoPush(dir, tile);
        tile.Blackout(true);

    }

    private void DoPush(Vector2Int dir, GridObject tile)
    {
        // Only the first object found in the next cell is pushed on; recursion stops at an empty
        // cell. E.g. A at (0,0), B at (1,0), (2,0) empty, dir (1,0): B moves to (2,0), then A to
        // (1,0), and pushedTiles is [B, A].
        List<GridObject> posList = grid.GetTilesInPos(tile.pos + dir);
        GridObject tileNextToPos = null;
        if(posList.Count > 0)
        {
            tileNextToPos = posList[0];
        }
        if (tileNextToPos != null)
        {
            DoPush(dir, tileNextToPos);
        }
        grid.MoveTile(tile, tile.pos + dir);
        pushedTiles.Add(tile);
        MainAudio.instance.PlayArrowSlide();
    }

    public string GetString()
    {
        return "PUSH";
    }

    public bool ShouldPassThrough()
    {
        return false;
    }

    public void Undo(bool stopHere = false)
    {
        tile.HealForOne(true);
        foreach(GridObject go in pushedTiles)
        {
            // Each tile moves back by one step against dir, in the same order as pushedTiles.
            grid.MoveTile(go, go.pos - dir);
        }

        List<GridObject> clickedTiles = new List<GridObject>();
        if (keepTileSelectedOnUndo)
        {
            // With the flag set, the pushed tile becomes the only selected tile again.
            clickedTiles.Add(tile);
        }
        // Anything but "+" is cleared to "". This overwrites the field, so a later undo of the
        // same command also sees "".
        if (previousWord != "+")
        {
            previousWord = "";
        }
        grid.SetCurrentStatus(clickedTiles, previousWord, previousQuestionWord, stopHere);
    }

   
}
