/*
 * Records one command that blacks out every tile of a formed word plus a set of hit tiles, and can
 * reverse it. Do and Undo act on lists copied at construction, so later changes to the caller's
 * lists do not alter what gets blacked out or healed. Undo heals the same tiles and then restores
 * the grid's selection, word and question-word state saved when the command was built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultipleBlackoutCommand : Command
{
    private List<GridObject> tilesInWord;
    private List<GridObject> tilesToHit;
    private List<GridObject> clickedTiles;
    private Grid grid;
    private string previousWord;
    private List<string> previousQuestionWord;

    public MultipleBlackoutCommand(Grid grid, List<GridObject> tilesInWord, List<GridObject> tilesToHit, string previousWord, List<string> previousQuestionWord, List<GridObject> clickedTiles)
    {
        // Each list is copied here, so the caller can reuse or clear its own lists after building
        // the command.
        this.tilesInWord = new List<GridObject>(tilesInWord);
        this.tilesToHit = new List<GridObject>(tilesToHit);
        this.grid = grid;
        this.previousWord = previousWord;
        this.previousQuestionWord = new List<string>(previousQuestionWord);
        this.clickedTiles = new List<GridObject>(clickedTiles);
    }

    public void Do()
    {
        // Distinct blacks out a word tile only once, even if the word passes through it twice.
        foreach (var g in tilesInWord.Distinct().ToList())
        {
            g.Blackout(true);
        }
        foreach (var g in tilesToHit)
        {
            g.Blackout(false);
        }
    }

    public string GetString()
    {
        return "MULTIPLE BLACKOUT";
    }

    public bool ShouldPassThrough()
    {
        return false;
    }

    public void Undo(bool stopHere = false)
    {
        // Healing runs in the reverse order of Do: hit tiles first, then word tiles. A tile in
        // both lists is healed once per list.
        foreach (var g in tilesToHit)
        {
            g.HealForOne(true);
        }
        foreach (var g in tilesInWord.Distinct().ToList())
        {
            g.HealForOne(true);
        }
        // Puts back the clicked tiles, word and question words captured before the command ran.
        grid.SetCurrentStatus(clickedTiles, previousWord, previousQuestionWord, stopHere);
    }
}
