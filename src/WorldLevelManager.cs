/*
 * Runs one puzzle level at a time under levelPosition: it instantiates a Grid prefab, wires it to
 * the level UI and gamepad cursor, and reacts when the grid reports completion. Campaign levels
 * come from LevelDatabase by world and level id. Daily levels are built from a seed and tier and
 * keep a timer that is saved through PersistenceSystem. The fields currentLevel and oldLevel let
 * an outgoing grid keep animating while the next one spawns. MainNavigation.instance.moving acts
 * as a lock that stops Next and Prev from firing while a transition coroutine runs.
 */
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.InputSystem.UI;

public class WorldLevelManager : MonoBehaviour
{
    public WorldMap worldMap;

    public LevelUI levelUI;
    public EditorLevelUI editorLevelUI;

    public GameObject levelPrefab;
    public GameObject levelPrefabMonuments;
    public GameObject levelPrefabClipboard;
    public GameObject levelPrefabEcho;
    public GameObject levelPrefabEditor;

    /// <summary>
    /// Campaign level index inside worldId; in daily mode it holds the tier instead, and daily
    /// saves and leaderboard names are keyed by it.
    /// </summary>
    protected int levelId;
    private int displayIndex;
    protected Grid currentLevel;
    /// <summary>
    /// The previous grid, kept alive for its exit animation. It is destroyed at the start of the
    /// next SpawnLevel or by DespawnLevel.
    /// </summary>
    protected Grid oldLevel;
    private bool animating;
    private GameObject infoLevel;
    private bool inInfoLevel;
    public Transform levelPosition;
    protected int worldId;
    /// <summary>
    /// True while the unlock popup is open; Update polls it and only continues to the next level
    /// once MainVFX reports the popup closed.
    /// </summary>
    private bool showingNotification;
    private bool unlockedNext;

    //daily
    public bool isDailyManager;
    public DailyMenu dailyMenu;
    private DateTime currentDate;

    void Start()
    {
        levelUI.HideInstant();
        levelUI.gameObject.SetActive(false);
        if(editorLevelUI != null){
            editorLevelUI.HideInstant();
        }
        // Paired with the unsubscribe in OnDestroy so a destroyed manager is not called on resize.
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
    }
    void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    /// <summary>
    /// Clears any leftover grids, records the ids and spawns the level. SpawnLevel always returns
    /// true, so this returns true and shows the UI.
    /// </summary>
    public bool StartlevelList(int worldId, int levelId, bool go = true)
    {
        if (oldLevel != null)
        {
            DespawnLevel();
        }
        this.levelId = levelId;
        this.worldId = worldId;
        if(SpawnLevel(worldId, levelId, go)){
            levelUI.Show();
            unlockedNext = false;
            return true;
        }
        return false;
    }

    public void StartLevelRandom(DateTime date, string seed, int tier, bool LOK, bool TLAK, bool TA, bool BE, bool X)
    {
        if (oldLevel != null)
        {
            DespawnLevel();
        }
        
        currentDate = date;

        // The seed argument is replaced by the date as day/month/year with two-digit day and
        // month, using the invariant culture so every locale builds the same daily puzzle.
        seed = date.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        print("SEED SEED: " + seed);

        SpawnLevelRandom(seed, tier, LOK, TLAK, TA, BE, X);

        levelUI.Show();
        if (isDailyManager)
        {
            levelUI.gameObject.SetActive(true);
            // Restores the time already spent on this date and tier, and freezes the clock if that
            // daily was finished before.
            int currentTime = PersistenceSystem.instance.dailiesData.getDailyLevelMillis(date.Date, tier);

            print("RECOVER TIME: " + currentTime);

            levelUI.GetComponent<DailyLevelUI>().SetTimeMillis(currentTime);
            if (PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(date.Date, tier))
            {
                print("STOP CAUSE COMPLETED");
                levelUI.GetComponent<DailyLevelUI>().StopTime();
            }
        }
    }

