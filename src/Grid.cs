/*
 * Runs one word-puzzle board. It parses level text into letter tiles, maps grid cells to world
 * positions, and turns mouse, drag and gamepad input into a spelled path of clicked tiles. Clicks
 * go through ClickObject, SpellLetter and CheckNextValid to grow `clickedTiles` and `currentWord`.
 * CheckIfSpeltWord then matches keywords that move `state` into a command mode. In that mode the
 * next click runs a Do* method, which records a command in `commandManager`, executes it, and
 * calls BackToSpelling to return to SPELLING. `state`, `clickedTiles`, `tilesToBlackout` and
 * `currentWord` are the shared state that every path reads and resets. Setup has to run before the
 * board takes input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour whose many virtual members let subclasses such as WorldGrid change setup,
/// clicking, winning and fitting behaviour.
/// </summary>
public class Grid : MonoBehaviour
{
    /// <summary>
    /// Columns by rows. CoroutineSetup overwrites it from the first two lines of `levelTilesData`,
    /// so the inspector value only matters until a level is parsed.
    /// </summary>
    public Vector2Int size = new Vector2Int(3, 3);
    public Vector2 cellSizeNonPixel = new Vector2(0.89f, 0.89f);
    public Vector2 cellSizePixel = new Vector2(0.89f, 0.89f);
    /// <summary>
    /// The cell size actually used by every position conversion. Setup copies `cellSizePixel` into
    /// it when worldId is 11 and `cellSizeNonPixel` otherwise.
    /// </summary>
    protected Vector2 cellSize = new Vector2(0.89f, 0.89f);

    public GameObject gridTile_prefab;
    public Transform tilesParent;
    public Transform levelBody;

    /// <summary>
    /// Every spawned tile. spawnTile adds to it and despawnTile removes from it, and all position
    /// lookups scan it linearly.
    /// </summary>
    public List<GridObject> objects = new List<GridObject>();

    /// <summary>
    /// The spelled path in click order, with the last element as its head. One tile can appear more
    /// than once when the path loops back over it, which is why removals check Contains before
    /// unclicking.
    /// </summary>
    public List<GridObject> clickedTiles = new List<GridObject>();
    /// <summary>
    /// The path as it stood when a keyword fired, in path order and without trailing X/? tiles. It
    /// is handed to each blackout command.
    /// </summary>
    public List<GridObject> clickedTilesSaved = new List<GridObject>();

    /// <summary>
    /// The distinct tiles that spelled the active keyword. ActivateClickedTiles or ActivateWTiles
    /// fill it, and BackToSpelling empties it.
    /// </summary>
    public List<GridObject> tilesToBlackout = new List<GridObject>();

    /// <summary>
    /// The letters of `clickedTiles` concatenated in order. It is rebuilt whenever tiles are
    /// removed from the path.
    /// </summary>
    protected string currentWord = "";

    /// <summary>
    /// Passed to selectorSys.ShowSelector when BE or TA opens a letter selector.
    /// `selectorHasQuestion` applies only to the BE selector.
    /// </summary>
    public int selectorSize = 1;
    public bool selectorHasQuestion = true;

    /// <summary>
    /// The unit step between the last two path tiles. Once the path has two or more tiles,
    /// AreTilesAdjacent requires each new step to match it.
    /// </summary>
    protected Vector2Int direction;

    public OnCompleteCallback onCompleteCallback;
    public OnOlkoCallback onOlkoCallback;
    public OnWordSpelledCallback onWordSpelledCallback;
    public OnBackToSpellingCallback onBackToSpellingCallback;

    public CurrentWordDisplay display;

    public CommandManager commandManager;
    [TextArea]
    public string levelTilesData;

    public string textLocId;
    public string textLocIdGamepad;
    public string textLocIdMobile;

    /// <summary>
    /// Checked together with `requiresNewsletter` in IsPlayable and IsPlayableInDemo.
    /// </summary>
    public bool isSpecial;
    public bool requiresNewsletter;

    public GameObject tilePrefab;
    public GameObject tilePrefabPixel;

    public SelectorSystem selectorSys;
    public bool selectorHasW;

    public bool hasCameraControls;
    public GameObject cameraControls;

    public TextMeshPro tmp;

    /// <summary>
    /// Set by ConfirmClickTile and DoTlak. Update clears it as soon as the left mouse button is no
    /// longer held.
    /// </summary>
    public bool dragging;
    /// <summary>
    /// Stays true through the first Update after a click, so TrySweepDrag skips the frame in which
    /// the drag began.
    /// </summary>
    bool justStartedDragging;
    /// <summary>
    /// Set by CheckWin and MarkCompleted. While true, Undo refuses, ResetLevel refuses unless
    /// called for a world grid, and IsInteractable is false.
    /// </summary>
    protected bool completed = false;
    public int padding;
    /// <summary>
    /// Despite its name, TrySweepDrag stores the world position of the head tile here, not the
    /// pointer's position.
    /// </summary>
    Vector2 lastFrameMousePosition = Vector2.zero;
    /// <summary>
    /// Set by CheckNextValid when the path turns at a '?' tile. ClickObject consumes it by locking
    /// the display's last question as X.
    /// </summary>
    bool isQuestionTurn = false;

    /// <summary>
    /// Both ids stay -1 until Setup or SetWorld assigns them. Setup only looks up level data when
    /// both are set.
    /// </summary>
    protected int levelId = -1;
    protected int worldId = -1;

    /// <summary>
    /// Null for levels built without a database lookup. getHint and GetDuds then return empty
    /// strings.
    /// </summary>
    protected LevelDatabaseFromFile.LevelData levelData;
    /// <summary>
    /// Gates IsInteractable. It is cleared on setup and by ForceWin, and set one second after
    /// StartAnimation.
    /// </summary>
    protected bool spawned;

    /// <summary>
    /// When set by SetDaily, `hintDaily` takes precedence over the level data hint.
    /// </summary>
    protected bool isDaily;
    string hintDaily;
    /// <summary>
    /// Set in the call that enters GRIVA or OLKO so that the same mouse press does not fire the
    /// effect at once. It is cleared at the end of every Update.
    /// </summary>
    bool sameFrame;

    public bool fitLevelToScreen = true;

    protected LevelUI levelUI;

    /// <summary>
    /// The input mode the current instruction text was built for. Update rebuilds the text when the
    /// mode changes.
    /// </summary>
    bool usingGamepad = false;

    Tween textRevealTween;
    /// <summary>
    /// The text's local position captured in Awake. FitToScreen applies its offsets to this base,
    /// so repeated fits do not pile up.
    /// </summary>
    Vector2 textRefPos;

    /// <summary>
    /// `allowClouds` unlocks the W keyword outside worldId 13, and `allowArrows` unlocks the arrow
    /// keywords outside worldId 11.
    /// </summary>
    public bool allowClouds, allowArrows;

    /// <summary>
    /// The current input mode. SPELLING builds the path, and each other state routes the next click
    /// to a command.
    /// </summary>
    public State state;

    private void Awake()
    {
        // This runs before any FitToScreen can move the text, so `textRefPos` records the
        // untouched layout position.
        if(tmp != null)
        {
            textRefPos = tmp.transform.localPosition;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The selector starts hidden. The same handlers subscribed here are removed in OnDestroy,
        // so the static event and the cursor manager stop calling a destroyed grid.
        selectorSys.HideInstant();
        selectorSys.onSelectCallback += OnSelectorSelect;

        if (hasCameraControls)
        {
            cameraControls.SetActive(true);
        }

        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;

        GamepadCursorManager.instance.onClickCallback += OnClickPerformed;
    }

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
        GamepadCursorManager.instance.onClickCallback -= OnClickPerformed;
    }

    public virtual void SetupFromData(bool pixel = false, bool spawnPieces = false)
    {
        // StartCoroutine runs the coroutine synchronously up to its first yield, and that yield is
        // at the very end. So every tile already exists when this call returns.
        StartCoroutine(CoroutineSetup(pixel));
    }

    IEnumerator CoroutineSetup(bool pixel = false)
    {
        // Rows are read bottom-up. For i = 0 on a 3x3 board, gridPos.y is 2, so line index 4 (the
        // last text row) becomes pos.y 0. Each '*' read advances `addedPieces`, which shifts the
        // column index for the rest of that line. For "A*B", j = 0 reads 'A', the '*' at index 1
        // adds a protector, and j = 1 then reads 'B' at index 2.
        string[] lines = levelTilesData.Split('\n');
        size.x = int.Parse(lines[0]);
        size.y = int.Parse(lines[1]);
        
        for (int i = 0; i < size.y; i++)
        {
            int addedPieces = 0;
            for (int j = 0; j < size.x; j++)
            {
                Vector2Int gridPos = new Vector2Int(j, size.y - i - 1);
                Vector2Int pos = new Vector2Int(j, i);

                // The column is offset by the protector markers already consumed on this line, so
                // the letters stay aligned with their cells.
                string letter = lines[gridPos.y + 2][gridPos.x+ addedPieces].ToString();

                // '-' leaves the cell empty with no tile at all, '#' gives a tile with no letter,
                // and '=' gives a letterless tile created blacked.
                if (letter != "-")
                {
                    bool blacked = false;
                    if (letter == "#")
                    {
                        letter = "";
                    }
                    if(letter == "=")
                    {
                        letter = "";
                        blacked = true;
                    }

                    GridObject obj = spawnTile(pos, letter, blacked, pixel);

                    // The length check stops at the end of the line, so a '*' in the last column
                    // cannot index past it.
                    while(lines[gridPos.y + 2].Length > gridPos.x + addedPieces + 1 && lines[gridPos.y + 2][gridPos.x + addedPieces + 1].ToString() == "*")
                    {
                        obj.AddProtector(true);
                        addedPieces++;
                    }

                    // Refreshes the tile's hp state once all its protectors are attached.
                    obj.UpdateHpStatusEndTurn(false);
                }
            
            }
        }

        UpdateTextDisplay();

        // Resets the position before FitToScreen, which reads the transform through the position
        // helpers.
        transform.localPosition = new Vector2(0, 0);
        
        // Input stays disabled until StartAnimation's delayed call sets `spawned` again.
        spawned = false;

        FitToScreen();
        yield return null;
    }

    public virtual void Setup(int levelId = -1, int worldId = -1, bool pixel = false)
    {
        this.levelId = levelId;
        this.worldId = worldId;
        // The caller's `pixel` argument is overwritten: the pixel tiles and cell size depend only
        // on worldId being 11.
        pixel = (worldId == 11);

        if(pixel)
        {
            cellSize = cellSizePixel;
        } else
        {
            cellSize = cellSizeNonPixel;
        }

        if (worldId != -1 && levelId != -1)
        {
            LevelDatabaseFromFile.LevelData data = LevelDatabase.instance.getLevelData(worldId, levelId);

            if(data != null)
            {
                // Collapses pairs of newlines so that the parser reads the size and rows on
                // consecutive lines.
                levelTilesData = data.level.Replace("\n\n", "\n");
                isSpecial = data.isSpecial;

                levelData = data;

                textLocId = levelData.text;
                textLocIdMobile = levelData.textMobile;
                textLocIdGamepad = levelData.textGamepad;
            }
            
        }

        // With no database data, this builds from whatever `levelTilesData` already holds, such as
        // the inspector text.
        SetupFromData(pixel);
        
        spawned = false;

        UpdateText();

        if(worldId == 1 && levelId == 1)
        {
            PersistenceSystem.instance.setDictionaryDiscovered();
        }
    }

    public List<GridObject> GetTilesInPos(Vector2Int pos)
    {
        // Returns every tile at the cell, in `objects` order. A cell can hold more than one tile.
        List<GridObject> tilesInPos = new List<GridObject>();
        foreach(GridObject g in objects)
        {
            if(g.GetPos() == pos)
            {
                tilesInPos.Add(g);
            }
        }
        return tilesInPos;
    }

    public virtual GridObject GetTileInPos(Vector2Int pos)
    {
        // Returns the first tile at the cell in `objects` order, or null for an empty cell.
        List<GridObject> tilesInPos = new List<GridObject>();
        foreach (GridObject g in objects)
        {
            if (g.GetPos() == pos)
            {
                tilesInPos.Add(g);
            }
        }
        if(tilesInPos.Count > 0)
        {
            return tilesInPos[0];
        }
        return null;
    }

    public virtual void Update()
    {
        // Releasing the button ends the drag before the sweep check below, so no sweep runs on the
        // frame of release.
        if (!Input.GetMouseButton(0))
        {
            if (dragging)
            {
                dragging = false;
            }
        }

        // Drag sweeps are desktop-only and need a path head to measure from.
        if (!PersistenceSystem.MOBILE && dragging && clickedTiles.Count > 0)
        {
            TrySweepDrag();
        }

        if(justStartedDragging)
        {
            justStartedDragging = false;
        }

        // GRIVA and OLKO fire once per entry: the flag blocks repeats, and `sameFrame` blocks the
        // press that completed the keyword.
        if (state == State.GRIVA && !grivaFlag && !sameFrame)
        {
            if(!GamepadCursorManager.instance.usingController)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    DoGriva(mousePosition);
                    grivaFlag = true;
                }
            }
        }

        if (state == State.OLKO && !olkoFlag && !sameFrame)
        {
            if (!GamepadCursorManager.instance.usingController)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // Set before DoOlko, whose level reset clears it again.
                    olkoFlag = true;
                    DoOlko(mousePosition);
                }
            }
        }

        // Backspace sends "DEL" to the display's question selection and refreshes the selector to
        // match.
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            if(display != null)
                display.SelectQuestion("DEL", clickedTiles);

            UpdateQuestionSelector();
        }

        // In MOVE the arrow keys push `clickedTiles[0]` without leaving the mode. Every frame the
        // pushed tile is re-lifted, or the mode ends once the tile is spent.
        if (state == State.MOVE)
        {
            if(Input.GetKeyDown(KeyCode.UpArrow))
                DoPush(new Vector2Int(0, 1), false);
            if(Input.GetKeyDown(KeyCode.LeftArrow))
                DoPush(new Vector2Int(-1, 0), false);
            if(Input.GetKeyDown(KeyCode.DownArrow))
                DoPush(new Vector2Int(0, -1), false);
            if(Input.GetKeyDown(KeyCode.RightArrow))
                DoPush(new Vector2Int(1, 0), false);

            if (clickedTiles[0].IsSpent())
            {
                BackToSpelling();
            } else
            {
                clickedTiles[0].SetClicked(true);
                clickedTiles[0].Lift();
            }
        }

        // Rebuilds the instruction text when the player switches between controller and mouse.
        if(GamepadCursorManager.instance.usingController != usingGamepad)
        {
            UpdateText();
        }

        // Cleared last, so the keyword-entry frame is shielded only within the Update call that
        // follows it.
        sameFrame = false;
    }

    public Vector2Int GetPosFromPosition(Vector2 position)
    {
        // Finds the nearest cell centre. On a 3x3 board with 0.89 cells at the origin, the
        // bottom-left centre is (-0.89, -0.89). A point at (0.5, 0) gives x = round(1.39 / 0.89) =
        // round(1.56) = 2 and y = 1. Results can fall outside the grid, so callers check bounds.
        Vector2 realPos = transform.position;
        Vector2 leftmostBottom = realPos - ((Vector2)size - Vector2.one) / 2 * cellSize;
        return new Vector2Int(Mathf.RoundToInt((position.x - leftmostBottom.x) / cellSize.x), Mathf.RoundToInt((position.y - leftmostBottom.y) / cellSize.y));
    }

    public Vector2Int GetPosFromPositionScaled(Vector2 position)
    {
        // Same as GetPosFromPosition but with cells scaled by `cellSizeMult`, matching a
        // `levelBody` that FitToScreen has scaled.
        Vector2 realPos = transform.position;
        Vector2 leftmostBottom = realPos - ((Vector2)size - Vector2.one) / 2 * (cellSize * cellSizeMult);
        return new Vector2Int(Mathf.RoundToInt((position.x - leftmostBottom.x) / (cellSize.x * cellSizeMult)), Mathf.RoundToInt((position.y - leftmostBottom.y) / (cellSize.y * cellSizeMult)));
    }

    public virtual Vector2 GetPositionFromPos(Vector2 pos)
    {
        // The inverse of GetPosFromPosition, without `cellSizeMult`. Fractional cell coordinates
        // map linearly between centres.
        Vector2 realPos = transform.position;
        Vector2 leftmostBottom = realPos - new Vector2((size.x - 1) / 2f, (size.y - 1)/ 2f) * cellSize;
        return new Vector2(leftmostBottom.x + pos.x * cellSize.x, leftmostBottom.y + pos.y * cellSize.y);
    }

    public virtual Vector2 GetLocalPositionFromPos(Vector2 pos)
    {
        // The same point relative to the grid's own transform.
        return GetPositionFromPos(pos) - (Vector2)transform.position;
    }

    public bool IsPositionInBounds(Vector2 position)
    {
        return IsPosInBounds(GetPosFromPosition(position));
    }

    public bool IsPosInBounds(Vector2Int pos)
    {
        return pos.x >= 0 && pos.x < size.x && pos.y >= 0 && pos.y < size.y;
    }

    /// <summary>
    /// Off the nominal grid, a position still counts when it lies inside the bounding box of all
    /// tiles.
    /// </summary>
    public virtual bool IsPosInBoundsGamepad(Vector2Int pos)
    {
        if (IsPosInBounds(pos))
        {
            return true;
        }

        // Sentinels of ±100 start the box inverted. With no tiles it stays inverted, so only
        // positions on the nominal grid pass.
        int minHorizontal = 100;
        int maxHorizontal = -100;

        int minVertical = 100;
        int maxVertical = -100;

        foreach (GridObject g in objects)
        {
            if (g.pos.x > maxHorizontal)
            {
                maxHorizontal = g.pos.x;
            }
            if (g.pos.x < minHorizontal)
            {
                minHorizontal = g.pos.x;
            }
            if (g.pos.y > maxVertical)
            {
                maxVertical = g.pos.y;
            }
            if (g.pos.y < minVertical)
            {
                minVertical = g.pos.y;
            }
        }

        return pos.x >= minHorizontal && pos.x <= maxHorizontal && pos.y >= minVertical && pos.y <= maxVertical;
    }

    public Vector2Int ClampPosToGrid(Vector2Int pos)
    {
        // Each coordinate is clamped separately into 0..size-1.
        return new Vector2Int(Mathf.Clamp(pos.x, 0, size.x - 1), Mathf.Clamp(pos.y, 0, size.y - 1));
    }

    private void OnDrawGizmos()
    {
        // Uses half the full size, not size minus one, so `leftmostBottom` is the outer corner and
        // the lines trace cell borders, scaled by `cellSizeMult`.
        Vector2 realPos = transform.position;
        Vector2 leftmostBottom = realPos - (Vector2)size / 2 * cellSize * cellSizeMult;
        Gizmos.color = Color.red;
        for (int i = 0; i <= size.x; i++)
        {
            Gizmos.DrawLine(new Vector3(leftmostBottom.x + i * cellSize.x * cellSizeMult, leftmostBottom.y, 0), new Vector3(leftmostBottom.x + i * cellSize.x * cellSizeMult, leftmostBottom.y + size.y * cellSize.y * cellSizeMult, 0));
        }
        for (int i = 0; i <= size.y; i++)
        {
            Gizmos.DrawLine(new Vector3(leftmostBottom.x, leftmostBottom.y + i * cellSize.y * cellSizeMult, 0), new Vector3(leftmostBottom.x + size.x * cellSize.x * cellSizeMult, leftmostBottom.y + i * cellSize.y * cellSizeMult, 0));
        }
    }

    public void DragObject(GridObject obj)
    {
        // Dragging onto a tile acts as a click flagged as a drag. This stops re-entering the head
        // from removing it, and number tiles never join by drag.
        if (dragging && !obj.isNumber)
        {
            ClickObject(obj, true);
        }
    }

    public virtual void ClickObject(GridObject obj, bool isDrag = false, bool isSweep = false)
    {
        // No board input is taken while a notification is open.
        if (MainVFX.instance.IsNotificationOpen())
        {
            return;
        }

        // Branch order matters. ABA takes any tile. Then come backtracking and TLAK deselection,
        // then cancelling MOVE, and only then the per-state handling.
        if (state == State.ABA)
        {
            DoAba(obj);
        } else if (state == State.SPELLING && IsLastClickedTile(obj) || firstTlak == obj)
        {
            if (firstTlak == obj)
            {
                obj.UnsetClicked();
                firstTlak = null;
            }
            else if (state == State.SPELLING)
            {
                // A plain click on the head removes it. The tile is unclicked only if the path
                // does not still pass through it elsewhere.
                if (obj == clickedTiles[clickedTiles.Count - 1] && !isDrag)
                {
                    GridObject thisTile = clickedTiles[clickedTiles.Count - 1];
                    clickedTiles.RemoveAt(clickedTiles.Count - 1);
                    if (!clickedTiles.Contains(thisTile))
                    {
                        thisTile.UnsetClicked();
                    }
                    thisTile.Drop();
                }
                // A click on the tile before the head removes the head. This check sees the list
                // after any removal above. For [A,B,C], clicking B removes C, while clicking C
                // removes only C.
                if (clickedTiles.Count > 1 && obj == clickedTiles[clickedTiles.Count - 2])
                {
                    GridObject thisTile = clickedTiles[clickedTiles.Count - 1];
                    clickedTiles.RemoveAt(clickedTiles.Count - 1);
                    if (!clickedTiles.Contains(thisTile))
                    {
                        thisTile.UnsetClicked();
                    }
                    thisTile.Drop();

                }
                // Rebuilt from the shortened path, because letters were removed from the end.
                currentWord = "";
                for (int i = 0; i < clickedTiles.Count; i++)
                {
                    currentWord = currentWord + clickedTiles[i].letter;
                }
                if (clickedTiles.Count > 0)
                {
                    clickedTiles[clickedTiles.Count - 1].Lift();
                }
            }
        }
        else if (state == State.MOVE && obj == clickedTiles[0])
        {
            BackToSpelling();
        }
        else 
        {
            // Blacked letter tiles are dead, but blacked number tiles can still be clicked.
            if (obj.IsBlacked() && !obj.isNumber)
            {
                return;
            }

            if (state != State.SPELLING && obj.isNumber)
            {
                return;
            }

            // Tiles of the word that fired the keyword, once at 0 hp, cannot be its target.
            if (tilesToBlackout.Contains(obj) && obj.hp == 0)
            {
                return;
            }

            switch (state)
            {
                case State.SPELLING:

                    // A number tile can only start a path. Once a path exists it shakes (unless
                    // blacked), and a blocked number shakes and triggers the demo hook for locked
                    // levels.
                    if (obj.isNumber)
                    {
                        if (clickedTiles.Count > 0)
                        {
                            if (!obj.IsBlacked())
                            {
                                obj.Shake();
                            }
                            break;
                        } else if(obj.IsBlocked())
                        {
                            obj.Shake();
                            if (PersistenceSystem.DEMO && obj.isNumber && obj.IsLocked())
                            {
                                SpecialOnClickLockedLevelOnDemo();
                            }
                            break;
                        }
                    }

                    if (SpellLetter(obj, isDrag))
                    {
                        // Passes the count of non-X letters in the word so far.
                        obj.MakeSound(currentWord.Replace("X", "").Length);
                    }
                    else
                    {
                        // A failed click tries to fill the straight gap from the head to this
                        // tile. `isSweep` stops the clicks that TrySweepToObj itself makes from
                        // trying again.
                        if(!isSweep && !TrySweepToObj(obj))
                        {
                            obj.Shake();
                        }
                    }
                    break;
                case State.LOK:
                    DoLok(obj);
                    break;
                case State.TLAK:
                    DoTlak(obj);
                    break;
                case State.TA:
                    DoTa(obj);
                    break;
                case State.BE:
                    DoBe(obj);
                    break;
                case State.LOLO:
                    DoLolo(obj);
                    break;
                case State.W:
                    DoW(obj);
                    break;
                default:
                    break;
            }
        }

        // The follow-up checks run only while spelling. The question-turn lock runs whatever the
        // state.
        if(state == State.SPELLING)
        {
            CheckWin();
        }

        if(isQuestionTurn)
        {
            isQuestionTurn = false;
            display.LockLastQuestionAsX();
        }

        if (state == State.SPELLING)
        {
            UpdateTextDisplay();
        }

        if (state == State.SPELLING)
        {
            UpdateQuestionSelector();
        }

        if (state == State.SPELLING)
        {
            // The keyword check runs last, after the display shows the new letter, because
            // CheckIfSpeltWord reads the display's word and not `currentWord`.
            CheckIfSpeltWord(true);
        }
    }

    protected virtual bool CheckIfSpeltWord(bool doCommand = true)
    {
        // Every X is stripped first, so the loop below trims only trailing '?'. For example,
        // "LOK??" becomes "LOK" and "LO?K" is unchanged.
        string temp = display.GetWord().Replace("X", "");
        for (int i = temp.Length - 1; i >= 0; i--)
        {
            if (temp[i] != 'X' && temp[i] != '?')
            {
                break;
            }
            else
            {
                temp = temp.Remove(i);
            }
        }

        // Keywords are matched only from SPELLING. Entering a command state is what makes this
        // return true.
        if(state == State.SPELLING)
        {
            CheckForKeywords(temp, doCommand);
        }

        if (state == State.SPELLING)
        {
            // Arrow keywords act but leave the state at SPELLING, so they also return false here
            // and fire no callback.
            return false;
        }

        onWordSpelledCallback?.Invoke();
        return true;
    }

    protected bool CheckForKeywords(string currentWordWithoutX, bool doCommand)
    {
        // Most keywords also match spelled backwards. Each match sets the state, records the
        // discovery, plays particles, and spends the path through ActivateClickedTiles.
        if (currentWordWithoutX == "LOK" || currentWordWithoutX == "KOL")
        {
            state = State.LOK;
            PersistenceSystem.instance.discoverWord("LOK");
            MainVFX.instance.PlayTextParticles("LOK");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            return true;
        }
        if (currentWordWithoutX == "TLAK" || currentWordWithoutX == "KALT")
        {
            state = State.TLAK;
            PersistenceSystem.instance.discoverWord("TLAK");
            MainVFX.instance.PlayTextParticles("TLAK");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            // A new TLAK always starts with no first tile chosen.
            firstTlak = null;
            return true;
        }
        if (currentWordWithoutX == "TA" || currentWordWithoutX == "AT")
        {
            state = State.TA;
            PersistenceSystem.instance.discoverWord("TA");
            MainVFX.instance.PlayTextParticles("TA");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            return true;
        }

        if (currentWordWithoutX == "BE" || currentWordWithoutX == "EB")
        {
            state = State.BE;
            PersistenceSystem.instance.discoverWord("BE");
            MainVFX.instance.PlayTextParticles("BE");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            return true;
        }
        if (currentWordWithoutX == "LOLO" || currentWordWithoutX == "OLOL")
        {
            state = State.LOLO;
            PersistenceSystem.instance.discoverWord("LOLO");
            MainVFX.instance.PlayTextParticles("LOLO");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            return true;
        }
        // ABA matches only forwards and never in the demo. It also switches the cursor to its ABA
        // form.
        if (currentWordWithoutX == "ABA")
        {
            if (!PersistenceSystem.DEMO)
            {
                state = State.ABA;
                MainVFX.instance.SetCursorAba(true);
                PersistenceSystem.instance.discoverWord("ABA");
                MainVFX.instance.PlayTextParticles("ABA");
                ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
                return true;
            }
        }
        if (currentWordWithoutX == "GRIVA" || currentWordWithoutX == "AVIRG")
        {
            state = State.GRIVA;
            PersistenceSystem.instance.discoverWord("GRIVA");
            MainVFX.instance.PlayTextParticles("GRIVA");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            // GRIVA and OLKO disable navigation and muffle audio. BackToSpelling re-enables
            // navigation, and Undo lifts the low-pass.
            sameFrame = true;
            MainAudio.instance.ActivateLowPass();
            MainNavigation.instance.Disable();
            return true;
        }

        if (currentWordWithoutX == "W")
        {
            // W needs worldId 13 or `allowClouds`. It skips ActivateClickedTiles and gathers every
            // W tile through ActivateWTiles.
            if(worldId == 13 || allowClouds)
            {
                state = State.W;
                ActivateWTiles(doCommand);
                AchievementManager.instance.UnlockAchievementByName("W");
                return true;
            }
        }

        if (currentWordWithoutX == ">")
        {
            if (!PersistenceSystem.DEMO)
            {
                if(worldId == 11 || allowArrows)
                {
                    state = State.SPELLING;
                    // Pushes `clickedTiles[0]`. DoPush's default return to spelling then clears
                    // the path, so the arrow acts in one step with no MOVE phase.
                    DoPush(new Vector2Int(1, 0));
                    CheckWin();
                    return true;
                }
            }
        }
        if (currentWordWithoutX == "<")
        {
            if (!PersistenceSystem.DEMO)
            {
                if (worldId == 11 || allowArrows)
                {
                    state = State.SPELLING;
                    DoPush(new Vector2Int(-1, 0));
                    CheckWin();
                    return true;
                }
            }
        }
        if (currentWordWithoutX == "^")
        {
            if (!PersistenceSystem.DEMO)
            {
                if (worldId == 11 || allowArrows)
                {
                    state = State.SPELLING;
                    DoPush(new Vector2Int(0, 1));
                    CheckWin();
                    return true;
                }
            }
        }
        if (currentWordWithoutX == "v")
        {
            if (!PersistenceSystem.DEMO)
            {
                if (worldId == 11 || allowArrows)
                {
                    state = State.SPELLING;
                    DoPush(new Vector2Int(0, -1));
                    CheckWin();
                    return true;
                }
            }
        }

        if (currentWordWithoutX == "OLKO" || currentWordWithoutX == "OKLO")
        {
            state = State.OLKO;
            PersistenceSystem.instance.discoverWord("OLKO");
            MainVFX.instance.PlayTextParticles("OLKO");
            ActivateClickedTiles(doCommand, true, true, currentWordWithoutX);
            sameFrame = true;
            MainVFX.instance.setRedFilter();
            MainAudio.instance.ActivateLowPass();
            MainNavigation.instance.Disable();
            return true;
        }

        // With no keyword matched, any pending TLAK selection is dropped.
        firstTlak = null;

        return false;
    }

    protected virtual void CheckWin()
    {
        // The board is won only with an empty word, in SPELLING, and with every tile blacked. With
        // no tiles the loop passes trivially.
        if (currentWord != "")
        {
            return;
        }

        if (state != State.SPELLING)
        {
            return;
        }

        foreach (GridObject g in objects)
        {
            if (!g.IsBlacked())
            {
                return;
            }
        }
        
        onCompleteCallback?.Invoke();

        completed = true;

        // The jingle and tile wave wait 0.75 s after the completion callback.
        DOVirtual.DelayedCall(0.75f, () =>
        {
            MainAudio.instance.PlayJingle();
            foreach (GridObject g in objects)
            {
                g.Wave(true, false);
            }
        });
    }

    public void ForceWin()
    {
        // Fires completion without setting `completed`, but clears `spawned`, which stops
        // IsInteractable.
        onCompleteCallback?.Invoke();

        spawned = false;
    }

    protected virtual bool SpellLetter(GridObject obj, bool isDrag)
    {
        // Blank tiles never spell, and an X tile cannot start a word.
        if (obj.letter == "")
        {
            return false;
        }

        if (obj.letter == "X" && clickedTiles.Count == 0)
        {
            return false;
        }

        isQuestionTurn = false;
        if (clickedTiles.Count > 0)
        {
            // Only a path that already has a head needs checking. CheckNextValid also reports
            // through `isQuestionTurn` whether this step turns at a '?'.
            if(!CheckNextValid(obj, out isQuestionTurn))
                return false;
        }

        ConfirmClickTile(obj);        

        return true;
    }

    protected virtual void ConfirmClickTile(GridObject obj)
    {
        // All path tiles are dropped before the new head is lifted, so only the head is raised.
        clickedTiles.Add(obj);
        dragging = true;
        justStartedDragging = true;
        if (obj.letter == "X")
        {
            AchievementManager.instance.UnlockAchievementByName("X");
        }
        currentWord = currentWord + obj.letter;
        foreach (GridObject g in clickedTiles)
        {
            g.Drop();
        }
        obj.SetClicked(true);
        obj.Lift();
    }

    protected virtual bool CheckNextValid(GridObject obj, out bool isQuestionTurn)
    {
        isQuestionTurn = false;
        // Rejects clicking the head again or stepping straight back onto the tile before it.
        if (CheckSameTile(obj))
        {
            print("CANNOT CLICK SAME TILE TWICE");
            return false;
        }

        if (CheckDoubleBack(obj))
        {
            print("CANNOT DOUBLE BACK");
            return false;
        }

        // After the first tile, or after an X or '?', the step may take any straight direction. It
        // becomes the new `direction`, so the check below compares the step with itself.
        if (clickedTiles.Count == 1 || currentWord[currentWord.Length - 1] == 'X' || currentWord[currentWord.Length - 1] == '?')
        {
            Vector2 dirV = obj.GetPos() - clickedTiles[clickedTiles.Count - 1].GetPos();
            if (dirV.x != 0 && dirV.y != 0)
            {
                return false;
            }
            direction = Vector2Int.RoundToInt(dirV.normalized);

            GridObject curLetter = clickedTiles[clickedTiles.Count - 1];
            GridObject curLetter2 = obj;
            bool valid = true;

            valid = AreTilesAdjacent(curLetter, curLetter2, false, true);

            // A '?' tile lets the path turn. For example, reaching '?' at (1,0) from (0,0) and
            // then going to (1,1) gives an angle of 90, which flags a question turn.
            if(clickedTiles.Count >= 2 && currentWord[currentWord.Length - 1] == '?')
            {
                Vector2 newDir = obj.pos - clickedTiles[clickedTiles.Count - 1].pos;
                Vector2 oldDir = clickedTiles[clickedTiles.Count - 1].pos - clickedTiles[clickedTiles.Count - 2].pos;

                if (Vector2.Angle(newDir, oldDir) != 0 && Vector2.Angle(newDir, oldDir) != 180)
                {
                    isQuestionTurn = true;
                }
            }

            return valid;
        } else
        {
            if(clickedTiles.Count > 1)
            {
                // Otherwise the path must keep the direction of its last step. With path
                // (0,0)→(1,0), a next tile at (1,1) fails because the step (0,1) differs from
                // (1,0).
                direction = Vector2Int.RoundToInt(((Vector2)(clickedTiles[clickedTiles.Count - 1].pos - clickedTiles[clickedTiles.Count - 2].pos)).normalized);
            }

            return AreTilesAdjacent(clickedTiles[clickedTiles.Count - 1], obj);
        }
    }

    protected virtual bool AreTilesAdjacent(GridObject tile1, GridObject tile2, bool isTlak = false, bool canTurnEcho = true)
    {
        Vector2Int pos = tile1.GetPos();
        Vector2Int pos2 = tile2.GetPos();

        // "Adjacent" means in the same row or column with every tile between them crossable, and
        // empty cells count as crossable. For (0,0)→(3,0), cells (1,0) and (2,0) are scanned.
        Vector2 dirV = ((Vector2)(pos2 - pos)).normalized;
        Vector2Int dir = Vector2Int.RoundToInt(dirV);

        // Once the path has two tiles the step must match `direction`. TLAK pairs skip this rule.
        if (clickedTiles.Count > 1)
        {
            if (dir != direction && !isTlak)
            {
                return false;
            }
        }

        if (pos == pos2)
            return false;

        Vector2 dirFinal = pos2 - pos;
        if (dirFinal.x != 0 && dirFinal.y != 0)
        {
            return false;
        }

        Vector2Int scanningPos = pos + Vector2Int.RoundToInt(dirV);
        int it = 0;
        // The scan is capped at 100 steps.
        while(scanningPos != pos2 && it < 100)
        {
            GridObject tile = GetTileInPos(scanningPos);
            if(tile != null)
            {
                if (!tile.CanBeCrossed())
                {
                    return false;
                }
            }
            it++;
            scanningPos = scanningPos + Vector2Int.RoundToInt(dirV);
        }

        return true;
    }

    /// <summary>
    /// The first tile picked in TLAK mode. A second click pairs with it, and clicking it again
    /// releases it.
    /// </summary>
    GridObject firstTlak;

    void DoLok(GridObject obj)
    {
        List<GridObject> tiles = new List<GridObject>();
        tiles.Add(obj);
        // Each target Do* method follows the same pattern: effect, command added, Do, then return
        // to spelling without immediate apply. With false, BackToSpelling leaves the word tiles
        // clicked and defers their deactivation.
        display.ShootLokite(tilesToBlackout, tiles);

        foreach (GridObject g in tiles)
        {
            g.SetClicked(false);
        }

        MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, tilesToBlackout, tiles, currentWord, display.GetQuestionWord(), clickedTilesSaved);
        commandManager.AddCommand(blackoutCmd);
        blackoutCmd.Do();

        BackToSpelling(false);
    }

    void DoTlak(GridObject obj)
    {
        print("TLAK");
        // The first click only remembers the tile. Keeping `dragging` on lets a drag continue to
        // the second tile.
        if (firstTlak == null)
        {
            firstTlak = obj;
            obj.SetClicked(false);
            dragging = true;
            return;
        }
        else
        {
            // The second tile must be in line with a crossable path, in any direction. Both tiles
            // are then blacked together.
            if (AreTilesAdjacent(firstTlak, obj, true))
            {
                List<GridObject> tiles = new List<GridObject>();
                tiles.Add(obj);
                tiles.Add(firstTlak);

                foreach (GridObject g in tiles)
                {
                    g.SetClicked(false);
                } 
                display.ShootLokite(tilesToBlackout, tiles);

                MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, tilesToBlackout, tiles, currentWord, display.GetQuestionWord(), clickedTilesSaved);
                commandManager.AddCommand(blackoutCmd);
                blackoutCmd.Do();

                BackToSpelling(false);
            }
            else
            {
                obj.Shake();
            }
        }
    }

    void DoTa(GridObject obj)
    {
        string letterClicked = obj.letter;

        // A '?' tile opens a selector that includes the '?' option. The choice arrives in
        // OnSelectorSelect, which calls ExecuteTa with that tile added.
        if(letterClicked == "?")
        {
            selectorSys.ShowSelector(selectorSize, true, selectorHasW, obj);
        } else
        {
            ExecuteTa(letterClicked);
        }
    }

    void ExecuteTa(string clickedLetter, GridObject extraTile = null)
    {
        List<GridObject> tiles = new List<GridObject>();
        foreach (GridObject g in objects)
        {
            // Every unspent tile carrying the letter is hit, except the keyword's own tiles at 0
            // hp. The selector's '?' tile is added explicitly.
            if (!tilesToBlackout.Contains(g) || g.hp > 0)
            {
                if ((g.letter == clickedLetter && !g.IsSpent()) || g == extraTile)
                {
                    tiles.Add(g);
                }
            }
        }
        display.ShootLokite(tilesToBlackout, tiles);

        foreach (GridObject g in tiles)
        {
            g.SetClicked(false);
        }

        MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, tilesToBlackout, tiles, currentWord, display.GetQuestionWord(), clickedTilesSaved);
        commandManager.AddCommand(blackoutCmd);
        blackoutCmd.Do();

        BackToSpelling(false);
    }

    /// <summary>
    /// Allows one selector per BE. It is reset by BackToSpelling and by Undo closing the selector.
    /// </summary>
    bool beTileChosen = false;

    void DoBe(GridObject obj)
    {
        if(!beTileChosen)
        {
            // BE targets only blank tiles. The letter is applied later in OnSelectorSelect.
            if (obj.letter != "") return;

            selectorSys.ShowSelector(selectorSize, selectorHasQuestion, selectorHasW, obj);
            beTileChosen = true;
        }
    }

    protected virtual void DoLolo(GridObject obj)
    {
        Vector2Int pos = obj.pos;
        List<GridObject> tiles = new List<GridObject>();

        // These tiles are chosen row first and then column, so they are not the box corners. The
        // walks below run along the (1,1) diagonal through the clicked tile.
        Vector2 leftmostBottommostTile = GetLeftmostBottommostTile().pos;
        Vector2 rightmostTopmostTile = GetRightmostTopmostTile().pos;

        // Steps back while either coordinate exceeds the bottom-left tile's. With the clicked tile
        // at (2,1), bottom-left (0,0) and top-right (3,3), this stops at (0,-1). The forward walk
        // then visits (0,-1) to (4,3).
        while (pos.x > leftmostBottommostTile.x || pos.y > leftmostBottommostTile.y)
        {
            pos -= Vector2Int.one;
        }

        while (pos.x <= rightmostTopmostTile.x || pos.y <= rightmostTopmostTile.y)
        {
            List<GridObject> tilesInPos = GetTilesInPos(pos);
            if (tilesInPos.Count > 0)
            {
                GridObject tile = tilesInPos[0];
                if (tile != null)
                {
                    // Only tiles that cannot be crossed on this diagonal are collected.
                    if (!tile.CanBeCrossed())
                    {
                        tiles.Add(tilesInPos[0]);
                    }
                }
            }
            pos += Vector2Int.one;
        }

        display.ShootLokite(tilesToBlackout, tiles);

        foreach (GridObject g in tiles)
        {
            g.SetClicked(false);
        }

        MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, tilesToBlackout, tiles, currentWord, display.GetQuestionWord(), clickedTilesSaved);
        commandManager.AddCommand(blackoutCmd);
        blackoutCmd.Do();

        BackToSpelling(false);
    }

    void DoW(GridObject obj)
    {
        // `clickedTiles` here is the set built by ActivateWTiles. When x differs the order is by y
        // descending, otherwise it is 0. This fixes which tile is tried as the anchor first.
        clickedTiles.Sort(delegate (GridObject a, GridObject b)
        {
            if (a.pos.x != b.pos.x)
                return b.pos.y - a.pos.y;
            else
                return a.pos.x - b.pos.x;
        });

        // Each tile of the set is tried as the anchor placed on the clicked tile, and the whole
        // shape is mapped by offsets. The first anchor whose every offset lands on an unblacked
        // tile (outside the set, or with hp ≥ 1) blacks them all out. If none fits, the tile
        // shakes.
        for (int j = 0; j < clickedTiles.Count; j++)
        {
            int foundMatchingLets = 0;
            List<GridObject> tilesToClick = new List<GridObject>();
            for (int i = 0; i < clickedTiles.Count; i++)
            {
                Vector2 distFromObj = clickedTiles[i].pos - clickedTiles[j].pos;
                List<GridObject> tilesInPos = GetTilesInPos(Vector2Int.RoundToInt((Vector2)obj.pos + distFromObj));
                if (tilesInPos.Count > 0)
                {
                    GridObject thisTile = tilesInPos[0];
                    if (thisTile != null)
                    {
                        if (!thisTile.IsBlacked())
                        {
                            if (!clickedTiles.Contains(thisTile) || thisTile.GetHp() >= 1)
                            {
                                foundMatchingLets++;
                                tilesToClick.Add(thisTile);
                            }
                        }
                    }
                }
            }
            if (foundMatchingLets == clickedTiles.Count)
            {
                display.ShootLokite(clickedTiles, tilesToClick);

                MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, clickedTiles, tilesToClick, currentWord, display.GetQuestionWord(), clickedTiles);
                commandManager.AddCommand(blackoutCmd);
                blackoutCmd.Do();

                BackToSpelling(false);
                return;
            }
        }
        obj.Shake();
    }

    void DoY(GridObject obj)
    {
        // Swaps the first keyword tile with the clicked tile as an undoable command.
        SwapTilesCommand swapTilesCommand = new SwapTilesCommand(this, tilesToBlackout[0], obj, currentWord);
        commandManager.AddCommand(swapTilesCommand);
        swapTilesCommand.Do();
        
        BackToSpelling();
    }

    void DoPush(Vector2Int dir, bool goBackToSpelling = true)
    {
        // Always pushes `clickedTiles[0]`. The last argument is true exactly when the word is "+".
        PushCommand pushCmd = new PushCommand(this, clickedTiles[0], dir, currentWord, display.GetQuestionWord(), currentWord == "+");
        commandManager.AddCommand(pushCmd);
        pushCmd.Do();

        AchievementManager.instance.UnlockAchievementByName("ARROWS");

        if (goBackToSpelling)
        {
            BackToSpelling();
        }
    }

    void DoAba(GridObject obj)
    {
        GridObject tileToComeBack = obj;

        display.ShootLokiteAba(tileToComeBack);

        // An empty blackout records the keyword tiles' spend, and an unblackout restores the
        // target. Both are added to the manager before either runs. The restored tile is exempted
        // from deactivation in BackToSpelling.
        MultipleBlackoutCommand blackoutCmd = new MultipleBlackoutCommand(this, tilesToBlackout, new List<GridObject>(), currentWord, display.GetQuestionWord(), clickedTilesSaved);
        commandManager.AddCommand(blackoutCmd);

        tileToComeBack.SetClicked(false);
        UnblackoutCommand unblackCmd = new UnblackoutCommand(this, tileToComeBack);
        commandManager.AddCommand(unblackCmd);

        blackoutCmd.Do();
        unblackCmd.Do();
        tileToComeBack.DeactivateAbaTargetIfActive();
        BackToSpelling(true, tileToComeBack);
    }


    public GameObject grivaEffectPrefab;
    public GameObject grivaFailPrefab;
    void DoGriva(Vector2 position)
    {
        // The keyword tiles are dropped immediately, before the effect spawns.
        foreach (GridObject g in tilesToBlackout)
        {
            g.ForceDrop();
        }

        // Only worldId 8 gets the success effect and hides the level UI. Every other world gets
        // the fail effect, and both paths play the display's effect.
        if (worldId == 8)
        {
            GameObject ef = Instantiate(grivaEffectPrefab);
            ef.transform.position = transform.position;
            ef.GetComponent<GrivaEffect>().Shoot(position, this);

            display?.GrivaEffect();

            levelUI.Hide();
            levelUI.HideALot();
        }
        else
        {
            GameObject ef = Instantiate(grivaFailPrefab);
            ef.transform.position = transform.position;
            ef.GetComponent<GrivaFail>().Shoot(position, this);

            display?.GrivaEffect();
        }
    }

    public void BackToSpelling(bool shouldApplyImmediately = true, GridObject exceptionDoNotApplyImmediately=null)
    {
        // Returns to the resting state from any mode. With `shouldApplyImmediately` false, tiles
        // stay clicked and deactivate deferred. The exception tile is never deactivated here.
        foreach (GridObject g in clickedTiles)
        {
            g.Drop();
            if (shouldApplyImmediately)
                g.UnsetClicked();
            if (g != exceptionDoNotApplyImmediately)
                g.Deactivate(shouldApplyImmediately);
        }
        foreach (GridObject g in tilesToBlackout)
        {
            g.Drop();
            if (shouldApplyImmediately)
                g.UnsetClicked();
            if (g != exceptionDoNotApplyImmediately)
                g.Deactivate(shouldApplyImmediately);
        }

        clickedTiles.Clear();
        tilesToBlackout.Clear();

        // Checked before `state` is overwritten below, otherwise navigation would never be
        // re-enabled.
        if(state == State.GRIVA || state == State.OLKO)
        {
            MainNavigation.instance.Reenable();
        }

        state = State.SPELLING;
        currentWord = "";

        beTileChosen = false;

        if (firstTlak != null)
        {
            firstTlak.UnsetClicked();
            firstTlak = null;
        }

        UpdateTextDisplay();

        selectorSys.Hide();

        dragging = false;
        grivaFlag = false;
        olkoFlag = false;

        MainVFX.instance.removeRedFilter();
        MainVFX.instance.PlaySpeedLines(false);
        MainVFX.instance.SetCursorAba(false);

        onBackToSpellingCallback?.Invoke();
    }

    public Vector2 GetCenter()
    {
        // The grid centre's offset from the centre of cell (0,0). On a 3x3 board with 0.89 cells
        // it is 1.5 × 0.89 - 0.445 = 0.89 on each axis.
        return new Vector2((size.x) / 2f * cellSize.x, size.y / 2f * cellSize.y) - cellSize / 2;
    }

    public bool Undo(bool withKey = false)
    {
        
        bool undone = true;

        // Refusals come first: no state, a key press while the key selector is open, or a finished
        // level. After that only one step is undone, in priority order: close a BE selector, drop
        // a partial path, undo one command, and finally the pre-level fallback.
        if (state == State.NONE)
        {
            return false;
        }

        if(withKey)
        {
            if(selectorSys.isKeySelectorOpen())
            {
                return false;
            }
        }

        if(completed)
        {
            return false;
        }

        if(selectorSys.isKeySelectorOpen() && beTileChosen)
        {
            selectorSys.Hide();
            beTileChosen = false;
        }
        else if (clickedTiles.Count != 0 && state == State.SPELLING)
        {
            BackToSpelling();
            selectorSys.Hide();
        } else if (commandManager.index != 0)
        {
            commandManager.UndoCommand();
            selectorSys.Hide();
        } else
        {
            undone = PreLevelUndo();
        }

        // `clickedTiles[0]` is read only in MOVE, thanks to short-circuiting. A live pushed tile
        // keeps its highlight, and otherwise all highlights and the effect are cleared.
        if (state != State.MOVE || clickedTiles[0].IsSpent())
        {
            foreach (GridObject g in objects)
            {
                g.UnsetClicked();
            }

            display?.RemoveLokite();
        }

        foreach(GridObject g in objects)
        {
            g.UpdateHpStatusEndTurn();
        }

        MainAudio.instance.DeactivateLowPass();

        // Returns false only on refusal or when the fallback found nothing to unclick.
        return undone;
    }

    protected virtual bool PreLevelUndo()
    {
        // Returns true only if some tile was still clicked after BackToSpelling. For example, a
        // number tile chosen before any word counts.
        bool unclicked = false;

        selectorSys.Hide();
        BackToSpelling();

        foreach (GridObject g in objects)
        {
            if (g.IsClicked())
            {
                g.UnsetClicked();
                unclicked = true;
            }
        }

        print("PRE LEVEL UNDO " + unclicked);

        return unclicked;
    }

    public virtual bool ResetLevel(bool withKey = false, bool isWorldGrid = false, bool resetMonuments = true)
    {
        // A finished level resets only for world grids. Deactivation animates unless `isWorldGrid`
        // is set.
        if(completed && !isWorldGrid)
        {
            return false;
        }

        completed = false;

        if (withKey)
        {
            if (selectorSys.isKeySelectorOpen())
            {
                return false;
            }
        }

        // Clears the command history first, so the reset itself cannot be undone.
        commandManager.Reset();
        foreach (GridObject g in objects)
        {
            g.Deactivate(!isWorldGrid);
            g.Drop();
            g.UnsetClicked();
            g.UnsetSpent();
            g.ClearIfBed();
        }

        BackToSpelling();

        return true;
    }

    public virtual void EndAnimation(bool forward = true)
    {
        // Stops an unfinished text reveal and its typewriter sound.
        if(textRevealTween.IsActive())
        {
            textRevealTween.Kill();
            MainAudio.instance.StopTypewriter();
        }

        foreach (GridObject g in objects)
        {
            float delay = 0;
            // Delays stagger by position. With size.y 3, tile (2,0) waits (3 + 3) / 100 = 0.06 s
            // going forward and (-3 + 3) / 100 = 0 s going backward, so the sweep runs from the
            // opposite side.
            if (forward)
            {
                delay = ((g.GetPos().x * size.y / 2f + (size.y - g.GetPos().y)) / 100);
            }
            else
            {
                delay = ((-g.GetPos().x * size.y / 2f + (size.y - g.GetPos().y)) / 100);
            }
            g.MoveOut(delay, forward);
        }
        tmp.DOFade(0, 0.5f);
    }

    public virtual void StartAnimation(float customDelay = 0f, bool flip = false)
    {
        // Input opens one second later, and the settle sound is timed from the board area. For a
        // 3x3 board that delay works out to 9 / 200 - 0.75 = -0.705.
        spawned = false;

        foreach (GridObject g in objects)
        {
            if (!flip)
            {
                float delay = ((g.GetPos().x * size.y / 2f + (size.y - g.GetPos().y)) / 100);
                g.MoveIn(delay);
            }
            else
            {
                float delay = ((-g.GetPos().x * size.y / 2f + (size.y - g.GetPos().y)) / 100);
                g.MoveIn(delay, true);
            }
        }

        UpdateText();
            
        DOVirtual.DelayedCall((size.x * size.y / 2f / 100) - 0.75f, () =>
        {
            MainAudio.instance.PlaySettle();
        });

        MainAudio.instance.PlayWhoosh();

        DOVirtual.DelayedCall(1f, () =>
        {
            spawned = true;
        });
    }

    protected void ActivateClickedTiles(bool doCommand = true, bool spendOnActivate = true, bool careAboutTrailingChars = true, string currentWordWithoutX = "")
    {
        // Tiles shown as X or '?' on the display are skipped. The rest are activated with
        // increasing spend order and added once each to `tilesToBlackout`.
        List<GridObject> discarded = new List<GridObject>();

        tilesToBlackout.Clear();
        clickedTilesSaved.Clear();

        int spendOrder = 0;
        for (int i = 0; i < clickedTiles.Count; i++)
        {
            if (display.GetTileContent(i) == "X" || display.GetTileContent(i) == "?")
            {
                discarded.Add(clickedTiles[i]);
                continue;
            }
            else
            {
                if (spendOnActivate)
                {
                    clickedTiles[i].Activate(doCommand, spendOrder);
                    spendOrder++;
                }
                if (!tilesToBlackout.Contains(clickedTiles[i]))
                {
                    tilesToBlackout.Add(clickedTiles[i]);
                }
            }
        }

        // Trailing X/? tiles are stripped from the path. Walking backwards keeps the lower indices
        // aligned with the display's tile contents. For path L,O,K,X, tiles L,O,K get orders 0, 1
        // and 2, the X leaves the path, and the word becomes "LOK".
        if (careAboutTrailingChars)
        {
            bool foundFirst = true;
            for (int i = clickedTiles.Count - 1; i >= 0; i--)
            {
                clickedTiles[i].UnsetClicked();
                if (foundFirst)
                {
                    if (display.GetTileContent(i) == "X" || display.GetTileContent(i) == "?")
                    {
                        clickedTiles[i].Drop();
                        clickedTiles[i].UnsetClicked();
                        clickedTiles.RemoveAt(i);
                        continue;
                    }
                }
                clickedTilesSaved.Add(clickedTiles[i]);
                foundFirst = false;
            }

            currentWord = "";
            for (int i = 0; i < clickedTiles.Count; i++)
            {
                currentWord = currentWord + clickedTiles[i].letter;
            }
        }

        // The list was built from the end, so reversing it restores path order.
        clickedTilesSaved.Reverse();

        if(currentWordWithoutX.Length > 0)
        {
            // Fewer distinct tiles than letters means the path reused a tile. For example, "LOLO"
            // spelled over three tiles unlocks LOOP.
            if(tilesToBlackout.Count < currentWordWithoutX.Length)
            {
                AchievementManager.instance.UnlockAchievementByName("LOOP");
            }
        }

        if (spendOnActivate)
        {
            // Recorded only when `doCommand` is set. Replays from SetCurrentStatus pass false so
            // history is not duplicated.
            WordActivateCommand wordCommand = new WordActivateCommand(this, clickedTiles, currentWord);
            if (doCommand)
            {
                commandManager.AddCommand(wordCommand);
            }
        }

        UpdateTextDisplay();

        dragging = false;
    }

    void DeactivateClickedTiles()
    {
        List<GridObject> discarded = new List<GridObject>();

        tilesToBlackout.Clear();

        for (int i = 0; i < clickedTiles.Count; i++)
        {
            clickedTiles[i].Deactivate();
        }
    }

    void ActivateWTiles(bool doCommand = true)
    {
        // The snapshot is taken before trimming, so it holds the full path followed by each newly
        // added W tile.
        clickedTilesSaved = new List<GridObject>(clickedTiles);

        // Only the first path tile stays. Then every unspent W tile on the board joins, with spend
        // order 0 for the first and 1 for the rest. DoW later matches this shape.
        for (int i = 0; i < clickedTiles.Count; i++)
        {
            if (i != 0)
            {
                clickedTiles[i].Drop();
                clickedTiles[i].UnsetClicked();
                clickedTiles.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].letter == "W" && !objects[i].IsSpent())
            {
                if (!clickedTiles.Contains(objects[i]))
                {
                    clickedTiles.Add(objects[i]);
                    clickedTilesSaved.Add(objects[i]);
                }
            }
        }
        for (int i = 0; i < clickedTiles.Count; i++)
        {
            clickedTiles[i].Activate(true, i == 0 ? 0 : 1);
            if (!tilesToBlackout.Contains(clickedTiles[i]))
            {
                tilesToBlackout.Add(clickedTiles[i]);
            }
        }

        for (int i = 0; i < clickedTiles.Count; i++)
        {
            clickedTiles[i].UnsetClicked();
        }

        WordActivateCommand wordCommand = new WordActivateCommand(this, clickedTiles, currentWord);
        if (doCommand)
        {
            commandManager.AddCommand(wordCommand);
        }
        currentWord = "W";
        UpdateTextDisplay();
        dragging = false;
    }

    void OnSelectorSelect(GridObject tile, string letter)
    {
        // BE records an empty blackout for the keyword tiles, then the letter change as its own
        // command, and returns to spelling.
        if (state == State.BE && beTileChosen)
        {
            MultipleBlackoutCommand blackoutCmdCommand = new MultipleBlackoutCommand(this, tilesToBlackout, new List<GridObject>(), currentWord, display.GetQuestionWord(), clickedTilesSaved);
            commandManager.AddCommand(blackoutCmdCommand);
            blackoutCmdCommand.Do();

            display.ShootLokiteBe(tile);
            tile.SetClicked(false);
            ChangeTileLetterCommand tileLetterCommand = new ChangeTileLetterCommand(tile, tile.letter, letter);
            commandManager.AddCommand(tileLetterCommand);
            tileLetterCommand.Do();

            BackToSpelling();
            return;
        }

        if (state == State.SPELLING)
        {
            // In SPELLING the choice fills the display's question slot, which can complete a
            // keyword.
            display.SelectQuestion(letter, clickedTiles);
            UpdateTextDisplay();
            CheckIfSpeltWord();
            UpdateQuestionSelector();
        } else if (state == State.TA)
        {
            // In TA the chosen letter is used, plus the '?' tile that opened the selector.
            ExecuteTa(letter, tile);
            CheckWin();
        }
    }

    public void SetCurrentStatus(List<GridObject> clickedTiles, string word, List<string> questionWord = null, bool stopHere = false)
    {
        // Clears the current visual selection, then installs a copy of the given path without
        // recording anything.
        foreach (GridObject g in this.clickedTiles)
        {
            g.Drop();
            g.UnsetClicked();
            g.Deactivate();
        }
        foreach (GridObject g in tilesToBlackout)
        {
            g.Drop();
            g.UnsetClicked();
            g.Deactivate();
        }

        currentWord = word;
        this.clickedTiles = new List<GridObject>(clickedTiles);
        foreach (GridObject g in this.clickedTiles)
        {
            g.SetClicked(false);
        }

        if (stopHere)
        {
            display?.UpdateQuestionWord(questionWord);
            UpdateTextDisplay();
        }

        // Both operands are bools, so `&` gives the plain conjunction. With a word and `stopHere`,
        // the keyword check runs again without recording commands. Otherwise BackToSpelling clears
        // the path just installed.
        if(word != "" & stopHere)
        {
            state = State.SPELLING;
            CheckIfSpeltWord(false);
            return;
        }

        BackToSpelling();
    }

    public void MoveTile(GridObject tile, Vector2Int newPos)
    {
        tile.ChangePosition(newPos);
        tile.UnsetClicked();
    }
    
    protected virtual bool TrySweepDrag()
    {
        if (PersistenceSystem.MOBILE)
        {
            return false;
        }
        if (justStartedDragging)
        {
            return false;
        }

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // Measures from the head tile's world position. The pointer must be more than one unit
        // away before a sweep is tried.
        lastFrameMousePosition = clickedTiles[clickedTiles.Count - 1].transform.position;

        if (Vector2.Distance(mousePos, lastFrameMousePosition) > 1)
        {
            print("TRY DRAG SWEEP");
        } else
        {
            return false;
        }

        Vector2Int posM = GetPosFromPositionScaled(mousePos);
        Vector2Int last = GetPosFromPositionScaled(lastFrameMousePosition);

        print("FROM " + last);
        print("TO " + posM);

        Vector2Int incr = Vector2Int.zero;
        float diffx = Mathf.Abs(posM.x - last.x);
        float diffy = Mathf.Abs(posM.y - last.y);
        // One axis must dominate by three times and span more than two cells. For head (1,1) and
        // pointer (5,2), diffx 4 over diffy 1 passes, the step is (1,0), and cells (2,1) to (5,1)
        // are visited. A span of 2 cells is rejected.
        if (diffx / 3f > diffy && posM.x != last.x && diffx > 2)
        {
            if (posM.x > last.x)
            {
                incr = new Vector2Int(1, 0);
            }
            else
            {
                incr = new Vector2Int(-1, 0);
            }
            posM.y = last.y;
        }
        else if (diffy / 3f > diffx && posM.y != last.y && diffy > 2)
        {
            if (posM.y > last.y)
            {
                incr = new Vector2Int(0, 1);
            }
            else
            {
                incr = new Vector2Int(0, -1);
            }
            posM.x = last.x;
        }
        else
        {
            return false;
        }

        List<GridObject> tilesTraversed = new List<GridObject>();

        // Walks from the cell after the head up to and including the target, taking the first tile
        // of each occupied cell.
        for (Vector2Int i = last + incr; i != posM + incr; i += incr)
        {
            List<GridObject> tilesInPos = GetTilesInPos(i);
            if (tilesInPos.Count > 0)
            {
                tilesTraversed.Add(tilesInPos[0]);
            }
        }


        for (int i = 0; i < tilesTraversed.Count; i++)
        {
            // The state is checked before each click because a click can complete a keyword and
            // leave SPELLING.
            if (state == State.SPELLING)
            {
                ClickObject(tilesTraversed[i], true, true);
            }
        }

        return tilesTraversed.Count > 0;
    }

    protected virtual bool TrySweepToObj(GridObject obj)
    {
        if(clickedTiles.Count == 0)
        {
            return false;
        }

        Vector2Int objPos = obj.pos;
        Vector2Int lastPos = clickedTiles[clickedTiles.Count - 1].pos;

        // The target must share a row or column with the head.
        if (objPos.x != lastPos.x && objPos.y != lastPos.y)
        {
            return false;
        }

        Vector2Int dirV = Vector2Int.RoundToInt(((Vector2)(objPos - lastPos)).normalized);

        // The line must follow `direction` or point against it. A negative dot product lets a
        // sweep run back the way it came.
        if (dirV != direction && !(Vector2.Dot(dirV, direction) < 0))
        {
            return false;
        }

        Vector2Int incr = Vector2Int.zero;
        if(objPos.y == lastPos.y && objPos.x != lastPos.x)
        {
            if (objPos.x > lastPos.x)
            {
                incr = new Vector2Int(1, 0);
            }
            else
            {
                incr = new Vector2Int(-1, 0);
            }
        }
        else if (objPos.x == lastPos.x && objPos.y != lastPos.y)
        {
            if (objPos.y > lastPos.y)
            {
                incr = new Vector2Int(0, 1);
            }
            else
            {
                incr = new Vector2Int(0, -1);
            }
        } else
        {
            return false;
        }

        List<GridObject> tilesTraversed = new List<GridObject>();

        for (Vector2Int i = lastPos + incr; i != objPos + incr; i += incr)
        {
            List<GridObject> tilesInPos = GetTilesInPos(i);
            if (tilesInPos.Count > 0)
            {
                // An unspent blank tile anywhere on the line aborts the sweep before any click is
                // made.
                if (tilesInPos[0].letter == "" && !tilesInPos[0].IsSpent())
                {
                    return false;
                }

                tilesTraversed.Add(tilesInPos[0]);
            }
        }


        for (int i = 0; i < tilesTraversed.Count; i++)
        {
            if (state == State.SPELLING)
            {
                ClickObject(tilesTraversed[i], true, true);
            }
        }

        return tilesTraversed.Count > 0;
    }

    public bool IsPlayable()
    {
        // Special levels, and newsletter levels until the newsletter is done, are closed only in
        // the demo.
        if(PersistenceSystem.DEMO && isSpecial)
        {
            return false;
        }
        if (PersistenceSystem.DEMO && requiresNewsletter && !PersistenceSystem.instance.GetNewsletterDone())
        {
            return false;
        }

        return true;
    }

    public bool IsPlayableInDemo()
    {
        // In demo or showcase, special levels are closed. Newsletter levels are closed in showcase
        // regardless.
        if (PersistenceSystem.DEMO || PersistenceSystem.SHOWCASE)
        {
            if (isSpecial)
            {
                return false;
            }
        }

        if (requiresNewsletter && PersistenceSystem.SHOWCASE)
        {
            return false;
        }

        return true;
    }

    public int GetLevelNumber()
    {
        return levelId;
    }

    #region BLACKBOARD

    protected void UpdateTextDisplay()
    {
        if (!display)
        {
            return;
        }
        // The monument is hidden during GRIVA, MOVE, OLKO and NONE.
        bool showMonument = (state != State.GRIVA && state != State.MOVE && state != State.OLKO && state != State.NONE);
        
        bool stillValid = display.UpdateText(currentWord, state != State.SPELLING && state != State.NONE, showMonument, clickedTiles);
        // The display reports false when the word can no longer be shown. The board then fully
        // resets with wave, sound and the OVERLOAD achievement.
        if(!stillValid)
        {
            ResetLevel();
            dragging = false;

            MainVFX.instance.PlayWave(1f, 0.3f, 0f, 0f);
            MainAudio.instance.PlayReset();
            MainAudio.instance.PlayImpact();

            AchievementManager.instance.UnlockAchievementByName("OVERLOAD");
        }
    }

    #endregion

    public delegate void OnCompleteCallback();
    public delegate void OnOlkoCallback();
    public delegate void OnWordSpelledCallback();
    public delegate void OnBackToSpellingCallback();

    /// <summary>
    /// SPELLING is the resting state. Most others are entered from CheckForKeywords and left
    /// through BackToSpelling, and NONE makes Undo refuse.
    /// </summary>
    public enum State
    {
        SPELLING,
        LOK,
        TLAK,
        TA,
        BE,
        LOLO,
        ABA,
        GRIVA,
        W,
        Y,
        MOVE,
        NONE,

        OLKO
    }

    #region GRIVA

    /// <summary>
    /// Allows one GRIVA shot per entry. BackToSpelling clears it.
    /// </summary>
    bool grivaFlag = false;


    #endregion

    #region OLKO

    /// <summary>
    /// Allows one OLKO shot per entry. BackToSpelling clears it, and so does DoOlko's own
    /// ResetLevel.
    /// </summary>
    bool olkoFlag = false;

    void DoOlko(Vector2 position)
    {
        foreach (GridObject g in objects)
        {
            g.Drop();
            g.UnsetClicked();
        }
        MainVFX.instance.PlaySpeedLines(false);
        // Converts the world point into a screen offset from centre in -0.5..0.5. A click at
        // (1440, 540) on a 1920x1080 screen gives (0.25, 0).
        Vector3 screenPos = Camera.main.WorldToScreenPoint(position);
        screenPos.x = screenPos.x / Screen.width - 0.5f;
        screenPos.y = screenPos.y / Screen.height - 0.5f;
        MainVFX.instance.PlayWave(1, 0.5f, screenPos.x, screenPos.y);

        // The board resets before the effect is spawned as a child of the grid.
        ResetLevel();

        GameObject ef = Instantiate(olkoEffectPrefab);
        ef.transform.parent = transform;
        ef.transform.position = position;

        OlkoEffect olko = ef.GetComponent<OlkoEffect>();

        // An OLKO already found for this world, or the final-level flag on worldId 100, plays the
        // bad shot. A first find records the world and unlocks the achievement.
        if (PersistenceSystem.instance.GetGameData().isOlkoFound(worldId) || (worldId == 100 && PersistenceSystem.instance.GetGameData().finalLevelOlko))
        {
            olko.ShootBad(position);
        } else
        {
            olko.Shoot(position);

            PersistenceSystem.instance.setWorldOlkoFound(worldId);
            AchievementManager.instance.UnlockAchievementByName("OLKO");

            DOVirtual.DelayedCall(2, () =>
            {
                MainVFX.instance.CheckIfOlkoExpansionUnlocked();
            });
        }

        display?.GrivaEffect();

        onOlkoCallback?.Invoke();
    }

    public GameObject olkoEffectPrefab;

    #endregion

    void UpdateQuestionSelector()
    {
        if (display == null)
        {
            return;
        }
        // Shows the question selector only while spelling with a pending question that the display
        // says needs one.
        if (state == State.SPELLING && display.GetQuestionTargetIndex() != -1 && display.NeedsSelector())
        {
            selectorSys.ShowQuestionSelector(selectorHasW, display.GetQuestionSource(), display.GetQuestionTargetTile());
        }
        else
        {
            selectorSys.HideQuestionSelector();
        }
    }

    #region HINT

    public string getIdString()
    {
        // Both ids are shown 1-based, and the world numbers 10 to 14 become A to E. For example,
        // worldId 9 and levelId 2 give "A-3", and worldId 3 and levelId 0 give "4-1".
        string worldString = (worldId + 1).ToString();
        if (worldString == "10")
        {
            worldString = "A";
        }
        if (worldString == "11")
        {
            worldString = "B";
        }
        if (worldString == "12")
        {
            worldString = "C";
        }
        if (worldString == "13")
        {
            worldString = "D";
        }
        if(worldString == "14")
        {
            worldString = "E";
        }
        return worldString + "-" + (levelId + 1);
    }

    public int getWorldId()
    {
        return worldId;
    }

    public void SetDaily(string hint)
    {
        isDaily = true;
        hintDaily = hint;
    }

    public string getHint()
    {
        // A daily hint wins over the level data, and with neither set the result is empty.
        if (isDaily)
        {
            return hintDaily;
        }
        else if (levelData != null)
        {
            return levelData.hints;
        }
        return "";
    }

    #endregion

    /// <summary>
    /// Empty hook for subclasses, called when a locked number tile is clicked in the demo.
    /// </summary>
    protected virtual void SpecialOnClickLockedLevelOnDemo()
    {

    }

    protected virtual bool IsLastClickedTile(GridObject obj)
    {
        // With a controller only the tile before the head counts, so selecting the head again does
        // not back up. With the mouse either one counts.
        if(GamepadCursorManager.instance.usingController)
        {
            return clickedTiles.Count > 1 &&obj == clickedTiles[clickedTiles.Count - 2];
        }
        return (clickedTiles.Count > 0 && obj == clickedTiles[clickedTiles.Count - 1]) || (clickedTiles.Count > 1 && obj == clickedTiles[clickedTiles.Count - 2]);
    }

    protected virtual bool CheckDoubleBack(GridObject obj)
    {
        return clickedTiles.Count > 1 && clickedTiles[clickedTiles.Count - 2] == obj;
    }

    protected virtual bool CheckSameTile(GridObject obj)
    {
        return clickedTiles.Count > 0 && clickedTiles[clickedTiles.Count - 1] == obj;
    }

    public GridObject GetGamepadTile()
    {
        // World grids choose their own starting level. Other grids start the gamepad cursor at the
        // top-left tile.
        if(this is WorldGrid)
        {
            return ((WorldGrid)this).GetGamepadLevel();
        } else
        {
            return GetLeftmostTopmostTile();
        }
    }

    public GridObject GetLeftmostTopmostTile()
    {
        if(objects.Count == 0)
        {
            return null;
        }
        // Picks the highest row, then the smallest x within it. Returns null with no tiles.
        GridObject result = objects[0];
        foreach(GridObject g in objects)
        {
            if (g.pos.y > result.pos.y)
            {
                result = g;
            } else if(g.pos.y == result.pos.y)
            {
                if(g.pos.x < result.pos.x)
                {
                    result = g;
                }
            }
        }

        return result;
    }

    public GridObject GetLeftmostBottommostTile()
    {
        if (objects.Count == 0)
        {
            return null;
        }
        // Picks the lowest row, then the smallest x within it.
        GridObject result = objects[0];
        foreach (GridObject g in objects)
        {
            if (g.pos.y < result.pos.y)
            {
                result = g;
            }
            else if (g.pos.y == result.pos.y)
            {
                if (g.pos.x < result.pos.x)
                {
                    result = g;
                }
            }
        }

        return result;
    }

    public GridObject GetRightmostTopmostTile()
    {
        if (objects.Count == 0)
        {
            return null;
        }
        // Picks the highest row, then the largest x within it.
        GridObject result = objects[0];
        foreach (GridObject g in objects)
        {
            if (g.pos.y > result.pos.y)
            {
                result = g;
            }
            else if (g.pos.y == result.pos.y)
            {
                if (g.pos.x > result.pos.x)
                {
                    result = g;
                }
            }
        }

        return result;
    }

    public Vector2Int GetLeftmostTopmostPos()
    {
        // Always returns (0,0).
        return Vector2Int.zero;
    }

    #region TILES

    public GridObject spawnTile(Vector2Int pos, string letter, bool blacked = false, bool pixel = false)
    {
        GameObject gridObj;
        if(!pixel)
        {
             gridObj = Instantiate(tilePrefab, tilesParent);
        } else
        {
            gridObj = Instantiate(tilePrefabPixel, tilesParent);
        }

        GridObject obj = gridObj.GetComponent<GridObject>();
        // The tile is set up before it is registered, so it joins `objects` already positioned.
        obj.Setup(this, pos, letter, blacked);
        objects.Add(obj);
        return obj;
    }

    public void despawnTile(Vector2Int pos)
    {
        // Removes only the first tile found at the cell.
        GridObject obj = GetTileInPos(pos);
        objects.Remove(obj);
        Destroy(obj.gameObject);
    }

    public void Demolish()
    {
        // Resets with `isWorldGrid` false, which deactivates the tiles with animation, before the
        // grid is destroyed. worldId 8 also records completion and blackout.
        ResetLevel(false, false);
        display.Hide();
        Destroy(gameObject);
        if(worldId == 8)
        {
            PersistenceSystem.instance.setLevelCompleted(8, 0);
            PersistenceSystem.instance.setWorldBlacked(8);
        }
    }

    public void MarkCompleted()
    {
        completed = true;
    }

    public void SetWorld(int worldId)
    {
        this.worldId = worldId;
    }

    public virtual void StartAnimationPixel()
    {
        gameObject.SetActive(true);
        float maxDelay = 0;
        foreach (GridObject g in objects)
        {
            // Tiles spawn outward from the centre. On 3x3 the centre is (1,1): the centre tile
            // waits 0.5 s and a corner tile waits 1.414 / 5 + 0.5 ≈ 0.78 s.
            float delay = Vector2.Distance(g.GetPos(), new Vector2(size.x, size.y) / 2 + new Vector2(-0.5f, -0.5f)) / 5 + 0.5f;
            maxDelay = Mathf.Max(maxDelay, delay);
            g.SpawnPixel(delay);
        }
        DOVirtual.DelayedCall((size.x * size.y / 2f / 20) - 0.75f, () =>
        {
        });
    }

    #endregion

    public void SetUI(LevelUI ui)
    {
        levelUI = ui;
        // A new UI is fitted at once, since FitToScreen only refits UI already attached.
        levelUI.FitToScreen();
    }

    public LevelUI GetUI()
    {
        return levelUI;
    }

    public Vector2Int GetDirection()
    {
        // Returns zero with fewer than two tiles, outside SPELLING, or when the head is X or '?',
        // where the next direction is free. Otherwise it recomputes `direction` and stores it.
        if (clickedTiles.Count > 1 && state == State.SPELLING)
        {
            if (currentWord[currentWord.Length - 1] == 'X' || currentWord[currentWord.Length - 1] == '?')
            {
                return Vector2Int.zero;
            }

            Vector2 pos1 = clickedTiles[clickedTiles.Count - 1].pos;
            Vector2 pos2 = clickedTiles[clickedTiles.Count - 2].pos;
            direction = Vector2Int.RoundToInt((pos1 - pos2).normalized); 
            return direction;
        }

        return Vector2Int.zero;
    }
    
    public virtual bool IsInteractable()
    {
        return spawned && !completed;
    }

    public virtual bool IsSolved()
    {
        return completed;
    }

    string GetAppropiateText()
    {
        // Mobile text wins when set. Otherwise the controller text is used when set, with {a} and
        // {b} replaced by sprites 0 and 1 in dark mode or 2 and 3 otherwise. The fallback is
        // `textLocId`.
        if(PersistenceSystem.MOBILE)
        {
            if(textLocIdMobile != "")
            {
                return Localization.instance.get(textLocIdMobile);
            }
        }
        if (GamepadCursorManager.instance.usingController)
        {
            if (textLocIdGamepad != "")
            {
                string text = Localization.instance.get(textLocIdGamepad);
                if (MainVFX.instance.IsDarkMode())
                {
                    text = text.Replace("{a}", "<sprite=0>");
                    text = text.Replace("{b}", "<sprite=1>");
                }
                else
                {
                    text = text.Replace("{a}", "<sprite=2>");
                    text = text.Replace("{b}", "<sprite=3>");
                }
                return text;
            }
        }
        return Localization.instance.get(textLocId);
    }

    protected void UpdateText()
    {
        if(!tmp)
        {
            return;
        }
        // Unchanged text returns before the reveal restarts. When `textLocId` is empty, the
        // existing text is revealed again.
        if (textLocId != "")
        {           
            string newText = GetAppropiateText();
            if (newText == tmp.text)
            {
                return;
            }
            tmp.text = newText;
            // If the font cannot build the mesh, the text is cleared and the error is logged.
            try
            {
                tmp.ForceMeshUpdate();
            }
            catch (System.Exception)
            {
                Debug.LogError("FONT ERROR");
                tmp.text = "";
            }
        }

        tmp.alpha = 0;
        tmp.maxVisibleCharacters = 0;

        if (textRevealTween != null)
        {
            textRevealTween.Kill();
        }

        if (tmp.text.Length > 0)
        {
            int stringLength = tmp.GetParsedText().Length;

            // Reveals one character per 0.02 s after a 0.5 s delay, so 100 parsed characters take
            // 2 s. Each step plays the typewriter sound, which stops on completion.
            textRevealTween = DOVirtual.Int(0, stringLength, stringLength * 0.02f, value =>
            {
                tmp.alpha = 1;
                tmp.maxVisibleCharacters = value;

                MainAudio.instance.PlayTypewriter();
            }).SetDelay(0.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                MainAudio.instance.StopTypewriter();
            });
        }

        usingGamepad = GamepadCursorManager.instance.usingController;
    }

    public void Exit()
    {
        if(textRevealTween.IsActive())
            textRevealTween.Kill();
        MainAudio.instance.StopTypewriter();

        selectorSys.Hide();
    }

    protected virtual void OnScreenSizeChanged()
    {
        FitToScreen();
    }

    protected virtual void FitToScreen()
    {
        // Fitting is off per grid or for worldId 12. Scaling applies only on mobile, while text
        // placement runs on every platform.
        if (!fitLevelToScreen || worldId == 12)
        {
            return;
        }

        if (PersistenceSystem.MOBILE)
        {
            if(Camera.main.aspect < 1)
            {
                // In portrait the board scales to fill 90% of the view width, capped at 1.3. With
                // orthographic size 5 and aspect 0.5 the view is 5 wide, and a 3x3 board of 2.67
                // gives min(4.5 / 2.67, 1.3) = 1.3. `cellSizeMult` keeps pointer mapping in step
                // with the scale.
                float theoricWidth = size.x * cellSize.x;
                float width = Camera.main.orthographicSize * Camera.main.aspect;
                if (theoricWidth < width * 2 + 0.9f)
                {
                    float s = Mathf.Min((width * 2) * 0.9f / theoricWidth, 1.3f);
                    levelBody.localScale = new Vector2(s, s);
                    cellSizeMult = s;
                }
            } else
            {
                // In landscape the board height is compared with 90% of the view height. Boards
                // above that keep their current scale.
                float theoricHeight = size.y * cellSize.y;
                float height = Camera.main.orthographicSize;
                if (theoricHeight < height * 2 * 0.9f)
                {
                    float s = Mathf.Min((height * 2) * 0.9f / theoricHeight, 1.3f);
                    levelBody.localScale = new Vector2(s, s);
                    cellSizeMult = s;
                }
            }
        }

        if (tmp != null)
        {
            // Each pass restarts from `textRefPos` and font size 4, then adds offsets for tall
            // boards, portrait and mobile.
            tmp.fontSize = 4;
            tmp.transform.localPosition = textRefPos;

            if(size.y >= 5)
            {
                tmp.transform.localPosition += Vector3.down / 2;
            }
            
            if(Camera.main.aspect < 1)
            {
                tmp.transform.localPosition += Vector3.down;
            }

            if (PersistenceSystem.MOBILE)
            {
                tmp.transform.localPosition += Vector3.down;
                tmp.fontSize = 5;

                if(Camera.main.aspect < 1)
                {
                    SetSize(tmp.rectTransform, new Vector2(10f, 2.5f));
                }
                else
                {
                    SetSize(tmp.rectTransform, new Vector2(20f, 2.5f));
                }
            }
        }

        if (levelUI != null)
        {
            levelUI.FitToScreen();
        }

        selectorSys.FitToScreen();
    }

    public void SetWidth(RectTransform trans, float newSize)
    {
        SetSize(trans, new Vector2(newSize, trans.rect.size.y));
    }

    public void SetSize(RectTransform trans, Vector2 newSize)
    {
        // Resizes around the pivot by splitting the change between the two offsets. With pivot
        // 0.5, a width change from 10 to 20 moves offsetMin.x by -5 and offsetMax.x by +5.
        Vector2 oldSize = trans.rect.size;
        Vector2 deltaSize = newSize - oldSize;
        trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
    }

    public string GetDuds()
    {
        if (levelData != null)
        {
            return levelData.duds;
        }
        return "";
    }

    #region GAMEPAD

    /// <summary>
    /// Stays 1 until FitToScreen or SetCellSizeMult sets it. Only the scaled cell lookup and the
    /// gizmos read it.
    /// </summary>
    float cellSizeMult = 1f;

    public void SetCellSizeMult(float mult)
    {
        cellSizeMult = mult;
    }

    void OnClickPerformed()
    {
        // Mirrors the mouse handling in Update for controller clicks, with the same flag and
        // same-frame guards.
        if (state == State.GRIVA && !grivaFlag && !sameFrame)
        {
            // A gamepad click aims at the screen centre.
            Vector2 mousePosition = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            DoGriva(mousePosition);
            grivaFlag = true;
        }

        if (state == State.OLKO && !olkoFlag && !sameFrame)
        {
            Vector2 mousePosition = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            // Set before DoOlko, as in Update, because DoOlko's reset clears it.
            olkoFlag = true;
            DoOlko(mousePosition);
        }
    }

    #endregion
}
