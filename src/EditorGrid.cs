/*
 * Runs the level editor's 10 by 10 board: it lays out one clickable EditorSlot per cell, switches
 * between editing and test-play, and turns the placed tiles into a text code and back. EditorSetup
 * must run first, because it creates the slots that every later method loops over. The editor UI
 * drives the rest: Play and Edit flip the building flag, and CheckWin only reports a win while
 * test-playing. ExtractLevelCode writes the text that EditorLevelUI saves, and Import reads that
 * text back, rebuilding the tiles and relinking each slot to its tile.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.InputSystem;

public class EditorGrid : Grid
{

    /// <summary>
    /// Prefab cloned once per cell by EditorSetup, giving 100 slots on the 10 by 10 board.
    /// </summary>
    public EditorSlot editorSlot;

    public Transform slotsParent = null;
    /// <summary>
    /// Filled once, row by row, by EditorSetup; GetSlotLetter searches it by position and Import
    /// relinks each entry to its tile.
    /// </summary>
    private List<EditorSlot> slots = new List<EditorSlot>();

    public EDITORMODE mode = EDITORMODE.LETTERS;

    public EditorLevelUI editorUI;
    public LevelUI playUI;

    private bool setup;
    private bool signed;
    /// <summary>
    /// True while editing. Play and Edit act only when this actually changes, so a repeated call
    /// does nothing, and CheckWin ignores wins while it is true.
    /// </summary>
    private bool building = true;

    public enum EDITORMODE
    {
        ONIONS = 0,
        LETTERS = 1,
    }

    //Unity Calls
    private void Awake()
    {
        // Set here so the board is 10 by 10 before EditorSetup builds its slots.
        size = new Vector2Int(10, 10);
    }


    //Curated Calls
    public void EditorSetup(EditorLevelUI editorUI)
    {

        // Slots are emptied on every call, so calling this again (as EditorLevelUI.Clear does)
        // wipes the board even though the slots already exist.
        foreach (EditorSlot slot in slots)
        {
            slot.Clear();
        }

        this.editorUI = editorUI;
        editorUI.ResetUI();
        objects.Clear();

        // The slots are built only on the first call; after that this method only resets.
        if (setup)
        {
            return;
        }

        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                EditorSlot slot = Instantiate(editorSlot, slotsParent);
                slot.pos = new Vector2Int(y, x);
                slot.grid = this;

                if (y==0 && x==0)
                {
                    print("SLOT POS: " + GetPositionFromPos(slot.pos));
                }

                slot.transform.position = GetPositionFromPos(slot.pos);
                slots.Add(slot);
            }
        }

        setup = true;
    }

    public void Play()
    {
        if (building)
        {
            building = false;

            foreach (EditorSlot slot in slots)
            {
                slot.SetEnabled(false);
            }
            foreach (GridObject tile in objects)
            {
                tile.setEdited(false);
            }

            playUI.SetForPlay();
        }
    }

    public void Edit()
    {
        if (!building)
        {
            building = true;
            foreach (EditorSlot slot in slots)
            {
                slot.SetEnabled(true);
            }
            foreach (GridObject tile in objects)
            {
                tile.setEdited(true);
            }

            playUI.SetForEditor();
        }
    }

    public void Disable()
    {
        foreach (EditorSlot slot in slots)
        {
            slot.SetEnabled(false);
        }
    }

    public void Enable()
    {
        foreach (EditorSlot slot in slots)
        {
            slot.SetEnabled(true);
        }
    }

    /// <summary>
    /// A win counts only in test-play, with no word being built, in SPELLING state and every tile
    /// blacked out.
    /// </summary>
    protected override void CheckWin()
    {
        if (building)
            return;

        if (currentWord != "")
            return;
        if (state != State.SPELLING)
            return;

        foreach(GridObject t in objects)
        {
            if (!t.IsBlacked())
                return;
        }

        // The jingle and wave start 0.75 s later, but the seal is shown at once; ShowSeal itself
        // waits 1 s before scaling the seal in.
        DOVirtual.DelayedCall(0.75f, () =>
        {
            MainAudio.instance.PlayJingle();
            foreach (GridObject t in objects)
            {
                t.Wave(true, false);
            }
        });

        editorUI.ShowSeal();
    }

    public void setPlayUI(LevelUI normalUI)
    {
        playUI = normalUI;
    }

    /// <summary>
    /// Code format: width line, height line, then one text row per board row, top row first. Each
    /// cell is "-" when empty, "#" for a tile with no letter, or the letter, followed by one "*"
    /// per hp. With removePad the code is cropped to the box around the placed tiles; otherwise it
    /// always covers the full 10 by 10 board from (0,0).
    /// </summary>
    public string ExtractLevelCode(bool removePad=false)
    {
        string code = "";

        int max_x = -100;
        int min_x = 100;
        int max_y = -100;
        int min_y = 100;

        bool foundTiles = false;
        // Grows a bounding box over the positions of the placed tiles; the ±100 starting values
        // lie outside any board position.
        foreach(EditorSlot s in slots)
        {
            if (s.gridObject!=null)
            {
                foundTiles = true;

                max_x = Mathf.Max(max_x, s.gridObject.GetPos().x);
                min_x = Mathf.Min(min_x, s.gridObject.GetPos().x);
                max_y = Mathf.Max(max_y, s.gridObject.GetPos().y);
                min_y = Mathf.Min(min_y, s.gridObject.GetPos().y);
            }
        }

        // An empty board gives "" rather than a size header.
        if (!foundTiles)
            return "";

        int size_x = max_x - min_x + 1;
        int size_y = max_y - min_y + 1;

        if(!removePad)
        {
            size_x = 10;
            size_y = 10;
            min_x = 0;
            min_y = 0;
        }

        code += size_x + "\n";
        code += size_y + "\n";

        // y counts down so the top row is written first; Import reverses this when reading.
        for(int y=size_y-1; y>=0; y--)
        {
            string yLine = "";
            for(int x=0; x<size_x; x++)
            {
                string slotLetter = GetSlotLetter(min_x + x, min_y + y);
                yLine += slotLetter;
            }

            code += yLine+"\n";
        }

        return code;
    }

    /// <summary>
    /// Finds the slot at (i, j) by linear search. For example, a tile with letter "A" and hp 2
    /// gives "A**", and a letterless tile with hp 0 gives "#".
    /// </summary>
    private string GetSlotLetter(int i, int j)
    {
        foreach(EditorSlot s in slots)
        {
            if (s.pos == new Vector2(i, j))
            {
                if (s.gridObject == null)
                    return "-";


                GridObject gridO = s.gridObject;

                string result = "";
                if (gridO.letter == "")
                {
                    result = result + "#";
                } else
                {
                    result = result + gridO.letter;
                }


                for (int t=0; t<gridO.GetHp(); t++)
                {
                    result = result + "*";
                }


                return result;
            }
        }

        // A position with no slot counts as empty.
        return "-";
    }

    /// <summary>
    /// Reads a code in the ExtractLevelCode format, optionally followed by "$" and three flag
    /// digits, and rebuilds the board from it.
    /// </summary>
    public void Import(string levelData)
    {
        levelTilesData = levelData;

        // The old tiles are destroyed and the slot links dropped before parsing, so the board is
        // already empty if parsing stops early.
        foreach(GridObject t in objects)
        {
            Destroy(t.gameObject);
        }
        objects.Clear();
        foreach (EditorSlot slot in slots)
        {
            slot.gridObject = null;
        }

        string[] lines = levelTilesData.Split('\n');

        Vector2Int levelSize = new Vector2Int();
        levelSize.x = int.Parse(lines[0]);
        levelSize.y = int.Parse(lines[1]);
        // Sizes above 10 stop the import here, which leaves the board empty.
        if (levelSize.x>10 || levelSize.y>10)
        {
            return;
        }

        Vector2Int size = levelSize;
        // Centres the level on the board; for example, a 4 by 6 level starts at ((10-4)/2,
        // (10-6)/2) = (3, 2).
        Vector2Int startPos = new Vector2Int(((10 - size.x) / 2), ((10 - size.y) / 2));

        for(int y=0;y<size.y;y++)
        {
            int extraProtectorLenght = 0;
            for (int x = 0; x<size.x; x++)
            {
                // The first text row is the top of the level, so row y of the board reads text row
                // size.y-y-1.
                Vector2Int inPos = new Vector2Int(x, size.y-y-1);
                Vector2Int spawnTilePos = new Vector2Int(x, y)+startPos;

                // The +2 skips the two size lines. extraProtectorLenght counts the "*" characters
                // already read in this row, because each cell's stars push the next cell further
                // along the string.
                string ch = lines[inPos.y+2][inPos.x+extraProtectorLenght].ToString();

                if (ch=="-")
                {
                    continue;
                }

                bool hardMode = false;
                // "#" spawns a letterless tile, and "=" spawns a letterless tile in hard mode.
                if (ch=="#")
                {
                    ch = "";
                }
                if (ch=="=")
                {
                    hardMode = true;
                    ch = "";
                }
                
                GridObject newT = spawnTile(spawnTilePos, ch, hardMode, false);
                newT.setEdited(true);
                // Every "*" straight after the cell adds one protector, and the stars are skipped
                // in the column index; the length check stops the loop at the end of the row.
                while (lines[inPos.y+2].Length>inPos.x+extraProtectorLenght+1 && lines[inPos.y+2][inPos.x+extraProtectorLenght+1].ToString()=="*")
                {
                    newT.AddProtector(true);
                    extraProtectorLenght += 1;
                }
                newT.UpdateHpStatusEndTurn(false);
            }
        }

        // Once all tiles exist, each slot is pointed at the tile in its cell, or at whatever
        // GetTileInPos gives for an empty cell.
        foreach(EditorSlot slot in slots)
        {
            slot.gridObject = GetTileInPos(slot.pos);
        }

        editorUI.HideSeal();

        //CHECK FLAGS (ARROW/CLOUD/SEAL)
        string[] segments = levelData.Split("$");
        // After "$", the three characters set arrows, clouds and seal in that order; for example,
        // "101" means arrows on, clouds off, seal shown.
        if (segments.Length > 1)
        {
            editorUI.SetState(segments[1][0] == '1', segments[1][1] == '1', segments[1][2] == '1');
        }
        else
        {
            editorUI.SetState(false, false, false);
        }
    }

    public void HideSeal()
    {
        editorUI.HideSeal();
    }

    public void PlayTile()
    {
        editorUI.PlayTile();
    }
    
    public void CloseSelector()
    {
        editorUI.CloseSelector();
    }
}
