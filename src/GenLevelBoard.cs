/*
 * Builds and edits a grid of string tiles keyed by integer positions, used to generate level
 * layouts. The tile list is the only storage; lookups scan it linearly, and the min/max fields
 * track the occupied extent. A value sequence is split at a random point and laid out leftward and
 * rightward from a start cell, with optional '#' substitution and random X tiles that turn the run
 * perpendicular. The data string is a text grid rebuilt by the constructor, AddTile, Rotate and
 * Flip, and the unused-value pickers search it. Other helpers pick empty cells by how many
 * neighbours they have, or solved tiles by weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class GenLevelBoard
{
    // BOARD
    public int minx;
    public int maxx;
    public int miny;
    public int maxy;

    /// <summary>
    /// beTokens is how many more '#' substitutions AddTileSequence may make; xTokens counts the X
    /// tiles placed by AddTileSequenceDirection.
    /// </summary>
    public int beTokens;
    public int xTokens;

    public List<GenLevelTile> tiles = new List<GenLevelTile>();
    [Multiline]
    public string data = "";

    public GenLevelBoard()
    {
        
    }

    /// <summary>
    /// Clones each tile so the new board shares no tile objects with the source list, which makes
    /// Clone a deep copy.
    /// </summary>
    public GenLevelBoard(List<GenLevelTile> tiles, int beTokens, int xTokens)
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            this.tiles.Add(tiles[i].Clone());
            if (tiles[i].pos.x > maxx) maxx = tiles[i].pos.x;
            if (tiles[i].pos.x < minx) minx = tiles[i].pos.x;

            if (tiles[i].pos.y > maxy) maxy = tiles[i].pos.y;
            if (tiles[i].pos.y < miny) miny = tiles[i].pos.y;
        }

        this.beTokens = beTokens;
        this.xTokens = xTokens;
        data = ToData();
    }

    public GenLevelBoard Clone()
    {
        return new GenLevelBoard(tiles, beTokens, xTokens);
    }

    public GenLevelTile GetTile(Vector2Int pos)
    {
        // Returns the first match, and AddTile never checks for an existing tile, so an earlier
        // tile at a position hides any later one there.
        for (int i = 0; i < tiles.Count; i++)
        {
            if (tiles[i].pos == pos)
            {
                return tiles[i];
            }
        }
        return null;
    }

    public string GetTileValue(Vector2Int pos)
    {
        var tile = GetTile(pos);
        // '-' marks an empty cell, and every emptiness test in this class compares against it.
        return tile == null ? "-" : tile.value;
    }

    public void AddTileSequence(Vector2Int pos, string[] value, int solveTime, bool solved,int rngWeight = 1, bool canAddXs = true)
    {
        // Overwrites one random entry of the caller's array in place.
        if(beTokens > 0 )
        {
            int r = Random.Range(0, value.Length); 
            beTokens--;
            value[r] = "#";
        }

        // The int maximum is exclusive, so middle runs from 1 to Length-1 and start is never
        // empty; e.g. five values with middle 2 give start [v0,v1] and end [v2,v3,v4].
        int middle = Random.Range(1, value.Length);

        string[] start = new string[middle];
        string[] end = new string[value.Length - middle];

        for (int i = 0; i < value.Length; i++)
        {
            if(i < middle)
            {
                start[i] = value[i];
            }
            else
            {
                end[i - middle] = value[i];
            }
        }

        // The leftward run places its first entry nearest pos, so reversing keeps the original
        // order when read left to right.
        Array.Reverse(start);

        AddTileSequenceDirection(pos, new Vector2Int(-1,0), start, solveTime, solved,rngWeight, canAddXs);
        AddTileSequenceDirection(pos, new Vector2Int(1, 0), end, solveTime, solved,rngWeight, canAddXs);
    }

    public void AddTileSequenceDirection(Vector2Int pos, Vector2Int dir, string[] value, int solveTime, bool solved,int rngWeight = 1,bool canAddXs = false,int xsAdded = 0)
    {
        // Recursion ends once every value is placed; an X tile consumes no value.
        if (value.Length == 0) return;

        // Throws when the walk meets a tile with this solveTime, which the catch below relies on.
        var adjPos = FindEmptyPositionDirOf(dir,pos, solveTime);
        bool addX = false;

        // xsAdded is passed down each call, so a chain gets at most four X turns: 40% chance for
        // the first, 20% for each later one.
        if (canAddXs && xsAdded < 4)
        {
            if(RandomPercent(40f) && xsAdded == 0)
            {
                addX = true;
            }
            if (RandomPercent(20f) && xsAdded > 0)
            {
                addX = true;
            }
        }

        if (!addX)
        {
            AddTile(adjPos, value[0], solveTime, solved,rngWeight);
            // Skip/ToArray builds a new array, so the caller's array keeps its length.
            value = value.Skip(1).ToArray();
            AddTileSequenceDirection(adjPos, dir, value, solveTime, solved, rngWeight, canAddXs, xsAdded);
        }
        else
        {
            AddTile(adjPos, "X", solveTime, solved, rngWeight);

            // Swapping components turns the run perpendicular; e.g. (1,0) becomes (0,1), or (0,-1)
            // when negated.
            Vector2Int newDir = new Vector2Int(dir.y, dir.x);
            if (RandomPercent(50f))
            {
                newDir *= -1;
            }

            Vector2Int realDir = newDir;
            xTokens++;
            xsAdded++;
            // If the turned run throws, the remaining values continue in the original direction
            // from the X; tiles placed before the throw stay on the board.
            try
            {
                AddTileSequenceDirection(adjPos, realDir, value, solveTime, solved, rngWeight, canAddXs, xsAdded);

            }
            catch (Exception)
            {
                AddTileSequenceDirection(adjPos, dir, value, solveTime, solved, rngWeight, canAddXs, xsAdded);
            }
        }
    }

    public void AddTile(Vector2Int pos, string value, int solveTime, bool solved, int rngWeight = 1)
    {
        tiles.Add(new GenLevelTile(pos,value,solveTime,solved,rngWeight));
        if (pos.x > maxx) maxx = pos.x;
        if (pos.x < minx) minx = pos.x;
        if (pos.y > maxy) maxy = pos.y;
        if (pos.y < miny) miny = pos.y;
        data = ToData();
    }

    /// <summary>
    /// Maps (x,y) to (y,x), a mirror across the diagonal, and swaps the bounds to match.
    /// </summary>
    public void Rotate()
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            var p = tiles[i].pos;
            tiles[i].pos = new Vector2Int(p.y, p.x);
        }
        var minXTemp = minx;
        var maxXTemp = maxx;
        minx = miny;
        maxx = maxy;
        miny = minXTemp;
        maxy = maxXTemp;
        data = ToData();
    }

    public void Flip()
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            var p = tiles[i].pos;

            // Offsets from the min corner are applied back from the max corner, a half turn in
            // place; e.g. with x from 0 to 4, x=1 becomes 3. Positions stay inside the bounds, so
            // the bounds are left unchanged.
            int relx = p.x - minx;
            int rely = p.y - miny;

            tiles[i].pos = new Vector2Int(maxx - relx, maxy- rely);
        }
        data = ToData();
    }

    public Vector2Int GetRandomEmptyTile(bool preferClosingGaps = true)
    {
        List<Vector2Int> emptys1 = new List<Vector2Int>();
        List<Vector2Int> emptys2 = new List<Vector2Int>();
        List<Vector2Int> emptys3 = new List<Vector2Int>();
        List<Vector2Int> emptys4 = new List<Vector2Int>();

        // The one-cell margin lets cells just outside the board be picked.
        for (int y = miny - 1; y <= maxy + 1; y++)
        {
            for (int x = minx - 1; x <= maxx + 1; x++)
            {
                var v = GetTileValue(new Vector2Int(x, y));
                if (v == "-")
                {
                    int adjCount = 0;
                    if (GetTileValue(new Vector2Int(x + 1, y)) != "-") adjCount++;
                    if (GetTileValue(new Vector2Int(x - 1, y)) != "-") adjCount++;
                    if (GetTileValue(new Vector2Int(x, y + 1)) != "-") adjCount++;
                    if (GetTileValue(new Vector2Int(x, y - 1)) != "-") adjCount++;

                    // The lists nest: emptys4 holds cells with at least one neighbour and emptys1
                    // only cells with all four, so the pick favours the most enclosed gap.
                    if (adjCount > 0) emptys4.Add(new Vector2Int(x, y));
                    if (adjCount > 1) emptys3.Add(new Vector2Int(x, y));
                    if (adjCount > 2) emptys2.Add(new Vector2Int(x, y));
                    if (adjCount > 3) emptys1.Add(new Vector2Int(x, y));
                }
            }
        }

        if (emptys1.Count > 0) return emptys1[Random.Range(0, emptys1.Count)];
        if (emptys2.Count > 0) return emptys2[Random.Range(0, emptys2.Count)];
        if (emptys3.Count > 0) return emptys3[Random.Range(0, emptys3.Count)];
        else return emptys4[Random.Range(0, emptys4.Count)];
    }

    public Vector2Int GetRandomBlackTilePos(int desiredSolveTime)
    {
        List<GenLevelTile> blackTiles = new List<GenLevelTile>();

        for (int i = 0; i < tiles.Count; i++)
        {
            if(tiles[i].solved == true && tiles[i].solveTime == desiredSolveTime)
            {
                // Each tile is added rngWeight times, so weight 3 against weight 1 wins 75% of the
                // time; a weight of zero or less excludes the tile.
                for (int w = 0; w < tiles[i].rngWeight; w++)
                {
                    blackTiles.Add(tiles[i]);
                }
            }
        }
        if (blackTiles.Count > 0)
        {
            return blackTiles[Random.Range(0, blackTiles.Count)].pos;
        }
        // Int maxima are exclusive here, so the maxx column and maxy row are never picked unless
        // min equals max.
        return new Vector2Int(Random.Range(minx, maxx), Random.Range(miny, maxy));
    }

    public Vector2Int GetAdjacent(Vector2Int from, bool jumpOverXs = true)
    {
        Debug.Log("GET ADJACENT FROM " + from);
        Vector2Int[] possible = new Vector2Int[]
        {
            new Vector2Int(1,0),
            new Vector2Int(-1,0),
            new Vector2Int(0,1),
            new Vector2Int(0,-1),
        };

        var choosen = possible[Random.Range(0, possible.Length)];

        Vector2Int adjPos = from + choosen;

        // The one chosen direction is kept, so the walk passes over every occupied cell in a
        // straight line.
        while (GetTileValue(adjPos) != "-")
        {
            if (GetTileValue(adjPos) == "X" && jumpOverXs == false) throw new Exception();

            adjPos = adjPos + choosen;
        }
        Debug.Log("ADJACENT IS "+adjPos);
        return adjPos;
    }

    public string ToData()
    {
        string s = "";

        // Width and height lines come first, then one line per row from miny to maxy, each cell
        // adding its whole value; e.g. x bounds 0..2 give width 3.
        s += (maxx - minx + 1).ToString() + "\n";
        s += (maxy - miny + 1).ToString() + "\n";

        for (int y = miny; y <= maxy; y++)
        {
            for (int x = minx; x <= maxx; x++)
            {
                s += GetTileValue(new Vector2Int(x, y));
            }
            s += "\n";
        }

        return s;
    }

    public int GetFirstOccupiedColumnInRow(int randomRow)
    {
        for (int i = minx; i <= maxx; i++)
        {
            if (GetTileValue(new Vector2Int(i, randomRow)) != "-")
            {
                return i;
            }
        }
        // An empty row also returns minx, the same result as a row occupied at minx.
        return minx;
    }

    public int GetLastOccupiedColumnInRow(int randomRow)
    {
        for (int i = maxx; i >= minx; i--)
        {
            if (GetTileValue(new Vector2Int(i, randomRow)) != "-")
            {
                return i;
            }
        }
        // An empty row returns minx-1, so a last column below the first column marks an empty row.
        return minx-1;
    }

    public string GetUnusedTileValue(string[] options)
    {
        List<string> unused = new List<string>();
        for (int i = 0; i < options.Length; i++)
        {
            // Substring search over all of data, size lines included, so an option counts as used
            // if it appears anywhere in the text.
            if(data.Contains(options[i])== false)
            {
                unused.Add(options[i]);
            }
        }

        if (unused.Count > 0)
        {
            return unused[Random.Range(0, unused.Count)];
        }
        return "F";
    }

    public string GetUsedDudTileValue()
    {
        string[] opts = new string[] { "D", "H", "I", "J", "M", "P", "Q", "R", "S", "U", "V", "W", "Z"};
        List<string> unused = new List<string>();
        for (int i = 0; i < opts.Length; i++)
        {
            if (data.Contains(opts[i]) == false)
            {
                unused.Add(opts[i]);
            }
        }

        if (unused.Count > 0)
        {
            return unused[Random.Range(0, unused.Count)];
        }
        // When every option is already present, any one of them may be returned.
        return opts[Random.Range(0, opts.Length)];
    }

    public Vector2Int FindEmptyPositionDirOf(Vector2Int dir, Vector2Int pos, int solveTime)
    {
        Vector2Int newPos = pos;

        GenLevelTile tile = GetTile(newPos);
        string val = GetTileValue(newPos);

        // Walks along dir to the first empty cell, but stops early at an unsolved non-X tile and
        // returns that occupied position.
        while (val != "-")
        {
            if(tile.solved == false && val != "X")
            {
                return newPos;
            }
            newPos += dir;
            tile = GetTile(newPos);
            val = GetTileValue(newPos);
            // Runs after each step and before the unsolved test, so a tile with this solveTime
            // throws even when unsolved; the starting tile is never tested here.
            if(val != "-" && tile.solveTime == solveTime && val != "X")
            {
                throw new Exception();    
            }
        }

        return newPos;
    }

    private bool RandomPercent(float percent)
    {
        return Random.Range(0f, 100f) < percent;
    }
}
