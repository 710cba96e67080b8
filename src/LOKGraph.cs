using System.Collections.Generic;

/// <summary>
/// The solver's board: every tile as a node, in the order they were read.
/// </summary>
public class LOKGraph
{
    public List<LOKNode> nodes = new List<LOKNode>();
}
