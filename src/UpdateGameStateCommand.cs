/*
 * Undo step that restores the grid's selection, current word and question word as captured at
 * construction; Do does nothing, so the command only marks a point to roll back to.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateGameStateCommand : Command
{
    List<GridObject> clickedTiles;
    Grid grid;
    string previousWord;
    List<string> previousQuestionWord;

    /// <summary>
    /// Copies both lists so later changes by the caller do not alter the snapshot;
    /// previousQuestionWord must not be null.
    /// </summary>
    public UpdateGameStateCommand(Grid grid, List<GridObject> clickedTiles, string previousWord, List<string> previousQuestionWord)
    {
        this.clickedTiles = new List<GridObject>(clickedTiles);
        this.grid = grid;
        this.previousWord = previousWord;
        this.previousQuestionWord = new List<string>(previousQuestionWord);
    }

    public void Do()
    {
        
    }

    public string GetString()
    {
        return "UPDATE STATE";
    }

    public bool ShouldPassThrough()
    {
        return false;
    }

    public void Undo(bool stopHere = false)
    {
        grid.SetCurrentStatus(clickedTiles, previousWord, previousQuestionWord, stopHere);
    }
}
