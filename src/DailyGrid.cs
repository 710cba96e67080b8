/*
 * Builds a daily puzzle grid from a generated level. SetupRandom turns the seed string and tier
 * into a generator seed, generates a level with the five flags, copies the level's last board into
 * levelTilesData, and calls Setup. Setup reads generatedlevel, so SetupRandom must run first.
 * After the base grid is built, each generated tile's solveTime is written as a debug number on
 * the grid object at the matching cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyGrid : Grid
{
    [SerializeField] public GenLevel generatedlevel;
    bool canUseXs = true;

    public void SetupRandom(string seed, int tier, bool LOK, bool TLAK, bool TA, bool BE, bool X)
    {
        MonoBehaviour.print("GENERATING WITH " + LOK + "/" + TLAK + "/" + TA + "/" + BE + "/" + X);
        // The generator is reseeded on every call, so the same seed string and tier give the same
        // level; the seed string is hashed here because string.GetHashCode() differs per run.
        int hash = 0;
        // Polynomial hash over the characters. For "ab" it is 97*31+98 = 3105, and long seeds wrap
        // around int.
        foreach (char c in seed) hash = hash * 31 + c;
        // The tier is added to the hash, so each tier of one daily seed gets its own level.
        LOKGenerator.SetSeed(hash + tier);
        generatedlevel = LOKGenerator.GenerateLevel(tier, LOK, TLAK, TA, BE, X);
        levelTilesData = generatedlevel.GetLastBoard().ToData();
        // Tiers count from zero and level ids from one, so tier 0 becomes level 1.
        levelId = tier+1;
        isDaily = true;
        Setup();
    }

    public override void Setup(int levelNumber = -1, int worldIndex = 0,bool pixel = false)
    {
        MonoBehaviour.print(levelTilesData);
        // The caller's arguments are ignored, and the base is always set up with -1, -1.
        base.Setup(-1, -1);
        //Fill with debug info
        GenLevelBoard lastBoard = generatedlevel.GetLastBoard();

        for (int i = 0; i < lastBoard.tiles.Count; i++)
        {
            GenLevelTile tile = generatedlevel.GetLastBoard().tiles[i];
            int x = tile.pos.x;
            int y = tile.pos.y;
            int maxy = lastBoard.maxy;
            int miny = lastBoard.miny;
            int maxx = lastBoard.maxx;
            int minx = lastBoard.minx;

            // Flips y within the board's range. With miny 2 and maxy 5, y = 2 gives realy 5, which
            // is row 3 after miny is subtracted below.
            int realy = maxy - (y - miny);
            MonoBehaviour.print("TRY SET DEBUG " + (tile.pos - new Vector2Int(minx, miny)));
            // x is only shifted by minx, while y uses the flipped value. Only the first object
            // found at that cell gets the number.
            List<GridObject> sampleTiles = GetTilesInPos(new Vector2Int(tile.pos.x, realy) - new Vector2Int(minx, miny));
            if (sampleTiles.Count > 0)
            {
                MonoBehaviour.print("HAS SLOT");
                GridObject bd = sampleTiles[0];
                if (bd != null)
                {
                    MonoBehaviour.print("SET DEBUG");
                    bd.SetDebugNumber(tile.solveTime);
                }
            }
        }
        FitToScreen();
    }
}
