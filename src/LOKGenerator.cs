/*
 * Builds a generated puzzle level from a seed as a sequence of board snapshots, one word placement
 * at a time. GenerateLevel reseeds Unity's Random, picks a step count from the tier and calls
 * AddSolveStep until that many words are placed. Each Add method clones the last board, writes
 * tiles for its word and appends the new board, and RandomRotateFlip then appends a rotated or
 * flipped copy. Afterwards, extra LOK or TA placements spend the remaining xTokens. All steps
 * share the static level, validWords, cycles and canUseXs, and each call resets and reuses them.
 */
using System.Collections.Generic;
using UnityEngine;

public class LOKGenerator : MonoBehaviour
{

    /// <summary>
    /// Word pool for solve steps; listing a word more than once raises its chance in the random
    /// pick.
    /// </summary>
    private static List<string> validWords = new List<string>();

    private static int seed = 0;
    public static void SetSeed(int newSeed)
    {
        seed = newSeed;
    }

    static GenLevel level;

    static int cycles;

    static bool canUseXs;

    public static GenLevel GenerateLevel(int tier, bool LOK, bool TLAK, bool TA, bool BE, bool X)
    {


        print("SEED: " + seed);
        level = new GenLevel();
        level.steps = new List<string>();
        // Reseeding means the same seed and flags produce the same level.
        Random.InitState(seed);

        // Both draws are always made and give 0 or 1, so cycles is 3 or 4 normally, 4 or 5 at tier
        // 2, and 5 at tier 3, which also forces BE and X on.
        int cycleLength = Random.Range(0, 2);
        int cycleMaxLength = Random.Range(0, 2);
        cycles = 3 + cycleLength;
        if (tier == 2)
        {
            cycles = 4 + cycleMaxLength;
        }

        if (tier == 3)
        {
            cycles = 5;
            BE = true;
            X = true;

        }
        canUseXs = X;

        validWords.Clear();

        if (LOK)
        {
            // Listed twice, LOK gets double weight: with LOK, TLAK and TA enabled it is picked
            // half the time.
            validWords.Add("LOK");
            validWords.Add("LOK");
        }
        if (TLAK) { validWords.Add("TLAK"); }
        if (TA) { validWords.Add("TA"); }
        if (BE) { validWords.Add("BE");  }
        while (level.steps.Count < cycles)
        {
            print("ADD SOLVE STEP");
            if (level.steps.Count == cycles - 1)
            {
                // BE is dropped before the final solve step, so the word steps never end on BE.
                validWords.Remove("BE");
            }
            AddSolveStep(level.steps.Count + 1);

        }

        // Runs up to 100 tries while xTokens remain. LOK clears one token and is used when exactly
        // one is left or TA is off, while TA sets them all to zero. A failed try is swallowed but
        // still advances i, so the solve time keeps rising.
        for (int i = 0; level.GetLastBoard().xTokens > 0 && i < 100; i++)
        {
            try
            {
                if (LOK)
                {
                    if (level.GetLastBoard().xTokens == 1 || !TA)
                    {
                        level = AddLOK(level, cycles + i, true);
                        print("CLEAR WITH LOK");
                    }
                    else
                    {
                        level = AddTA(level, true, cycles + i, true);
                        print("CLEAR WITH TA");

                    }
                }
                else
                {
                    level = AddTA(level, true, cycles + i, true);
                    print("CLEAR WITH TA");
                }

                level = RandomRotateFlip(level);
                print("CYCLE X " + level.GetLastBoard().xTokens );

            }
            catch (System.Exception)
            { 
            }

        }

        return level;
    }