    /// <summary>
    /// Runs through the grid's onCompleteCallback. Daily levels record their time once, post it to
    /// the leaderboard and leave. Campaign levels advance levelId first, then mark the finished
    /// level, possibly show the next-world unlock popup, and either return to the map or move on.
    /// </summary>
    protected virtual void OnCompleteLevel()
    {
        showingNotification = false;
        GameData gd = PersistenceSystem.instance.GetGameData();
        if(isDailyManager){
            CloseLevelGoNext(gd);
            
            print("COMPLETED DAILY " + levelId);

            int currentTime = ((DailyLevelUI)levelUI).GetTimeMillis();

            // Only the first completion of this date and tier is stored, so replaying cannot
            // overwrite the saved time.
            if (!PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(currentDate.Date, levelId)){  
                PersistenceSystem.instance.setDailyLevelCompleted(currentDate.Date, levelId, currentTime);
                PersistenceSystem.instance.saveCurrentGameDataIntoJson();
            }

            Debug.Log("COMPLETE DAILY LEVEL");
            LeaderboardSystem.instance.GetManager().UpdateLeaderboardByName(dailyMenu.getDateString() + "-" + levelId, currentTime, dailyMenu.getDate());

            ((DailyLevelUI)levelUI).StopTime();

            AchievementManager.instance.UnlockAchievementByName("DAILY");
            return;
        }
        // From here on levelId names the level to load next, which is why CloseLevelGoNext reads
        // levelId-1 as the level just finished.
        levelId += 1;
        int currentWorldId = worldMap.getCurrentWorldId();
        int currentLevelId = currentLevel.GetLevelNumber();
        bool alreadyCompleted = gd.isLevelCompleted(currentWorldId, currentLevelId);
        if (!alreadyCompleted)
        {
            // A level number of -1 is never saved as completed.
            if(currentLevelId != -1){
                PersistenceSystem.instance.setLevelCompleted(currentWorldId, currentLevelId);
            }
            // An equality check, so the popup appears only on the completion that brings the count
            // exactly to the requirement, e.g. the 10th level when 10 are required; later
            // completions pass it by.
            if(!worldMap.isInExpansions() && gd.getLevelsCompletedForWorldCount(worldId) == LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(currentWorldId)){
                levelUI.ShowUnlock(currentWorldId+1);
                unlockedNext = true;
                showingNotification = true;
            }

            // A fully completed world skips the next-level animation and returns to the map.
            if (gd.isWorldCompleted(worldId))
            {
                OnLevelComplete(true);
                return;
            }
        }
        if(!showingNotification){
            CloseLevelGoNext(gd);
        }
    }

    /// <summary>
    /// Sets the moving lock, then decides between loading levelId and returning to the map. Daily
    /// mode, a missing next level, special levels in showcase builds, and newsletter-gated or
    /// special levels in demo builds all return to the map.
    /// </summary>
    private void CloseLevelGoNext(GameData gd){
        MainNavigation.instance.moving = true;
        if(LevelDatabase.instance.doesLevelExist(worldId, levelId) && !isDailyManager){
            LevelDatabaseFromFile.LevelData currentLevelData = LevelDatabase.instance.getLevelData(worldId, levelId);
            if(PersistenceSystem.SHOWCASE && currentLevelData.isSpecial){
                OnLevelComplete(false);
            }else if(PersistenceSystem.DEMO && ((currentLevelData.requiresNewsletter && !PersistenceSystem.instance.GetNewsletterDone()) || (currentLevelData.isSpecial && !currentLevelData.requiresNewsletter))){
                OnLevelComplete(false);
            }else{

                LevelDatabaseFromFile.LevelData previousLevelData = LevelDatabase.instance.getLevelData(worldId, levelId-1);
                bool skipToComplete = false;
                // Entering the first special level after a normal one returns to the map instead,
                // unless that special level is already completed.
                if(currentLevelData.isSpecial && !previousLevelData.isSpecial && !PersistenceSystem.instance.GetGameData().isLevelCompleted(worldId, levelId)){
                    OnLevelComplete(false);
                    skipToComplete = true;
                }

                if(!skipToComplete){
                    StartCoroutine(DelayNextLevel());
                }
            }
        }else{
            OnLevelComplete(false);
        }
    }
    /// <summary>
    /// Timeline: 1.5 s to show the win, the old grid's exit animation, 0.5 s, spawn the next level
    /// if the player is still in the LEVEL state, release the lock, then 2 s before destroying the
    /// old grid.
    /// </summary>
    private IEnumerator DelayNextLevel()
    {
        yield return new WaitForSeconds(1.5f);
        if (currentLevel != null)
        {
            currentLevel.EndAnimation(true);
        }
        
        Grid discardedLevel = currentLevel;

        yield return new WaitForSeconds(0.5f);
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            SpawnLevel(worldId, levelId, false);
        }
        MainNavigation.instance.moving = false;
        yield return new WaitForSeconds(2f);

