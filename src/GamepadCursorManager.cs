/*
 * Turns gamepad input from the PlayerControls actions into cursor behaviour, working in one of
 * four modes: NONE, GRID (stepping over the cells of a Grid), HOTSPOTS (jumping between the
 * hotspots of a GamepadHotspotGroup) and MONUMENT_DROP (placing a grabbed monument piece). The
 * input callbacks set in Awake either store stick values in move, which Update and MoveInGrid poll
 * each frame, or call a handler. Grid movement runs MoveInGrid → MoveCursor → SetNewTarget,
 * sharing currentGrid, currentPosInGrid, currentGridTarget, tileCursorLockedIn and the
 * echo/swapCooldown repeat timer. SetGrid must run before grid mode can work, and SetHotspotGroup
 * must run before hotspot mode can work; GrabMonumentPiece enters MONUMENT_DROP, and a click
 * (confirm) or undo (cancel) leaves it. Other objects hook button presses through the public
 * callback fields.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GamepadCursorManager : Singleton<GamepadCursorManager>
{
    /// <summary>
    /// Parameterless delegate types, one for each button forwarded to outside listeners; each is
    /// the type of the matching public callback field below.
    /// </summary>
    public delegate void OnClickPerformed();
    public delegate void OnSpecialPerformed();
    public delegate void OnArrowUpPerformed();
    public delegate void OnArrowDownPerformed();
    public delegate void OnArrowLeftPerformed();
    public delegate void OnArrowRightPerformed();
    public delegate void OnNextLevelPerformed();
    public delegate void OnPrevLevelPerformed();
    public delegate void OnUndoPerformed();

    /// <summary>
    /// Created in Awake and enabled in OnEnable; the Gameplay action callbacks only fire once the
    /// map is enabled.
    /// </summary>
    private PlayerControls controls;
    public GameObject tileCursor;

    /// <summary>
    /// Set by SetGrid; any GRID or MONUMENT_DROP logic that dereferences it assumes SetGrid has
    /// run.
    /// </summary>
    private Grid currentGrid;
    /// <summary>
    /// Tile under the cursor, or null when the cursor sits on an empty cell, which is possible only
    /// while not locked in.
    /// </summary>
    private GridObject currentGridTarget;
    private GridObject previousGridTarget;
    /// <summary>
    /// Cell coordinate of the cursor; MoveInGrid re-syncs it to currentGridTarget.pos whenever a
    /// target exists.
    /// </summary>
    private Vector2Int currentPosInGrid;

    /// <summary>
    /// Each callback is invoked with ?.Invoke by its handler, so leaving it null means nothing
    /// happens beyond this class's own handling.
    /// </summary>
    public OnClickPerformed onClickCallback = null;
    public OnSpecialPerformed onSpecialCallback = null;
    public OnArrowUpPerformed onArrowUpCallback = null;
    public OnArrowDownPerformed onArrowDownCallback = null;
    public OnArrowRightPerformed onArrowRightCallback = null;
    public OnArrowLeftPerformed onArrowLeftCallback = null;
    public OnNextLevelPerformed onNextLevelCallback = null;
    public OnPrevLevelPerformed onPrevLevelCallback = null;
    public OnUndoPerformed onUndoCallback = null;
    enum GAMEPADMODE { NONE, GRID, HOTSPOTS, MONUMENT_DROP};

    /// <summary>
    /// Seconds left before a held stick may step again; MoveCursor sets 0.25 after the first step
    /// of a hold and 0.1 after each repeat.
    /// </summary>
    float swapCooldown = 0f;
    /// <summary>
    /// Left stick value, written by the Move callbacks and reset to zero on cancel.
    /// </summary>
    public Vector2 move = new Vector2();
    public Vector2 move2 = new Vector2();
    /// <summary>
    /// True from a click press until its release (ClickCanceled), and also cleared by SetGrid.
    /// </summary>
    public bool click = false;

    GamepadHotspot currentHS = null;
    GamepadHotspotGroup currentHSGroup = null;
    /// <summary>
    /// False means the next stick step is the first of a hold and ignores swapCooldown; MoveInGrid
    /// clears it when the stick returns near centre, and releaseLockIn clears it too.
    /// </summary>
    bool echo = true;

    public bool usingController = false;
    /// <summary>
    /// For hotspot groups without echo: re-armed when the stick falls below 0.2 and disarmed by
    /// each hotspot move, so one push gives one move.
    /// </summary>
    bool canMoveAgain = false;

    /// <summary>
    /// Set when a click starts spelling; while true, MoveCursor restricts direction and walks past
    /// empty and blacked cells.
    /// </summary>
    private bool tileCursorLockedIn = false;
    /// <summary>
    /// When true, the cursor lerps use t = 1, so the cursor jumps to its target instead of sliding.
    /// </summary>
    private bool gamepadCursorDisabled = false;
    /// <summary>
    /// Smoothed hotspot position that the hotspot-mode cursor follows.
    /// </summary>
    Vector2 tHotspotPosition = Vector2.zero;

    /// <summary>
    /// Whether the tile cursor should be shown; Update and MoveInGrid also use it as a gate for
    /// grid input.
    /// </summary>
    bool gridCursorVisible = false;
    /// <summary>
    /// Reset to 0 on lock-in and increased each Update.
    /// </summary>
    float timeSinceLockedIn = 0f;
    public GamepadCursorAnimation gamepadCursorAnim;
    /// <summary>
    /// Repeat spacing for echo hotspot groups: each move adds 0.15, and moves are allowed only once
    /// it has counted down below 0. From 0, one frame of 0.016 s gives -0.016, a move then makes it
    /// 0.134, and the next move waits about that long.
    /// </summary>
    float echoTime = 0f;

    /// <summary>
    /// Reset by SetNewTarget and increased each GRID-mode frame.
    /// </summary>
    float timeSinceLeftTile = 0f;

    /// <summary>
    /// Set when undo cancels a monument drop and cleared at the end of every Update; BlockUndo
    /// reports it so other undo listeners can skip that same press.
    /// </summary>
    bool blockUndoForAFrame = false;

    /// <summary>
    /// Lets Update snap the cursor on the first frame it becomes visible instead of sliding in from
    /// an old position.
    /// </summary>
    bool wasCursorVisiblePreviousFrame = false;

    GAMEPADMODE gamepadMode = GAMEPADMODE.NONE;
    /// <summary>
    /// Saved by StopForABit and restored by Unstop.
    /// </summary>
    GAMEPADMODE previousGamepadMode = GAMEPADMODE.NONE;
    /// <summary>
    /// tileCursor must be assigned before Awake, since its alpha is set to 0 at the end so it can
    /// fade in later.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        controls = new PlayerControls();
        // Axis actions need both performed and canceled handlers so that releasing the stick
        // resets the stored value to zero; button actions only use performed, except Click, whose
        // release clears click.
        controls.Gameplay.Move.performed += ctx =>
        {
            move = ctx.ReadValue<Vector2>();
        };
        controls.Gameplay.Move.canceled += ctx =>
        {
            move = Vector2.zero;
        };

        controls.Gameplay.Move2.performed += ctx =>
        {
            move2 = ctx.ReadValue<Vector2>();
        };
        controls.Gameplay.Move2.canceled += ctx =>
        {
            move2 = Vector2.zero;
        };

        controls.Gameplay.Click.performed += ctx => {
            ClickPerformed();
        };
        controls.Gameplay.Click.canceled += ctx => {
            ClickCanceled();
        };

        controls.Gameplay.Undo.performed += ctx =>
        {
            UndoPerformed();
        };

        controls.Gameplay.Reset.performed += ctx =>
        {
            ResetPerformed();
        };


        controls.Gameplay.Back.performed += ctx => {
            BackPerformed();
        };
        controls.Gameplay.Special.performed += ctx => {
            SpecialPerformed();
        };
        controls.Gameplay.NextWorld.performed += ctx => {
            NextWorldPerformed();
        };
        controls.Gameplay.PrevWorld.performed += ctx => {
            PrevWorldPerformed();
        };
        controls.Gameplay.ArrowUp.performed += ctx => {
            ArrowUpPerformed();
        };
        controls.Gameplay.ArrowDown.performed += ctx => {
            ArrowDownPerformed();
        };
        controls.Gameplay.ArrowRight.performed += ctx => {
            ArrowRightPerformed();
        };
        controls.Gameplay.ArrowLeft.performed += ctx => {
            ArrowLeftPerformed();
        };
        controls.Gameplay.NextLevel.performed += ctx => {
            NextLevelPerformed();
        };
        controls.Gameplay.PrevLevel.performed += ctx => {
            PrevLevelPerformed();
        };
        controls.Gameplay.NextHint.performed += ctx => {
            NextHintPerformed();
        };

        // Initially set the tile cursor to invisible
        tileCursor.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
    }

    /// <summary>
    /// Enabling the Gameplay map is what makes the callbacks registered in Awake fire.
    /// </summary>
    private void OnEnable()
    {
        controls.Gameplay.Enable();
    }

    private void Start()
    {
        // On Steam Deck the controller mode starts at once; StopUsingGamepad refuses to leave it
        // there.
        if(Steamworks.SteamUtils.IsSteamRunningOnSteamDeck()) StartUsingGamepad();
    }

    /// <summary>
    /// Moves the tile cursor instantly to the spot the per-frame lerps head toward, using the same
    /// offsets, so a mode or target change does not show a slide.
    /// </summary>
    private void SnapCursor()
    {
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            // Also resets tHotspotPosition so the hotspot smoothing starts from the snapped spot;
            // this needs currentHS to be non-null.
            tHotspotPosition = this.currentHS.GetPosition() + new Vector2(0.15f, -0.15f);
            tileCursor.transform.position = tHotspotPosition;
        }
        if (gamepadMode == GAMEPADMODE.GRID && currentGrid != null)
        {
            // Occupied cells use the tile's own transform; empty cells use the grid's cell
            // position.
            if (currentGridTarget != null) tileCursor.transform.position = currentGridTarget.transform.position + new Vector3(-0.07f, 0.07f);
            else tileCursor.transform.position = currentGrid.GetPositionFromPos(currentPosInGrid) + new Vector2(-0.07f, 0.07f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Any stick push past 0.5 switches to controller mode, even while the mouse is in use.
        if (move.magnitude > 0.5f) StartUsingGamepad();

        if (!usingController)
        {
            // Fades the tile cursor's alpha toward 0 at rate 10·Δt; at 60 fps each frame closes
            // about a sixth of the remaining gap.
            tileCursor.GetComponent<SpriteRenderer>().color = Color.Lerp(tileCursor.GetComponent<SpriteRenderer>().color, new Color(1f, 1f, 1f, 0f), Time.deltaTime * 10);
        }


        if (!usingController) return;

        // The tile cursor is shown only when it is meant to be visible, no navigation transition
        // is running, clickables are usable and no notification is open.
        bool enableManually = usingController && gridCursorVisible && !MainNavigation.instance.moving && MainNavigation.instance.CanUseClickables() && !MainVFX.instance.IsNotificationOpen();

        if (enableManually && gamepadMode == GAMEPADMODE.GRID)
        {
            // In GRID mode this reads currentGrid without a null check, so GRID mode expects a
            // grid to be set.
            if (!currentGrid.IsInteractable()) enableManually = false;
        }

        if (enableManually)
        {
            tileCursor.GetComponent<SpriteRenderer>().color = Color.Lerp(tileCursor.GetComponent<SpriteRenderer>().color, Color.white, Time.deltaTime * 10);
            CursorManager.instance.Show();
            // Snaps on the first visible frame, using the value stored at the end of the previous
            // Update.
            if (!wasCursorVisiblePreviousFrame) SnapCursor();
        }
        else
        {
            tileCursor.GetComponent<SpriteRenderer>().color = Color.Lerp(tileCursor.GetComponent<SpriteRenderer>().color, new Color(1f, 1f, 1f, 0f), Time.deltaTime * 10);
            // In grid and drop modes the tile cursor stands in for the system cursor, so hiding
            // one hides both; in other modes the system cursor stays shown.
            if (usingController && (gamepadMode == GAMEPADMODE.GRID || gamepadMode == GAMEPADMODE.MONUMENT_DROP)) CursorManager.instance.Hide();
            else CursorManager.instance.Show();
        }

        timeSinceLockedIn += Time.deltaTime;

        // A left mouse press hands control back to the mouse, except on Steam Deck.
        if (Input.GetMouseButtonDown(0))
        {
            StopUsingGamepad();
        }


        switch (gamepadMode)
        {
            case GAMEPADMODE.GRID:
                gridCursorVisible = true;
                // An unbuilt MonumentsGrid is played through its pieces hotspot group, so GRID
                // mode switches itself to HOTSPOTS.
                if(currentGrid != null && currentGrid is MonumentsGrid && !(currentGrid as MonumentsGrid).IsBuilt())
                {
                    gamepadMode = GAMEPADMODE.HOTSPOTS;
                    SetHotspotGroup((currentGrid as MonumentsGrid).GetPiecesHotspotGroup());
                } else
                {
                    timeSinceLeftTile += Time.deltaTime;
                    // A zero offset makes MoveInGrid poll the stick and make the cursor follow the
                    // current cell.
                    MoveInGrid(Vector2.zero);
                }
                break;

            case GAMEPADMODE.HOTSPOTS:
                
                // With no group there is nothing to point at, so only the system cursor is hidden.
                if (currentHSGroup == null)
                {
                    if(usingController) CursorManager.instance.Hide();
                    break;
                }
                // Groups without the tile cursor drive the system cursor itself along the smoothed
                // hotspot position at (0.15, -0.15). Groups with it track (-0.07, 0.07), the tile
                // cursor follows, and the system cursor is pinned to the tile cursor's corner.
                if (!currentHSGroup.showTileCursor)
                {
                    // A Lerp t of 30·Δt moves half the gap per frame at 60 fps; Vector2.Lerp
                    // clamps t at 1, so frames slower than 1/30 s snap.
                    tHotspotPosition = Vector2.Lerp(tHotspotPosition, this.currentHS.GetPosition() + new Vector2(0.15f, -0.15f), Time.deltaTime * 30f);
                    CursorManager.instance.Kidnap(tHotspotPosition);
                } else
                {
                    tHotspotPosition = Vector2.Lerp(tHotspotPosition, this.currentHS.GetPosition() + new Vector2(-0.07f, 0.07f), Time.deltaTime * 30f);
                    CursorManager.instance.Kidnap(tileCursor.transform.position + new Vector3(0.35f, -0.3f));
                }
                gridCursorVisible = currentHSGroup.showTileCursor;
                if (gridCursorVisible)
                {
                    tileCursor.transform.position = Vector3.Lerp(tileCursor.transform.position, tHotspotPosition, gamepadCursorDisabled ? 1 : Time.deltaTime * 30f);
                }

                // Non-echo groups move once per push (the stick must drop below 0.2 to re-arm);
                // echo groups repeat while the stick is held past 0.5, spaced by echoTime.
                if (!currentHSGroup.hasEcho)
                {
                    if (move.magnitude < 0.2f) canMoveAgain = true;
                    else
                    {
                        if (canMoveAgain)
                        {
                            MoveCursorAnalog(move);
                        }
                    }
                } else
                {
                    if (echoTime < 0f)
                    {
                        if (move.magnitude > 0.5f) MoveCursorAnalog(move);
                    } else
                    {
                        echoTime -= Time.deltaTime;
                    }
                }
                break;
            
            case GAMEPADMODE.MONUMENT_DROP:
                gridCursorVisible = true;
                // Drop mode passes a (-0.1, 0.1) nudge that is added to the cursor's target
                // position.
                MoveInGrid(new Vector2(-0.1f,0.1f));
                break;
            
            case GAMEPADMODE.NONE:
                CursorManager.instance.Hide();
                gridCursorVisible = false;
                break;
        }

        // Cleared here so the undo block from UndoPerformed lasts only until this point.
        blockUndoForAFrame = false;
        wasCursorVisiblePreviousFrame = enableManually;
    }

    /// <summary>
    /// Per-frame grid stepping for GRID and MONUMENT_DROP. Holding right: first frame echo is
    /// false, so it steps and sets cooldown 0.25 with echo true; after about 0.25 s it steps again
    /// with cooldown 0.1, then every 0.1 s until the stick returns below 0.1.
    /// </summary>
    void MoveInGrid(Vector2 offset)
    {
        if (!gridCursorVisible) return;
        bool ok = usingController && gridCursorVisible && !MainNavigation.instance.moving && MainNavigation.instance.CanUseClickables();
        if (!ok) return;

        // A centred stick resets echo, so the next push steps immediately, bypassing any remaining
        // cooldown.
        if(Mathf.Abs(move.x) < 0.1f && Mathf.Abs(move.y) < 0.1f)
        {
            echo = false;
        }

        if (swapCooldown <= 0f || !echo)
        {
            //Free move in any ortogonal direction? 
            if (!tileCursorLockedIn)
            {
                // Unlocked, the axes are tested independently, so a diagonal push can make two
                // steps in one frame, one horizontal and one vertical.
                if (move.x > 0.5f)
                {
                    MoveCursor(new Vector2Int(1, 0));
                }
                else if (move.x < -0.5f)
                {
                    MoveCursor(new Vector2Int(-1, 0));
                }

                if (move.y > 0.5f)
                {
                    MoveCursor(new Vector2Int(0, 1));
                }
                if (move.y < -0.5f)
                {
                    MoveCursor(new Vector2Int(0, -1));
                }
            }
            else
            {
                // Locked, only the dominant axis counts, so a word path is never extended
                // diagonally.
                if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
                {
                    //Move only on the X axis
                    if (move.x > 0.5)
                    {
                        MoveCursor(new Vector2Int(1, 0));
                    }
                    else if (move.x < -0.5f)
                    {
                        MoveCursor(new Vector2Int(-1, 0));
                    }
                }
                else
                {
                    //Move only on the Y axis
                    if (move.y > 0.5) MoveCursor(new Vector2Int(0, 1));
                    else if (move.y < -0.5f) MoveCursor(new Vector2Int(0, -1));
                }
            }
        }
        else
        {
            // Cooldown only counts down while echo is true and time remains; it is not decremented
            // on frames that step.
            swapCooldown -= Time.deltaTime;
        }



        // The system cursor is pinned to the tile cursor's lower-right corner every frame.
        CursorManager.instance.Kidnap(this.tileCursor.transform.position + new Vector3(0.35f, -0.30f));
        if (currentGrid != null)
        {
            // Follows the current tile, or the empty cell when there is no tile, each with the
            // shared (-0.07, 0.07) offset plus the mode's offset.
            if (currentGridTarget != null) tileCursor.transform.position = Vector3.Lerp(tileCursor.transform.position,
                currentGridTarget.transform.position + new Vector3(-0.07f, 0.07f) + (Vector3)offset, 
                gamepadCursorDisabled ? 1 : 30f * Time.deltaTime);
            else tileCursor.transform.position = Vector3.Lerp(tileCursor.transform.position,
                currentGrid.GetPositionFromPos(currentPosInGrid) + new Vector2(-0.07f, 0.07f) + offset,
                gamepadCursorDisabled ? 1 : 30f * Time.deltaTime);
        }
        if (currentGrid != null && currentGridTarget != null)
        {
            // Keeps the coordinate equal to the target's own pos so later walks start from the
            // tile actually selected.
            currentPosInGrid = currentGridTarget.pos;
        }
    }
    /// <summary>
    /// Moves one step in dir, a single-cell direction, from currentPosInGrid. It does nothing while
    /// held, not ready, or while a notification is open; a stick and a D-pad press both end up
    /// here.
    /// </summary>
    void MoveCursor(Vector2Int dir)
    {
        if (held) return;
        bool ok = usingController && gridCursorVisible && !MainNavigation.instance.moving && MainNavigation.instance.CanUseClickables();
        if (!ok) return;
            if (awaitingInput()) return;
            Vector2Int forcedDirection;
            // When locked in and the grid reports a forced direction, only that axis is allowed,
            // in either sign; a zero forced direction allows any direction.
            if (tileCursorLockedIn)
            {
                forcedDirection = currentGrid.GetDirection();
                if(forcedDirection != Vector2Int.zero)
                {
                    if(dir != forcedDirection && dir != -forcedDirection)
                    {
                        return;
                    }
                }
            }
            print("MOVE CUROS IN " + dir);

        if (gamepadMode == GAMEPADMODE.GRID || gamepadMode == GAMEPADMODE.MONUMENT_DROP)
        {

            Vector2Int target = currentPosInGrid, newPos = currentPosInGrid;
            GridObject target_go = null;

            bool exit = false;

            bool isEchoGrid = currentGrid is EchoGrid;

            // Walks cell by cell along dir and ends only through a break: leaving the gamepad
            // bounds, or the exit condition below.
            while (!exit)
            {
                target += dir;
                print("Current pos " + currentPosInGrid);
                print("Pointer " + target);

                if (!currentGrid.IsPosInBoundsGamepad(target))
                {
                    break;
                }

                print("IN BOUNDS");
                GridObject target_tile;
                if (isEchoGrid)
                {
                    target_tile = (currentGrid as EchoGrid).GetTileInPosEcho(target);
                } else
                {
                    target_tile = currentGrid.GetTileInPos(target);
                    print("NEW TARGET: " + target_tile);
                }
                // Unlocked, the first in-bounds cell is taken whether empty or occupied, so the
                // cursor moves exactly one cell. Locked, empty cells are skipped, blacked tiles
                // are passed over without becoming the target, and each other tile becomes the
                // candidate.
                if (target_tile != null || !tileCursorLockedIn)
                {
                    if(target_tile != null)
                    {
                        if(tileCursorLockedIn)
                        {
                            if (!target_tile.IsBlacked())
                            {
                                target_go = target_tile;
                                newPos = target_tile.pos;
                            }
                        } else
                        {
                            target_go = target_tile;
                            newPos = target_tile.pos;
                        }
                    } else
                    {
                        newPos = target;
                        target_go = null;
                    }


                    // Locked, the walk stops on the first chosen tile that cannot be crossed. For
                    // example, moving right from (0,0) over an empty (1,0), a crossable (2,0) and
                    // an uncrossable (3,0) lands on (3,0); if (3,0) were out of bounds it would
                    // land on (2,0).
                    if (!tileCursorLockedIn || (target_go != null && !target_go.CanBeCrossed())) break;
                }
            }

            // On an EchoGrid the target is re-set even without a position change, so
            // ForceEchoDirection still runs for the press.
            if (newPos != currentPosInGrid || isEchoGrid)
            {
                currentPosInGrid = newPos;
                SetNewTarget(target_go, dir);

                // The first step of a hold gets a longer 0.25 s delay, and repeats get 0.1 s.
                if (!echo)
                {
                    swapCooldown = 0.25f;
                    echo = true;
                } else
                {
                    swapCooldown = 0.1f;
                }
            }
        }
    }

    /// <summary>
    /// Hotspot-mode move: asks the group for the neighbour of currentHS in dir and switches to it
    /// if it differs. It returns early during the group's input delay, while held, or while a
    /// notification is open.
    /// </summary>
    void MoveCursorAnalog(Vector2 dir)
    {
        if (held) return;
        bool ok = usingController && !MainNavigation.instance.moving && MainNavigation.instance.CanUseClickables();
        if (!ok) return;
        if (awaitingInput()) return;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            if (currentHSGroup.isInInputDelay) return;
            GamepadHotspot next = currentHSGroup.GetNext(currentHS, dir);
            if (next != currentHS)
            {
                currentHS.Unselect();
                currentHS = next;
                // Disarms canMoveAgain so non-echo groups need the stick released before the next
                // move, and adds 0.15 to echoTime to space echo repeats.
                canMoveAgain = false;
                currentHS.Select();
                currentHSGroup.SetLastHovered(currentHS);
                echoTime += 0.15f;
            }
        }
    }

    /// <summary>
    /// While in mouse mode, the first press only switches to controller mode, so that press has no
    /// other effect.
    /// </summary>
    void ClickPerformed()
    {

        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }
        if (gamepadMode == GAMEPADMODE.GRID)
        {
            // In grid mode an open notification consumes the click by closing it.
            if (awaitingInput())
            {
                MainVFX.instance.CloseNotification();
                return;
            }
            else
            {
                // A click while locked in cancels the word in progress and unlocks.
                if (tileCursorLockedIn)
                {
                    tileCursorLockedIn = false;
                    gamepadCursorAnim.PlayUnlock();
                    currentGrid.BackToSpelling();
                    return;
                }
                else
                {
                    // Clicking an empty cell does nothing here, but still reaches the callback
                    // below.
                    if (currentGridTarget != null && currentGridTarget.pos == currentPosInGrid && !this.tileCursorLockedIn)
                    {

                        currentGridTarget.OnMouseDown();

                        // Locks in only if the click left tiles selected and the grid is in
                        // SPELLING or TLAK state; otherwise Bonk plays the tap animation and stays
                        // unlocked.
                        if (currentGrid.clickedTiles.Count > 0)
                        {
                            if (currentGrid.state == Grid.State.SPELLING || currentGrid.state == Grid.State.TLAK)
                            {
                                tileCursorLockedIn = true;
                                timeSinceLockedIn = 0;
                                gamepadCursorAnim.PlayLock();
                            }
                            else
                            {
                                Bonk();
                            }
                        }
                        else
                        {
                            Bonk();
                        }

                    }
                }
                click = true;
            }
        } else if(gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            currentHS.Click();
        } else if(gamepadMode == GAMEPADMODE.MONUMENT_DROP)
        {
            (currentGrid as MonumentsGrid).TryDropGrabbed(true);
            // Confirming a drop with TryDropGrabbed(true) returns to the pieces hotspot group.
            gamepadMode = GAMEPADMODE.HOTSPOTS;
            gamepadCursorAnim.PlayUnlock();
            SnapCursor();
        }

        // The grid branches that return early above skip this callback.
        onClickCallback?.Invoke();

        click = true;
    }

    void UndoPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        // Undo presses are ignored while a notification is open.
        if (awaitingInput()) return;

        // In drop mode, undo cancels the drop with TryDropGrabbed(false) and then continues to the
        // checks below, with blockUndoForAFrame set for this frame.
        if(gamepadMode == GAMEPADMODE.MONUMENT_DROP)
        {
            (currentGrid as MonumentsGrid).TryDropGrabbed(false);
            gamepadMode = GAMEPADMODE.HOTSPOTS;
            gamepadCursorAnim.PlayUnlock();
            SnapCursor();
            blockUndoForAFrame = true;
        }

        // Priority order: a successful grid undo comes first, then closing the daily leaderboard,
        // and only then the outside callback.
        if(currentGrid != null && gridCursorVisible == true && currentGrid.Undo())
        {
            MainAudio.instance.PlayUndo();
            return;
        }

        if(MainNavigation.instance.GetState() == MainNavigation.State.DAILY && MainNavigation.instance.CloseLeaderboard())
        {
            return;
        }

        onUndoCallback?.Invoke();
    }

    void ResetPerformed()
    {
        // This check comes before the controller-mode switch, so a reset press with the grid
        // cursor hidden does not switch to controller mode either.
        if (!gridCursorVisible) return;

        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (MainNavigation.instance.megadisabled) return;

        if (awaitingInput()) return;
        // The reset sound plays only when ResetLevel reports true.
        if (currentGrid != null && currentGrid.ResetLevel(false, false, true))
        {
            MainAudio.instance.PlayReset();
        }
    }

    void ClickCanceled()
    {
        click = false;
    }

    /// <summary>
    /// Records the new target and, while locked in, clicks it with OnMouseDown so that reaching a
    /// tile along a path adds it to the word. It also resets timeSinceLeftTile.
    /// </summary>
    void SetNewTarget(GridObject newTarget, Vector2 dir)
    {
        bool isEchoGrid = currentGrid is EchoGrid;
        previousGridTarget = currentGridTarget;
        currentGridTarget = newTarget;
        if (this.tileCursorLockedIn && currentGridTarget != null)
        {
            if (isEchoGrid)
            {
                // ForceEchoDirection needs a whole-cell direction: dir is normalized and each
                // component rounded, so (0, -1) stays (0, -1).
                dir = dir.normalized;
                Vector2Int intDir = new Vector2Int(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y));
                (currentGrid as EchoGrid).ForceEchoDirection(newTarget.pos, intDir);
                currentGridTarget.OnMouseDown();
            }
            else
            {
                currentGridTarget.OnMouseDown();
            }
        }
        timeSinceLeftTile = 0f;
    }

    /// <summary>
    /// With keepPositionFromMonuments the old cell coordinate is kept and its tile, possibly null,
    /// becomes the target. Otherwise the grid's gamepad tile is used, or its leftmost-topmost
    /// position when there is none.
    /// </summary>
    public void SetGrid(Grid newGrid, bool keepPositionFromMonuments = false)
    {
        if (usingController)
        {
            tileCursor.SetActive(true);
            gridCursorVisible = true;
        }

        currentGrid = newGrid;
        if (keepPositionFromMonuments)
        {
            currentGridTarget = currentGrid.GetTileInPos(currentPosInGrid);
        }
        else
        {
            currentGridTarget = currentGrid.GetGamepadTile();
            if (currentGridTarget != null)
            {
                currentPosInGrid = currentGridTarget.pos;
            }
            else
            {
                currentPosInGrid = currentGrid.GetLeftmostTopmostPos();
            }
        }

        // Entering a grid always means GRID mode, no highlighted hotspot and no lock-in.
        gamepadMode = GAMEPADMODE.GRID;
        ExitHotspotMode();
        releaseLockIn();
        click = false;

        // Subscribes to the grid's word, back-to-spelling and completion events, each of which
        // releases the lock-in.
        currentGrid.onWordSpelledCallback += onGridWordSpelled;
        currentGrid.onBackToSpellingCallback += onGridBackToSpelling;
        currentGrid.onCompleteCallback += onGridSolved;

        // Placed at the bare cell position with alpha 0, so the first frames fade in and lerp to
        // the offset spot.
        tileCursor.transform.position = currentGrid.GetPositionFromPos(currentPosInGrid);
        tileCursor.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
    }
    
    /// <summary>
    /// Switches hotspot mode to a new group, unselecting the old group's hotspot first; that
    /// requires currentHS to be non-null whenever a group is set.
    /// </summary>
    public void SetHotspotGroup(GamepadHotspotGroup hsGroup)
    {

        if(currentHSGroup != null)
        {
            currentHS.Unselect();
        }

        currentHSGroup = hsGroup;

        // A null group hides the tile cursor and leaves gamepadMode as it was, except that
        // HOTSPOTS, which needs a group, falls back to NONE as in CloseHSGroup.
        if (hsGroup == null)
        {
            if (gamepadMode == GAMEPADMODE.HOTSPOTS) gamepadMode = GAMEPADMODE.NONE;
            this.gridCursorVisible = false;
            tileCursor.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
            return;
        }
        print("SET HOTSPOT GROUP: " + currentHSGroup.getHotspotList().Count);
        // Resumes at the group's last hovered hotspot. It is selected now only in controller mode;
        // StartUsingGamepad selects it later otherwise.
        currentHS = currentHSGroup.GetLastHovered();
        print ("FIRST: " + currentHS);
        if(usingController) currentHS.Select();
        gamepadMode = GAMEPADMODE.HOTSPOTS;
        // Plain assignment, so a group keeps only this class's dismiss handler.
        currentHSGroup.onHotspotDismissCallback = OnDismissHSGroup;

        this.gridCursorVisible = currentHSGroup.showTileCursor;

        print("SET HOTSPOT GROUP");

        SnapCursor();

        // Zero lets the first echo move happen after one frame's countdown.
        echoTime = 0f;

        if(hsGroup != null)
        {
            hsGroup.Setup();
        }
    }

    /// <summary>
    /// Exits through MainNavigation when it is idle and enabled; otherwise, only the GRIVAEFFECT
    /// state gets an exit, with extra flags.
    /// </summary>
    void BackPerformed()
    {
        print("BACK PERFORMED");
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (!MainNavigation.instance.moving && !MainNavigation.instance.disabled)
        {
            MainNavigation.instance.OnClickExit(true);
            return;
        }

        if(MainNavigation.instance.GetState() == MainNavigation.State.GRIVAEFFECT)
        {
            MainNavigation.instance.OnClickExit(true, true, true);
            return;
        }
    }

    void SpecialPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        onSpecialCallback?.Invoke();
    }

    void ExitGridMode()
    {
    }

    /// <summary>
    /// Only unselects; currentHS and currentHSGroup keep their values.
    /// </summary>
    void ExitHotspotMode()
    {
        if (currentHS != null) currentHS.Unselect();
    }

    /// <summary>
    /// What this button does depends on navigation state: next world on the map, the dictionary in
    /// a level or the final level, the leaderboard in daily mode. It is ignored while a
    /// notification is open.
    /// </summary>
    void NextWorldPerformed()
    {
        if(!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (MainNavigation.instance.GetState() == MainNavigation.State.WORLDMAP)
        {
            MainNavigation.instance.worldMap.OnClickNext();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            currentGrid.GetUI().OnClickDictionaryButton();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.DAILY)
        {
            MainNavigation.instance.DailyClickLeaderboard();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.FINAL_LEVEL)
        {
            currentGrid.GetUI().OnClickDictionaryButton();
        }
    }

    /// <summary>
    /// Mirrors NextWorldPerformed: previous world on the map, hint button in a level or the final
    /// level, nothing in daily mode.
    /// </summary>
    void PrevWorldPerformed()
    {

        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (MainNavigation.instance.GetState() == MainNavigation.State.WORLDMAP)
        {
            MainNavigation.instance.worldMap.OnClickLeft();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            currentGrid.GetUI().OnClickHintButton();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.FINAL_LEVEL)
        {
            currentGrid.GetUI().OnClickHintButton();
        }
    }

    /// <summary>
    /// The D-pad steps once: one hotspot neighbour, or one MoveCursor step without waiting for
    /// swapCooldown. Nothing moves in NONE or MONUMENT_DROP, but the callback still fires.
    /// </summary>
    void ArrowUpPerformed()
    {

        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            MoveCursorAnalog(Vector2.up);
        }

        if (gamepadMode == GAMEPADMODE.GRID)
        {
            MoveCursor(Vector2Int.up);
        }

        onArrowUpCallback?.Invoke();
    }

    /// <summary>
    /// Same as ArrowUpPerformed, downward.
    /// </summary>
    void ArrowDownPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            MoveCursorAnalog(Vector2.down);
        }

        if (gamepadMode == GAMEPADMODE.GRID)
        {
            MoveCursor(Vector2Int.down);
        }

        onArrowDownCallback?.Invoke();
    }

    /// <summary>
    /// Same as ArrowUpPerformed, to the right.
    /// </summary>
    void ArrowRightPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            MoveCursorAnalog(Vector2.right);
        }

        if (gamepadMode == GAMEPADMODE.GRID)
        {
            MoveCursor(Vector2Int.right);
        }

        onArrowRightCallback?.Invoke();
    }

    /// <summary>
    /// Same as ArrowUpPerformed, to the left.
    /// </summary>
    void ArrowLeftPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS)
        {
            MoveCursorAnalog(Vector2.left);
        }

        if (gamepadMode == GAMEPADMODE.GRID)
        {
            MoveCursor(Vector2Int.left);
        }

        onArrowLeftCallback?.Invoke();
    }

    /// <summary>
    /// Unlike the other handlers, this forwards the press with no controller-mode or notification
    /// check.
    /// </summary>
    void NextLevelPerformed()
    {
        onNextLevelCallback?.Invoke();
    }

    void PrevLevelPerformed()
    {
        onPrevLevelCallback?.Invoke();
    }

    /// <summary>
    /// The next-hint button acts only in a level or the final level.
    /// </summary>
    void NextHintPerformed()
    {
        if (!usingController)
        {
            StartUsingGamepad();
            return;
        }

        if (awaitingInput()) return;
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            currentGrid.GetUI().OnClickNextHintButton();
        }
        if (MainNavigation.instance.GetState() == MainNavigation.State.FINAL_LEVEL)
        {
            currentGrid.GetUI().OnClickNextHintButton();
        }
    }

    /// <summary>
    /// Called by the group on dismissal: grid control resumes while currentHSGroup and currentHS
    /// keep their values.
    /// </summary>
    void OnDismissHSGroup()
    {
        gamepadMode = GAMEPADMODE.GRID;
        if (usingController) this.tileCursor.SetActive(true);
    }

    /// <summary>
    /// Groups other than the current one are ignored; closing the current one leaves no hotspot and
    /// mode NONE.
    /// </summary>
    public void CloseHSGroup(GamepadHotspotGroup ghg)
    {
        if(ghg == currentHSGroup)
        {
            currentHSGroup = null;
            currentHS.Unselect();
            currentHS = null;
            gamepadMode = GAMEPADMODE.NONE;
        }
    }

    /// <summary>
    /// Ignored on Steam Deck; elsewhere it unselects the hotspot and lets the mouse cursor show.
    /// </summary>
    public void StopUsingGamepad()
    {

        if (Steamworks.SteamUtils.IsSteamRunningOnSteamDeck()) return; //If is on the steamdeck, don't

        if (currentHS != null) currentHS.Unselect();
        usingController = false;
        gridCursorVisible = false;
        CursorManager.instance.Show();
    }

    /// <summary>
    /// Re-selects the hotspot that StopUsingGamepad unselected and re-shows the grid cursor in GRID
    /// mode.
    /// </summary>
    public void StartUsingGamepad()
    {
        usingController = true;
        if (gamepadMode == GAMEPADMODE.HOTSPOTS && currentHS != null)
        {
            currentHS.Select();
        }
        if (gamepadMode == GAMEPADMODE.GRID)
        {
            gridCursorVisible = true;
        }
    }


    /// <summary>
    /// All three grid events end any lock-in.
    /// </summary>
    void onGridWordSpelled()
    {
        print("WORD SPELLED");
        releaseLockIn();
    }

    void onGridBackToSpelling()
    {
        releaseLockIn();
    }

    void onGridSolved()
    {
        releaseLockIn();
    }

    /// <summary>
    /// An open notification counts as pending input; most handlers return early on it so the press
    /// goes to the notification.
    /// </summary>
    bool awaitingInput()
    {
        return MainVFX.instance.IsNotificationOpen();
    }

    /// <summary>
    /// Does nothing if not locked. Clearing echo makes the next stick step immediate.
    /// </summary>
    void releaseLockIn()
    {
        print("RELEASE 1");
        if (!tileCursorLockedIn) return;
        print("RELEASE 2");
        gamepadCursorAnim.PlayUnlock();
        tileCursorLockedIn = false;
        echo = false;
    }

    /// <summary>
    /// Plays the tap animation for a click that did not start spelling and keeps the cursor
    /// unlocked.
    /// </summary>
    void Bonk()
    {
        gamepadCursorAnim.PlayTap();
        tileCursorLockedIn = false;
    }

    /// <summary>
    /// Enters drop mode; Update then steers the piece through MoveInGrid until a click confirms or
    /// an undo cancels.
    /// </summary>
    public void GrabMonumentPiece()
    {
        gamepadMode = GAMEPADMODE.MONUMENT_DROP;
        gamepadCursorAnim.PlayLock();
    }

    /// <summary>
    /// The plain cell position, without the cursor's display offsets.
    /// </summary>
    public Vector2 GetMonumentDropPos()
    {
        return currentGrid.GetPositionFromPos(currentPosInGrid);
    }

    /// <summary>
    /// True for the whole of drop mode and for the short stretch after an undo cancelled a drop.
    /// </summary>
    public bool BlockUndo()
    {
        return gamepadMode == GAMEPADMODE.MONUMENT_DROP || blockUndoForAFrame;
    }

    /// <summary>
    /// Blocks MoveCursor and MoveCursorAnalog until Unhold; buttons keep working.
    /// </summary>
    public void Hold()
    {
        held = true;
    }

    public void Unhold()
    {
        held = false;
    }

    bool held = false;

    /// <summary>
    /// Calling it twice without Unstop overwrites the saved mode with NONE, so Unstop would restore
    /// NONE.
    /// </summary>
    public void StopForABit()
    {
        previousGamepadMode = gamepadMode;
        gamepadMode = GAMEPADMODE.NONE;
    }

    /// <summary>
    /// Restores the saved mode and shows the system cursor for GRID or HOTSPOTS; Update then hides
    /// or moves it as the mode needs.
    /// </summary>
    public void Unstop()
    {
        gamepadMode = previousGamepadMode;

        if (previousGamepadMode == GAMEPADMODE.GRID) CursorManager.instance.Show();
        if (previousGamepadMode == GAMEPADMODE.HOTSPOTS) CursorManager.instance.Show();
    }
}