    static void AddSolveStep(int solveStep)
    {
        int rerolls = 0;
        bool done = false;

        // A failing placement rerolls with a new random word, and after 100 failures the method
        // gives up without adding a step.
        while (!done && rerolls < 100)
        {
            try
            {

                print("ADD SOLVE STEP " + solveStep);
                string word = validWords[Random.Range(0, validWords.Count)];

                if (word == "TLAK")
                {
                    level = AddTLAK(level, solveStep, canUseXs);
                }

                if (word == "TA")
                {
                    level = AddTA(level, solveStep == cycles, solveStep, false, canUseXs);
                }

                if (word == "BE")
                {
                    level = AddBE(level, solveStep, canUseXs);
                }

                if (word == "LOK")
                {
                    level = AddLOK(level, solveStep);
                }

                // The step name is recorded only after both the placement and the rotate or flip
                // succeed.
                level = RandomRotateFlip(level);

                level.steps.Add(word);

                done = true;
            }
            catch (System.Exception)
            {

               
                rerolls++;
            }

        }

    }

    static GenLevel AddLOK(GenLevel level, int solveTime, bool isToClearX = false, bool canUseXs = false)
    {
        GenLevelBoard newBoard = level.GetLastBoard().Clone();

        Vector2Int pos = newBoard.GetRandomBlackTilePos(solveTime - 1);

        string[] word = new string[] { "L","O","K" };
        // AddSolveStep passes no canUseXs here, so the last argument is false for regular LOK
        // steps.
        newBoard.AddTileSequence(pos, word, solveTime, true, 1, !isToClearX && canUseXs);


        if (!isToClearX)
        {
            string dud1 = newBoard.GetUsedDudTileValue();
            string dud2 = newBoard.GetUsedDudTileValue();


            // Twelve entries: "#" has a 5/12 chance, each of L, O, A, K and T has 1/12, and the
            // two dud values share 2/12.
            string[] added = new string[]
            {
                "#","#","#","#","#",
                "L","O","A","K","T",
                dud1,dud2,

            };
            newBoard.AddTile(newBoard.GetRandomEmptyTile(true), added[Random.Range(0, added.Length)], solveTime, true, 6);
        }
        else
        {
            // A clearing LOK places no extra tile and spends one xToken instead.
            newBoard.xTokens--;
        }

        print("ADD BOARD " + level.boards.Count + " - " + newBoard.tiles.Count);
        level.boards.Add(newBoard);
        return level;
    }
    static GenLevel AddTLAK(GenLevel level, int solveTime, bool canUseXs = false)
    {
        GenLevelBoard newBoard = level.GetLastBoard().Clone();
        Vector2Int pos = newBoard.GetRandomBlackTilePos(solveTime - 1);

        string[] word = new string[] { "T","L","A","K" };
        newBoard.AddTileSequence(pos, word, solveTime, true, 1, canUseXs);

        string dud1 = newBoard.GetUsedDudTileValue();
        string dud2 = newBoard.GetUsedDudTileValue();

        string[] added = new string[]
        {
            "#","#","#","#","#",
            "L","O","A","K","T",
            dud1,dud2,

        };

        bool found = false;
        Vector2Int A = Vector2Int.zero;
        Vector2Int B = Vector2Int.zero;

        int failedTries = 0;
        Debug.Log("ADD TLAK TARGET");
        // Retries until GetRandomEmptyTile and GetAdjacent both succeed; after 100 failures the
        // throw sends AddSolveStep to a reroll.
        while(!found)
        {
            try
            {
                A = newBoard.GetRandomEmptyTile(true);
                B = newBoard.GetAdjacent(A);
                found = true;
            }
            catch (System.Exception)
            {
                failedTries++;
                if (failedTries >= 100)
                {
                    throw new System.Exception();
                }
            }
        }

        Debug.Log("TLAK TARGET: " + A + " - " + B);

        newBoard.AddTile(A, added[Random.Range(0, added.Length)], solveTime, true, 1);
        newBoard.AddTile(B, added[Random.Range(0, added.Length)], solveTime, true, 1);

        print("ADD BOARD " + level.boards.Count + " - " + newBoard.tiles.Count);
        level.boards.Add(newBoard);
        return level;
    }
    static GenLevel AddBE(GenLevel level, int solveTime, bool canUseXs)
    {
        GenLevelBoard newBoard = level.GetLastBoard().Clone();

        Vector2Int pos = newBoard.GetRandomBlackTilePos(solveTime - 1);

        string[] word = new string[] { "B","E" };
        newBoard.AddTileSequence(pos, word, solveTime, true, 1, canUseXs);

        // Each BE placement adds one beToken to the board.
        newBoard.beTokens++;

        print("ADD BOARD " + level.boards.Count + " - " + newBoard.tiles.Count);
        level.boards.Add(newBoard);
        return level;
    }
    static GenLevel AddTA(GenLevel level, bool isLast = false, int solveTime = 0, bool isToClearX = false, bool canUseXs = false)
    {
        GenLevelBoard newBoard = level.GetLastBoard().Clone();

        Vector2Int pos = newBoard.GetRandomBlackTilePos(solveTime - 1);

        print("ADD TILE TA START: " + pos);

        string[] word = new string[] { "T","A" };

        newBoard.AddTileSequence(pos, word, solveTime, true, 1, !isToClearX && canUseXs);

        string splitLetter = newBoard.GetUnusedTileValue(new string[] { "D","H","I","J","M","P","Q","R","S","U","V","W","Z" });

        if (isLast)
        {
            // On the last step the letter is redrawn: "#" at 3/10, each of L, O, A, K and T at
            // 1/10, and the original split letter at 2/10.
            string[] lastOptions = new string[] { "#","#","#",
            "L","O","A","K","T",
            splitLetter, splitLetter};
            splitLetter = lastOptions[Random.Range(0,lastOptions.Length)];

        }
        print("ADD TA TARGET " + isToClearX);

        if (!isToClearX)
        {
            // Adds 1 to 3 extra tiles, because the integer upper bound is exclusive, and all of
            // them carry the same letter.
            int maxEndstacks = Random.Range(1, 4);

            print("ADD TA TARGET " + maxEndstacks);

            for (int i = 0; i < maxEndstacks; i++)
            {
                print("ADD TA TARGET");


                newBoard.AddTile(newBoard.GetRandomEmptyTile(true), splitLetter, solveTime, true, 2);
                
            }
        }
        else
        {
            // A clearing TA spends all remaining xTokens at once.
            newBoard.xTokens = 0;
        }
        print("ADD BOARD " + level.boards.Count + " - " + newBoard.tiles.Count);
        level.boards.Add(newBoard);
        return level;
    }
    static GenLevel RandomRotateFlip(GenLevel level)
    {
        GenLevelBoard newBoard = level.GetLastBoard().Clone();

        // Rotation is forced when the width-to-height ratio differs from 1 by more than 0.5; for
        // example, 6 by 3 gives 2.0. Otherwise it is a coin flip. RandomPercent is evaluated
        // first, so a random draw is used up either way, and a zero height with a nonzero width
        // gives an infinite ratio, which forces rotation.
        int lokw = (newBoard.maxx - newBoard.minx);
        int lokh = (newBoard.maxy - newBoard.miny);

        float lokratio = ((float)lokw / (float)lokh);

        float ratio = 1;

        float diff = Mathf.Abs(lokratio - ratio);

        if (RandomPercent(50) || diff > 0.5f)
        {
            newBoard.Rotate();
        }

        if (RandomPercent(50))
        {
            newBoard.Flip();
        }
        print("ADD BOARD " + level.boards.Count + " - " + newBoard.tiles.Count);
        level.boards.Add(newBoard);
        return level;


    }

    static bool RandomPercent(float percent)
    {
        // Returns true with about the given percent chance, so 50 is a coin flip.
        return (Random.Range(0f, 100f) < percent);
    }
}

/// <summary>
/// Holds the generation history: each appended board is the state after one more change, starting
/// from a fresh default board so GetLastBoard works at once, and steps lists the placed words in
/// order.
/// </summary>
[System.Serializable]
public class GenLevel
{
    public List<GenLevelBoard> boards = new List<GenLevelBoard>();

    public List<string> steps = new List<string>();
    public GenLevel()
    {
        boards.Add(new GenLevelBoard());
    }

    public GenLevelBoard GetLastBoard()
    {
        return boards[boards.Count-1];
    }
}
