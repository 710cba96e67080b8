/*
 * A command that stores a monument piece's start and end cells. Undo moves the piece back to its
 * start, GetString labels the command with the start cell, and ShouldPassThrough returns false.
 */
using UnityEngine;

public class MonumentMoveCommand : Command
{
    private Grid grid;

    private MonumentPiece piece;

    private Vector2Int end;

    private Vector2Int start;

    public MonumentMoveCommand(Grid grid, MonumentPiece piece, Vector2Int start, Vector2Int end)
    {
        this.grid = grid;
        this.piece = piece;
        this.start = new Vector2Int(start.x, start.y);
        this.end = new Vector2Int(end.x, end.y);
    }

    public void Do()
    {
    }

    public string GetString()
    {
        return "MOVEMONUMENT " + start;
    }

    public bool ShouldPassThrough()
    {
        return false;
    }

    public void Undo(bool stopHere = false)
    {
        Debug.Log("UNDO MONUMENT MOVE " + start);
        // Returns the piece to the cell it held when the command was created.
        piece.MoveTo(start);
    }
}
