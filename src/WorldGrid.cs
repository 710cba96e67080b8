/*
 * Builds and runs the level-select grid for one world. The world's layout text is parsed into
 * GridObject tiles: numbered tiles open levels, and the other tiles form a word puzzle whose
 * completion marks the world as blacked. SetupWorld stores the world and UI, then calls Setup,
 * which starts the parsing coroutine. StartAnimation spawns the tiles with staggered delays and
 * sets spawned only when the settle sound plays, and ResetLevel does nothing until then. After
 * that, ResetLevel reloads completion flags from persistence and restyles every tile. Spelling a
 * word that starts on a number tile enters that level, and CheckWin marks the world blacked once
 * every tile is blacked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.InputSystem;
using TMPro;
using System.Linq;
using System;

public class WorldGrid : Grid
{
    World world;

    /// <summary>
    /// When set, each tile placed by the parser has its letter overridden with "#" right after its
    /// setup.
    /// </summary>
    public bool griva;

    /// <summary>
    /// Refreshed from persistence on every ResetLevel; worldBlacked is also set by CheckWin and
    /// SimulateWin, and IsSolved reports it.
    /// </summary>
    bool worldCompleted;
    public bool worldBlacked;

    /// <summary>
    /// Must run before Setup, because the coroutine reads world; the UI field is assigned before
    /// FitToScreen, which reads it, and a null UI leaves display as it was.
    /// </summary>
    public void SetupWorld(World world, WorldLevelUI worldLevelUI)
    {
        this.world = world;
        worldId = world.getPersistenceId();
        if (worldLevelUI)
            display = worldLevelUI.display;
        if (worldLevelUI)
            worldLevelUI.setCurrentLevel(this, world.worldMap);
        this.worldLevelUI = worldLevelUI;

        Setup();
        FitToScreen();
    }

    /// <summary>
    /// When false, SetLevelInaccessible leaves every tile's block state untouched.
    /// </summary>
    public bool mustStartAtOne = true;

    /// <summary>
    /// Coroutines cannot start on an inactive object, so an inactive grid silently skips setup.
    /// </summary>
    public override void Setup(int levelNumber = -1, int worldIndex = -1, bool pixel = false)
    {
        if (!gameObject.activeInHierarchy)
            return;
        StartCoroutine(CoroutineSetupWorld(levelNumber, worldIndex, pixel));
    }

    IEnumerator CoroutineSetupWorld(int levelNumber = -1, int worldIndex = -1, bool pixel = false)
    {
        // World index 2 in an expansion always uses pixel cells; the same condition selects
        // tilePrefabPixel below.
        if (world.index == 2 && world.expansion)
            pixel = true;
        if (pixel)
            cellSize = cellSizePixel;
        else
            cellSize = cellSizeNonPixel;

        // Level numbers follow text order, row by row and left to right, starting at 1.
        int nextLevelNumber = 1;
        string[] lines = levelTilesData.Split('\n');

        size.x = Int32.Parse(lines[0]);
        size.y = Int32.Parse(lines[1]);

        var baseSize = size;
        size.x += padding * 2;
        size.y += padding * 2;

        for (int y = 0; y < baseSize.y; y++)
        {
            int offset = 0;
            for (int x = 0; x < baseSize.x; x++)
            {
                var p = new Vector2Int(x, y);
                var flipY = new Vector2Int(x, baseSize.y - y - 1);
                flipY = flipY + new Vector2Int(padding, padding);
                // offset counts the '*' characters already consumed in this row, so the text
                // column is x + offset rather than x.
                string data = lines[p.y + 2][p.x + offset].ToString();
                
                // For a letter tile the raw character becomes the secret letter while the shown
                // data is cleared; for a '0' tile the secret letter stays "0" while data becomes
                // the level number.
                string secretLetter = data;

                if (data != "-")
                {
                    bool special = false;
                    bool solution = false;

                    bool numeric = false;

                    if (data == "#") { data = ""; secretLetter = ""; }
                    else if (data == "=") { data = ""; secretLetter = ""; special = true; solution = true; }
                    else if (data == "0")
                    {
                        data = nextLevelNumber.ToString();
                        nextLevelNumber++;
                        numeric = true;
                    }
                    else { data = ""; }

                    GameObject obj;
                    if (world.index == 2 && world.expansion) {
                        obj = Instantiate(tilePrefabPixel, tilesParent);
                    } else {
                        obj = Instantiate(tilePrefab, tilesParent);
                    }
                    GridObject go = obj.GetComponent<GridObject>();
                    go.Setup(this, flipY, data, special, solution);
                    // Pavement is shown on solution tiles only for world index 2 outside the
                    // expansion.
                    if (solution && world.index == 2 && !world.expansion)
                    {
                        go.ShowPavement();
                    }

                    if (griva)
                        go.OverrideLetter("#");

                    go.SetSecretLetter(secretLetter);
                    // Showcase disabling runs first, then blocking, which is skipped when the
                    // worldIndex argument is 14, and demo unlocking runs last so it can override
                    // the earlier steps.
                    if (numeric)
                    {
                        SetLevelLockedShowcase(go.GetLevel(), go);
                        if (worldIndex != 14) {
                            SetLevelInaccessible(go.GetLevel(),go);
                            
                        }
                        SetLevelLockedDemo(go.GetLevel(), go);
                    }
                    

                    objects.Add(go);

                    // Each '*' directly after a cell adds one protector to that tile and advances
                    // offset; the length check stops at the end of the line.
                    while (lines[p.y + 2].Length > p.x + offset + 1 && lines[p.y + 2][p.x + offset + 1].ToString() == "*")
                    {
                        go.AddProtector();
                        offset++;
                    }
                }
            }
        }

        UpdateTextDisplay();
        transform.localPosition = new Vector2(0, 0);
        if (textLocId != "")
            tmp.text = Localization.instance.get(textLocId);
        // Returns early here unless spawned is already true, which it is not after the first
        // StartAnimation.
        ResetLevel();

        yield return null;
    }

    public override void Update()
    {
        base.Update();
    }

    public void SpawnInstant()
    {
        foreach (GridObject go in objects)
        {
            go.SpawnInstant();
        }
        spawned = true;
    }

    public override void StartAnimation(float customDelay = 0, bool flip = false)
    {
        gameObject.SetActive(true);
        StartCoroutine(StartAnimationCoroutine(customDelay, flip));
    }

    /// <summary>
    /// Each tile's delay is its distance from the grid centre divided by 5, plus 0.5 s and
    /// customDelay; a tile 5 units from the centre appears at 1.5 s plus customDelay, so tiles
    /// ripple outward.
    /// </summary>
    IEnumerator StartAnimationCoroutine(float customDelay = 0, bool flip = false)
    {
        spawned = false;
        float maxTime = 0;
        foreach (GridObject go in objects)
        {
            var dist = Vector2.Distance(go.GetPos(), ((Vector2)size / 2) + new Vector2(-0.5f, -0.5f));
            var time = dist / 5f + 0.5f;
            maxTime = Mathf.Max(maxTime, time);
            go.Spawn(time + customDelay);
            DOVirtual.DelayedCall(time + customDelay, () =>
            {
                MainAudio.instance.PlayLokitePop();
            });

            if (go.isNumber)
            {
                go.unsetAlwaysBlacked();
                if(worldId != 14)
                    SetLevelInaccessible(go.GetLevel(), go);
                SetLevelLockedDemo(go.GetLevel(), go);

                var ld = LevelDatabase.instance.getLevelData(world.getPersistenceId(), go.GetLevel());

                if(ld != null && ld.isSpecial)
                {
                    go.ShowStar();
                }
            }
            else
            {
                go.unsetAlwaysBlackedIfNotFromStart();
                go.Unreveal();
            }
                
        }

        // The settle delay scales with grid area and ignores customDelay; a 10x8 grid gives 80 / 2
        // / 20 - 0.75 = 1.25 s. Only then does spawned become true, which unlocks ResetLevel and
        // IsInteractable.
        DOVirtual.DelayedCall(size.x * size.y / 2f / 20 - 0.75f, () =>
        {
            MainAudio.instance.PlaySettle();
            spawned = true;
        });

        yield return null;
    }

    protected override bool CheckIfSpeltWord(bool doCommand = true)
    {
        if (clickedTiles.Count <= 0)
            return false;

        // "X" characters are stripped before the word is matched.
        string word = display.GetWord().Replace("X", "");
        
        // CheckForKeywords runs first, so a matching keyword is handled even when the first tile
        // is a number; a level is entered only when no keyword matched and the word starts on a
        // number tile.
        if (state == State.SPELLING && !CheckForKeywords(word, doCommand) && clickedTiles[0].isNumber)
        {
            lastLevelEntered = clickedTiles[0].GetLevel();
            world.clickLevelTile(clickedTiles[0].GetLevel());
           
            print("SET LAST LEVEL ENTERED: " + lastLevelEntered);
            ResetLevel();
        }


        // Returns false while the state is still SPELLING; the callback fires and true is returned
        // only after the state has changed.
        if (state == State.SPELLING)
            return false;

        if (onWordSpelledCallback != null)
            onWordSpelledCallback();

        return true;
    }

    public override bool ResetLevel(bool withKey = false, bool isWorldGrid = true, bool resetMonuments = true)
    {
        if (!spawned)
            return false;
        worldCompleted = PersistenceSystem.instance.GetGameData().isWorldCompleted(world.getPersistenceId());
        worldBlacked = PersistenceSystem.instance.GetGameData().isWorldBlacked(world.getPersistenceId());
        // completed is set from the blacked flag before base.ResetLevel runs, so the base reset
        // sees the world's solved state.
        completed = worldBlacked;
        var toReturn = base.ResetLevel(withKey);
        bool wasRevealingEnding = false;
        foreach (GridObject go in objects)
        {
            // A completed level tile stays blacked. An unfinished one is unblocked if the world is
            // blacked, and is otherwise gated by SetLevelInaccessible; world 14 skips both, and
            // the demo unlock is applied last.
            if (go.isNumber)
            {
                bool levelComp = PersistenceSystem.instance.GetGameData().isLevelCompleted(world.getPersistenceId(), go.GetLevel());
                if (levelComp)
                {
                    go.setAlwaysBlacked(false);
                }
                else
                {
                    go.unsetAlwaysBlacked();
                    if(worldId != 14) {
                        if(worldBlacked)
                        {
                            SetLevelAcessible(go.GetLevel(), go);
                        }
                        else
                        {
                            SetLevelInaccessible(go.GetLevel(), go);
                        }
                    }
                    SetLevelLockedDemo(go.GetLevel(), go);
                }

                var ld = LevelDatabase.instance.getLevelData(world.getPersistenceId(), go.GetLevel());

                if (ld != null && ld.isSpecial)
                {
                    go.ShowStar();
                }

                if (worldBlacked && levelComp)
                    go.WorldGridLightUp();
            }
            else
            {
                // Letter tiles have their letters hidden in a blacked world, are revealed in a
                // completed world, and are unrevealed otherwise.
                if (worldBlacked)
                {
                    go.setAlwaysBlacked(false);
                    go.HideLetter();
                }
                else
                {
                    go.unsetAlwaysBlackedIfNotFromStart();

                    if (worldCompleted)
                    {
                        // Both branches reveal the tile the same way; they differ only in
                        // recording that a reveal was needed.
                        if (go.NeedsToBeRevealed())
                        {
                            wasRevealingEnding = true;
                            go.Reveal(true,false);
                            
                        }
                        else
                        {
                            go.Reveal(true, false);
                        }
                    }
                    else
                    {
                        go.Unreveal();
                    }
                }
            }
        }

        // If any tile needed revealing, navigation is disabled for 2 s while the reveal plays.
        if (wasRevealingEnding)
        {
            MainNavigation.instance.Disable();
            DOVirtual.DelayedCall(2, () =>
            {
                MainNavigation.instance.Reenable();
            });
        }
        

        return toReturn;
    }

    /// <summary>
    /// A win needs an empty current word, the SPELLING state, and every tile blacked.
    /// </summary>
    protected override void CheckWin()
    {
        if (currentWord != "")
            return;

        if (state != State.SPELLING)
            return;
        
        foreach (GridObject go in objects)
        {
            if (!go.IsBlacked())
            {
                return;
            }
        }

        // The state stays NONE for the 0.75 s delay and returns to SPELLING only after the win has
        // been persisted and flagged.
        state = State.NONE;
        display.UpdateText("", false, false, null);
        DOVirtual.DelayedCall(0.75f, () =>
        {
            MainAudio.instance.PlayJingle();
            foreach (GridObject go in objects)
            {
                go.Wave();
            }

            PersistenceSystem.instance.setWorldBlacked(world.getPersistenceId());

            MainVFX.instance.CheckIfKeyExpansionUnlocked();
            worldBlacked = true;
            completed = true;
            state = State.SPELLING;
        });

    }

    /// <summary>
    /// In showcase builds outside expansions, special levels are disabled.
    /// </summary>
    private void SetLevelLockedShowcase(int level, GridObject tile)
    {
        if(PersistenceSystem.SHOWCASE && !world.expansion)
        {
            if (LevelDatabase.instance.getLevelData(worldId, level).isSpecial)
                tile.disableLevel();
        }
    }

    /// <summary>
    /// Unless mustStartAtOne is off or the save file is unlocked, every level other than 0 is
    /// blocked until level 0 of this world is completed. For example, while level 0 is unfinished
    /// the tile for level 3 is blocked, and once it is completed all tiles are unblocked.
    /// </summary>
    private void SetLevelInaccessible(int level, GridObject tile)
    {
        if (!mustStartAtOne || PersistenceSystem.instance.GetGameData().getSavefileUnlocked())
        {
            return;
        }
        if(!PersistenceSystem.instance.GetGameData().isLevelCompleted(worldId, 0) && level != 0)
        {
            tile.blockLevel();
        }
        else
        {
            tile.unblockLevel();
        }
    }

    private void SetLevelAcessible(int level, GridObject tile)
    {
        tile.unblockLevel();
    }

    /// <summary>
    /// Only in demo builds, and only for tiles whose level is not -1, this unlocks the tile.
    /// </summary>
    private void SetLevelLockedDemo(int level, GridObject tile)
    {
        if (!PersistenceSystem.DEMO || level == -1)
            return;
        tile.unlockLevel();

    }
    protected override void SpecialOnClickLockedLevelOnDemo()
    {
        world.OpenNewsletterPopup();
    }

    /// <summary>
    /// Re-applies the demo unlock to every number tile.
    /// </summary>
    public void UpdateLockedDemo()
    {
        if (!PersistenceSystem.DEMO)
            return;

            foreach (GridObject go in objects)
        {
            if (go.isNumber)
            {
                SetLevelLockedDemo(go.GetLevel(), go);
            }
        }
    }

    WorldLevelUI worldLevelUI;

    public void connectToUI(WorldLevelUI ui)
    {
        ui.setCurrentLevel(this, world.worldMap);
        this.worldLevelUI = ui;
    }

    /// <summary>
    /// Clears the spelling state, the command history and every tile's click and spent state;
    /// Deactivate receives worldCompleted.
    /// </summary>
    public void ResetWorldLevel()
    {
        currentWord = "";
        clickedTiles.Clear();
        display.UpdateText("", false, false, null);
        commandManager.Reset();
        completed = false;
        foreach (GridObject go in objects)
        {
            go.Drop();
            go.UnsetClicked();
            go.Deactivate(worldCompleted);
            go.UnsetSpent();
            go.ClearIfBed();
        }
    }

    /// <summary>
    /// Stays -1 until a level is entered by spelling.
    /// </summary>
    int lastLevelEntered = -1;

    /// <summary>
    /// With no level entered yet, this returns the lowest-numbered tile. Otherwise it returns the
    /// tile matching lastLevelEntered, falling back to the first number tile in objects order when
    /// none matches. It returns null when there are no number tiles.
    /// </summary>
    public GridObject GetGamepadLevel()
    {
        print("GET GAMEPAD LEVEL: " + lastLevelEntered);
        GridObject toReturn = null;
        foreach (GridObject go in objects)
        {
            if (go.isNumber)
            {
                if (toReturn == null)
                {
                    toReturn = go;
                }
                else
                {
                    if (lastLevelEntered < 0)
                    {
                        if (go.GetLevel() < toReturn.GetLevel())
                        {
                            toReturn = go;
                        }
                    }
                    else
                    {
                        if(go.GetLevel() == lastLevelEntered)
                        {
                            toReturn = go;
                        }
                    }
                }
            }
        }

        return toReturn;
    }

    /// <summary>
    /// The grid cannot be used until spawned, or while the world map is travelling.
    /// </summary>
    public override bool IsInteractable()
    {
        if (world.worldMap != null)
            return spawned && !world.worldMap.isTraveling();

        return spawned;
    }

    public void SetSpawned(bool sp)
    {
        spawned = sp;
    }

    public override bool IsSolved()
    {
        return worldBlacked;
    }

    /// <summary>
    /// Persists the same win as CheckWin, but immediately, without the tile check or the state
    /// change, and shows the next-world notification.
    /// </summary>
    public void SimulateWin()
    {
        foreach (GridObject go in objects)
        {
            go.Wave();
        }
        MainVFX.instance.PlayNotificationNextWorldComplete(0);
        PersistenceSystem.instance.setWorldBlacked(world.getPersistenceId());
        worldBlacked = true;
        completed = true;
    }

    /// <summary>
    /// worldLevelUI is optional, but selectorSys is always fitted.
    /// </summary>
    protected override void FitToScreen()
    {
        if (worldLevelUI)
            worldLevelUI.FitToScreen();
        selectorSys.FitToScreen();
    }
}
