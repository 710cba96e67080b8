/*
 * Shows one day's leaderboard for a chosen date, level and mode. UpdateLeaderboard sets the date
 * and level. UpdateDisplay builds a leaderboard name from them and asks the LeaderboardManager for
 * data. The manager answers through the OnUpdateNumEntries and OnUpdateData events, which
 * InitialSetup wires to ShowNumEntries and ShowLeaderboard. Level, mode and day changes all go
 * back through UpdateDisplay, and the day arrows keep the date within the six days before the date
 * given to UpdateLeaderboard. Screen-size changes recompute the panel margins and the canvas
 * reference resolution, and Update handles closing and gamepad scrolling.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardDisplay : MonoBehaviour
{
    public DailyMenu dailyMenu;
    public GameObject leaderBoardRowPrefab;
    public RectTransform leaderBoardList;
    public TextMeshProUGUI leaderboardTitle;
    public TextMeshProUGUI entryCount;
    public GameObject entryCountImage;
    /// <summary>
    /// Selected mode: 0, 1 and 2 match the friends, global and top buttons in UpdateMenuItems. It
    /// is loaded from saved dailies data in InitialSetup and saved whenever it changes.
    /// </summary>
    private int mode = 0;
    private DateTime date;
    /// <summary>
    /// The date passed to UpdateLeaderboard, used as the newest reachable day, while date is the
    /// day currently shown.
    /// </summary>
    private DateTime baseDate;
    public Image buttonLevel1;
    public Image buttonLevel2;
    public Image buttonLevel3;
    public Image buttonFriends;
    public Image buttonGlobal;
    public Image buttonTop;
    /// <summary>
    /// -1 means no count is known. UpdateDisplay resets it, ShowNumEntries sets it, and
    /// ShowLeaderboard shows the badge only when it is not -1.
    /// </summary>
    private int numEntries = -1;

    /// <summary>
    /// Either Start or UpdateLeaderboard may run setup first. This flag stops a second
    /// subscription, which would make each event rebuild the rows twice.
    /// </summary>
    private bool initialSetupDone = false;

    public Button prevDayButton;
    public Button nextDayButton;

    public bool landscape;
    public LayoutElement buttonsRow;
    public LayoutElement titleSection;
    public RectTransform bigPanelTransform;
    public TextMeshProUGUI titleTMP;

    public Image loadingImage;

    /// <summary>
    /// Seconds left after Open during which CloseDisplay ignores requests; Update counts it down.
    /// </summary>
    float justOpened;

    public CanvasScaler scaler;
    public GamepadHotspotGroup gamepadHotspotGroup;

    public CustomScrollRect scrollRect;

    private void Awake()
    {
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
    }

    void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
        // The manager outlives this display, so the handlers InitialSetup added are removed too.
        LeaderboardManager manager = LeaderboardSystem.instance.GetManager();
        manager.OnUpdateData -= ShowLeaderboard;
        manager.OnUpdateNumEntries -= ShowNumEntries;
    }

    void Start()
    {
        if (!initialSetupDone)
        {
            InitialSetup();
        }
    }

    /// <summary>
    /// Only subscribes and refreshes the buttons; no data is requested until UpdateLeaderboard
    /// calls UpdateDisplay.
    /// </summary>
    void InitialSetup()
    {
        LeaderboardManager manager = LeaderboardSystem.instance.GetManager();
        manager.OnUpdateData += ShowLeaderboard;
        manager.OnUpdateNumEntries += ShowNumEntries;

        mode = PersistenceSystem.instance.dailiesData.getLeaderboardMode();

        UpdateMenuItems();
        UpdateDateArrows();

        initialSetupDone = true;

        entryCountImage.SetActive(false);
    }
    
    private int levelNum = 1;
    
    /// <summary>
    /// Resets baseDate as well, so the arrow limits are measured from the new date.
    /// OnScreenSizeChanged is called directly so the layout is right even if no size event has
    /// fired.
    /// </summary>
    public void UpdateLeaderboard(DateTime date, int levelNum = 1)
    {
        print("OPEN 2");
        this.date = date;
        baseDate = date;
        this.levelNum = levelNum;

        if (!initialSetupDone)
        {
            InitialSetup();
        }

        UpdateDisplay();
        UpdateMenuItems();
        UpdateDateArrows();
        OnScreenSizeChanged();
    }

    /// <summary>
    /// Removes every existing row, then creates one row per entry. When hasData is false the list
    /// stays empty, but the loading image is hidden either way.
    /// </summary>
    void ShowLeaderboard(bool hasData, List<LeaderboardManager.LeaderboardData> data)
    {
        for (int i = leaderBoardList.childCount - 1; i >= 0; i--)
        {
            Destroy(leaderBoardList.GetChild(i).gameObject);
        }

        if (hasData)
        {
            for (int i = 0; i < data.Count; i++)
            {
                GameObject rowObj = Instantiate(leaderBoardRowPrefab,leaderBoardList);
                LeaderboardDisplayRow row = rowObj.GetComponent<LeaderboardDisplayRow>();

                row.UpdateLeaderboardRow(data[i]);
            }
            if (numEntries != -1)
            {
                entryCount.text = numEntries.ToString();
                entryCountImage.SetActive(true);
            }
            else
            {
                entryCount.text = "";
                entryCountImage.SetActive(false);
            }
        }

        loadingImage.enabled = false;
    }

    /// <summary>
    /// Only stores the count; ShowLeaderboard displays it, so it shows only if it arrives before
    /// the data.
    /// </summary>
    void ShowNumEntries(int numEntries)
    {
        this.numEntries = numEntries;
    }

    public void ChangeLevelNum(int newLevelNum)
    {

        // Selecting the current level does nothing, so no new request is made.
        if (newLevelNum != levelNum)
        {
            levelNum = newLevelNum;
            UpdateDisplay();
            UpdateMenuItems();
        }
    }

    public void ChangeLeaderboardMode(int newMode)
    {
        if (newMode != mode)
        {
            mode = newMode;
            // Persisted so InitialSetup restores this mode next time.
            PersistenceSystem.instance.setLeaderboardMode(mode);
            UpdateDisplay();
            UpdateMenuItems();
        }
    }

    void UpdateDisplay()
    {
        print("LEADREBOARD DISPLAY UPDATE");
        loadingImage.enabled = true;

        // The leaderboard name uses the invariant culture, so it matches in every language: level
        // 2 gives "dd/MM/yyyy-2". The title is localized separately: "en" gives a form like "d MMM
        // yyyy", Chinese gives "yyyy/MM/dd", and other languages use the current culture's
        // "dd/MM/yyyy".
        string invariantDate = date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        string leaderboardtitle = date.ToString("dd/MM/yyyy");
        if (Localization.instance.getLanguage() == "en")
        {
            leaderboardtitle = date.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpper();
        }
        if (Localization.instance.getLanguage() == "zh-cn" || Localization.instance.getLanguage() == "zh-tw")
        {
            leaderboardtitle = date.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture).ToUpper();
        }
        string leaderboardName = invariantDate + "-" + levelNum.ToString();

        string title = (leaderboardtitle + " - " + levelNum.ToString()).ToUpper();

        leaderboardTitle.text = title;
        entryCount.text = "";
        // Cleared so a count from the previous board is not shown with the new one.
        numEntries = -1;

        print("GET DATA DISPLAY");
        print("LEADERBOARD: " + leaderboardName + " MODE: " + mode.ToString() + " DATE: " + date.ToString());
        // Results come back through the manager events subscribed in InitialSetup.
        LeaderboardSystem.instance.GetManager().GetDataFromLeaderboardByName(leaderboardName, mode, date);

        // Clears old rows at once so they don't stay visible while the loading image shows.
        for (int i = leaderBoardList.childCount - 1; i >= 0; i--)
        {
            Destroy(leaderBoardList.GetChild(i).gameObject);
        }
    }

    void UpdateMenuItems()
    {
        buttonLevel1.color = levelNum == 1 ? Color.black : Color.gray;
        buttonLevel2.color = levelNum == 2 ? Color.black : Color.gray;
        buttonLevel3.color = levelNum == 3 ? Color.black : Color.gray;
        // Demo builds hide the level 3 button.
        if (PersistenceSystem.DEMO)
        {
            buttonLevel3.gameObject.SetActive(false);
        }
        else
        {
            buttonLevel3.gameObject.SetActive(true);
        }

        buttonFriends.color = mode == 0 ? Color.black : Color.gray;
        buttonGlobal.color = mode == 1 ? Color.black : Color.gray;
        buttonTop.color = mode == 2 ? Color.black : Color.gray;
    }

    public void PrevDay()
    {
        date = date.AddDays(-1);
        UpdateDateArrows();
        UpdateDisplay();
    }

    public void NextDay()
    {
        date = date.AddDays(1);
        UpdateDateArrows();
        UpdateDisplay();
    }

    void UpdateDateArrows()
    {
        // Compares only the Date part, so time of day is ignored. The arrows allow seven days:
        // baseDate and the six before it.
        if(date.Date >= baseDate.Date)
        {
            nextDayButton.enabled = false;
            nextDayButton.gameObject.SetActive(false);
        }
        else
        {
            nextDayButton.enabled = true;
            nextDayButton.gameObject.SetActive(true);
        }

        if(date.Date <= baseDate.AddDays(-6).Date)
        {
            prevDayButton.enabled = false;
            prevDayButton.gameObject.SetActive(false);
        }
        else
        {
            prevDayButton.enabled = true;
            prevDayButton.gameObject.SetActive(true);
        }

    }

    public void CloseDisplay()
    {
        // Requests within 0.5 seconds of Open are ignored.
        if(justOpened > 0) return;
        dailyMenu.CloseLeaderboardDisplay();
        GamepadCursorManager.instance.CloseHSGroup(gamepadHotspotGroup);
    }

    void OnScreenSizeChanged() {
        // Example: a 1920-wide 16:9 desktop screen gives maxWidth 1000, maxHeight 562.5 and
        // margins of 32. A 3840-wide screen gives maxWidth 2000, horizontal margin 300 and
        // vertical margin 32. A 1080-wide portrait mobile screen gives maxWidth 600, horizontal
        // margin 32 and vertical margin 300.
        float maxWidth = Mathf.Min (Screen.width, 1000);
        if (PersistenceSystem.MOBILE && Camera.main.aspect < 1f) {
            maxWidth = Mathf.Min (Screen.width, 600);
        }
        if (Screen.width > 3000) {
            maxWidth = Mathf.Min (Screen.width, 2000);
        }
        // Height follows the camera aspect so the reference resolution keeps the screen's
        // proportions.
        float maxHeight = maxWidth * 1f / Camera.main.aspect;

        float horizontalMargin = Mathf.Min (Screen.width / 30f, 32f);
        float verticalMargin = horizontalMargin;

        if (PersistenceSystem.MOBILE && Camera.main.aspect < 1f) {
            verticalMargin = 300;
        }
        if (Screen.width > 3000) {
            horizontalMargin = 300;
        }
        bigPanelTransform.offsetMin = new Vector2 (horizontalMargin, verticalMargin);
        bigPanelTransform.offsetMax = new Vector2 (-horizontalMargin, -verticalMargin);


        scaler.referenceResolution = new Vector2 (maxWidth, maxHeight);
    }

    public void Open() {
        print("OPEN 2");
        justOpened = 0.5f;
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }

    void Update() {
		if (justOpened > 0) {
			justOpened -= Time.deltaTime;
		}

		// Escape or right-click closes, subject to the grace period.
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1)) {
			CloseDisplay ();
		}
        if (GamepadCursorManager.instance.usingController) {

            float height = scrollRect.content.sizeDelta.y;
            // Moves at 500 units per second times the stick's vertical value, divided by content
            // height to become a normalized step. For example, with 2000 units of content and a
            // full stick at 60 frames per second, that is about 0.0042 per frame.
            float speed = Time.deltaTime * 500 * GamepadCursorManager.instance.move2.y;
            scrollRect.verticalNormalizedPosition += speed / height;
        }
    }
}
