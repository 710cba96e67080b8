/*
 * Drives the undo, reset and word display controls for puzzles played on the world map. Each frame
 * it checks whether the current grid has player input and is unsolved, and switches between solve
 * mode (controls shown, map arrows and world display hidden) and map mode. setCurrentLevel must
 * come before setCurrentMonumentsLevel, since it clears the monuments grid.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class WorldLevelUI : MonoBehaviour
{
    private Grid currentLevel;
    private MonumentsGrid currentMonumentsLevel;
    public CurrentWordDisplay display;
    public UIClickable undoButton;
    public UIClickable resetButton;

    public WorldMap worldMap;

    /// <summary>
    /// True while in solve mode; the Z, R and right-click shortcuts act only then.
    /// </summary>
    private bool showing;
    private bool shouldShowUI;

    public GameObject dictionaryButton;
    public LokDictionary dict;

/// <summary>
/// Starts each new grid in map mode without animation and refreshes the dictionary.
/// </summary>
public void setCurrentLevel(Grid lvl, WorldMap worldMap){
        currentLevel = lvl;
        currentLevel.display = display;
        currentMonumentsLevel = null;
        this.worldMap = worldMap;
        SwapToMapModeInstant();
        showing = false;
        dict.UpdateDictionary();
    }
    public void setCurrentMonumentsLevel(MonumentsGrid monLvl){
        currentMonumentsLevel = monLvl;
    }

    public void OnClickUndo(bool withKey = false)
    {
        if (currentLevel != null)
        {
            if(currentLevel.Undo(withKey)){
                MainAudio.instance.PlayUndo();
            }
        }
    }
    public void OnClickReset(bool withKey = false)
    {
        if (currentLevel != null)
        {
            if(currentLevel.ResetLevel(withKey)){
                MainAudio.instance.PlayReset();
            }
        }
    }

    public void HideInstant(){
        undoButton.HideInstant();
        resetButton.HideInstant();
    }

    public void Hide(){
        undoButton.Hide();
        resetButton.Hide();
        display.Hide();
    }
    public void Show(){
        undoButton.Show();
        resetButton.Show();
        display.Show();
    }

    private void Update() {
        if(MainNavigation.instance.GetState() == MainNavigation.State.WORLDMAP){
            if(Input.GetKeyDown(KeyCode.Z)){
                if(showing){
                    OnClickUndo(true);
                }
            }
            // Right-click undo passes withKey as false, unlike the Z key.
            if(Input.GetMouseButtonDown(1)){
                if(showing){
                    OnClickUndo();
                }
            }
            if(Input.GetKeyDown(KeyCode.R)){
                if(showing){
                    OnClickReset(true);
                }
            }
        }
        if (currentLevel != null)
        {
            bool hasMonsClick = currentMonumentsLevel != null && currentMonumentsLevel.monumentsGridCommandManager.index > 0;
            // Solve mode needs at least one command, a clicked tile or a monuments command, and an
            // unsolved grid; solving or undoing everything goes back to map mode.
            shouldShowUI = (currentLevel.commandManager.index > 0 || currentLevel.clickedTiles.Count > 0 || hasMonsClick) && !currentLevel.IsSolved();
            // Swaps only on a change of state, so the show and hide animations do not restart
            // every frame.
            if (!showing && shouldShowUI)
            {
                SwapToSolveMode();
            }
            if (showing && !shouldShowUI)
            {
                SwapToMapMode();
            }
        }
    }

    private void SwapToSolveMode()
    {
        showing = true;
        worldMap.HideWorldsDisplay();
        undoButton.Show();
        resetButton.Show();
        worldMap.HideArrows();
        dict.Close();
        dictionaryButton.SetActive(true);

        // The dictionary button moves down one unit for each of birds and keys the player owns,
        // e.g. owning both gives -1.2 - 1 - 1 = -3.2.
        float buttonY = -1.2f;
        if(PersistenceSystem.instance.GetGameData().getBirdCount() > 0){
            buttonY -= 1;
        }
        if(PersistenceSystem.instance.GetGameData().getKeyCount() > 0){
            buttonY -= 1;
        }
        dictionaryButton.GetComponent<ResponsiveElement>().offset = new Vector2(-1.2f, buttonY);
        dictionaryButton.GetComponent<ResponsiveElement>().UpdateFromOutside();
    }
    public void SwapToMapMode()
    {
        showing = false;
        worldMap.ShowWorldsDisplay();
        undoButton.Hide();
        resetButton.Hide();
        worldMap.ShowArrows();
        dict.Close();
        dictionaryButton.SetActive(false);
    }
    private void SwapToMapModeInstant(){
        showing = false;
        worldMap.ShowWorldsDisplayInstant();
        undoButton.HideInstant();
        resetButton.HideInstant();
        worldMap.ShowArrows();
        dict.Close();
        dictionaryButton.SetActive(false);
    }

    public void FitToScreen(){
        if(PersistenceSystem.MOBILE){
            if(Camera.main.aspect < 1){
                // On portrait screens the display is raised as the aspect shrinks, e.g. aspect 0.5
                // gives y = 5 + 7 × 0.5 = 8.5.
                display.transform.localPosition = new Vector2(0, 5+(7 * (1-Camera.main.aspect)));
                display.transform.localScale = Vector2.one * 1.3f;
            }else{
                display.transform.localPosition = new Vector2(0, 5);
                display.transform.localScale = Vector2.one * 1.3f;
            }
        }
    }

    public bool IsMapMode(){
        return !showing;
    }

    public void ClickDictionaryButton(){
        dict.Toggle();
    }
}
