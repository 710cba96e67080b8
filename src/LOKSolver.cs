/*
 * Parses a text grid of lettered tiles with hit points, links each tile to its four grid
 * neighbours, then searches depth-first for step sequences that bring every tile's hp to zero. A
 * step spells "LOK", "TLAK" or "TA" along a line of live tiles, turning only at 'X' tiles, and
 * takes one hp from each word tile and each target. SolveBoard applies, recurses and undoes each
 * candidate on one shared graph, storing each finished path as a copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class LOKSolver : MonoBehaviour
{
    /// <summary>
    /// Text layout: first line is the width, second the height, then one line per row; a '*' right
    /// after a tile character adds one hp to that tile and takes no column, '-' becomes a 0 hp '%'
    /// tile and '#' a blank tile.
    /// </summary>
    [Multiline]
    public string levelTilesData;
    /// <summary>
    /// Filled by buildBoard in row-major order; the search changes node hp in place and restores it
    /// on undo.
    /// </summary>
    public LOKGraph graph = new LOKGraph();
    List<string> words = new List<string>();

    public List<List<SolveStep>> solutions = new List<List<SolveStep>>();
    public List<SolveStep> firstSolution = new List<SolveStep>();

    /// <summary>
    /// X tiles passed since the word last gained a letter, so a path cannot re-enter the same X
    /// before the next letter matches.
    /// </summary>
    List<int> visitedXsFromLastSpell = new List<int>();

    public bool verbose;
    public bool stopAtFirstSolution;

    /// <summary>
    /// Builds and solves the given level text with an early stop, returning true when at least one
    /// solution exists.
    /// </summary>
    public static bool Solve(string level)
    {
        LOKSolver solver = new LOKSolver { levelTilesData = level, stopAtFirstSolution = true };
        solver.buildBoard();
        solver.Solve();
        return solver.solutions.Count > 0;
    }
    void Start()
    {
        buildBoard();
        Solve();
    }
    void buildBoard()
    {
        //parse level data
        var lines = levelTilesData.Split('\n');
        var w = int.Parse(lines[0]);
        var h = int.Parse(lines[1]);
        var startY = 2;

        LOKNode[,] nodes = new LOKNode[w,h ];
        int index = 0;

        for (int y = 0; y < h; y++)
        {
            // Counts the '*' characters already passed in this row, so the text column for tile x
            // is x + offset. Example: row "A**B" gives A hp 3 and offset 2, so x = 1 reads column
            // 3, 'B'.
            int offset = 0;
            for (int x = 0; x < w; x++)
            {
                int xOffset = 0;
                var pos = new Vector2Int(x, y);
                string letter = lines[pos.y + startY][pos.x + offset].ToString();

                if (letter == "-")
                    letter = "%";
                if (letter == "#")
                    letter = " ";

                // An '=' becomes a blank 1-hp tile.
                if (letter == "=")
                {
                    letter = " ";
                }
                // Consumes each '*' following this tile, stopping at the end of the text line.
                while (lines[pos.y + startY].Length > pos.x + offset + 1 && (lines[pos.y + startY][pos.x + offset + 1].ToString() ==  "*"))
                {
                    xOffset++;
                    offset++;
                }

                LOKNode n = new LOKNode();
                n.letter = letter[0];
                n.hp = 1 + xOffset;
                // Gap tiles start empty whatever stars follow them, so they never block a win and
                // spelling walks jump over them.
                if (letter == "%")
                    n.hp = 0;
                n.pos = pos;
                // index follows the same order as graph.nodes.Add, so step tile lists can index
                // graph.nodes directly as long as that list starts empty.
                n.index = index;
                index++;
                nodes[x,y] = n;
                graph.nodes.Add(n);
            }
        }
        //get adjacencies
        for(int x = 0; x < w; x++)
        {
            for(int y = 0; y < h; y ++)
            {
                // Direction slots: 0 is x+1, 1 is y+1, 2 is x-1, 3 is y-1; slots past the grid
                // edge are not set, which ends the walks in FindSequenceDirection and
                // FindTLAKTargets.
                if(x < w - 1)
                {
                    nodes[x, y].adjacencies[0] = nodes[x + 1, y];
                }
                if (y < h - 1)
                {
                    nodes[x, y].adjacencies[1] = nodes[x, y + 1];
                }
                if (x > 0)
                {
                    nodes[x, y].adjacencies[2] = nodes[x - 1, y];
                }
                if (y > 0)
                {
                    nodes[x, y].adjacencies[3] = nodes[x, y - 1];
                }
            }
        }
    }
    void Solve()
    {

        solutions.Clear();
        List<SolveStep> steps = new List<SolveStep>();
        SolveBoard(graph,steps);
        printVerbose("FOUND " + solutions.Count + " solutions");
        if(solutions.Count>0)
            firstSolution = solutions[0];

    }
    /// <summary>
    /// Returns true only when this call records a solution or an earlier one ends the search;
    /// recursive results are ignored, so siblings keep being explored unless stopAtFirstSolution
    /// makes each later call return at once. Every step takes hp from live word tiles, so total hp
    /// drops each level and the recursion is bounded.
    /// </summary>
    bool SolveBoard(LOKGraph graph,List<SolveStep> steps)
    {
        if (stopAtFirstSolution && solutions.Count > 0)
            return true;

        printVerbose("-------------------------------SOLVE BOARD AT DEPTH " + steps.Count);

        int totalHP = 0;
        foreach (LOKNode n in graph.nodes)
        {
            printVerbose("NODE HP: " + n.hp);
            totalHP += n.hp;
        }
        printVerbose("TOTAL HP: " + totalHP);

        if (CheckWin(graph))
        {
            printVerbose("WIN");
            solutions.Add(new List<SolveStep>(steps));
            return true;
        }
        
        List<SolveStep> posSteps = new List<SolveStep>();
        GenerateLOKSteps(graph, posSteps);
        GenerateTLAKSteps(graph, posSteps);
        GenerateTASteps(graph, posSteps);

        printVerbose("FOUND " + posSteps.Count + " POSSIBLE NEXT STEPS");

        // Undo must mirror apply before the next candidate, since every branch shares the same
        // graph and step list.
        foreach(SolveStep nextStep in posSteps)
        {
            ApplyStep(graph, nextStep);
            steps.Add(nextStep);
            SolveBoard(graph, steps);
            UndoStep(graph, nextStep);
            steps.RemoveAt(steps.Count - 1);
        }

        return false;
    }
    void GenerateLOKSteps(LOKGraph graph,List<SolveStep> outSteps)
    {
        List<List<int>> lok = FindSequences("LOK", graph);
        printVerbose("FOUND " + lok.Count + " VALID LOKs");
        foreach (List<int> word in lok)
        {
            // Every live tile is a candidate single target; a tile in the spelled word needs hp
            // above 1, since it loses one for spelling and one for the hit, so a word tile at hp 2
            // ends at 0.
            for (int n = 0; n < graph.nodes.Count; n++)
            {
                var node = graph.nodes[n];
                if(word.Contains(n) == false)
                {
                    if (node.hp > 0)
                    {
                        SolveStep step = new SolveStep();
                        step.word = "LOK";
                        step.wordTiles = word;
                        step.targetTiles = new List<int>() { n };
                        outSteps.Add(step);
                    }
                }
                else
                {
                    if (node.hp > 1)
                    {
                        SolveStep step = new SolveStep();
                        step.word = "LOK";
                        step.wordTiles = word;
                        step.targetTiles = new List<int>() { n };
                        outSteps.Add(step);
                    }
                }
            }
        }
    }
    void GenerateTLAKSteps(LOKGraph graph, List<SolveStep> outSteps)
    {
        List<List<int>> tlak = FindSequences("TLAK", graph);
        printVerbose("FOUND " + tlak.Count + " VALID TLAKs");
        foreach (List<int> word in tlak)
        {
            List<List<int>> target = FindTLAKTargets(graph, word);
            foreach (List<int> t in target)
            {
                // FindTLAKTargets checks only the second tile against the word, so the first is
                // filtered here: a word tile loses one hp for spelling and one for the hit, and
                // needs at least 2.
                if (word.Contains(t[0]) && graph.nodes[t[0]].hp <= 1)
                    continue;
                if (word.Contains(t[1]) && graph.nodes[t[1]].hp <= 1)
                    continue;

                SolveStep step = new SolveStep();
                step.word = "TLAK";
                step.wordTiles = word;
                step.targetTiles = t;
                outSteps.Add(step);
            }
        }
    }
    /// <summary>
    /// For each distinct letter still alive, one step is made that hits every live tile with that
    /// letter. Word tiles with that letter are hit only when their hp is above 1.
    /// </summary>
    void GenerateTASteps(LOKGraph graph, List<SolveStep> outSteps)
    {
        List<List<int>> ta = FindSequences("TA", graph);
        printVerbose("FOUND " + ta.Count + " VALID TAs");
        foreach (var word in ta)
        {
            List<char> used = new List<char>();
            foreach (var node in graph.nodes)
            {
                if (node.hp <= 0 || used.Contains(node.letter))
                    continue;
                used.Add(node.letter);
                var s = new SolveStep();
                s.word = "TA";
                s.wordTiles = word;
                var targetTiles = new List<int>();
                // The list can end empty when every live tile with this letter is a word tile at 1
                // hp; the step then only spends the word tiles.
                foreach(var node2 in graph.nodes)
                {
                    if (word.Contains(node2.index))
                    {
                        if (node2.letter == node.letter && node2.hp > 1)
                            targetTiles.Add(node2.index);
                    }
                    else if (node2.letter == node.letter && node2.hp > 0)
                    {
                        targetTiles.Add(node2.index);
                    }
                }
                s.targetTiles = targetTiles;
                outSteps.Add(s);
            }
        }
    }
    /// <summary>
    /// Each live tile matching the first character, or any tile when it is '#', starts a search in
    /// all four directions; those searches copy the shared start list before adding letters.
    /// </summary>
    List<List<int>> FindSequences(string sequence,LOKGraph graph,int depth = 0)
    {
        List<List<int>> found = new List<List<int>>();

        for (int n = 0;n < graph.nodes.Count; n++)
        {
            var node = graph.nodes[n];
            if (node.letter == sequence[0] || sequence[0] == '#')
            {
                if (node.hp > 0)
                {
                    List<int> word = new List<int>() { n };
                    visitedXsFromLastSpell.Clear();
                    FindSequenceDirection(sequence, graph, word, node, 0, found, depth + 1);
                    visitedXsFromLastSpell.Clear();
                    FindSequenceDirection(sequence, graph, word, node, 1, found, depth + 1);
                    visitedXsFromLastSpell.Clear();
                    FindSequenceDirection(sequence, graph, word, node, 2, found, depth + 1);
                    visitedXsFromLastSpell.Clear();
                    FindSequenceDirection(sequence, graph, word, node, 3, found, depth + 1);
                }
            }
        }

        return found;
    }
    /// <summary>
    /// Pairs each live tile with the first hittable tile to its right and, separately, below it,
    /// skipping word tiles at 1 hp or less and other tiles at 0. Example: a row A(1), gap(0), B(2)
    /// gives {A, B}. Walking only directions 0 and 1 lists each pair once.
    /// </summary>
    List<List<int>> FindTLAKTargets(LOKGraph graph,List<int> wordTiles)
    {
        List<List<int>> targets = new List<List<int>>();

        for (int n = 0;n < graph.nodes.Count; n++)
        {
            var node = graph.nodes[n];
            if(node.hp > 0)
            {
                LOKNode current = node.adjacencies[0];
                while(current != null)
                {
                    if (wordTiles.Contains(current.index))
                    {
                        if (current.hp <= 1)
                        {
                            current = current.adjacencies[0];
                            continue;
                        }

                        targets.Add(new List<int>() { n, current.index });
                        break;
                    }
                    else
                    {
                        if (current.hp <= 0)
                        {
                            current = current.adjacencies[0];
                            continue;
                        }

                        targets.Add(new List<int>() { n, current.index});
                        break;
                    }
                }
                current = node.adjacencies[1];
                while (current != null)
                {
                    if (wordTiles.Contains(current.index))
                    {
                        if (current.hp <= 1)
                        {
                            current = current.adjacencies[1];
                            continue;
                        }

                        targets.Add(new List<int>() { n, current.index });
                        break;
                    }
                    else
                    {
                        if (current.hp <= 0)
                        {
                            current = current.adjacencies[1];
                            continue;
                        }

                        targets.Add(new List<int>() { n, current.index});
                        break;
                    }
                }
            }
        }

        return targets;
    }
    [System.Serializable]
    public class SolveStep
    {
        public string word;
        /// <summary>
        /// Indices into graph.nodes; wordTiles are the spelled tiles and targetTiles the hit ones,
        /// each losing one hp when applied.
        /// </summary>
        public List<int> wordTiles;
        public List<int> targetTiles;
    }
    /// <summary>
    /// Walks from current in direction dir, adding letters one at a time. Empty tiles are jumped
    /// over; a live 'X' adds no letter but lets the path continue in the other three directions;
    /// any other live tile must match the next character or the branch ends.
    /// </summary>
    void FindSequenceDirection(string sequence, LOKGraph graph,List<int> word, LOKNode current, int dir, List<List<int>> outFound, int depth = 0)
    {
        printVerbose("---" + depth + " --- " + word.Count + " ---Xs: " + visitedXsFromLastSpell.Count);
        if (word.Count == sequence.Length)
        {
            outFound.Add(word);
            return;
        }

        var next = current.adjacencies[dir];
        while (next != null && next.hp == 0)
            next = next.adjacencies[dir];

        if (next != null && next.hp > 0)
        {
            if (next.letter == 'X')
            {
                if (visitedXsFromLastSpell.Contains(next.index) == false)
                {
                    visitedXsFromLastSpell.Add(next.index);
                    // Each test excludes the reverse of the incoming direction: arriving with dir
                    // 0 (x+1) never turns to 2 (x-1).
                    if (dir != 0)
                        FindSequenceDirection(sequence, graph, word, next, 2, outFound, depth + 1);
                    if (dir != 1)
                        FindSequenceDirection(sequence, graph, word, next, 3, outFound, depth + 1);
                    if (dir != 2)
                        FindSequenceDirection(sequence, graph, word, next, 0, outFound, depth + 1);
                    if (dir != 3)
                        FindSequenceDirection(sequence, graph, word, next, 1, outFound, depth + 1);
                }
            }
            else
            {
                if (next.letter == sequence[word.Count])
                {
                    var newWord = new List<int>(word);
                    newWord.Add(next.index);
                    // A matched letter resets the X record, so the same X may be passed again
                    // later in the word.
                    visitedXsFromLastSpell.Clear();
                    printVerbose(sequence + " -> " + next.letter);
                    FindSequenceDirection(sequence, graph, newWord, next, dir,outFound, depth + 1);
                }
            }
        }
    }

    /// <summary>
    /// Targets and word tiles each lose one hp; any other word value leaves the board unchanged,
    /// and UndoStep adds the same amounts back.
    /// </summary>
    void ApplyStep(LOKGraph graph,SolveStep step)
    {
        if(step.word == "LOK" || step.word == "TLAK" || step.word =="TA")
        {
            foreach (int n in step.targetTiles)
            {
                graph.nodes[n].hp--;
            }
            foreach (int n in step.wordTiles)
            {
                var node = graph.nodes[n];
                node.hp--;
            }
        }
    }
    void UndoStep(LOKGraph graph, SolveStep step)
    {
        if (step.word == "LOK" || step.word == "TLAK" || step.word == "TA")
        {
            foreach (int n in step.targetTiles)
            {
                graph.nodes[n].hp++;
            }
            foreach (int n in step.wordTiles)
            {
                var node = graph.nodes[n];
                node.hp++;
            }
        }
    }
    void printVerbose(string s)
    {
        if(verbose)
        {
            Debug.Log(s);
        }
    }

    /// <summary>
    /// Wins only when every tile, gap tiles included, sits at exactly 0 hp; an empty board counts
    /// as a win.
    /// </summary>
    bool CheckWin(LOKGraph graph)
    {
        bool result = true;
        foreach (LOKNode n in graph.nodes)
        {
            result = result && (n.hp == 0);
        }
        return result;
    }
}
