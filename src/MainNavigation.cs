/*
 * Tracks which screen is showing in a State value, moves the camera between screen objects laid
 * out around this object, and switches submenus, audio and the MainVFX overlay buttons on each
 * change. The Go* and *To* methods move forward into a screen and set state. OnClickExit is
 * reached from the escape key in Update and from buttons; it switches on state to step one screen
 * back. The shared moving and disabled flags gate input: transitions set moving and clear it when
 * a camera tween ends or after a delayed call, and CanUseClickables reads both. MobileManager
 * screen-size events recompute the layout and snap the camera to the current state's screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class MainNavigation : Singleton<MainNavigation>
{
    public Camera cam;
    public MainMenu mainMenu;
    public GameObject mainMenuPC;
    public GameObject settings;
    public GameObject book;
    public GameObject credits;
    public GameObject savefiles;
    public GameObject bigMapPC;
    public GameObject daily;
    public GameObject editor;
    public EditorMenu editorMenu;
    public GameObject bookObject;
    public GameObject settingsObject;
    public GameObject creditsObject;
    public GameObject savefilesObject;
    public UIClickable exitButton;
    public UIClickable backButton;
    public CreditsPan creditsPan;
    public IntroAnimation introAnimation;
    public BigMap bigMap;
    public WorldMap worldMap;
    public FinalLevel finalLevel;
    /// <summary>
    /// Absolute position shared by the book, settings, credits, save files and editor screens.
    /// SetScreenSizesAndOffsets, called from Start, overwrites this default and downOffset, so the
    /// defaults only hold until then.
    /// </summary>
    private Vector2 submenuPosition = new Vector2(25, 0);
    /// <summary>
    /// Vertical layout step: daily and intro sit one step from this object's position and the big
    /// map two steps.
    /// </summary>
    private Vector2 downOffset = new Vector2(0, 25);
    /// <summary>
    /// True while a transition runs. OnClickExit ignores input while it is set unless ignoreMoving
    /// is passed, and CanUseClickables returns false.
    /// </summary>
    public bool moving = false;
    /// <summary>
    /// When true, Update stops reading the escape key.
    /// </summary>
    public bool disabled = false;
    public bool visibleUI = true;
    /// <summary>
    /// While true, OnClickExit returns before doing anything.
    /// </summary>
    public bool dialogOpen = false;
    public bool megadisabled = false;

    /// <summary>
    /// The current screen. It picks the back action in OnClickExit and the snap target in
    /// OnScreenSizeChanged.
    /// </summary>
    public enum State
    {
        MENU,
        ANIMATION,
        BIGMAP,
        WORLDMAP,
        LEVEL,
        DAILY,
        DAILY_LEVEL,
        FINAL_LEVEL,
        EDITOR,
        GRIVAEFFECT
    }


    /// <summary>
    /// Starts at MENU to match Start, which returns the main menu to its root.
    /// </summary>
    private State state = State.MENU;

    // Start is called before the first frame update
    void Start()
    {
        MainVFX.instance.doUncover(2f);
        // Off mobile, mainMenu and bigMap are replaced with the components on the PC objects, so
        // the inspector values for those two fields are only used on mobile.
        if (!PersistenceSystem.MOBILE)
        {
            mainMenu = mainMenuPC.GetComponent<MainMenu>();
            bigMap = bigMapPC.GetComponent<BigMap>();

            if (PersistenceSystem.SHOWCASE)
            {
                exitButton.gameObject.SetActive(false);
            }
        }

        // SetScreenSizesAndOffsets at the end of Start moves daily and the intro to the same spot
        // again, one downOffset from this object.
        daily.transform.position = introAnimation.transform.position;

        // Only the main menu stays active; every submenu and the editor start hidden.
        mainMenu.BackToMain();
        bookObject.SetActive(false);
        settingsObject.SetActive(false);
        creditsObject.SetActive(false);
        savefilesObject.SetActive(false);
        editor.SetActive(false);
        // Unsubscribed in OnDestroy so the static event does not keep calling into a destroyed
        // object.
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
        SetScreenSizesAndOffsets();
    }
    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    public void OnClickExitButton()
    {
        OnClickExit();
    }

    public void OnClickExitWithUndo()
    {
        // At the main menu root this does nothing, so this path never quits. Otherwise it behaves
        // like the escape key, which also never reaches QuitIfMain.
        if(state == State.MENU && mainMenu.getIsInMainCore())
        {
            return;
        }
        OnClickExit(true);
    }

    /// <summary>
    /// escapeKeyUsed stops the MENU case from quitting, silent skips the whoosh and zoom sounds,
    /// and ignoreMoving lets the call run mid-transition. An open dialog, an unclosed notification
    /// or a running move each end the call before the switch.
    /// </summary>
    public void OnClickExit(bool escapeKeyUsed = false, bool silent = false, bool ignoreMoving = false)
    {
        print("A");
        if (dialogOpen)
        {
            return;
        }
        print("B");
        if (!MainVFX.instance.notificationClosed)
        {
            return;
        }
        print("C");
        if (moving && !ignoreMoving)
        {
            return;
        }
        
        print("ClICK exit");
        print("STATE: " + state.ToString());


        switch (state)
        {
            // The camera always returns to the origin. When BackToMain returns true, the exit
            // overlay shows and the submenus are hidden. When it returns false, only a non-escape
            // call reaches QuitIfMain.
            case State.MENU:

                MoveCameraToPos(Vector2.zero, 0.5f);

                if (mainMenu.BackToMain())
                {
                    if(!silent)
                    {
                        MainAudio.instance.PlayWhoosh();
                    }
                    MainVFX.instance.ShowExit();
                    // The 0.5s delay matches the camera tween, so the submenus stay visible while
                    // the camera slides away from them.
                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        bookObject.SetActive(false);
                        settingsObject.SetActive(false);
                        creditsObject.SetActive(false);
                        savefilesObject.SetActive(false);
                        editor.SetActive(false);
                    });


                    if (PersistenceSystem.MOBILE)
                    {
                        exitButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        exitButton.Show();
                    }


                    mainMenu.UpdateMainMenu();
                }
                else
                {
                    print("D");
                    if (!escapeKeyUsed)
                    {
                        print("E");
                        mainMenu.QuitIfMain();
                    }
                    
                }
                break;

            // Back from the big map to the main menu. Here UpdateMainMenu runs before BackToMain,
            // the reverse of the MENU case.
            case State.BIGMAP:

                MoveCameraToPos(Vector2.zero, 0.5f);
                if(!silent)
                {
                    MainAudio.instance.PlayWhoosh();
                }
                mainMenu.UpdateMainMenu();
                mainMenu.BackToMain();
                bigMap.Leave();

                state = State.MENU;

                // The exit overlay appears only on desktop outside showcase mode; otherwise the
                // overlay is cleared.
                if (PersistenceSystem.MOBILE == false && !PersistenceSystem.SHOWCASE)
                {
                    MainVFX.instance.ShowExit();
                }
                else
                {
                    MainVFX.instance.ShowNothing();
                }

                break;

            // MapToBigmap sets state to BIGMAP and runs the covered transition. In showcase mode
            // the overlay is empty for 0.5s and then shows exit instead of back.
            case State.WORLDMAP:

                MapToBigmap(silent);

                if (!PersistenceSystem.SHOWCASE)
                {
                    MainVFX.instance.ShowBack();
                }
                else
                {
                    MainVFX.instance.ShowNothing();
                    DOVirtual.DelayedCall(0.5f, () => { MainVFX.instance.ShowExit(); });
                }
               
                break;

            // State changes only if worldMap.ExitLevel returns true inside LevelToMap.
            case State.LEVEL:
                LevelToMap(silent);
                break;

            case State.DAILY:

                // An open leaderboard takes the back press: it closes, and the state stays DAILY.
                if(daily.GetComponent<DailyMenu>().isLeaderboardOpen())
                {
                    daily.GetComponent<DailyMenu>().closeLeaderboard();
                    break;
                }


                MoveCameraToPos(Vector2.zero, 0.5f);
                if(!silent)
                {
                    MainAudio.instance.PlayWhoosh();
                }
                state = State.MENU;

                MainVFX.instance.ShowExit();
                daily.GetComponent<DailyMenu>().Leave();
                mainMenu.BackToMain();
                MainAudio.instance.SwapMusicTrack(0);
                break;

            case State.EDITOR:

                MoveCameraToPos(Vector2.zero, 0.5f);
                if(!silent)
                {
                    MainAudio.instance.PlayWhoosh();
                }
                state = State.MENU;

                MainVFX.instance.ShowExit();
                mainMenu.BackToMain();
                editorMenu.Leave();
                MainAudio.instance.SwapMusicTrack(0);
                break;

            // Steps back from a daily level to the daily menu, so state becomes DAILY rather than
            // MENU.
            case State.DAILY_LEVEL:



                daily.GetComponent<DailyMenu>().ExitLevel();
                MoveCameraToPos(daily.transform.position, 0.5f);
                if(!silent)
                {
                    MainAudio.instance.PlayWhoosh();
                }
                state = State.DAILY;

                MainVFX.instance.ShowBack();
                break;

            case State.FINAL_LEVEL:
                // The final level can refuse the exit, in which case nothing changes.
                if(!finalLevel.CanBeExitedWithEsc())
                {
                    return;
                }
                FinalLevelToBigmap(silent);


                MainVFX.instance.ShowNothing();
                DOVirtual.DelayedCall(0.5f, () => {
                    MainVFX.instance.ShowBack();
                }
                );
                // Restores the four autorotation flags that BigmapToFinalLevel switched off.
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                break;

            // Skips the intro instead of leaving it; state is not changed here.
            case State.ANIMATION:
                IntroAnimation anim = (IntroAnimation)FindAnyObjectByType(typeof(IntroAnimation));
                if(anim != null)
                {
                    anim.Skip();
                }
                break;

            // Skips the effect's animation; state is not changed here.
            case State.GRIVAEFFECT:
                print("EXIT GRIVA");
                GrivaEffect grivaEffectObj = (GrivaEffect)FindAnyObjectByType(typeof(GrivaEffect));
                if(grivaEffectObj != null)
                {
                    print("GRIVA EFFECT FOUND");
                    grivaEffectObj.SkipAnimation();
                }
                break;



        }
    }
    

    

    /// <summary>
    /// Each submenu method activates its own object, deactivates the other submenus and the editor,
    /// and moves the camera to submenuPosition. State stays MENU, so the MENU case of OnClickExit
    /// handles the way back. The book is not repositioned here and keeps the place set in
    /// SetScreenSizesAndOffsets.
    /// </summary>
    public void GoToBook()
    {
        bookObject.SetActive(true);
        settingsObject.SetActive(false);
        creditsObject.SetActive(false);
        savefilesObject.SetActive(false);
        editor.SetActive(false);
        bookObject.GetComponent<BookMenu>().visit();

        MoveCameraToPos(submenuPosition, 0.5f);
        MainAudio.instance.PlayWhoosh();
        MainVFX.instance.ShowLeft();

    }

    public void GoToSettings()
    {
        settingsObject.transform.position = submenuPosition;
        bookObject.SetActive(false);
        settingsObject.SetActive(true);
        creditsObject.SetActive(false);
        savefilesObject.SetActive(false);
        editor.SetActive(false);
        settingsObject.GetComponent<SettingsMenu>().Visit();

        MoveCameraToPos(submenuPosition, 0.5f);
        MainAudio.instance.PlayWhoosh();
        MainVFX.instance.ShowLeft();
    }

    public void GoToCredits()
    {
        creditsObject.transform.position = submenuPosition;
        bookObject.SetActive(false);
        settingsObject.SetActive(false);
        creditsObject.SetActive(true);
        savefilesObject.SetActive(false);
        editor.SetActive(false);
        credits.GetComponent<CreditsMenu>().Visit();
        // Resets the credits pan so each visit starts from its beginning.
        creditsPan.Reset();

        MoveCameraToPos(submenuPosition, 0.5f);
        MainAudio.instance.PlayWhoosh();
        MainVFX.instance.ShowLeft();
    }

    public void GoToSavefiles()
    {
        savefilesObject.transform.position = submenuPosition;
        bookObject.SetActive(false);
        settingsObject.SetActive(false);
        creditsObject.SetActive(false);
        savefilesObject.SetActive(true);
        editor.SetActive(false);

        MoveCameraToPos(submenuPosition, 0.5f);
        MainAudio.instance.PlayWhoosh();
        // The save list is refreshed before Visit, so the menu shows current data.
        savefilesObject.GetComponent<SavefileMenu>().UpdateSavefiles();
        savefilesObject.GetComponent<SavefileMenu>().Visit();
        MainVFX.instance.ShowLeft();
    }

    /// <summary>
    /// Unlike the other submenus, this sets state to EDITOR and moves the camera to the editor's
    /// own position, so back goes through the EDITOR case.
    /// </summary>
    public void GoToEditor()
    {
        creditsObject.transform.position = submenuPosition;
        bookObject.SetActive(false);
        settingsObject.SetActive(false);
        creditsObject.SetActive(false);
        savefilesObject.SetActive(false);
        editor.SetActive(true);
        editorMenu.Visit();

        MoveCameraToPos(editor.transform.position, 0.5f);
        MainAudio.instance.PlayWhoosh();
        MainVFX.instance.ShowLeft();
        state = State.EDITOR;
    }

    void MoveCameraToPos(Vector2 pos, float time = 0.5f)
    {
        // moving is cleared only when the tween completes; SnapCameraToPos completes a running
        // move before snapping, so moving is cleared then too.
        moving = true;
        // The camera's z is always -10; only x and y follow pos. The ease is OutCubic over time
        // seconds.
        cam.transform.DOMove(new Vector3(pos.x, pos.y, -10), time).SetEase(Ease.OutCubic).OnComplete(() => moving = false);
    }

    void SnapCameraToPos(Vector2 pos)
    {
        // Completes any running move so it cannot pull the camera back away from the snapped
        // position, and its OnComplete still clears moving.
        cam.transform.DOKill(true);
        cam.transform.position = new Vector3(pos.x, pos.y, -10);
    }

    public State GetState()
    {
        return state;
    }

    /// <summary>
    /// Jumps the camera without killing tweens or touching moving. Its callers use it behind a
    /// cover and manage moving themselves.
    /// </summary>
    void MoveCameraToPosInstant(Vector2 pos)
    {
        cam.transform.position = new Vector3(pos.x, pos.y, -10);
    }

    /// <summary>
    /// A started save, or showcase mode, goes straight to the big map; otherwise the intro plays.
    /// Both objects are activated first, and the branch taken deactivates the other one.
    /// </summary>
    public void GoPlay()
    {
        daily.SetActive(false);
        introAnimation.gameObject.SetActive(true);
        bigMap.gameObject.SetActive(true);

        if(PersistenceSystem.instance.GetGameData().startedGame || PersistenceSystem.SHOWCASE)
        {
            introAnimation.gameObject.SetActive(false);
            if (PersistenceSystem.SHOWCASE)
            {
                // Showcase mode wipes save file 0 on every play: it selects the file, clears it,
                // writes all saves to JSON and resets the world map.
                PersistenceSystem.instance.chooseSaveFile(0);
                PersistenceSystem.instance.GetGameDataForSavefile(0).Clear();
                PersistenceSystem.instance.saveAllGamesDataIntoJson();
                worldMap.Reset();
            }
            MoveCameraToPos(bigMap.transform.position, 0.5f);
            MainAudio.instance.PlayWhoosh();
            bigMap.UpdateButtons();
            bigMap.HideArrow();
            state = State.BIGMAP;

            if (!PersistenceSystem.SHOWCASE)
            {
                MainVFX.instance.ShowBack();
            }
            else
            {
                MainVFX.instance.ShowExit();
            }
            return;
        }

        introAnimation.gameObject.SetActive(true);
        // The intro move takes 1s instead of 0.5s. The big map stays inactive until AnimationNext
        // turns it back on.
        MoveCameraToPos(introAnimation.transform.position, 1f);
        MainAudio.instance.PlayWhoosh();
        introAnimation.Play();
        state = State.ANIMATION;

        MainVFX.instance.ShowNothing();
        MainVFX.instance.SpecialBackgroundIntro();

        bigMap.gameObject.SetActive(false);
    }

    public void GoDaily()
    {
        daily.SetActive(true);
        daily.GetComponent<DailyMenu>().Visit();
        introAnimation.gameObject.SetActive(false);
        bigMap.gameObject.SetActive(false);
        MoveCameraToPos(daily.transform.position, 0.5f);
        MainAudio.instance.PlayWhoosh();
        state = State.DAILY;
        MainVFX.instance.ShowBack();
    }

    public void GoDailyLevel()
    {
        // For this state OnScreenSizeChanged snaps to the daily position plus the vertical offset,
        // not to GetLevelPosition.
        MoveCameraToPos(daily.GetComponent<DailyMenu>().GetLevelPosition(), 0.5f);
        MainAudio.instance.PlayWhoosh();
        state = State.DAILY_LEVEL;
        MainVFX.instance.ShowBack();
    }

    public void AnimationNext()
    {
        MoveCameraToPos(bigMap.transform.position, 1f);
        MainAudio.instance.PlayWhoosh();
        bigMap.gameObject.SetActive(true);
        state = State.BIGMAP;
        // Marks the save as started, so the next GoPlay skips the intro.
        PersistenceSystem.instance.setSavefileStarted();

        bigMap.PrepareIntroAnimation();

        // The intro hides at 1s, once the 1s camera move has finished. The background reset and
        // the big map intro start earlier, at 0.5s.
        DOVirtual.DelayedCall(1, () => {
            introAnimation.Hide();
        }
        );
        MainVFX.instance.ShowBack();
        DOVirtual.DelayedCall(0.5f, () => {
            MainVFX.instance.UnsetSpecialBackgroundIntro();
            bigMap.IntroAnimation();
        }
        );
    }

    /// <summary>
    /// Cover-cut transition: the screen covers for 0.5s, then the camera jumps behind the cover,
    /// the screen uncovers, the chosen world is set and moving clears. State changes at once, but
    /// moving blocks exits until the cut. Always returns true.
    /// </summary>
    public bool BigmapToMap(int index, bool expansion)
    {
        moving = true;
        if (PersistenceSystem.SHOWCASE)
        {
            DOVirtual.DelayedCall(0.5f, () => { MainVFX.instance.ShowBack(); });
        }
        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(worldMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
            worldMap.SetCurrentWorld(index, expansion);
            worldMap.ShowFromMenu();
            moving = false;
        }
        );
        bigMap.FadeOut(index, expansion);
        worldMap.ClearParticles();
        state = State.WORLDMAP;
        MainAudio.instance.PlayZoom();
        return true;
    }

    /// <summary>
    /// Reverse of BigmapToMap. The fade-in uses the world map's current index and expansion flag,
    /// read at the cut before worldMap.Exit runs. The zoom sound is delayed 0.5s to land on the
    /// cut. moving clears at 1.5s, after the 0.5s cover and the 0.5s uncover.
    /// </summary>
    public bool MapToBigmap(bool silent = false)
    {
        moving = true;
        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(bigMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
            MainVFX.instance.SetBlackBG(false);
            bigMap.FadeIn(worldMap.getCurrentWorldIndex(), worldMap.isInExpansions());
            worldMap.Exit();

        }
        );
        state = State.BIGMAP;
        if(!silent)
        {
            DOVirtual.DelayedCall(0.5f, () => { MainAudio.instance.PlayZoom(); });
        }
        MainAudio.instance.SwapMusicTrack(0);
        bigMap.UpdateButtons(false);
        DOVirtual.DelayedCall(1.5f, () => { moving = false; });
        return true;
    }

    public void MapToLevel(bool black = false)
    {
        MoveCameraToPos(worldMap.getLevelPosition(), 0.5f);
        MainAudio.instance.PlayWhoosh();
        state = State.LEVEL;
        MainVFX.instance.SetBlackBG(false);
    }

    public void LevelToMap(bool silent = false)
    {
        // If ExitLevel returns false, nothing changes and state stays LEVEL.
        if( worldMap.ExitLevel())
        {
            MoveCameraToPos(worldMap.transform.position, 0.5f);
            if(!silent)
            {
                MainAudio.instance.PlayWhoosh();
            }
            state = State.WORLDMAP;

            MainAudio.instance.StopTypewriter();
        }
        
    }

    

    // Update is called once per frame
    void Update()
    {
        if (disabled)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Passes escapeKeyUsed so that escape at the main menu root never quits.
            OnClickExit(true);
        }
    }

    public bool isInMainMenu()
    {
        return state == State.MENU && mainMenu.isInMainCore;
    }

    public void Disable()
    {
        disabled = true;
        // Also sets moving, so clickables and OnClickExit are blocked as well as the escape key.
        moving = true;
    }

    public void MegaDisable()
    {
        megadisabled = true;
    }

    /// <summary>
    /// Clears disabled, moving and megadisabled together.
    /// </summary>
    public void Reenable()
    {
        print("MN REENABLE");
        disabled = false;
        moving = false;
        megadisabled = false;
    }

    /// <summary>
    /// Activates the final level before the 0.5s cover so it exists when the camera jumps.
    /// Autorotation is switched off in all four orientations until the FINAL_LEVEL exit restores
    /// it. The music swap waits 2s.
    /// </summary>
    public bool BigmapToFinalLevel()
    {
        moving = true;

        finalLevel.gameObject.SetActive(true);
        if (PersistenceSystem.SHOWCASE)
        {
            DOVirtual.DelayedCall(0.5f, () => { MainVFX.instance.ShowBack(); });
        }
        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(finalLevel.transform.position);
            MainVFX.instance.doUncover(0.5f);
            moving = false;
        }
        );
        bigMap.FadeOutFinalLevel();

        state = State.FINAL_LEVEL;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        MainAudio.instance.PlayZoom();

        finalLevel.Visit();
        DOVirtual.DelayedCall(2, () => { MainAudio.instance.SwapMusicTrack(16); });
        return true;
    }

    /// <summary>
    /// Calls finalLevel.Leave immediately; Destroy runs at the 0.5s cut, behind the cover. Track 0
    /// is set at once if track 8 is playing, and again after 0.5s in every case.
    /// </summary>
    public bool FinalLevelToBigmap(bool silent = false)
    {
        moving = true;
        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(bigMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
            MainVFX.instance.SetBlackBG(false);
            bigMap.FadeInFinalLevel();
            moving = false;
            finalLevel.Destroy();
           
        }
        );
        bigMap.UpdateButtons(false);
        state = State.BIGMAP;
        if (!silent)
        {
            DOVirtual.DelayedCall(0.5f, () => { MainAudio.instance.PlayZoom(); });
        }
        if(MainAudio.instance.getCurrentMusicTrack() == 8)
        {
            MainAudio.instance.SwapMusicTrack(0);
        }
        
        finalLevel.Leave();

        DOVirtual.DelayedCall(0.5f, () => { MainAudio.instance.SwapMusicTrack(0); });
        return true;
    }

    public int GetCurrentWorld()
    {
        // Daily screens report -1 instead of a world id.
        if(state == State.DAILY || state == State.DAILY_LEVEL)
        {
            return -1;
        }
        return worldMap.getCurrentWorldId();
    }

    /// <summary>
    /// Returns the level for LEVEL, FINAL_LEVEL or DAILY_LEVEL, and null for every other state.
    /// </summary>
    public Grid GetCurrentLevel()
    {
        if(state == State.LEVEL)
        {
            return worldMap.GetCurrentLevel();
        }
        if(state == State.FINAL_LEVEL)
        {
            return finalLevel.GetLevel();
        }
        if (state == State.DAILY_LEVEL)
        {
            return daily.GetComponent<DailyMenu>().GetCurrentLevel();
        }
        return null;
    }

    public void UpdateResources()
    {
        worldMap.UpdateResources();
    }

    /// <summary>
    /// Vertical screens are placed relative to this object and the submenus at an absolute
    /// position. For example, with this object at the origin and a vertical offset of (0,25), daily
    /// and the intro sit at (0,25) and the big map at (0,50).
    /// </summary>
    void SetScreenSizesAndOffsets()
    {
        print("ON SCREEN SIZE CHANGED");
        submenuPosition = MobileManager.instance.GetHorizontalOffset();
        downOffset = MobileManager.instance.GetVerticalOffset();

        daily.transform.position = transform.position + (Vector3)downOffset;
        introAnimation.transform.position = transform.position + (Vector3)downOffset;
        bigMap.transform.position = transform.position + (Vector3)downOffset*2;

        bookObject.transform.position = submenuPosition;
        creditsObject.transform.position = submenuPosition;
        settingsObject.transform.position = submenuPosition;
        editor.transform.position = submenuPosition;
        savefilesObject.transform.position = submenuPosition;
    }

    void OnScreenSizeChanged()
    {
        // Positions are recomputed first so the snap below uses the new layout. GRIVAEFFECT is
        // not handled, so the camera keeps its old position.
        SetScreenSizesAndOffsets();

        switch (state)
        {
            case State.MENU:
                SnapCameraToPos(mainMenu.GetPosition());
                break;


            case State.ANIMATION:
                SnapCameraToPos(introAnimation.transform.position);
                break;

            case State.BIGMAP:
                SnapCameraToPos(bigMap.transform.position);
                break;

            case State.WORLDMAP:
                SnapCameraToPos(worldMap.transform.position);
                break;

            case State.LEVEL:
                SnapCameraToPos(worldMap.getLevelPosition());
                break;

            case State.DAILY:
                SnapCameraToPos(daily.transform.position);
                break;

            case State.DAILY_LEVEL:
                // Uses the offset fetched fresh from MobileManager, which equals the downOffset
                // just recomputed.
                SnapCameraToPos(daily.transform.position + (Vector3)MobileManager.instance.GetVerticalOffset());
                break;

            case State.FINAL_LEVEL:
                SnapCameraToPos(finalLevel.transform.position);
                break;

            case State.EDITOR:
                SnapCameraToPos(editor.transform.position);
                break;
        }
    }

    public bool CanUseClickables()
    {
        // Buttons work only when no transition runs and navigation is not disabled.
        return !moving && !disabled;
    }

    /// <summary>
    /// Same covered return to the big map as MapToBigmap, but with no zoom sound and no silent
    /// option; it leaves GRIVAEFFECT. moving clears at 1.5s.
    /// </summary>
    public bool GrivaToBigmap()
    {
        moving = true;

        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(bigMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
            MainVFX.instance.SetBlackBG(false);
            bigMap.FadeIn(worldMap.getCurrentWorldIndex(), worldMap.isInExpansions());
            worldMap.Exit();
        }
        );

        state = State.BIGMAP;

        MainAudio.instance.SwapMusicTrack(0);
        bigMap.UpdateButtons(false);
        DOVirtual.DelayedCall(1.5f, () => { moving = false; });
        return true;
    }

    public void DailyClickLeaderboard()
    {
        // Only acts on the daily menu screen.
        if(state == State.DAILY)
        {
            daily.GetComponent<DailyMenu>().OnClickLeaderboardGeneral();
        }
    }

    public bool CloseLeaderboard()
    {
        // Outside DAILY this returns false; otherwise it returns DailyMenu's result.
        if (state == State.DAILY)
        {
           return daily.GetComponent<DailyMenu>().OnCloseLeaderboardGeneral();
        }
        return false;
    }

    public void GoGrivaEffect()
    {
        // Only sets the state, without moving the camera, so escape then reaches SkipAnimation.
        state = State.GRIVAEFFECT;
    }

}
