using UnityEngine;

/// <summary>
/// One tile of the solver's board. adjacencies holds the next tile in each direction, or null:
/// 0 is x+1, 1 is y+1, 2 is x-1 and 3 is y-1.
/// </summary>
public class LOKNode
{
    public char letter;
    public int hp;
    /// <summary>
    /// Position of this node in LOKGraph.nodes.
    /// </summary>
    public int index;
    public Vector2Int pos;
    public LOKNode[] adjacencies = new LOKNode[4];
}
