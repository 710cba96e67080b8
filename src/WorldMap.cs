/*
 * Drives the world-selection map: main worlds and unlocked expansions sit in horizontal rows, and
 * the camera slides to the selected one. In main mode index is the position in worlds; in
 * expansion mode it is the position in unlockedExpansions, and actualExpansionIndex holds the
 * chosen expansion's World.index. Clicks and travel requests change index, then moveToWorld
 * activates the target, makes the others leave, tweens the camera and refreshes arrows, icons,
 * colours, music and the unlock counter. The world left behind is deactivated only when the camera
 * tween completes.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMap : MonoBehaviour
{
    public MainNavigation mn;
    public WorldLevelManager wlm;
    public WorldIconsDisplay worldIconsDisplay;
    public WorldIconsDisplay expansionsIconsDisplay;
    public List<World> worlds;
    public List<World> expansions;
    public List<World> unlockedExpansions;
    public Transform camera;
    public UIClickable leftArrow;
    public UIClickable rightArrow;
    public ParticleSystem rightArrowPS;
    public ParticleSystem rightArrowPSDark;
    /// <summary>
    /// Position of the selected world in the current list: worlds in main mode, unlockedExpansions
    /// in expansion mode.
    /// </summary>
    private int index;
    /// <summary>
    /// World.index of the selected expansion; icon selection and music use this instead of index
    /// while in expansion mode.
    /// </summary>
    private int actualExpansionIndex;
    /// <summary>
    /// True from the start of a camera move until its tween completes; loadLevelList refuses to
    /// start levels meanwhile.
    /// </summary>
    private bool traveling;
    private bool setup;
    public TextMeshPro tmpUnlockNextWorld;
    private bool inExpansions;
    private Vector2 origin;
    private bool inUnlockingSequence;
    public WorldLevelUI worldLevelUI;
    /// <summary>
    /// Set by HideArrows and read by the delayed particle start in UpdateUnlockNextWorldText, so
    /// arrows hidden within that 0.5 s get no particles.
    /// </summary>
    private bool hiddenArrows=false;
    private float verticalDistance=10;
    /// <summary>
    /// Latest camera move; while it is still active, a new move knows that the previous one was
    /// interrupted.
    /// </summary>
    private Tween cameraMoveTween;

    public ResourcesDisplay resourcesDisplay;

    /// <summary>
    /// World the camera is moving or has moved to; prevWorld is the one left behind, deactivated
    /// when the move completes.
    /// </summary>
    private World currentWorld;
    private World prevWorld;

    void Start()
    {
        foreach(World w in worlds){
            w.gameObject.SetActive(false);
        }
        foreach(World w in expansions){
            w.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// In main mode, numbers each world by its list position and spaces the worlds one horizontal
    /// offset apart (the third at x = 2 × offset) and hides all expansions; in expansion mode,
    /// rebuilds the expansion row and hides the main worlds.
    /// </summary>
    public void UpdateWorlds(){
        if(!inExpansions){
            int i = 0;
            for (int j = 0; j < worlds.Count; j++){
                worlds[j].setIndex(j);
                worlds[j].transform.localPosition = Vector2.right * i * MobileManager.instance.GetHorizontalOffset();
                i++;
            }
            foreach(World w in expansions){
                w.gameObject.SetActive(false);
            }
        }else{
            PositionExpansions();
            foreach(World w in worlds){
                w.gameObject.SetActive(false);
            }
            
        }
    }

    /// <summary>
    /// Rebuilds unlockedExpansions in list order from the expansions the save data reports
    /// unlockable, placing the n-th of them n offsets right of origin and 13 units below, and
    /// deactivating the rest.
    /// </summary>
    void PositionExpansions(){

        // Does nothing outside expansion mode, so the list keeps its previous contents.
        if(!inExpansions){
            return;
        }

        print("EXPANSION INDEX: " + actualExpansionIndex + "");

        unlockedExpansions.Clear();

        int i = 0;

            for (int j = 0; j < expansions.Count; j++){

                print("EXPANSION " + j + " IS " + expansions[j].getPersistenceId());

                int id = j;

                // List slot 5 is checked for unlockability under id -1 rather than 5.
                if(j == 5){
                    id = -1;
                }

                if(PersistenceSystem.instance.GetGameData().isExpansionUnlockable(id)){
                    // Example: if only slots 0 and 2 are unlockable, slot 2 gets position index 1
                    // and sits at origin + (offset, -13).
                    expansions[j].transform.localPosition = origin + Vector2.right * i * MobileManager.instance.GetHorizontalOffset() + Vector2.down * 13;
                    expansions[j].setPositionIndex(i);
                    i++;
                    unlockedExpansions.Add(expansions[j]);
                }else{
                    expansions[j].gameObject.SetActive(false);
                }
                
            }

        print("POSITIONED " + i + " EXPANSIONS");
        print("WE HAVE TO GO TO " + index);

    }

    public void OnClickPlay(){
        ShowFromMenu();
    }

    public void OnClickLeft(){

        if(!MainVFX.instance.notificationClosed){
            return;
        }

        if(isPreviousWorldVisitable()){
            
            // Main mode clamps at 0; in expansion mode isPreviousWorldVisitable already guarantees
            // index > 0, and actualExpansionIndex is resynced from the new list entry.
            if(!inExpansions){
                index = Mathf.Max(index-1, 0);
            }else{
                index -= 1;
                actualExpansionIndex = unlockedExpansions[index].index;
            }
            moveToWorld();
            MainAudio.instance.PlayWhoosh();

            UpdateWorldsDisplay();
        }
    }

    public void OnClickRight(){

        if(!MainVFX.instance.notificationClosed){
            return;
        }

        if(isNextWorldVisitable()){
           
            // isNextWorldVisitable has already checked that the next position exists and is
            // reachable; main mode still clamps to the last world.
            if(!inExpansions){
                index = Mathf.Min(index+1, worlds.Count-1);
            }else{
                index += 1;
                actualExpansionIndex = unlockedExpansions[index].index;
            }
            moveToWorld();
            MainAudio.instance.PlayWhoosh();

            UpdateWorldsDisplay();
        }
    }

    public void OnClickNext(){

        if(!MainVFX.instance.notificationClosed){
            return;
        }

        if(worldLevelUI.IsMapMode()){
            OnClickRight();
            return;
        }else{
            worldLevelUI.ClickDictionaryButton();
        }
    }

    /// <summary>
    /// Takes a position in worlds; a request for the current world, or any request made while in
    /// expansion mode, is ignored.
    /// </summary>
    public void travelToWorld(int id){

        if(index == id){
            return;
        }

        if(inExpansions){
            return;
        }

        inExpansions = false;
        index = id;
        moveToWorld();
        MainAudio.instance.PlayWhoosh();

        UpdateWorldsDisplay();
    }

    /// <summary>
    /// Takes an expansion's `World.index`, the numbering of `actualExpansionIndex`. Only acts while
    /// already in expansion mode.
    /// </summary>
    public void travelToExpansion(int id){

        if(actualExpansionIndex == id){
            return;
        }

        if(!inExpansions){
            return;
        }
        
        inExpansions = true;

        actualExpansionIndex = id;

        // Maps the expansion id back to its position in unlockedExpansions; if no entry matches,
        // index keeps its previous value.
        for(int i=0; i<unlockedExpansions.Count; i++){
            if(unlockedExpansions[i].index == actualExpansionIndex){
                index = i;
            }    
        }
        
        moveToWorld();
        MainAudio.instance.PlayWhoosh();

        UpdateWorldsDisplay();
    }

    /// <summary>
    /// Makes the world at index the current one and slides the camera to it over delay seconds; a
    /// delay of 0 also makes the icon display update instantly.
    /// </summary>
    public void moveToWorld(
        float delay = 0.75f)
    {
        // Remember the outgoing world so it can be deactivated once the camera arrives. A world
        // still waiting for an interrupted move, whose callback will never run, is kept in stale.
        World stale = cameraMoveTween.IsActive() ? prevWorld : null;
        if (currentWorld != null) prevWorld = currentWorld;

        World newWorld = null;
    
        if (inExpansions)
        {
            print("VISIT EXPANSION " + index);
            // Fetched before UpdateWorlds, which rebuilds unlockedExpansions from the save data.
            newWorld = unlockedExpansions[index];
            actualExpansionIndex = newWorld.index;
        }
        else
        {
            newWorld = worlds[index];
        }

        // Re-lays out the active list and deactivates the other mode's worlds; newWorld is
        // reactivated just below.
        UpdateWorlds();
    
        currentWorld = newWorld;
        // The interrupted move's world is hidden now, unless it is the destination or has just
        // become prevWorld, which the new tween's callback will handle.
        if (stale != null && stale != newWorld && stale != prevWorld) stale.gameObject.SetActive(false);
        newWorld.gameObject.SetActive(true);

        traveling = true;
        MainNavigation.instance.moving = true;
        camera.DOKill(false);

        foreach (World w in worlds)
        {
            if (w != newWorld)
            {
                // Every world except the destination, in both lists, is told to leave, and then
                // the destination is visited.
                w.leave(false);
            }
        }

        foreach (World w in expansions)
        {
            if (w != newWorld)
            {
                w.leave(false);
            }
        }

        newWorld.visit();

        // Killing the old tween drops its OnComplete, which is why its world was handled through
        // stale above.
        if (cameraMoveTween.IsActive())
            cameraMoveTween.Kill();

        // Moves the camera transform to the negated world position; for example, a world at (20,
        // -13) sends it to (-20, 13).
        cameraMoveTween = camera.DOLocalMove(-newWorld.transform.localPosition, delay)
            .OnComplete(() =>
            {
                traveling = false;
                MainNavigation.instance.moving = false;
                // Only now is the world left behind deactivated, provided it has not become the
                // current world again.
                if (prevWorld != null && prevWorld != currentWorld) prevWorld.gameObject.SetActive(false);
            });

        UpdateUIColor();
        UpdateMusic();
        UpdateWorldsDisplay(delay == 0f);
        UpdateUnlockNextWorldText();
    }

    public bool loadLevelList(int worldIndex, int levelIndex){

        if (traveling) return false;
        if(MainNavigation.instance.GetState() != MainNavigation.State.WORLDMAP){
            return false;
        }

        bool failed = false;

        if(!wlm.StartlevelList(worldIndex, levelIndex)){
            failed = true;
        }

        // All worlds leave only when the level manager accepted the request, and the return value
        // tells the caller whether it did.
        if(failed == false){
            foreach(World w in worlds){
                w.leave();
            }
            foreach(World w in expansions){
                w.leave();
            }
        }

        return !failed;
    }

    public void Hide(){

        leftArrow.Hide();
        rightArrow.Hide();

        worldIconsDisplay.HideDisplay();
        expansionsIconsDisplay.HideDisplay();

        leftArrow.SetWhite();
        rightArrow.SetWhite();

        if(!inExpansions){
            PositionExpansions();
        }
    }

    /// <summary>
    /// Refreshes layout, icons and colours and visits the current world by its position in the
    /// active list, without moving the camera.
    /// </summary>
    public void Show(){

        UpdateWorlds();
        UpdateWorldsDisplay();
        UpdateUIColor();
        GetCurrentWorldList()[index].visit();

        ShowLeftArrow(true);

        UpdateUnlockNextWorldText();

        resourcesDisplay.UpdateResources();

        worldLevelUI.HideInstant();
    }

    /// <summary>
    /// Expansion icons are selected by actualExpansionIndex and main-world icons by position index,
    /// with instant passed on to Select.
    /// </summary>
    void UpdateWorldsDisplay(bool instant = false){

        if(inExpansions){
            worldIconsDisplay.HideDisplay();
            expansionsIconsDisplay.ShowDisplay();

            expansionsIconsDisplay.Select(actualExpansionIndex, instant);
        }else{            
            expansionsIconsDisplay.HideDisplay();
            worldIconsDisplay.ShowDisplay();
            worldIconsDisplay.Select(getCurrentWorldIndex(), instant);
        }
    }

    void ShowLeftArrow(bool doInstant = false){
        if(isPreviousWorldVisitable()){
            leftArrow.Show(true);
        }else{
            if(doInstant){
                leftArrow.HideInstant();
            }else{
                leftArrow.Hide();
            }
        }
    }

    /// <summary>
    /// Returns World.index numbering in expansion mode but the list position in main mode.
    /// </summary>
    public int getCurrentWorldIndex(){

        if(inExpansions){
            print("MARK AS COMPLETED GET CURRENT WORLD INDEX EXPANSION " + actualExpansionIndex);
            return actualExpansionIndex;
        }

        return index;
    }

    /// <summary>
    /// Final-level and editor states report the fixed ids -100 and -50 before any world is
    /// consulted; otherwise the selected world's persistence id is returned.
    /// </summary>
    public int getCurrentWorldId(){

        if(MainNavigation.instance.GetState() == MainNavigation.State.FINAL_LEVEL){
            return -100;
        }

        if(MainNavigation.instance.GetState() == MainNavigation.State.EDITOR){
            return -50;
        }

        if(inExpansions){
            return unlockedExpansions[index].getPersistenceId();
        }

        return worlds[index].getPersistenceId();
    }

    /// <summary>
    /// Opens the map from the menu: rebuilds expansions, resets the camera to the origin, sets up
    /// the icon displays and moves to the current world with a zero-length tween.
    /// </summary>
    public void ShowFromMenu(float delay = 0f){

        PositionExpansions();
        camera.transform.localPosition = new Vector2(0, 0);

        gameObject.SetActive(true);

        if(!setup){
            worldIconsDisplay.Setup(this, worlds);
            expansionsIconsDisplay.Setup(this, expansions);
        }

        UpdateWorlds();
        UpdateWorldsDisplay(delay == 0);

        moveToWorld(0);

        resourcesDisplay.UpdateResources();

        worldLevelUI.HideInstant();
    }

    public void ClearParticles(){
        rightArrowPS.Clear();
        rightArrowPSDark.Clear();
        rightArrowPS.Stop();
        rightArrowPSDark.Stop();
    }

    void Update()
    {
        // Tab completes the current world, but only in debug mode while on the world map.
        if(Input.GetKeyDown(KeyCode.Tab) && PersistenceSystem.instance.isDebugMode() && MainNavigation.instance.GetState() == MainNavigation.State.WORLDMAP){
            DebugCompleteCurrentWorld();
        }
    }

    /// <summary>
    /// Sets the right arrow, its particles and the levels-completed counter for the current world,
    /// then the left arrow.
    /// </summary>
    public void UpdateUnlockNextWorldText(){

        // Expansions have no unlock counter: the right arrow just follows whether the icon display
        // has a next entry.
        if(inExpansions){
            if(expansionsIconsDisplay.HasNext()){
                rightArrow.Show(true);
                rightArrow.alpha = 1;
            }else{
                rightArrow.Hide();
            }
            
            ShowLeftArrow();
            tmpUnlockNextWorld.text = "";

            rightArrowPS.Stop();
            rightArrowPS.Clear();
            rightArrowPSDark.Stop();
            rightArrowPSDark.Clear();

            return;
        }
        

        // Only worlds before the last can lead further; on the last world, the arrow and the
        // counter are cleared.
        if(index < worlds.Count-1){
            if(PersistenceSystem.instance.GetGameData().isNextWorldUnlockable(index) && !inExpansions){
                if(PersistenceSystem.instance.GetGameData().isWorldUnlocked(index + 1)){
                    rightArrow.Show(true);
                    rightArrow.alpha = 1;
                    tmpUnlockNextWorld.text = "";

                    rightArrowPS.Stop();
                    rightArrowPSDark.Stop();
                    tmpUnlockNextWorld.gameObject.SetActive(false);
                }else{
                    rightArrow.Show(true);
                    rightArrow.alpha = 1;
                    // The counter reads completed over required, so 4 of 6 completed shows 4/6;
                    // the particles start half a second later in the light or dark variant.
                    tmpUnlockNextWorld.text = worlds[index].getNumLevelsCompleted() + "/" + LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(index);
                    if(MainNavigation.instance.visibleUI){
                        tmpUnlockNextWorld.gameObject.SetActive(true);
                    }

                                    DOVirtual.DelayedCall(0.5f, delegate() {
                if(!hiddenArrows){
                    if(MainVFX.instance.IsDarkModeOrBlack()){
                        rightArrowPSDark.Play();
                    }else{
                        rightArrowPS.Play();
                    }
                }
                    });
                }
                
            }else{
                // The next world is not yet unlockable: the counter still shows progress, but the
                // arrow gets no particles.
                tmpUnlockNextWorld.text = worlds[index].getNumLevelsCompleted() + "/" + LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(index);
                if(MainNavigation.instance.visibleUI){
                    tmpUnlockNextWorld.gameObject.SetActive(true);
                }
                rightArrow.Show();

                rightArrowPS.Stop();
                rightArrowPSDark.Stop();
            }
        }else{
            rightArrow.Hide(); 
            rightArrowPS.Stop();
            rightArrowPSDark.Stop();

            tmpUnlockNextWorld.text = "";
        }

        ShowLeftArrow();
    }

    bool isNextWorldVisitable(){
        return isWorldVisitable(index + 1);
    }

    /// <summary>
    /// The parameter shadows the index field and is the target position in the active list.
    /// </summary>
    bool isWorldVisitable(int index){

        if(index == 0){
            return true;
        }

        if(!inExpansions){
            if(worlds[index-1].isLockedCauseDemo()){
                return false;
            }

            // Rejects targets past the last world, that is, index >= worlds.Count.
            if(index-1 >= worlds.Count - 1){
                return false;
            }

                        if(PersistenceSystem.instance.isDebugMode()){
                            return true;
                        }

            if(PersistenceSystem.instance.GetGameData().getSavefileUnlocked()){
                return true;
            }

            // Otherwise the preceding world must have enough levels completed; for example,
            // reaching position 3 needs worlds[2] to meet the requirement for world 2.
            return (worlds[index-1].getNumLevelsCompleted() >= LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(index-1));
        }else{
            if(index > unlockedExpansions.Count-1){
                return false;
            }
            if(PersistenceSystem.instance.isDebugMode()){
                return true;
            }

            return true;        
        }
    }

    bool isPreviousWorldVisitable(){

        if(inExpansions){
            return index > 0;
        }else{
            return index > 0;
        }
    }

    public bool isTraveling(){
        return traveling;
    }

    List<World> GetCurrentWorldList(){
        if(inExpansions) return unlockedExpansions;
        return worlds;
    }

    /// <summary>
    /// Backgrounds depend on index alone, so in expansion mode positions 6 to 8 in
    /// unlockedExpansions get the dark styles too; position 7 also passes true as the second
    /// SetBlackBG flag.
    /// </summary>
    void UpdateUIColor(){

        if(index == 7){
            MainVFX.instance.SetBlackBG(true, true);
            leftArrow.SetWhite();
            rightArrow.SetWhite();
            worldIconsDisplay.SetInverted(true);
            tmpUnlockNextWorld.color = Color.white;
        }else if(index == 6 || index == 8){
            MainVFX.instance.SetBlackBG(true, false);
            leftArrow.SetWhite();
            rightArrow.SetWhite();
            worldIconsDisplay.SetInverted(true);
            tmpUnlockNextWorld.color = Color.white;
        }else{
            MainVFX.instance.SetBlackBG(false, false);
            leftArrow.SetBlack();
            rightArrow.SetBlack();
            worldIconsDisplay.SetInverted(false);
            tmpUnlockNextWorld.color = Color.black;
        }
    }

    /// <summary>
    /// Main worlds play the track of their World.index, and expansions use actualExpansionIndex +
    /// 9, so expansion 2 plays track 11.
    /// </summary>
    void UpdateMusic(){
        if(!inExpansions){
            MainAudio.instance.SwapMusicTrack(worlds[index].index);
        }else{
            MainAudio.instance.SwapMusicTrack(actualExpansionIndex+9);
        }
    }
    
    public bool ExitLevel(){        
        worldLevelUI.HideInstant();
        return wlm.OnLevelClickExit();
    }

    public void Exit(){
        foreach(World w in worlds){
            w.leave();
            w.gameObject.SetActive(false);
        }
        foreach(World w in expansions){
            w.leave();
            w.gameObject.SetActive(false);
        }

        worldLevelUI.Hide();
    }

    public void CompleteLevel(){
        mn.LevelToMap();
    }

    /// <summary>
    /// Selects a world without moving the camera; inExpansions is set first because
    /// PositionExpansions does nothing outside expansion mode.
    /// </summary>
    public void SetCurrentWorld(int actualIndex, bool expansion = false){
        inExpansions = expansion;

        if(expansion){
            // Expansion 5 is looked up under World.index -1, matching the id PositionExpansions
            // uses for slot 5.
            if(actualIndex == 5){
                actualIndex = -1;
            }
            actualExpansionIndex = actualIndex;
            PositionExpansions();

            // Converts the World.index to a position in the rebuilt list; with no match, index is
            // left unchanged.
            for(int i=0; i<unlockedExpansions.Count; i++){
                if(unlockedExpansions[i].index == actualIndex){
                    index = i;
                    break;
                }
            }
        }else{
            index = actualIndex;
        }

        inExpansions = expansion;
    }

    public Vector3 getLevelPosition(){
        return wlm.getLevelPosition();
    }

    /// <summary>
    /// The current world is deactivated half a second after the map-to-level transition starts.
    /// </summary>
    public void GoToLevel(bool black = false){
        mn.MapToLevel(black);

        DOVirtual.DelayedCall(0.5f, delegate() {
            currentWorld.gameObject.SetActive(false);
        });
    }

    public bool isInExpansions(){
        return inExpansions;
    }

    public void SetUIVisible(bool UIVisible){

        leftArrow.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = UIVisible;
        rightArrow.transform.GetChild(2).GetComponent<SpriteRenderer>().enabled = UIVisible;

        worldIconsDisplay.gameObject.SetActive(UIVisible);
        expansionsIconsDisplay.gameObject.SetActive(UIVisible);
        
        
        tmpUnlockNextWorld.gameObject.SetActive(UIVisible);

        rightArrowPS.gameObject.SetActive(UIVisible);
    }

    public void Reset(){
        index = 0;
        UpdateWorldsDisplay(true);
    }

    public void ShowArrows(){
        ShowLeftArrow();
        UpdateUnlockNextWorldText();

        hiddenArrows = false;
    }

    /// <summary>
    /// Sets hiddenArrows so that a pending delayed particle start is skipped.
    /// </summary>
    public void HideArrows(){
        leftArrow.Hide();
        rightArrow.Hide();

        tmpUnlockNextWorld.text = "";

        rightArrowPS.Stop();
        rightArrowPSDark.Stop();
        hiddenArrows = true;
    }

    public void ShowWorldsDisplay(){

        if(inExpansions){
            expansionsIconsDisplay.ShowDisplay();
            expansionsIconsDisplay.Select(getCurrentWorldIndex(), true);
        }else{
            worldIconsDisplay.ShowDisplay();
            worldIconsDisplay.Select(getCurrentWorldIndex(), true);
        }
      
    }

    public void ShowWorldsDisplayInstant(){
        if(inExpansions){
            expansionsIconsDisplay.ShowDisplay();
            return;
        }

        worldIconsDisplay.ShowDisplay();
    }

    public void HideWorldsDisplay(){
        worldIconsDisplay.HideDisplay();
        expansionsIconsDisplay.HideDisplay();
    }

    public void DebugCompleteCurrentWorld(){

        World currentWorld;

        if(inExpansions){
            currentWorld = unlockedExpansions[index];
        }else{
            currentWorld = worlds[index];
        }
        

        currentWorld.DebugComplete();

        MainNavigation.instance.OnClickExit(currentWorld != null);
    }

    public Grid GetCurrentLevel(){
        return wlm.GetCurrentLevel();
    }

    public void UpdateResources(){
        resourcesDisplay.UpdateResources();
    }
}
