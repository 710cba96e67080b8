/*
 * Builds and runs a wrapping word grid: real tiles come from the level text, and each empty cell
 * in a camera-sized margin around them shows a pooled echo tile that refers to the real tile at
 * its coordinates taken modulo 4. Setup gathers the pool and restarts CoroutineSetup, which builds
 * tiles over several frames and then starts the spawn animation. Selection goes through the
 * overridden adjacency checks: SetEchoClick or ForceEchoDirection records a direction,
 * AreTilesAdjacent walks the wrapped grid along it, and ConfirmClickTile turns the cursor to
 * match. A screen resize tears the tiles down and runs Setup again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EchoGrid : Grid
{
    public Transform echoTileParent;
    private Vector2 paddingSize;
    public Transform echoDebug;
    public Sprite echoDebugCursorSpriteFull;
    public Sprite echoDebugCursorSpriteDirection;
    public Sprite echoDebugCursorSpriteTurn;
    public SpriteRenderer cover;
    private List<GridObject> echoTilesPool = new List<GridObject>();
    /// <summary>
    /// Echo tiles active in the current layout, taken from the pool in order.
    /// </summary>
    private List<GridObject> echoTiles = new List<GridObject>();
    private Vector2Int previousMouseDownEchoPos = Vector2Int.zero;
    private Vector2Int echoCursorPos = Vector2Int.zero;
    private Vector2Int lastDirection = Vector2Int.zero;
    private Vector2Int echoDirection = Vector2Int.zero;
    private Vector2Int echoSize = new Vector2Int(2, 2);
    private Tween spawnTween;
    private Coroutine setupCoroutine;

    public override void Setup(int levelId = -1, int worldId = -1, bool pixel = false)
    {
        // Every child of echoTileParent goes into the pool. Setup runs again on screen resize, so
        // the pool is emptied first and holds each child once.
        echoTilesPool.Clear();
        for (int i = 0; i < echoTileParent.childCount; i++)
        {
            GridObject echo = echoTileParent.GetChild(i).GetComponent<GridObject>();
            echoTilesPool.Add(echo);
            echo.gameObject.SetActive(false);
        }
        // A setup still building echoes from an earlier resize is stopped, so it cannot fill the
        // new echo list or start its own spawn.
        if (setupCoroutine != null)
            StopCoroutine(setupCoroutine);
        setupCoroutine = StartCoroutine(CoroutineSetup());
        levelData = new LevelDatabaseFromFile.LevelData();
        levelData.hints = "TLAK\nABA\nBE\nLOLO\nLOK";
        spawnTween.Kill();
        spawned = false;
    }

    IEnumerator CoroutineSetup()
    {
        // The first two lines give width and height; each later line is one row, and the last line
        // becomes y 0, so rows are read bottom-up.
        string[] layers = levelTilesData.Split('\n');
        size.x = int.Parse(layers[0]);
        size.y = int.Parse(layers[1]);
        //Camera
        float cameraOrthographicSize = Camera.main.orthographicSize;
        float cameraWidth = Camera.main.orthographicSize * Camera.main.aspect;
        // The margin comes from the camera: an orthographic size of 5 at aspect 16/9 gives a width
        // of 8.89, so echoSize is (9, 5), and on mobile (6, 4).
        echoSize = new Vector2Int(Mathf.RoundToInt(cameraWidth * 1.05f), Mathf.RoundToInt(cameraOrthographicSize));
        if (PersistenceSystem.MOBILE)
        {
            echoSize = new Vector2Int(Mathf.RoundToInt(echoSize.x * 0.7f), Mathf.RoundToInt(echoSize.y * 0.8f));
            levelBody.localScale = Vector2.one * 1.25f;
            echoTileParent.localScale = Vector2.one * 1.25f;
        }
        print("ECHO SIZE: " + echoSize);
        Vector2Int _size = size;
        paddingSize = (Vector2)((echoSize - _size) / 2);
        int index = 0;
        for (int y = 0; y < _size.y; y++)
        {
            int offsetX = 0;
            for (int x = 0; x < _size.x; x++)
            {
                Vector2Int pos = new Vector2Int(x, y);
                Vector2Int reversePos = new Vector2Int(x, _size.y-y-1);
                // offsetX counts the '*' markers already read in this row, so later columns skip
                // past them.
                int xReversePos = (reversePos.x % _size.x) + offsetX;
                int yReversePos = (reversePos.y % _size.y) + 2;
                string letter = layers[yReversePos][xReversePos].ToString();                
                // '-' leaves the cell empty, '#' makes a blank tile and '=' a blank locked tile;
                // any other character is the tile's letter.
                if (letter != "-")
                {
                    bool locked = false;
                    if (letter == "#")
                        letter = "";
                    if (letter == "=")
                    {
                        letter = "";
                        locked = true;
                    }
                    GridObject tile = Instantiate(tilePrefab, tilesParent).GetComponent<GridObject>();
                    tile.Setup(this, pos, letter, locked);
                    tile.ScaleZero();
                    objects.Add(tile);
                    // Each '*' directly after the tile's character adds one protector.
                    while(layers[yReversePos].Length > reversePos.x + offsetX + 1 && layers[yReversePos][reversePos.x + offsetX + 1].ToString() == "*")
                    {
                        tile.AddProtector(true);
                        offsetX++;
                    }
                    tile.UpdateHpStatusEndTurn(false);
                }
            }
        }
        int poolIndex = 0;
        echoTiles.Clear();
        // Scans every cell from -echoSize to size + echoSize on both axes; the pool must hold at
        // least one child per empty cell in that range.
        for (int y = -echoSize.y; y < size.y + echoSize.y; y++)
        {
            for (int x = -echoSize.x; x < size.x + echoSize.x; x++)
            {
                if (GetTileInPos(new Vector2Int(x, y)) == null)
                {
                    Vector2Int echoPos = new Vector2Int(x, y);
                    // Adding 444 keeps the operand non-negative down to -444, since C# % keeps the
                    // sign; x = -1 gives 443 % 4 = 3.
                    Vector2Int echoRef = new Vector2Int((x + 444) % 4, (y + 444) % 4);
                    print("POOL INDEX: " + poolIndex);
                    GameObject echo = echoTilesPool[poolIndex].gameObject;
                    echo.SetActive(true);
                    poolIndex++;
                    echoTiles.Add(echo.GetComponent<GridObjectEcho>());
                    echo.GetComponent<GridObjectEcho>().ScaleZero();
                    GridObject refTile = GetTileInPos(echoRef);
                    echo.GetComponent<GridObjectEcho>().SetupRef(refTile, echoPos, this);
                    echo.GetComponent<GridObjectEcho>().UpdateHpStatusEndTurn(false);
                }
                // Yields a frame after every 20 scanned cells, spreading a large margin over
                // several frames.
                index++;
                if (index >= 20)
                {
                    yield return null;
                    index = 0;
                }
            }
        }
        // Pool entries past the used ones stay hidden.
        for(int i = poolIndex; i < echoTilesPool.Count; i++)
        {
            echoTilesPool[i].gameObject.SetActive(false);
        }
        StartAnimationAfterCoroutine();

        yield return null;
    }

    public override bool IsPosInBoundsGamepad(Vector2Int pos)
    {
        // Every position counts as in bounds for gamepad movement on this grid.
        return true;
    }
    
    public GridObject GetTileInPosEcho(Vector2Int pos)
    {
        print("ECHO GET TILE IN POS " + pos);
        // Wraps each coordinate by one step of 4, so only -4 to 7 land in 0 to 3; returns the
        // first real tile there, or null.
        if (pos.x > 3)
            pos.x -= 4;
        if (pos.y > 3)
            pos.y -= 4;
        if (pos.x < 0)
            pos.x += 4;
        if (pos.y < 0)
            pos.y += 4;
        List<GridObject> getTiles = new List<GridObject>();
        foreach (GridObject tile in objects)
        {
            if (tile.GetPos() == pos)
                getTiles.Add(tile);
        }
        if (getTiles.Count > 0)
            return getTiles[0];
        return null;
    }

    /// <summary>
    /// Left empty because tiles exist only once CoroutineSetup finishes, which calls
    /// StartAnimationAfterCoroutine instead.
    /// </summary>
    public override void StartAnimation(float customDelay = 0, bool flip = false)
    {
    }

    void StartAnimationAfterCoroutine()
    {

        DOVirtual.DelayedCall(0.5f, ()=>MainAudio.instance.PlayWoodclick());
        float maxDelay = 0;
        foreach (GridObject obj in objects)
        {
            // Delay grows with distance from the grid centre; on a 4x4 grid a tile at (0, 0) is
            // 2.12 from (1.5, 1.5) and spawns after about 0.92 seconds.
            float delay = Vector2.Distance(obj.GetPos(), new Vector2(size.x, size.y) / 2 + new Vector2(-0.5f, -0.5f)) / 5f + 0.5f;
            maxDelay = Mathf.Max(maxDelay, delay);
            obj.Spawn(delay);
        }
        foreach (GridObject obj in echoTiles)
        {
            // Echo tiles use the same centre, so farther margin cells spawn later.
            float delay = Vector2.Distance(obj.GetPos(), new Vector2(size.x, size.y) / 2 + new Vector2(-0.5f, -0.5f)) / 5f + 0.5f;
            maxDelay = Mathf.Max(maxDelay, delay);
            obj.Spawn(delay);
        }
        DOVirtual.DelayedCall((size.x*size.y) / 2f / 20f - 0.75f, () => MainAudio.instance.PlaySettle());
        // spawned is set after a fixed 1.5 seconds, not after the longest spawn delay.
        spawnTween = DOVirtual.DelayedCall(1.5f, () => {
            spawned = true;
        });
    }

    public override void ClickObject(GridObject obj, bool isDrag = false, bool isSweep = false)
    {
        base.ClickObject(obj, isDrag, isSweep);
    }
    protected override bool AreTilesAdjacent(GridObject tile1, GridObject tile2, bool isTlak = false, bool canTurnEcho = true)
    {
        Vector2Int pos1 = tile1.GetPos();
        Vector2Int pos2 = tile2.GetPos();
        Vector2 direction = pos2 - pos1;
        print("ECHO DEBUG POS1: " + pos1);
        print("ECHO DEBUG POS2: " + pos2);
        bool turned = false;
        // Once more than one tile is picked, a pick neither along lastDirection nor against it is
        // a turn; tlak picks never count as turns, and canTurnEcho false rejects turns.
        if (clickedTiles.Count > 1 && !isTlak && direction.normalized != lastDirection && direction.normalized != -lastDirection) {
            if (!canTurnEcho)
                return false;
            turned = true;
        }
        // A zero difference falls back to the last echo click direction; with none recorded the
        // tiles are not adjacent.
        if(direction == Vector2.zero)
        {
            direction = echoDirection;
            if (direction == Vector2.zero)
                return false;
        }
        print("ECHO DEBUG DIR: " + direction);
        print("ECHO DEBUG DIRECTION: " + lastDirection);
        // Flipping makes an in-line pick search along lastDirection: lastDirection (1, 0) with a
        // difference of (-2, 0) searches along (1, 0).
        if (clickedTiles.Count > 1 && direction.normalized != lastDirection)
            direction = -direction;
        if (clickedTiles.Count > 1 && !turned && !isTlak)
        {
            return LookForAdjacencyInDir(tile1, tile2, Vector2Int.RoundToInt(direction.normalized));
        }
        // With one tile picked, after a turn or for tlak, both directions are tried, since on the
        // wrapping grid tile2 can lie either way round.
        return LookForAdjacencyInDir(tile1, tile2, Vector2Int.RoundToInt(direction.normalized)) || LookForAdjacencyInDir(tile1, tile2, Vector2Int.RoundToInt(-direction.normalized));
    }

    private bool LookForAdjacencyInDir(GridObject tile1, GridObject tile2, Vector2Int dir)
    {
        // Steps from pos1 along dir, wrapping into 0 to 3, for at most 10 steps; empty cells pass,
        // and a tile that cannot be crossed ends with false. pos1 (3, 0), dir (1, 0) and pos2 (1,
        // 0) start at (0, 0) and reach pos2 after one step.
        Vector2Int pos1 = tile1.GetPos();
        Vector2Int pos2 = tile2.GetPos();
        Vector2Int echo = pos1 + dir;
        print("ECHO DEBUG START: " + echo);
        // C# % keeps the sign, so a step below zero yields -1 and is moved to 3; this relies on
        // dir components being -1, 0 or 1.
        echo.x = echo.x % 4;
        echo.y = echo.y % 4;
        if (echo.x == -1)
            echo.x += 4;
        if (echo.y == -1)
            echo.y += 4;
        bool found = false;
        for(int i = 0; echo != pos2 && !found && i < 10; i++)
        {
            print("ECHO DEBUG POINTER: " + echo);
            GridObject nextObj = GetTileInPos(echo);
            if (nextObj != null) {
                if(nextObj == tile1)
                    found = true;
                if (!nextObj.CanBeCrossed()) {
                    print("BLOCKED");
                    return false;
                }
            }
            echo += dir;
            echo.x = echo.x % 4;
            echo.y = echo.y % 4;
            if (echo.x == -1)
                echo.x += 4;
            if (echo.y == -1)
                echo.y += 4;
        }
        // Running out of steps or coming back round to tile1 means tile2 is not on this line.
        if (echo != pos2 || found)
            return false;
        // Only a successful search records the direction, so a blocked or failed attempt leaves the
        // previous line direction in place.
        lastDirection = dir;
        return true;
    }
    
    public void SetEchoClick(Vector2Int pos)
    {
        // Difference from the previous mouse-down echo position, clamped per axis to -1..1: (2, 1)
        // then (5, 1) gives (3, 0), stored as (1, 0).
        echoDirection = Vector2Int.RoundToInt(pos - previousMouseDownEchoPos);
        if (echoDirection.x > 1)
            echoDirection.x = 1;
        if (echoDirection.y > 1)
            echoDirection.y = 1;
        if (echoDirection.x < -1)
            echoDirection.x = -1;
        if (echoDirection.y < -1)
            echoDirection.y = -1;
        previousMouseDownEchoPos = pos;
        print("SET ECHO CLICK: " + pos);
        print("SET ECHO DIRECTION: " + echoDirection);
    }
    
    public void ForceEchoDirection(Vector2Int pos, Vector2Int dir)
    {
        // Stores pos - dir as the previous click, which ConfirmClickTile then uses as the cursor
        // position.
        echoDirection = dir;
        previousMouseDownEchoPos = pos - dir;
    }

    protected override bool IsLastClickedTile(GridObject obj)
    {
        // These three overrides return false, turning off the last-tile, double-back and same-tile
        // checks for this grid.
        return false;
    }

    protected override bool CheckDoubleBack(GridObject obj)
    {
        return false;
    }

    protected override bool CheckSameTile(GridObject obj)
    {
        return false;
    }
    
    protected override void DoLolo(GridObject obj)
    {
        print("LOLO");
        // Moves back along the diagonal until a coordinate goes negative, then walks forward until
        // one reaches twice the size, wrapping into the grid; on a 4x4 grid a tile at (2, 1) walks
        // from (0, -1) and stops before (8, 7).
        Vector2Int pos = obj.pos;
        List<GridObject> tiles = new List<GridObject>();
        while(pos.x >= 0 && pos.y >= 0)
        {
            pos -= Vector2Int.one;
        }
        while (pos.x < size.x*2 && pos.y < size.y*2)
        {
            Vector2Int reposition = new Vector2Int(pos.x % size.x, pos.y % size.y);
            List<GridObject> tilesInPos = GetTilesInPos(reposition);
            if (tilesInPos.Count > 0)
            {
                GridObject t = tilesInPos[0];
                // Only tiles that cannot be crossed are kept, each once though the walk can pass
                // it twice.
                if (t != null && !t.CanBeCrossed() && !tiles.Contains(tilesInPos[0]))
                    tiles.Add(tilesInPos[0]);
            }
            pos += Vector2Int.one;
        }
        display.ShootLokite(tilesToBlackout, tiles);
        foreach (GridObject t in tiles)
            t.SetClicked(false);
        print("LOLO COMMAND");
        print(clickedTilesSaved.Count);
        MultipleBlackoutCommand command = new MultipleBlackoutCommand(this, tilesToBlackout, tiles, currentWord, display.GetQuestionWord(), clickedTilesSaved);
        commandManager.AddCommand(command);
        command.Do();
        BackToSpelling();
    }

    protected override bool TrySweepDrag()
    {
        // Sweep selection is off on this grid.
        return false;
    }
    protected override bool TrySweepToObj(GridObject obj)
    {
        return false;
    }
    protected override void ConfirmClickTile(GridObject obj) {
        // The cursor marker goes to the last mouse-down echo position, which can lie outside the
        // real grid.
        echoCursorPos = previousMouseDownEchoPos;
        echoDebug.position = GetPositionFromPos(echoCursorPos);
        base.ConfirmClickTile(obj);
        // With a line started it points along lastDirection, using the turn sprite when the word
        // ends in 'X' or '?'.
        if (lastDirection != Vector2.zero && clickedTiles.Count > 1) {
            echoDebug.up = new Vector3(lastDirection.x, lastDirection.y);
            echoDebug.GetComponent<SpriteRenderer>().sprite = echoDebugCursorSpriteDirection;
            if (currentWord[currentWord.Length-1] == 'X' || currentWord[currentWord.Length-1] == '?') {
                echoDebug.GetComponent<SpriteRenderer>().sprite = echoDebugCursorSpriteTurn;
            }
        }
        else {
            echoDebug.up = Vector3.up;
            echoDebug.GetComponent<SpriteRenderer>().sprite = echoDebugCursorSpriteFull;
        }
            
    }

    protected override void CheckWin()
    {
        // Checks only between words in SPELLING state; the win needs every real tile blacked, echo
        // tiles are not checked.
        if (currentWord != "")
            return;
        if (state != State.SPELLING)
            return;
        print("CHECK WIN");
        foreach (GridObject obj in objects)
        {
            if(!obj.IsBlacked())
                return;
        }
        onCompleteCallback?.Invoke();
        completed = true;
        DOVirtual.DelayedCall(0.75f, () => {
            MainAudio.instance.PlayJingle();
            MainAudio.instance.SwapMusicTrack(-1);
            foreach (GridObject obj in objects) {
                obj.Wave();
                // Letters eject in a wave from (1.5, 1.5); a tile at (0, 0) waits about 3.42
                // seconds.
                float delay = 3 + Vector2.Distance(obj.GetPos(), new Vector2(1.5f, 1.5f)) * 0.2f;
                obj.EjectLetter(delay);
            }
            foreach (GridObject echo in echoTiles) {
                float delay = 3 + Vector2.Distance(echo.GetPos(), new Vector2(1.5f, 1.5f)) * 0.2f;
                echo.EjectLetter(delay);
            }
            DOVirtual.DelayedCall(1f, () => {
                // The cover starts fading 1.75 seconds after the win and takes 2 seconds.
                cover.DOFade(1, 2);
            });
        });
        
        // Saved at once, without waiting for the delayed effects.
        PersistenceSystem.instance.setFinalLevelCompleted();
    }

    public void ConnectPool(Transform echoTilePool)
    {
        // Setup pools this transform's children, so the change applies from the next Setup.
        echoTileParent = echoTilePool;
    }
    public void ClearTiles()
    {
        foreach (GridObject echoTile in echoTiles)
        {
            echoTile.StopSpawn();
        }
    }

    protected override void FitToScreen()
    {
        if(levelUI != null)
            levelUI.FitToScreen();
    }
    protected override void OnScreenSizeChanged()
    {
        // After a win only the UI is refitted, leaving the ending effects running.
        FitToScreen();
        if (completed)
            return;
        ResetLevel(false, false, true);
        ClearTiles();
        foreach(GridObject obj in objects)
        {
            // Real tiles are hidden before Destroy, which takes effect at frame end; echo tiles
            // are only hidden, since Setup gathers them from echoTileParent again.
            obj.gameObject.SetActive(false);
            Destroy(obj.gameObject);
        }
        objects.Clear();
        foreach(GridObject echo in echoTiles)
        {
            echo.gameObject.SetActive(false);
        }
        echoTiles.Clear();
        Setup();
    }
}
