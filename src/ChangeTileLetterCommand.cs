/*
 * Undoable command that sets a grid tile's letter and keeps the previous letter so Undo can
 * restore it.
 */
using UnityEngine;

public class ChangeTileLetterCommand : Command
{
    GridObject tile;

    string oldLetter, newLetter;
    public ChangeTileLetterCommand(GridObject tile, string oldLetter, string newLetter) {
        this.tile = tile;
        this.oldLetter = oldLetter;
        this.newLetter = newLetter;
    }

    public void Do() {
        tile.SetLetter(newLetter);
    }

    public string GetString() {
        return "CHANGE TILE LETTER";
    }

    public bool ShouldPassThrough() {
        return true;
    }

    /// <summary>
    /// stopHere is ignored; Undo reapplies the letter captured at construction.
    /// </summary>
    public void Undo(bool stopHere = false) {
        tile.SetLetter(oldLetter);
    }
}
