/*
 * Drives one world on the map: visiting it checks the demo lock, then either shows the demo-end
 * object or spawns the grid and decor, animating them on first unlock and placing them instantly
 * otherwise. It also hands the grid to the gamepad cursor, rebuilds the monuments grid from saved
 * state and fades in the ambience audio, while leave fades the audio out and notifies decor.
 * Unlock and completion flags are read from and written to PersistenceSystem under a persistence
 * id that shifts expansion worlds up by 9. visit calls Init on first entry so the grid is set up
 * with this world before it spawns. OnDrawGizmos previews the worldData text layout in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class World : MonoBehaviour
{
    public List<Decor> decors = new List<Decor>();
    public int numRequiredLevelsToUnlockNextWorld = 1;

    /// <summary>
    /// Each visit refreshes the completion display of every tile here; GetFirstLevelTile reads
    /// element 0.
    /// </summary>
    private List<LevelTile> levelTiles = new List<LevelTile>();
    private List<WorldBlackTile> worldBlackTiles = new List<WorldBlackTile>();

    public WorldMap worldMap;
    
    /// <summary>
    /// Rows separated by '\n', read here only by OnDrawGizmos: '=' marks a black tile, '0' an empty
    /// cell and any other character a level cell.
    /// </summary>
    [TextArea] public string worldData;
    /// <summary>
    /// Y is negative so later rows are drawn lower: row 2, column 3 lands at (2.7, -1.8) from
    /// worldTransform.
    /// </summary>
    private Vector2 cellSize = new Vector2(0.9f, -0.9f);
    /// <summary>
    /// Seconds before the sparkle and wood sounds start in SpawnAnimation, also passed to each
    /// decor's Spawn so they start together.
    /// </summary>
    public float bonusDelay = .5f;
    public float ambienceTargetVolume = 0.5f;

    public GameObject infoLevel;
    public GameObject newsletterPopup;
    public GameObject worldBlackTilePrefab;
    public GameObject levelTile_prefab;
    public Transform worldTransform;
    public Sprite worldIcon;
    public Sprite worldIconCompleted;

    public bool usePlaceholders = false;

    public int index = 0;
    private int positionIndex = 0;

    /// <summary>
    /// Set by Init; visit calls Init only while this is still false.
    /// </summary>
    private bool inited = false;

    private bool spawned = false;

    private Vector2 size;

    public bool useTaGround = false;

    public bool autoSpawnGrid = true;

    public AudioSource asSparkles;
    public AudioSource asWood;
    public AudioSource asSettle;
    public AudioSource asAmbience;

    public bool expansion = false;
    /// <summary>
    /// True from a visit that passed the demo lock until the next leave; gates leave, the debug
    /// respawn key and the special-button toggle.
    /// </summary>
    private bool visiting = false;
    public bool expandOnMobile = true;
    public bool isGrivaWorld = false;

    public WorldGrid worldGrid;
    public float spawnAnimationCustomDelay = 0.1f;

    public bool isWorldUsableWithGamepad = true;

    public bool isDebugOnly = false;
    /// <summary>
    /// Delays ambience playback in SpawnAnimation and adds to the 3 s wait of the first-unlock
    /// fade.
    /// </summary>
    public float ambienceBonusDelay = 0;  


    public bool isMonuments = false;
    public MonumentsGrid monumentsGrid;
    public SpriteRenderer monumentsGamepadSwapIndicator;


    public GameObject demoEnd;
    public MobileDemoEnd mobileDemoEnd;
    public GameObject worldBody;
    /// <summary>
    /// Recomputed by shouldNotBeAccessibleBecauseDemo; while true, Init, clickLevelTile,
    /// SpawnInstant and SpawnAnimation return early.
    /// </summary>
    private bool lockedCauseDemo = false;


    public bool isLoloWorld;
    public SpriteRenderer stars1;
    public SpriteRenderer stars2;
    public SpriteRenderer stars3;
    public SpriteRenderer starsMobile;


    public Transform selectorSystem;

    
    private void Awake()
    {
        
    }

    

    private void Start()
    {
        shouldNotBeAccessibleBecauseDemo();

        // OnSpecialPressed acts only when this is a monuments world being visited.
        GamepadCursorManager.instance.onSpecialCallback += OnSpecialPressed;

        if (PersistenceSystem.MOBILE && expandOnMobile)
        {
            // The selector gets the inverse scale so its net scale stays 1, while grid cell sizes
            // grow by the same 1.2 factor.
            transform.localScale = new Vector3(1.2f, 1.2f, 1f);
            if (selectorSystem != null)
            {
                selectorSystem.localScale = new Vector3(1/1.2f, 1/1.2f, 1f);
            }
            worldGrid.SetCellSizeMult(1.2f);
            if (monumentsGrid) monumentsGrid.SetCellSizeMult(1.2f);
        }


        // Only Lolo worlds swap star renderers: mobile recentres worldTransform and shows only
        // starsMobile, other platforms show the three layers.
        if (isLoloWorld)
        {
            if(PersistenceSystem.MOBILE)
            {
                worldTransform.localPosition = Vector2.zero;

                stars1.enabled = false;
                stars2.enabled = false;
                stars3.enabled = false;
                starsMobile.enabled = true;
            }
            else
            {
                stars1.enabled = true;
                stars2.enabled = true;
                stars3.enabled = true;
                starsMobile.enabled = false;
            }
        }
    }



    /// <summary>
    /// The grid receives the map's worldLevelUI, or null when no worldMap is assigned; inited is
    /// set even when the demo lock makes it return early.
    /// </summary>
    public void Init()
    {
        inited = true;

        if (lockedCauseDemo)
        {
            return;
        }

        if (worldMap)
        {
            worldGrid.SetupWorld(this, worldMap.worldLevelUI);
        }
        else
        {
            worldGrid.SetupWorld(this, null);
        }

        if (newsletterPopup != null)
        {
            newsletterPopup?.SetActive(false);
        }

        
    }

    /// <summary>
    /// Returns false when demo-locked or when this is not the map's current world. Expansion worlds
    /// load list index+9 (index 2 gives 11), except index -1 which loads list 14; other worlds load
    /// their own index.
    /// </summary>
    public bool clickLevelTile(int levelId, bool locked = false)
    {
        if (lockedCauseDemo)
            return false;

        // Runs before the current-world check, so the grid is reset even when the click returns
        // false.
        worldGrid.ResetWorldLevel();
        if (worldMap.getCurrentWorldIndex() == index)
        {
            if (expansion)
            {
                if (index == -1)
                {
                    return worldMap.loadLevelList(14, levelId);
                }
                else
                {
                    return worldMap.loadLevelList(index + 9, levelId);
                }
            }
            else
            {
                return worldMap.loadLevelList(index, levelId);
            }
        }
        else
        {
            return false;
        }
    }

    public void visit() {

        gameObject.SetActive(true);

        if(mobileDemoEnd != null)
        {
            mobileDemoEnd.UpdateMobileDemoEnd();
        }

        if(demoEnd != null)
        {
            demoEnd.gameObject.SetActive(false);
        }

        
        // Re-evaluated after UpdateMobileDemoEnd so the lock reflects its refreshed state.
        shouldNotBeAccessibleBecauseDemo();

        // A locked world hides worldBody, shows the platform's demo-end object and still records
        // the unlock, but returns before visiting is set, so a later leave does nothing unless
        // forced.
        if(lockedCauseDemo)
        {
            if(PersistenceSystem.MOBILE)
            {
                worldBody.SetActive(false);
                mobileDemoEnd.gameObject.SetActive(true);
            }
            else
            {
                worldBody.SetActive(false);
                demoEnd.gameObject.SetActive(true);
            }

            
            if(!IsUnlocked())
            {
                SetUnlocked();
            }
            return;
        }

        visiting = true;

        if (!inited) { 
            
            Init();
            inited = true;
        }

        foreach(Decor decor in decors)
        {
            decor.Visit(this);
        }

        // Marks a first unlock: that path animates only when autoSpawnGrid is set and gets the
        // delayed ambience fade below, while an already unlocked world spawns instantly.
        bool wasJustSpawned = false;
        if (!IsUnlocked())
        {
            SetUnlocked();
            wasJustSpawned = true;

            if (autoSpawnGrid)
            {
                SpawnAnimation();
            }
        }
        else
        {
            SpawnInstant();
        }

        spawned = true;

        if (worldGrid)
        {
            worldGrid.ResetLevel(false, true, true);
            if(isWorldUsableWithGamepad)
            {
                // Only gamepad-usable worlds hand their grid to the cursor manager.
                GamepadCursorManager.instance.SetGrid(worldGrid);
            }
            worldGrid.SetSpawned(true);

            // A completed world counts as revealed and a blacked one as solved: revealed but
            // unsolved sets up pieces, both fake-completes, anything else just clears the grid.
            if(isMonuments)
            {
                monumentsRevealed = PersistenceSystem.instance.GetGameData().isWorldCompleted(getPersistenceId());
                monumentsSolved = PersistenceSystem.instance.GetGameData().isWorldBlacked(getPersistenceId());

                if (monumentsRevealed && !monumentsSolved)
                {
                    monumentsGrid.Clear();
                    monumentsGrid.ResetLevel(false, true, true);					
                    monumentsGrid.SetupMonumentsPieces();
                }
                else if(monumentsRevealed && monumentsSolved)
				{
                    monumentsGrid.Clear();
                    monumentsGrid.FakeComplete();
                }
                else
                {
                    monumentsGrid.Clear();
                }
            }
            
        }

        foreach (LevelTile tile in levelTiles) {
            tile.UpdateCompleteness();
        }

        // When asAmbience is set, the volume is zeroed right away and the fade below replaces this
        // one. A world without an ambience source skips the fades below as well.
        if (asAmbience != null) {
            asAmbience.Play();
            asAmbience.volume = 0;
            asAmbience.DOFade(ambienceTargetVolume, 2.5f);
        }

        if (asAmbience != null)
        {
            asAmbience.volume = 0;
        }
        if (wasJustSpawned && asAmbience != null)
        {
            asAmbience.DOKill();
            // A first spawn of index 8 waits 1.5 s then fades over 2.5 s; other first spawns wait
            // 3 s plus ambienceBonusDelay (a bonus of 1 gives 4 s) and fade over 0.5 s.
            if(index == 8)
            {
                asAmbience.DOFade(ambienceTargetVolume, 2.5f).SetDelay(1.5f);
            }
            else
            {
                asAmbience.DOFade(ambienceTargetVolume, 0.5f).SetDelay(3 + ambienceBonusDelay);
            }
            
        }
        else if (asAmbience != null)
        {
            // Revisits fade in over 0.5 s with no delay.
            asAmbience.DOKill();
            asAmbience.DOFade(ambienceTargetVolume, 0.5f);
        }


        UpdateLockedLevels();
        

        // Rebinding each visit points the shared UI at this world's grid, or at its monuments
        // grid.
        if(worldMap != null && worldMap.worldLevelUI != null)
        {
            setWorldLevelUI(worldMap.worldLevelUI);
        }
    }

    public void leave(bool evenIfNotVisiting = false) {

        // Does nothing unless the world is being visited or evenIfNotVisiting forces it.
        if(!visiting && !evenIfNotVisiting)
        {
            return;
        }
        visiting = false;

        if (asAmbience != null)
            asAmbience.DOFade(0f, 0.5f).OnComplete(() => { asAmbience.Stop(); });

        foreach (Decor decor in decors)
        {
            decor.Leave(this);
        }

        if(newsletterPopup != null)
        {
            newsletterPopup?.SetActive(false);
        }

        if (isMonuments)
        {
            // Monuments worlds reset their grid here; visit rebuilds it from persistence.
            monumentsGrid.ResetMonuments();
        }
    }

    private static float RoundTo(float value, float multipleOf)
    {
        // Rounds to the nearest multiple: 2.3 with 0.9 gives round(2.56) = 3, so 2.7.
        return Mathf.Round(value / multipleOf) * multipleOf;
    }

    /// <summary>
    /// Puts decor and grid straight into their final state; visit uses this for worlds already
    /// unlocked.
    /// </summary>
    private void SpawnInstant() {
        if (lockedCauseDemo)
        {
            return;
        }

        foreach (Decor decor in decors)
        {
            decor.SpawnInstant();
        }

        worldGrid.SpawnInstant();
        
        if(asAmbience != null)
             asAmbience.Play();
    }

    public void SpawnAnimation()
    {
        // Activated before the demo check, so even a locked world becomes active.
        gameObject.SetActive(true);

        if (lockedCauseDemo)
        {
            return;
        }

        // The grid object is deactivated first; its animation and level reset run only with
        // autoSpawnGrid.
        worldGrid.gameObject.SetActive(false);

        if (autoSpawnGrid)
        {
            worldGrid.StartAnimation(spawnAnimationCustomDelay);
            worldGrid.ResetLevel(false, true, true);
        }
        
        DOVirtual.DelayedCall(bonusDelay, () => {
            asSparkles.Play();
            asWood.Play();
        });

        foreach (Decor decor in decors)
        {
            decor.Spawn(this, bonusDelay);
        }
        // Ambience starts on its own delay, independent of bonusDelay.
        DOVirtual.DelayedCall(ambienceBonusDelay, () => {
            if (asAmbience != null)
                asAmbience.Play();
        });
    }

    public bool IsUnlocked()
    {
        // Expansion worlds check the expansion flag under index+9 and others the world flag under
        // index, matching the id SetUnlocked writes through getPersistenceId.
        if (expansion)
        {
            return PersistenceSystem.instance.GetGameData().isExpansionUnlocked(index + 9);
        }
        else
        {
            return PersistenceSystem.instance.GetGameData().isWorldUnlocked(index);
        }
    }

    void SetUnlocked()
    {
        print("SET WORLD UNLOCKED " + index);
        PersistenceSystem.instance.unlockWorld(getPersistenceId());
    }

    public int getNumLevelsCompleted()
    {
        return PersistenceSystem.instance.GetGameData().getLevelsCompletedForWorldCount(index);
    }

    public void setIndex(int i)
    {
        index = i;
    }

    public void setWorldLevelUI(WorldLevelUI ui)
    {
		// Monuments worlds bind the UI to monumentsGrid and return, so worldGrid is not connected
		// here.
		if(isMonuments)
		{
            print("SET WORLD LEVEL UI");
            ui.setCurrentLevel(monumentsGrid, worldMap);
            ui.setCurrentMonumentsLevel(monumentsGrid);
            return;
		}

        worldGrid.connectToUI(ui);
    }

    public int getIndex()
    {
        return index;
    }

    public int getPersistenceId()
    {
        // Expansion ids sit 9 above the index: index 0 gives 9, index 3 gives 12.
        if (expansion)
        {
            return index + 9;
        }
        else
        {
            return index;
        }
    }

    public bool isTraveling()
    {
        return worldMap.isTraveling();
    }

    public void setPositionIndex(int i)
    {
        positionIndex = i;
    }
    public int getPositionIndex()
    {
        return positionIndex;
    }

    public void Update()
    {
        // Debug mode only: Space while visiting hides the world and reactivates it after 1 s to
        // replay SpawnAnimation; index 7 also sets a black background and speed lines first.
        if (PersistenceSystem.instance.isDebugMode())
        {
            if (Input.GetKeyDown(KeyCode.Space) && visiting)
            {
                gameObject.SetActive(false);
                if (index == 7)
                {
                    MainVFX.instance.SetBlackBG(true, false);
                    MainVFX.instance.PlaySpeedLines(false, false);
                }
                DOVirtual.DelayedCall(1, () => {
                    gameObject.SetActive(true);
                    SpawnAnimation();

                });
            }
        }

        if(isMonuments)
		{
            // The indicator shows only while a controller is in use and the monuments are revealed
            // but unsolved; visit refreshes those two flags.
            if (GamepadCursorManager.instance.usingController && monumentsRevealed && !monumentsSolved)
            {
                monumentsGamepadSwapIndicator.enabled = true;
            }
            else
            {
                monumentsGamepadSwapIndicator.enabled = false;
            }
                
           
        }
    }

    private void UpdateLockedLevels()
    {
        if(worldGrid != null)
        {
            worldGrid.UpdateLockedDemo();
        }
    }

    public LevelTile GetFirstLevelTile()
    {
        return levelTiles[0];
    }

    public void newsletterDone()
    {
        // Reruns the grid's demo lock update on its levels.
        UpdateLockedLevels();
    }

    void OnDrawGizmos()
    {
        // Draws one sphere per character, coloured by cell type; the width comes from the first
        // line's length.
        string[] lines = worldData.Split('\n');

        size.x = lines[0].Length;
        size.y = lines.Length;

        for (int row = 0; row < size.y; row++)
        {
            for (int column = 0; column < size.x; column++)
            {
                if (lines[row][column] == '=') //black tile
                {
                    Gizmos.color = Color.black;
                    Gizmos.DrawSphere(new Vector3(column * cellSize.x, row * cellSize.y, 0) + worldTransform.position, 0.3f);
                }
                
                else if (lines[row][column] == '0') //empty cell
                {
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawSphere(new Vector3(column * cellSize.x, row * cellSize.y, 0) + worldTransform.position, 0.3f);
                }
                else //level cell!
                {
                    Gizmos.color = Color.blue;
                    Gizmos.DrawSphere(new Vector3(column * cellSize.x, row * cellSize.y, 0) + worldTransform.position, 0.3f);
                }
            }
        }
    }

    public void OpenNewsletterPopup()
    {
        if (newsletterPopup != null)
        {
            newsletterPopup?.SetActive(true);
        }
    }

    public void OnSolve()
    {

    }

    public void DebugComplete()
    {
        if (!PersistenceSystem.instance.isDebugMode())
            return;

        if (expansion)
        {
            PersistenceSystem.instance.setWorldBlacked(index + 9);
            PersistenceSystem.instance.setWorldOlkoFound(index + 9);
        }
        else
        {
            PersistenceSystem.instance.setWorldBlacked(index);
            PersistenceSystem.instance.setWorldOlkoFound(index);
        }
    }


    private void OnSpecialPressed()
    {
		// Only a visited monuments world toggles solve mode.
		if (isMonuments && visiting)
		{
            monumentsGrid.ToggleSolveMode();
		}
    }

    private void shouldNotBeAccessibleBecauseDemo()
    {
        // Resets, then recomputes the lock. On mobile it locks when a mobileDemoEnd exists and
        // refuses the start animation; in a non-mobile demo any assigned demoEnd locks it. MOBILE
        // is checked first, so DEMO is ignored on mobile.
        lockedCauseDemo = false;

        if(PersistenceSystem.MOBILE)
        {
            if(mobileDemoEnd != null && !mobileDemoEnd.CanPlayStartAnimation())
            {
                lockedCauseDemo = true;
            }
        }
        else if(PersistenceSystem.DEMO)
        {
            if(demoEnd != null)
            {
                lockedCauseDemo = true;
            }
        }
    }

    public bool isLockedCauseDemo()
    {
        // Recomputed first, so callers get the current state rather than the value left by the
        // last visit.
        shouldNotBeAccessibleBecauseDemo();
        return lockedCauseDemo;
    }

    public bool IsMapMode()
    {
        return worldMap.worldLevelUI.IsMapMode();
    }

    public bool isVisited()
    {
        return visiting;
    }

    /// <summary>
    /// Written only in visit and read by Update for the gamepad indicator.
    /// </summary>
    private bool monumentsSolved = false;
    private bool monumentsRevealed = false;
}
