using UnityEngine;

/// <summary>
/// Command that clears a tile's spent state; undo blacks it out again.
/// </summary>
public class UnblackoutCommand : Command
{
    private GridObject tile;
    private Grid grid;

    public UnblackoutCommand(Grid grid, GridObject tile)
    {
        this.tile = tile;
        this.grid = grid;
    }

    public void Do()
    {
        tile.UnsetSpentAba();
    }

    public string GetString()
    {
        return "UNBLACKOUT";
    }

    /// <summary>
    /// Returns true, as ChangeTileLetterCommand does; the other commands return false.
    /// </summary>
    public bool ShouldPassThrough()
    {
        return true;
    }

    public void Undo(bool stopHere=false)
    {
        tile.Blackout(true);
    }
}
