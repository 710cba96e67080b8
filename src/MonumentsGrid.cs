/*
 * Runs a puzzle board where the player drags monument pieces into marked slots, then turns the
 * finished monument into ordinary grid tiles. Level text gives the slot layout and the piece list;
 * SetupFromData builds the slots and the dual-grid overlay, then SetupMonumentsPieces spawns the
 * pieces. TakePiece and TryToDrop share pickupPos and keep slot occupancy and pieceLocations in
 * step while recording moves for undo. When CheckMonumentBuilt finds every piece placed,
 * TestIfBuilt swaps the pieces for tiles, and undo, reset and solve-mode toggling reverse that.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class MonumentsGrid : Grid
{
    [TextArea]
    public string monumentsPieces;
    public GameObject monumentPiece_prefab;
    public Transform piecesTransform;
    public Transform slotsParent;
    public MonumentsDualgrid dualgrid;
    private GridSlot[,] slots;

    private List<MonumentPiece> pieces = new List<MonumentPiece>();
    /// <summary>
    /// This list runs parallel to pieces by index, and (-100, -100) marks a piece that is not on
    /// the board, which TestIfBuilt and the drop logic check for.
    /// </summary>
    private List<Vector2Int> pieceLocations = new List<Vector2Int>();
    private List<GridSlot> slotList = new List<GridSlot>();

    public GamepadHotspotGroup piecesHotspotGroup;
    bool built = false;


    public CommandManager monumentsGridCommandManager;

    /// <summary>
    /// TakePiece sets this before a drop, and TryToDrop reads it as the start of the recorded move.
    /// </summary>
    private Vector2Int pickupPos;

    public bool specialWorldMonumentsGrid;
    public WorldGrid associatedGrid;

    public SpriteRenderer monumentSwapIndicator;

    /// <summary>
    /// Kept so that undo and reset can kill the delayed tile spawn before it runs.
    /// </summary>
    private Tween buildTween;

    private List<GridObject> fakeTiles = new List<GridObject>();

    public override void Setup(int levelId = -1, int worldId = -1, bool pixel = false)
    {
        this.levelId = levelId;
        this.worldId = worldId;

        print("LOAD FROM FILE: " + worldId + "/" + levelId);

        if (worldId != -1 && levelId != -1)
        {
            LevelDatabaseFromFile.LevelData d = LevelDatabase.instance.getLevelData(worldId, levelId);

            print("LEVEL DATA: " + d?.level);

            if (d != null)
            {
                // The level string holds the tile layout before '&' and the piece list after it;
                // doubled newlines are collapsed so each part splits into one entry per line.
                string[] all = d.level.Split('&');
                levelTilesData = all[0].Replace("\n\n", "\n");
                monumentsPieces = all[1].Replace("\n\n", "\n");

                levelData = d;
                textLocId = levelData.text;
            }
        }

        SetupFromData();
    }

    public override void SetupFromData(bool pixel = false, bool spawnPieces = true)
    {
        string[] lines = levelTilesData.Split('\n');

        size.x = int.Parse(lines[0]);
        size.y = int.Parse(lines[1]);

        slots = new GridSlot[size.x, size.y];

        for (int j = 0; j < size.x; j++)
        {
            for (int i = 0; i < size.y; i++)
            {
                string letter = lines[size.y - 1 - i + 2][j].ToString();

                GridSlot tile = Instantiate(gridTile_prefab).GetComponent<GridSlot>();
                tile.transform.parent = slotsParent;
                // Both '#' and 'X' mark a monument slot, and 'X' also sets the last flag.
                tile.Setup(this, new Vector2Int(j, i), letter == "#" || letter == "X", letter == "X");
                slots[j, i] = tile;

                slotList.Add(tile);
            }
        }

        UpdateTextDisplay();
        transform.localPosition = new Vector2(0, 0); 

        if(textLocId != "")
        {
            tmp.text = Localization.instance.get(textLocId);
        }

        // Centres the overlay on the board with 0.89 spacing: a 3 by 3 board gives (-0.89, 0.89)
        // plus (0.08, -0.08), which is (-0.81, 0.81).
        dualgrid.transform.localPosition = new Vector2(-(size.x - 1) * 0.89f / 2, (size.y - 1) * 0.89f / 2) + new Vector2(0.08f,-0.08f);
        SetupMonumentsDualgrid();

        if (spawnPieces == true)
        {
            SetupMonumentsPieces();
        }
    }

    private void SetupMonumentsDualgrid()
    {
        dualgrid.Setup(this);
    }

    public bool HasMonumentSlotInPos(Vector2 pos)
    {
        // The (int) casts truncate toward zero, so positive half positions such as (0.5, 2.5) map
        // to the lower-left cell (0, 2), and -0.5 maps to 0. The linear scan returns false for
        // positions outside the board.
        Vector2 intPos = new Vector2((int)pos.x, (int)pos.y);

        foreach (GridSlot s in slotList)
        {
            if (s.pos == intPos)
            {
                return s.monumentSlot;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same truncation as HasMonumentSlotInPos, and a null result means the position is
    /// off the board.
    /// </summary>
    public GridSlot GetSlot(Vector2 pos)
    {
        Vector2 intPos = new Vector2((int)pos.x, (int)pos.y);

        foreach (GridSlot s in slotList)
        {
            if (s.pos == intPos)
            {
                return s;
            }
        }

        return null;
    }

    public void SetupMonumentsPieces()
    {
        // Runs only when no pieces exist, so Clear must empty the list before the pieces can be
        // rebuilt.
        if (pieces.Count > 0)
        {
            return;
        }

        print("SETUP PIECES");

        var pieceSeparator = new[] { "---\n" };
        var positionSeparator = new[] { "%\n" };
        string[] pieceStrings = monumentsPieces.Split(pieceSeparator, System.StringSplitOptions.None);
        piecesTransform.localPosition = new Vector2(-5, 3) * cellSize;

        List<GamepadHotspot> hotspots = new List<GamepadHotspot>();

        for (int i = 0; i < pieceStrings.Length; i++)
        {
            // Pieces are split on "---" lines, and an optional "%" line gives an "x/y" start in
            // cells: "1.5/2" places the piece at (1.5, -2) times cellSize. Without that line,
            // pieces stack downward two cells apart.
            string[] pieceStringAndPos = pieceStrings[i].Split(positionSeparator, System.StringSplitOptions.None);
            GameObject piece = Instantiate(monumentPiece_prefab);
            piece.transform.SetParent(piecesTransform);
            piece.transform.localScale = Vector2.one;
            piece.transform.localPosition = Vector2.zero + Vector2.down * 2 * i * cellSize.y;

            print("PLACE TILE AT " + piece.transform.localPosition);

            if (pieceStringAndPos.Length > 1)
            {
                string[] pos = pieceStringAndPos[1].Split(new[] { "/" }, System.StringSplitOptions.None);
                float posX = float.Parse(pos[0], System.Globalization.CultureInfo.InvariantCulture);
                float posY = float.Parse(pos[1], System.Globalization.CultureInfo.InvariantCulture);

                Vector2 finalPos = new Vector2(posX, -posY) * cellSize;
                piece.transform.localPosition = finalPos;
            }

            print("PLACE TILE AT 2 " + piece.transform.localPosition);

            piece.GetComponent<MonumentPiece>().Setup(this, pieceStringAndPos[0]);
            pieces.Add(piece.GetComponent<MonumentPiece>());
            hotspots.Add(piece.GetComponent<MonumentPiece>());

            // Every piece starts off the board.
            pieceLocations.Add(new Vector2Int(-100, -100));
        }

        piecesHotspotGroup.ForceHotspotList(hotspots);
        foreach (MonumentPiece p in pieces)
        {
            p.Spawn();
        }

        inSolveMode = false;
    }

    public void TakePiece(MonumentPiece piece)
    {
        // Frees the cells the piece held, if any, before it is carried. Either way pickupPos
        // records where it was dropped, so the next TryToDrop can log the move.
        Vector2Int prevPos = pieceLocations[pieces.IndexOf(piece)];
        if (prevPos.x != -100)
        {
            for (int t = 0; t < piece.tiles.Count; t++)
            {
                Vector2Int pos = Vector2Int.RoundToInt(prevPos + piece.tiles[t].pos);
                GridSlot slot = GetSlot(pos);
                slot.monumentFull = false;
            }

            print("MONUMENT MOVE SET PICK POS: " + piece.GetDroppedPos());

            pickupPos = piece.GetDroppedPos();

            pieceLocations[pieces.IndexOf(piece)] = new Vector2Int(-100, -100);
        }
        else
        {
            print("MONUMENT MOVE SET PICK POS 2: " + piece.GetDroppedPos());
            pickupPos = piece.GetDroppedPos();
        }
    }

    public bool TryToDrop(MonumentPiece piece, Vector2Int dropPos, bool triggerCommand = true)
    {
        // Every cell is validated before any is marked, so a failed drop leaves occupancy
        // untouched. A cell fails if it is off the board, not a monument slot, already full or a
        // fake slot; offsets (0, 0) and (1, 0) dropped at (2, 1) need cells (2, 1) and (3, 1).
        for (int t = 0; t < piece.tiles.Count; t++)
        {
            Vector2Int pos = Vector2Int.RoundToInt(dropPos + piece.tiles[t].pos);
            GridSlot slot = GetSlot(pos);
            if (slot == null)
            {
                if (triggerCommand == true)
                {
                    // When pickupPos is not the off-board marker, a failed drop is logged as a
                    // move to that marker.
                    if(pickupPos != Vector2Int.one * -100)
                    {
                        monumentsGridCommandManager.AddCommand(new MonumentMoveCommand(this, piece, pickupPos, Vector2Int.one * -100));
                    }
                }
                return false;
            }

            if (slot.monumentSlot == false || slot.monumentFull == true || slot.fakeSlot == true)
            {
                if (triggerCommand == true)
                {
                    if (pickupPos != Vector2Int.one * -100)
                    {
                        monumentsGridCommandManager.AddCommand(new MonumentMoveCommand(this, piece, pickupPos, Vector2Int.one * -100));
                    }
                }
                return false;
            }
        }

        for (int t = 0; t < piece.tiles.Count; t++)
        {
            Vector2Int pos = Vector2Int.RoundToInt(dropPos + piece.tiles[t].pos);
            GridSlot slot = GetSlot(pos);
            slot.monumentFull = true;
        }

        pieceLocations[pieces.IndexOf(piece)] = dropPos;

        if (triggerCommand == true)
        {
            // Dropping back on the pickup cell records no command.
            if(pickupPos != dropPos)
            {
                monumentsGridCommandManager.AddCommand(new MonumentMoveCommand(this, piece, pickupPos, dropPos));
            }
        }

        return true;
    }

    public void CheckMonumentBuilt()
    {
        print("check built");
        // Once built, later checks do nothing until undo or reset clears built.
        if (!built)
        {
            TestIfBuilt();
        }
    }

    private void TestIfBuilt()
    {
        built = false;
        // Any piece still at the off-board marker leaves built false.
        foreach (Vector2Int p in pieceLocations)
        {
            if (p.x == -100)
            {
                return;
            }
        }

        built = true;

        MainAudio.instance.PlayMonumentBuilt();
        AchievementManager.instance.UnlockAchievementByName("MONUMENTS");
        foreach (MonumentPiece p in pieces)
        {
            p.Build();
        }

        // After 0.2 s each placed piece is hidden, and each of its tiles becomes a GridObject at
        // the same cell. The new object keeps the tile's letter ('#' shown blank), hp and sprite,
        // and is registered in both the slot and objects.
        buildTween = DOVirtual.DelayedCall(0.2f, () =>
        {
            foreach (MonumentPiece p in pieces)
            {
                p.Hide();
                Vector2Int pos = pieceLocations[pieces.IndexOf(p)];
                if (pos.x != -100)
                {
                    for (int t = 0; t < p.tiles.Count; t++)
                    {
                        Vector2Int realPos = Vector2Int.RoundToInt(pos + p.tiles[t].pos);
                        GridSlot slot = GetSlot(realPos);
                        string letterToPlace = p.tiles[t].letter;
                        if(letterToPlace == "#")
                        {
                            letterToPlace = "";
                        }

                        GameObject tile = Instantiate(tilePrefab);
                        GridObject to = tile.GetComponent<GridObject>();
                        tile.transform.parent = tilesParent;
                        tile.transform.localScale = Vector3.one;
                        to.Setup(this, realPos, letterToPlace);

                        to.SetHp(p.tiles[t].GetHpValue());
                        to.protection.PlayHpEffect(false);

                        to.OverrideRandomSprite(p.tiles[t].GetChosenSprite());

                        GetSlot(realPos).Add(to);
                        objects.Add(to);
                    }
                }
            }
            spawned = true;
        });

        GamepadCursorManager.instance.SetGrid(this);
    }

    protected override bool PreLevelUndo()
    {
        // Monument steps are undone only when the base grid had nothing to undo. A finished
        // monument is taken apart first: pieces come back, spawned tiles are destroyed and a
        // pending spawn is killed. The method returns false on every path.
        if (base.PreLevelUndo() == false)
        {
            if(GamepadCursorManager.instance.BlockUndo())
            {
                return false;
            }

            if (built == true)
            {
                foreach (MonumentPiece p in pieces)
                {
                    p.Unhide();
                    p.Unbuild();
                }

                foreach (GridObject o in objects)
                {
                    Destroy(o.gameObject);
                }
                objects.Clear();

                built = false;
                spawned = false;

                // buildTween stays null until the first build, and DOTween's IsActive reports
                // false for a null tween.
                if (buildTween.IsActive())
                {
                    buildTween.Kill();
                }
            }

            print("MONUMENT UNDO COMMAND");
            monumentsGridCommandManager.UndoCommand(false);
        }
        return false;
    }

    public override void EndAnimation(bool forward = true)
    {
        base.EndAnimation(forward);

        // Slides the overlay half a unit down as it fades out, while the pieces launch away.
        dualgrid.transform.DOLocalMove((Vector2)dualgrid.transform.localPosition + Vector2.down * 0.5f, 0.5f);
        dualgrid.FadeOut();

        foreach (MonumentPiece p in pieces)
        {
            p.Launch(forward);
        }
    }

    public override void StartAnimation(float customDelay = 0f, bool flip = false)
    {
        base.StartAnimation();

        dualgrid.FadeOutInstant();
        // After 0.5 s the hidden overlay drops half a unit and tweens back up, so it rises into
        // its original place as it fades in.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            dualgrid.transform.localPosition = (Vector2)dualgrid.transform.localPosition + Vector2.down * 0.5f;
            dualgrid.transform.DOLocalMove((Vector2)dualgrid.transform.localPosition - Vector2.down * 0.5f, 0.5f);
            dualgrid.FadeIn();
        });
    }

    public void InstantSpawnGrid()
    {
        dualgrid.FadeInInstant();
    }

    private class PlacePieceCommand
    {
        public MonumentPiece piece;
        public Vector2 pos;
    }

    public GamepadHotspotGroup GetPiecesHotspotGroup()
    {
        return piecesHotspotGroup;
    }

    public bool IsBuilt()
    {
        return built;
    }

    public void TryDropGrabbed(bool tryLand = true)
    {
        foreach (MonumentPiece p in pieces)
        {
            p.Ungrab(tryLand);
        }
    }

    protected override void CheckWin()
    {
        // The special variant wins once every spawned object is blacked. It then invokes the
        // callback and calls SimulateWin on associatedGrid, and the jingle and wave follow 0.75 s
        // later.
        if (specialWorldMonumentsGrid == true)
        {
            foreach (GridObject o in objects)
            {
                if (o.IsBlacked() == false)
                {
                    return;
                }
            }

            onCompleteCallback?.Invoke();

            completed = true;
            DOVirtual.DelayedCall(0.75f, () =>
            {
                MainAudio.instance.PlayJingle();
                foreach (GridObject o in objects)
                {
                    o.Wave();
                }

            });

            associatedGrid.SimulateWin();
        }
        else
        {
            base.CheckWin();
        }
    }

    public void FakeComplete()
    {
        print("FAKE COMPLETE");
        // Fills every real, non-fake monument slot with a blank tile that stays blacked, and keeps
        // each one in fakeTiles so Clear can remove it.
        foreach (GridSlot s in slotList)
        {
            if(s.monumentSlot == true && s.fakeSlot == false)
            {
                GameObject tile = Instantiate(tilePrefab);
                GridObject to = tile.GetComponent<GridObject>();
                tile.transform.parent = tilesParent;
                to.Setup(this, s.pos, "");
                to.setAlwaysBlacked(true);
                to.protection.PlayHpEffect(false);
                s.Add(to);
                print("FAKE TILE ADD");

                fakeTiles.Add(to);
            }
        }

        completed = true;
    }

    public void Clear()
    {
        print("FAKE TILES DESTROY "+fakeTiles.Count);
        foreach (GridObject g in fakeTiles)
        {
            Destroy(g.gameObject);
        }
        fakeTiles.Clear();


        foreach (GridObject g in objects)
        {
            Destroy(g.gameObject);
        }
        objects.Clear();


        foreach (MonumentPiece p in pieces)
        {
            Destroy(p.gameObject);
        }
        pieces.Clear();

        // Only real monument slots are emptied and unmarked; pieceLocations is cleared along with
        // the pieces, so the next SetupMonumentsPieces starts fresh.
        foreach (GridSlot s in slotList)
        {
            if (s.monumentSlot == true && s.fakeSlot == false)
            {
                s.gridObjects.Clear();
                s.monumentFull = false;
            }
        }
        pieceLocations.Clear();
    }

    public void ResetMonuments()
    {
        if (buildTween.IsActive())
        {
            buildTween.Kill();
        }

        // Returns every piece and clears both undo histories, then leaves the board in solve mode.
        foreach (MonumentPiece p in pieces)
        {
            p.Return();
            p.Unhide();
            p.InstantUnbuild();
        }

        monumentsGridCommandManager.Reset();
        built = false;

        commandManager.Reset();

        foreach (GridObject o in objects)
        {
            Destroy(o.gameObject);
        }
        objects.Clear();

        inSolveMode = true;
    }

    private bool inSolveMode;

    public void ToggleSolveMode()
    {

        print("TOGGLE SOLVE MODE");
        print("CURRENT STATUS: " + inSolveMode);

        if(completed)
        {
            return;
        }

        // Leaving solve mode hands the cursor to the associated grid and resets both boards;
        // inSolveMode is set to false after ResetMonuments because that call sets it to true.
        // Entering solve mode points the cursor and hotspots at the pieces.
        if (inSolveMode == true)
        {
            GamepadCursorManager.instance.SetGrid(associatedGrid, false);
            ResetLevel(false, true, false);
            ResetMonuments();
            inSolveMode = false;
        }
        else
        {
            GamepadCursorManager.instance.SetGrid(this, false);
            GamepadCursorManager.instance.SetHotspotGroup(piecesHotspotGroup);
            inSolveMode = true;
        }

        print("CURRENT STATUS: " + inSolveMode);
    }

    public override bool ResetLevel(bool withKey = false, bool isWorldGrid = false, bool resetMonuments = true)
    {
        print("RESET LEVEL MONUMENTS");
        if (completed == true && isWorldGrid == false)
        {
            return false;
        }

        if(withKey && selectorSys.isKeySelectorOpen())
        {
            return false;
        }

        bool madeMonumentMoves = false;
        // commandManager.index is read before base.ResetLevel runs.
        if(commandManager.index > 0)
        {
            madeMonumentMoves = true;
        }
        
        bool worked = base.ResetLevel(withKey, isWorldGrid, true);

        if (resetMonuments == true)
        {
            print("TRY RESET MONUMENTS: " + worked + "/" + madeMonumentMoves);
            // Monuments are reset when the base reset failed or no moves had been made; when a
            // reset worked and moves existed, monument state is left as it is.
            if (worked == false || madeMonumentMoves == false)
            {
                PreLevelUndo();
                ResetMonuments();
                completed = false;
                built = false;
            }
        }

        return worked;
    }
}
