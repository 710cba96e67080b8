/*
 * Activates a word's tiles on Do; on Undo it deactivates them and clears the grid's selection,
 * word and question word.
 */
using System.Collections.Generic;
using UnityEngine;

public class WordActivateCommand : Command
{
    List<GridObject> tiles;
    string word;
    Grid grid;

    /// <summary>
    /// The tile list is copied so the caller can reuse or clear its own list.
    /// </summary>
    public WordActivateCommand(Grid grid, List<GridObject> tiles, string word)
    {
        this.tiles = new List<GridObject>(tiles);
        this.word = word;
        this.grid = grid;
    }

    public void Do()
    {
        foreach(GridObject go in tiles)
        {
            go.Activate(true, 0);
        }
    }

    public string GetString()
    {
        return "ACTIVATE WORD";
    }

    public bool ShouldPassThrough()
    {
        return false;
    }

    /// <summary>
    /// stopHere is passed on to the grid unchanged.
    /// </summary>
    public void Undo(bool stopHere = false)
    {
        foreach (GridObject go in tiles)
        {
            go.Deactivate(true);
        }

        grid.SetCurrentStatus(new List<GridObject>(), "", null, stopHere);
    }
}