        // The Unity null check also treats a grid already destroyed by a later SpawnLevel as null.
        if (discardedLevel != null)
        {
            Destroy(discardedLevel.gameObject);
        }
    }

    /// <summary>
    /// Same as DelayNextLevel but without the initial pause, and the lock is held one second after
    /// the spawn so repeated presses cannot stack transitions.
    /// </summary>
    private IEnumerator DelayNextLevelFast()
    {
        MainNavigation.instance.moving = true;
        if (currentLevel != null)
        {
            currentLevel.EndAnimation(true);
        }
        
        Grid discardedLevel = currentLevel;

        yield return new WaitForSeconds(0.5f);
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            SpawnLevel(worldId, levelId, false);
        }
        yield return new WaitForSeconds(1f);
        MainNavigation.instance.moving = false;
        yield return new WaitForSeconds(1f);

        if (discardedLevel != null)
        {
            Destroy(discardedLevel.gameObject);
        }
    }

    /// <summary>
    /// Mirror of DelayNextLevelFast that plays the exit animation with false and spawns with flip
    /// set, for stepping backwards.
    /// </summary>
    private IEnumerator DelayPrevLevelFast()
    {
        MainNavigation.instance.moving = true;
        if (currentLevel != null)
        {
            currentLevel.EndAnimation(false);
        }
        
        Grid discardedLevel = currentLevel;

        yield return new WaitForSeconds(0.5f);
        if (MainNavigation.instance.GetState() == MainNavigation.State.LEVEL)
        {
            SpawnLevel(worldId, levelId, false, true);
        }
        yield return new WaitForSeconds(1f);
        MainNavigation.instance.moving = false;
        yield return new WaitForSeconds(1f);

        if (discardedLevel != null)
        {
            Destroy(discardedLevel.gameObject);
        }
    }

    private IEnumerator DelayExit()
    {
        levelUI.Hide();
        if(worldMap){
            worldMap.Show();
        }
        yield return new WaitForSeconds(0.5f);
        DespawnLevel();
    }

    /// <summary>
    /// Moves currentLevel into oldLevel so the DespawnLevel call after the half-second fade
    /// destroys it.
    /// </summary>
    private IEnumerator DelayExitDaily()
    {
        oldLevel = currentLevel;
        levelUI.Hide();
        dailyMenu.Visit(true);
        MainNavigation.instance.OnClickExit(false, false, true);
        yield return new WaitForSeconds(0.5f);
        DespawnLevel();
    }

    private void DespawnOldLevel(){
        if(oldLevel != null){
            Destroy(oldLevel.gameObject);
        }
    }

    public void DespawnLevel()
    {
        if (oldLevel != null)
        {
            Destroy(oldLevel.gameObject);
        }
        if (currentLevel != null)
        {
            Destroy(currentLevel.gameObject);
        }
        levelUI.gameObject.SetActive(false);
    }
    /// <summary>
    /// Keeps at most two grids: the one before oldLevel is destroyed and the current one becomes
    /// oldLevel. World 14 picks a prefab per level id (0 clipboard, 1 echo, 2 editor), world 12
    /// uses the monuments prefab, and other worlds the default. The vertical offset is applied
    /// before the grid is set up, then the grid is linked to the UI, cursor and completion
    /// callback.
    /// </summary>
    protected virtual bool SpawnLevel(int worldId, int levelId, bool go = true, bool flip = false)
    {
        DespawnOldLevel();
        oldLevel = currentLevel;
        
        bool isEditor = false;

        print("SPAWN LEVEL " + worldId + "/" + levelId);

        GameObject level = null;
        if(worldId == 14){
            if(levelId == 0){
                level = Instantiate(levelPrefabClipboard);
            }
            if(levelId == 1){
                level = Instantiate(levelPrefabEcho);
                levelUI.showUICircles = true;
            }
            if(levelId == 2){
                level = Instantiate(levelPrefabEditor);
                isEditor = true;
            }
        }else if(worldId == 12){
            level = Instantiate(levelPrefabMonuments);
        }else{
            level = Instantiate(levelPrefab);
        }
        level.transform.parent = levelPosition;
        // Reapplied on every spawn so the level sits at the current screen's offset;
        // OnScreenSizeChanged does the same on resize.
        levelPosition.localPosition = MobileManager.instance.GetVerticalOffset();
        level.transform.localPosition = Vector3.zero;
        currentLevel = level.GetComponent<Grid>();
        currentLevel.SetUI(levelUI);
        levelUI.gameObject.SetActive(true);

        currentLevel.Setup(levelId, worldId);
        GamepadCursorManager.instance.SetGrid(currentLevel);
        currentLevel.onCompleteCallback += OnCompleteLevel;

        currentLevel.StartAnimation(0f, flip);

        levelUI.transform.position = level.transform.position;
        levelUI.setCurrentLevel(currentLevel);
        if(editorLevelUI != null){
            editorLevelUI.gameObject.SetActive(false);
        }
        // Only the editor prefab gets the editor UI, which is otherwise hidden; the normal level
        // UI switches to its editor layout and is given to the EditorGrid for play mode.
        if(isEditor){
            editorLevelUI.transform.position = level.transform.position;
            editorLevelUI.setCurrentLevel((currentLevel as EditorGrid), true);
            editorLevelUI.gameObject.SetActive(true);
            levelUI.SetForEditor();
            (currentLevel as EditorGrid).setPlayUI(levelUI);
        }

        if(go){
            worldMap.GoToLevel();
        }
        return true;

    }
    /// <summary>
    /// Always uses the default prefab with a DailyGrid component. Because currentLevel is also
    /// stored as oldLevel, the next StartLevelRandom or DespawnLevel destroys it.
    /// </summary>
    private void SpawnLevelRandom(string seed, int tier, bool LOK, bool TLAK, bool TA, bool BE, bool X)
    {
        GameObject level = Instantiate(levelPrefab);
        level.transform.parent = levelPosition;
        levelPosition.localPosition = MobileManager.instance.GetVerticalOffset();
        level.transform.localPosition = Vector3.zero;
        currentLevel = level.GetComponent<Grid>();
        currentLevel.GetComponent<DailyGrid>().SetupRandom(seed, tier, LOK, TLAK, TA, BE, X);
        GamepadCursorManager.instance.SetGrid(currentLevel);
        currentLevel.onCompleteCallback += OnCompleteLevel;

        currentLevel.StartAnimation();

        levelUI.transform.position = level.transform.position;
        levelUI.setCurrentLevel(currentLevel, true, tier);

        currentLevel.SetUI(levelUI);
    
        oldLevel = currentLevel;
        levelId = tier;
    }

    public void Undo()
    {
        currentLevel.Undo();
    }

    void Update()
    {
        // Waits for the unlock popup to close before continuing; showcase builds return to the map
        // after 2 s instead of loading the next level.
        if(showingNotification){
            if(!MainVFX.instance.IsNotificationOpen()){
                showingNotification = false;
                GameData gd = PersistenceSystem.instance.GetGameData();
                if(PersistenceSystem.SHOWCASE){
                    OnLevelComplete(false, 2f);
                }else{
                    CloseLevelGoNext(gd);
                }
            }
        }
        if(Input.GetKeyDown(KeyCode.Tab) && PersistenceSystem.instance.isDebugMode() && currentLevel != null){
            currentLevel.ForceWin();
        }
        // Every 5 seconds of play the daily timer is saved, so leaving abruptly loses at most
        // about that much time.
        if(isDailyManager && MainNavigation.instance.GetState() == MainNavigation.State.DAILY_LEVEL){
            dailyLogTimer -= Time.deltaTime;
            if(dailyLogTimer < 0){
                print("daily time logged");
                dailyLogTimer = 5f;
                PersistenceSystem.instance.setDailyLevelPlayed(currentDate.Date, levelId, ((DailyLevelUI)levelUI).GetTimeMillis());
            }
        }
    }

    public bool OnLevelClickExit(){
        currentLevel.Exit();
        StartCoroutine(DelayExit());
        return true;
    }
    /// <summary>
    /// Stops the daily clock and saves its time before the shared exit path.
    /// </summary>
    public bool OnLevelClickExitDaily(){
        if(isDailyManager)
        {
            ((DailyLevelUI)levelUI).StopTime();
            PersistenceSystem.instance.setDailyLevelPlayed(currentDate.Date, levelId, ((DailyLevelUI)levelUI).GetTimeMillis());
        }
        StartCoroutine(DelayExit());
        return true;
    }
    private float dailyLogTimer = 5;

    /// <summary>
    /// DOTween delay (3 s by default) before leaving: daily levels go back to the daily menu,
    /// campaign levels to the world map.
    /// </summary>
    public void OnLevelComplete(bool worldComplete = false, float delay = 3f){
        print("ON LEVEL COMPLETE");
        DG.Tweening.DOVirtual.DelayedCall(delay, ()=>{
            if(isDailyManager){
                StartCoroutine(DelayExitDaily());
            }else{
                worldMap.CompleteLevel();
            }
        });
    }
    /// <summary>
    /// Ignored while a transition holds the lock. If no level follows, the level is still reset but
    /// levelId stays unchanged.
    /// </summary>
    public void Next(){
        if(MainNavigation.instance.moving){
            return;
        }
        currentLevel.ResetLevel(false, false, false);
        if(LevelDatabase.instance.doesLevelExist(worldId, levelId+1)){
            levelId += 1;
            StartCoroutine(DelayNextLevelFast());
        }
    }
    public void Prev(){
        if(MainNavigation.instance.moving){
            return;
        }
        currentLevel.ResetLevel(false, false, false);
        if(LevelDatabase.instance.doesLevelExist(worldId, levelId-1)){
            levelId -= 1;
            StartCoroutine(DelayPrevLevelFast());
        }
    }

    public Vector3 getLevelPosition(){
        return this.transform.position + (Vector3)MobileManager.instance.GetVerticalOffset();
    }

    public Grid GetCurrentLevel(){
        return currentLevel;
    }

    protected virtual void OnScreenSizeChanged(){
        levelPosition.localPosition = MobileManager.instance.GetVerticalOffset();
        if(currentLevel != null){
            levelUI.transform.position = currentLevel.transform.position;
        }
    }

    /// <summary>
    /// Free level browsing needs world 8 completed. On level 0 it also needs that level completed
    /// or the savefile unlocked.
    /// </summary>
    public bool CanMoveToNextLevel(){
        if(isDailyManager){
            return false;
        }
        if(!PersistenceSystem.instance.GetGameData().isWorldCompleted(8)){
            return false;
        }
        if(levelId == 0 && !PersistenceSystem.instance.GetGameData().isLevelCompleted(worldId, levelId) && !PersistenceSystem.instance.GetGameData().getSavefileUnlocked()){
            return false;
        }
        return LevelDatabase.instance.doesLevelExist(worldId, levelId+1);
    }
    public bool CanMoveToPrevLevel(){
        if(isDailyManager){
            return false;
        }
        if(!PersistenceSystem.instance.GetGameData().isWorldCompleted(8)){
            return false;
        }
        if(levelId == 0){
            return false;
        }
        return true;
    }

}
