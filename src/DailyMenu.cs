/*
 * Runs the daily-levels screen. A visit from the menu fetches the current date and seeds Unity's
 * random generator from it to roll a seven-character seed. It then shows the three daily tiles,
 * with a staggered conveyor animation for a date not yet seen or instantly for one already seen.
 * Update handles typed seed input, the midnight countdown and the clipboard popup timer, but only
 * while navigation is in the DAILY state. While the leaderboard is open, seed edits, rerolls,
 * keyword toggles and tile clicks are blocked, and completion and times are reloaded from the
 * persisted daily data whenever the date changes.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public class DailyMenu : MonoBehaviour
{
    public TextMeshPro seedTmp;
    public WorldLevelManager levelManager;

    public World dailyWorld;

    /// <summary>
    /// True while typed letters are appended to the seed; EditSeedButton sets it, and it is cleared
    /// after seven accepted letters or when a leaderboard opens.
    /// </summary>
    private bool editing;
    public GameObject leaderboard;

    /// <summary>
    /// Start off; they go to the level generator together with the LOK, TLAK and TA flags.
    /// </summary>
    private bool BEactive;
    private bool Xactive;

    public UIClickable toggleLOK;
    public UIClickable toggleTLAK;
    public UIClickable toggleTA;
    public UIClickable toggleBE;
    public UIClickable toggleX;

    /// <summary>
    /// While true, ToggleKeyword, GenerateRandomSeed, EditSeedButton, OnClickDailyTile and
    /// OnClickLockedTile return without acting.
    /// </summary>
    private bool leaderboardsOpen;

    private string seed = "LOKTLAK";
    /// <summary>
    /// Alphabet for seeds: rolled characters are drawn from it, and typed characters outside it are
    /// ignored.
    /// </summary>
    private string options = "LOKTABEXWGRIV";

    public DailyLevelTile dlt1;
    public DailyLevelTile dlt2;
    public DailyLevelTile dlt3;

    public TextMeshPro dateText;
    public TextMeshPro countdownText;
    public TextMeshPro hourText;

    private DateTime date;
    private string dateString;

    public GameObject dateArrowLeft;
    public GameObject dateArrowRight;

    public AudioSource asConveyor;
    
    /// <summary>
    /// LOK, TLAK and TA start on; ToggleKeyword keeps at least one of LOK, TLAK, TA on.
    /// </summary>
    private bool LOKactive = true;
    private bool TLAKactive = true;
    private bool TAactive = true;

    /// <summary>
    /// Times loaded by UpdateTimes for the shown date; zero means no completed time, which
    /// CopyToClipboard prints as dashes.
    /// </summary>
    private TimeSpan time1;
    private TimeSpan time2;
    private TimeSpan time3;

    public TextMeshPro time1text;
    public TextMeshPro time2text;
    public TextMeshPro time3text;

    public UIClickable leaderboardButtonMain;
    public GameObject shareButton;

    public GameObject leaderboardButton1;
    public GameObject leaderboardButton2;
    public GameObject leaderboardButton3;

    /// <summary>
    /// hour is the shown clock and countdown the time left to midnight; RecalculateDate sets both,
    /// and UpdateCountdown advances them by frame time.
    /// </summary>
    private TimeSpan hour;
    private TimeSpan countdown;

    public GameObject warningPopup;
    public GameObject buyPopup;
    public GameObject daily3WarningPopup;
    /// <summary>
    /// A plain field, so the daily 3 warning shows at most once per lifetime of this component.
    /// </summary>
    private bool seenDaily3Warning;
    public Transform clipboardPopup;

    public GamepadHotspotGroup gamepadHotspotGroup;

    /// <summary>
    /// Seconds left before the clipboard popup shrinks away; Update counts it down only while the
    /// popup is visible.
    /// </summary>
    private float popupTimer;
    public Tween popupTween;
    private bool clipboardPopupVisible;

    void Start()
    {
        // Registers for screen and lock events; OnDestroy removes both handlers again so a
        // destroyed menu is not called back.
        levelManager.dailyMenu = this;
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
        ShopManager.OnUpdateLockStatus += OnUpdateLockStatus;

        seedTmp.text = seed;

        UpdateKeywordToggles();

        // Demo builds, or a game not yet unlocked, start with the third tile locked;
        // OnUpdateLockStatus changes it later.
        if (PersistenceSystem.DEMO || !ShopManager.instance.IsGameUnlocked())
        {
            dlt3.SetLocked(true);
        }

        leaderboardButtonMain.gameObject.SetActive(PersistenceSystem.LEADERBOARD_ON);
        shareButton.SetActive(PersistenceSystem.LEADERBOARD_ON);

        // Scale zero keeps the clipboard popup hidden until CopyToClipboard grows it.
        clipboardPopup.localScale = Vector3.zero;
    }

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
        ShopManager.OnUpdateLockStatus -= OnUpdateLockStatus;
    }

    public void ClickRerollSeed()
    {
        // Rerolls from the current random state, so consecutive rerolls differ, then plays the
        // tile conveyor again.
        GenerateRandomSeed();

        ProduceLevels();
    }

    public void GenerateRandomSeed()
    {
        if (leaderboardsOpen)
        {
            return;
        }

        // Seven draws of Random.Range(0, 13), whose int upper bound is exclusive, so every index 0
        // to 12 of options is reachable; the result depends on the state set by InitState in Visit
        // or the day arrows.
        string s = "";
        for (int i = 0; i < 7; i++)
        {
            s += options[UnityEngine.Random.Range(0, options.Length)];
        }
        seed = s;
        seedTmp.text = seed;
    }

    public void EditSeedButton()
    {
        if(leaderboardsOpen)
        {
            return;
        }

        editing = true;
        // Clears the seed so Update builds a new one from typed letters.
        seed = "";
        seedTmp.text = seed;
    }

    public bool OnClickDailyTile(int index)
    {
        // Returns true only when a level was started; every early exit returns false.
        print("CLICK DAILY");

        if (leaderboardsOpen)
        {
            return false;
        }
        if (index == 3 && PersistenceSystem.DEMO)
        {
            return false;
        }
        // Tile 3 shows a one-time warning instead of starting while isLevelCompleted(4, 1) is
        // false; the next click after that starts the level.
        if (index == 3 && !PersistenceSystem.instance.GetGameData().isLevelCompleted(4, 1) && !seenDaily3Warning)
        {
            print("OPEN DAILY 3 POPUP");
            daily3WarningPopup.SetActive(true);
            MainNavigation.instance.dialogOpen = true;
            seenDaily3Warning = true;
            return false;
        }

        // The level gets the date, a fixed seed string, the tile index and all five keyword flags,
        // and the daily world is left afterwards.
        levelManager.StartLevelRandom(date, "LOKTLAK", index, LOKactive, TLAKactive, TAactive, BEactive, Xactive);
        MainNavigation.instance.GoDailyLevel();
        dailyWorld.leave(false);
        return true;
    }

    public void OnClickLockedTile()
    {
        if (leaderboardsOpen)
        {
            return;
        }

        buyPopup.SetActive(true);
        MainNavigation.instance.dialogOpen = true;
    }

    public void OnBuyPopupClose()
    {
        buyPopup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;
    }

    public void OnUpdateLockStatus()
    {
        // Any lock status change also closes the buy popup and clears dialogOpen, so the popup
        // never stays open across a status change.
        buyPopup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;

        if (ShopManager.instance.IsGameUnlocked())
        {
            dlt3.SetUnlocked();
        }
        else
        {
            dlt3.SetLocked(true);
        }
    }

    public Vector2 GetLevelPosition()
    {
        // The menu's world position plus the mobile vertical offset.
        return (Vector2)transform.position + MobileManager.instance.GetVerticalOffset();
    }

    public void ExitLevel()
    {
        // Hands the exit to the level manager, restores this menu's gamepad hotspots, then
        // re-enters the daily world.
        levelManager.OnLevelClickExitDaily();
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
        dailyWorld.visit();
    }

    public void Leave()
    {
        dailyWorld.leave(false);
    }

    public void ToggleKeyword(string keyword)
    {
        // An unknown keyword flips nothing but still refreshes the labels.
        if (leaderboardsOpen)
            return;

        if (keyword == "LOK")
        {
            LOKactive = !LOKactive;
        }
        if (keyword == "TLAK")
        {
            TLAKactive = !TLAKactive;
        }
        if (keyword == "TA")
        {
            TAactive = !TAactive;
        }
        if (keyword == "BE")
        {
            BEactive = !BEactive;
        }
        if (keyword == "X")
        {
            Xactive = !Xactive;
        }

        // X and BE are not counted (the generator never ends a level on BE), so turning off the
        // last of LOK, TLAK and TA switches LOK back on.
        if (!LOKactive && !TAactive && !TLAKactive)
        {
            LOKactive = true;
        }

        UpdateKeywordToggles();
    }

    void Update()
    {
        if (MainNavigation.instance.GetState() != MainNavigation.State.DAILY)
        {
            return;
        }

        if (editing && Input.anyKeyDown && Input.inputString.Length > 0)
        {
            // Only the first character of this frame's input is taken, uppercased, so lowercase
            // letters are accepted too.
            string nextChar = Input.inputString.ToUpper()[0] + "";
            if (options.Contains(nextChar))
            {
                seed += nextChar;
                seedTmp.text = seed;

                if (seed.Length >= 7)
                {
                    editing = false;
                }
            }
        }

        // Debug only: Space hides the tiles and produces them again after four seconds.
        if (PersistenceSystem.instance.isDebugMode() && Input.GetKeyDown(KeyCode.Space))
        {
            HideLevels();

            DOVirtual.DelayedCall(4, () =>
            {
                ProduceLevels();
            });

        }

        // Runs only in the DAILY state, so the countdown and clock pause while the screen is not
        // shown; a Visit from the menu resyncs them.
        UpdateCountdown();

        //POPUP TIMER

        if(clipboardPopupVisible && popupTimer > 0)
        {
            popupTimer -= Time.deltaTime;

            if(popupTimer <= 0)
            {
                // Kills any running scale tween first so the shrink does not fight a grow still in
                // progress.
                if (popupTween.IsActive())
                {
                    popupTween.Kill();
                }
                popupTween = clipboardPopup.DOScale(0, 0.2f).SetEase(Ease.InCubic);

                clipboardPopupVisible = false;
            }
        }
    }

    private void UpdateKeywordToggles()
    {
        // An active keyword's label gets a leading minus; an inactive one shows the bare name.
        toggleLOK.GetComponent<TextMeshPro>().text = (LOKactive ? "-LOK" : "LOK");
        toggleTLAK.GetComponent<TextMeshPro>().text = (TLAKactive ? "-TLAK" : "TLAK");
        toggleTA.GetComponent<TextMeshPro>().text = (TAactive ? "-TA" : "TA");
        toggleBE.GetComponent<TextMeshPro>().text = (BEactive ? "-BE" : "BE");
        toggleX.GetComponent<TextMeshPro>().text = (Xactive ? "-X" : "X");
    }

    public void OnClickLeaderboardGeneral()
    {
        // Works as a toggle: a second click closes through CloseLeaderboardDisplay. Opening
        // cancels seed editing and loads leaderboard 1 for the shown date.
        leaderboardsOpen = !leaderboardsOpen;
        if (leaderboardsOpen)
        {
            leaderboard.SetActive(true);
            leaderboard.GetComponent<LeaderboardDisplay>().Open();
            leaderboard.GetComponent<LeaderboardDisplay>().UpdateLeaderboard(date, 1);

            editing = false;

            MainNavigation.instance.dialogOpen = true;
        }
        else
        {
            CloseLeaderboardDisplay();
        }
    }

    public bool OnCloseLeaderboardGeneral()
    {
        // Returns whether anything was closed, so the caller can tell whether the leaderboard used
        // up the close.
        if (leaderboardsOpen)
        {
            leaderboardsOpen = false;
            CloseLeaderboardDisplay();
            return true;
        }
        return false;
    }

    public void CloseLeaderboardDisplay()
    {
        // Also clears dialogOpen and restores this menu's gamepad hotspots, which closeLeaderboard
        // does not do.
        leaderboard.SetActive(false);
        leaderboardsOpen = false;
        MainNavigation.instance.dialogOpen = false;

        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }

    public void OnClickLeaderboard(int which = 1)
    {
        // Only opens, and does nothing when a leaderboard is already open; unlike
        // OnClickLeaderboardGeneral it skips Open and loads the leaderboard chosen by which.
        if (!leaderboardsOpen)
        {
            leaderboardsOpen = true;
            MainNavigation.instance.dialogOpen = true;

            leaderboard.SetActive(leaderboardsOpen);
            if (leaderboardsOpen)
            {
                leaderboard.GetComponent<LeaderboardDisplay>().UpdateLeaderboard(date, which);
                editing = false;
            }
        }
    }

    public void Visit(bool fromMenu = true)
    {
        // With fromMenu false the date fetch and seed roll are skipped, so returning from a level
        // keeps the current date and seed.
        dailyWorld.visit();
        //HIDE LEVEL UI
        levelManager.levelUI.HideInstant();

        dateArrowLeft.SetActive(PersistenceSystem.instance.isDebugMode());
        dateArrowRight.SetActive(PersistenceSystem.instance.isDebugMode());

        clipboardPopup.localScale = Vector3.zero;
        clipboardPopupVisible = false;

        if (fromMenu)
        {
            RecalculateDate();
            DisplayDate();

            UpdateDate();
            UpdateCountdown();

            // Seeding from the day's midnight ticks gives the same rolled seed on every menu visit
            // that day; the cast to int keeps only the low 32 bits under default unchecked
            // arithmetic.
            UnityEngine.Random.InitState((int)date.Date.Ticks);

            GenerateRandomSeed();
        }

        // First visit: the date texts and tiles are hidden, the world spawn animation plays, the
        // unlock is stored, and after four seconds, ignoring time scale, the warning popup opens;
        // OnClosePopup then reveals the texts and produces the tiles.
        if (!PersistenceSystem.instance.GetGameData().dailyWorldUnlocked)
        {
            MainNavigation.instance.disabled = true;

            dateText.color = new Color(0, 0, 0, 0);
            countdownText.color = new Color(0, 0, 0, 0);

            dlt1.gameObject.SetActive(false);
            dlt2.gameObject.SetActive(false);
            dlt3.gameObject.SetActive(false);

            dailyWorld.SpawnAnimation();

            PersistenceSystem.instance.SetDailyWorldUnlocked();
            PersistenceSystem.instance.setDailyDate(date);

            DOVirtual.DelayedCall(4f, () =>
            {
                warningPopup.SetActive(true);
                MainNavigation.instance.dialogOpen = true;
                MainNavigation.instance.disabled = false;
            }, true);
            PersistenceSystem.instance.setDailyDate(date.Date);
        }
        else
        {
            // A date not seen before is stored as seen and gets the conveyor animation; a date
            // already seen spawns its tiles instantly.
            if (!PersistenceSystem.instance.dailiesData.doesLastDailySeenMatchDate(date.Date))
            {
                print("DATE DOES NOT MATCH: " + date.ToString());
                print("SET DAILY DATE: " + date.ToString());

                PersistenceSystem.instance.setDailyDate(date.Date);

                ProduceLevels();
            }
            else
            {
                ProduceLevelsInstant();

                GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
            }
        }

        UpdateLevelCompleteness();
        UpdateTimes();

        MainAudio.instance.SwapMusicTrack(14);

        // Refreshes the third tile's lock state and closes any buy popup.
        OnUpdateLockStatus();
    }

    public void OnClosePopup()
    {
        warningPopup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;

        dateText.DOColor(Color.black, 0.5f);
        // The countdown fades to black at alpha 100/255, dimmer than the fully opaque date.
        countdownText.DOColor(new Color(0, 0, 0, 100f/255f), 0.5f);

        ProduceLevels();
    }

    public void HideLevels()
    {
        // Deactivates the tiles as well as hiding them; ProduceLevels reactivates them before
        // spawning.
        dlt1.gameObject.SetActive(false);
        dlt2.gameObject.SetActive(false);
        dlt3.gameObject.SetActive(false);

        dlt1.Hide();
        dlt2.Hide();
        dlt3.Hide();
    }
    public void ProduceLevels()
    {
        print("PRODUCE LEVELS");

        // Tiles are activated and reset with Hide before spawning, so tiles deactivated by
        // HideLevels or on the first visit can animate in again.
        dlt1.gameObject.SetActive(true);
        dlt2.gameObject.SetActive(true);
        dlt3.gameObject.SetActive(true);

        dlt1.Hide();
        dlt2.Hide();
        dlt3.Hide();

        //OPEN THE GATES
        asConveyor.Play();

        // Staggered by 0.1 s per tile; gamepad hotspots are assigned after one second, once all
        // three spawns have started.
        dlt1.SpawnConveyed();

        DOVirtual.DelayedCall(0.1f, () =>
        {
            dlt2.SpawnConveyed();
        });

        DOVirtual.DelayedCall(0.2f, () =>
        {
            dlt3.SpawnConveyed();
        });

        DOVirtual.DelayedCall(1f, () =>
        {
            GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
        });
    }

    public void SuckLevels()
    {
        // Removal counterpart of ProduceLevels, with the same 0.1 s stagger and no hotspot change.
        dlt1.gameObject.SetActive(true);
        dlt2.gameObject.SetActive(true);
        dlt3.gameObject.SetActive(true);

        asConveyor.Play();

        dlt1.DespawnConveyed();

        DOVirtual.DelayedCall(0.1f, () =>
        {
            dlt2.DespawnConveyed();
        });

        DOVirtual.DelayedCall(0.2f, () =>
        {
            dlt3.DespawnConveyed();
        });
    }

    public void ProduceLevelsInstant()
    {
        // No activation, sound or stagger; Visit uses it when the date was already seen.
        dlt1.Spawn();
        dlt2.Spawn();
        dlt3.Spawn();
    }

    private void OnLevelCompleted()
    {
        // Redraws the menu without resetting the date or seed.
        Visit(false);
    }

    public string getDateString()
    {
        // Always day/month/year in invariant culture, whatever display language DisplayDate uses.
        return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }

    public DateTime getDate()
    {
        return date;
    }

    public void NextDay()
    {
        date = date.AddDays(1);
        dateString = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        // English shows the day, the abbreviated month and the year in uppercase; Chinese shows
        // year/month/day; any other language keeps day/month/year.
        if (Localization.instance.getLanguage() == "en")
        {
            dateString = date.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
        }
        if(Localization.instance.getLanguage() == "zh-cn" || Localization.instance.getLanguage() == "zh-tw")
        {
            dateString = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture).ToUpper();
        }

        dateText.text = dateString;

        UnityEngine.Random.InitState((int)date.Ticks);

        GenerateRandomSeed();

        UpdateTimes();
        UpdateLevelCompleteness();
        ProduceLevels();
    }

    public void PrevDay()
    {
        // Same steps as NextDay, one day back.
        date = date.AddDays(-1);
        dateString = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        if (Localization.instance.getLanguage() == "en")
        {
            dateString = date.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
        }
        if (Localization.instance.getLanguage() == "zh-cn" || Localization.instance.getLanguage() == "zh-tw")
        {
            dateString = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture).ToUpper();
        }

        dateText.text = dateString;

        UnityEngine.Random.InitState((int)date.Ticks);

        GenerateRandomSeed();

        UpdateTimes();
        UpdateLevelCompleteness();
        ProduceLevels();
    }
    
    public bool isLeaderboardOpen()
    {
        return leaderboardsOpen;
    }
    public void closeLeaderboard()
    {
        // Only clears the flag and hides the panel; dialogOpen and the hotspots are left as they
        // are.
        leaderboardsOpen = false;
        leaderboard.SetActive(leaderboardsOpen);
    }

    private void UpdateTimes()
    {
        print("UPDATE TIMES");

        // A time counts only when both stored millis are above zero and the level is marked
        // complete; otherwise the text and the TimeSpan field are cleared.
        int millis = PersistenceSystem.instance.dailiesData.getDailyLevelMillis(date.Date, 1);
        if (millis > 0 && PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 1))
        {
            // Example: 90500 millis gives 90.5 seconds, shown as 01:30 here and as 01:30.50 in the
            // clipboard text.
            time1 = TimeSpan.FromSeconds(millis / 1000f);

            time1text.text = time1.ToString(@"mm\:ss");
            // The leaderboard button appears only off mobile and with leaderboards enabled.
            leaderboardButton1.SetActive(!PersistenceSystem.MOBILE && PersistenceSystem.LEADERBOARD_ON);
        }
        else
        {
            time1 = TimeSpan.Zero;
            time1text.text = "";
            leaderboardButton1.SetActive(false);
        }

        millis = PersistenceSystem.instance.dailiesData.getDailyLevelMillis(date.Date, 2);
        if (millis > 0 && PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 2))
        {
            time2 = TimeSpan.FromSeconds(millis / 1000f);

            time2text.text = time2.ToString(@"mm\:ss");
            leaderboardButton2.SetActive(!PersistenceSystem.MOBILE && PersistenceSystem.LEADERBOARD_ON);
        }
        else
        {
            time2 = TimeSpan.Zero;
            time2text.text = "";
            leaderboardButton2.SetActive(false);
        }

        millis = PersistenceSystem.instance.dailiesData.getDailyLevelMillis(date.Date, 3);
        if (millis > 0 && PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 3))
        {
            time3 = TimeSpan.FromSeconds(millis / 1000f);

            time3text.text = time3.ToString(@"mm\:ss");
            leaderboardButton3.SetActive(!PersistenceSystem.MOBILE && PersistenceSystem.LEADERBOARD_ON);
        }
        else
        {
            time3 = TimeSpan.Zero;
            time3text.text = "";
            leaderboardButton3.SetActive(false);
        }
    }

    private void UpdateLevelCompleteness()
    {
        print("UPDATE COMPLETENESS");

        print("COMPLETENESS 1: " + PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 1));

        // Marks each tile completed from the stored data for the shown date.
        dlt1.SetCompleted(PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 1));
        dlt2.SetCompleted(PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 2));
        dlt3.SetCompleted(PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, 3));
    }

    /// <summary>
    /// Counts down the time left until midnight and the clock up each frame by deltaTime rather
    /// than rereading the time source, which is read again only once the countdown has run out.
    /// </summary>
    private void UpdateCountdown()
    {
        countdown = countdown.Subtract(TimeSpan.FromSeconds(Time.deltaTime));
        // Past midnight the date rolls over to the new day, which restarts the countdown.
        if (countdown < TimeSpan.Zero)
        {
            UpdateDate();
        }

        countdownText.text = countdown.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

        hour = hour.Add(TimeSpan.FromSeconds(Time.deltaTime));

        hourText.text = hour.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
    }

    private void UpdateDate()
    {
        // Does nothing in debug mode, so a date moved by the arrows is kept. If the fetched
        // day-of-month has not changed, the countdown stays negative and the check runs again next
        // frame.
        if (!PersistenceSystem.instance.isDebugMode())
        {
            DateTime current = WorldTimeAPI.Instance.GetCurrentDateTime();

            if (date.Day != current.Day)
            {
                date = current;

                // The tiles are sucked away first; completion, times and the new tiles follow one
                // second later.
                SuckLevels();

                DOVirtual.DelayedCall(1, () =>
                {
                    UpdateLevelCompleteness();
                    UpdateTimes();
                    ProduceLevels();
                });

                countdown = date.Date.AddDays(1) - date;

                DisplayDate();
            }
        }
    }

    private void DisplayDate()
    {
        dateString = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        if (Localization.instance.getLanguage() == "en")
        {
            dateString = date.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
        }
        if (Localization.instance.getLanguage() == "zh-cn" || Localization.instance.getLanguage() == "zh-tw")
        {
            dateString = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture).ToUpper();
        }

        dateText.text = dateString;
    }

    private void RecalculateDate(bool fromMenu = true)
    {
        //DEBUG: Don't reset time if user modded date
        if(PersistenceSystem.instance.isDebugMode() && !fromMenu)
        {
            return;
        }

        date = WorldTimeAPI.Instance.GetCurrentDateTime();

        // Example: at 22:30:15 the countdown becomes 01:29:45 and hour starts at 22:30:15.
        countdown = date.Date.AddDays(1) - date;

        hour = date.TimeOfDay;

        print("RECALCULATED DATE: " + date.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper());
    }

    public void CopyToClipboard()
    {
        // Builds one line per tile from the stored times, with dashes for tiles that have no time
        // and no newline after the third line, then puts the text on the system clipboard.
        string txt = "🗓️ LOK Digital " + date.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper() + ":\n";

        if (time1 > TimeSpan.Zero)
        {
            txt += "☀️1️⃣: " + time1.ToString(@"mm\:ss\.ff") + "\n";
        }
        else
        {
            txt += "☀️1️⃣: ---\n";
        }

        if (time2 > TimeSpan.Zero)
        {
            txt += "☀️2️⃣: " + time2.ToString(@"mm\:ss\.ff") + "\n";
        }
        else
        {
            txt += "☀️2️⃣: ---\n";
        }

        if (time3 > TimeSpan.Zero)
        {
            txt += "☀️3️⃣: " + time3.ToString(@"mm\:ss\.ff");
        }
        else
        {
            txt += "☀️3️⃣: ---";
        }

        GUIUtility.systemCopyBuffer = txt;

        // Kills a running shrink before growing; Update then counts down the two-second timer and
        // shrinks the popup.
        if (popupTween.IsActive())
        {
            popupTween.Kill();
        }
        popupTween = clipboardPopup.DOScale(1, 0.2f).SetEase(Ease.OutCubic);

        popupTimer = 2f;
        clipboardPopupVisible = true;
    }

    public Grid GetCurrentLevel()
    {
        // Delegates to the level manager.
        return levelManager.GetCurrentLevel();
    }

    private void OnScreenSizeChanged()
    {
    }

    public void DailyWarning3PopupClose()
    {
        // Only hides the warning; seenDaily3Warning was already set when it opened, so the next
        // tile 3 click starts the level.
        daily3WarningPopup.SetActive(false);

        MainNavigation.instance.dialogOpen = false;
    }
}
