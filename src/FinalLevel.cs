/*
 * Links navigation to the final level: it starts, leaves, queries and tears down the level through
 * its FinalWorldLevelManager, and keeps the back button forced black while inside.
 */
using UnityEngine;

public class FinalLevel : MonoBehaviour
{
    public FinalWorldLevelManager wlm;
    public FinalAnim finalAnim;

    public void Visit()
    {
        wlm.StartFinalLevel();
        MainVFX.instance.backButton.ForceBlack();
    }
    public void Leave()
    {
        wlm.OnLevelClickExit();
        MainVFX.instance.backButton.UnforceBlack();
        finalAnim.LeaveDecors();
    }

    public Grid GetLevel()
    {
        return wlm.GetCurrentLevel();
    }

    public bool CanBeExitedWithEsc()
    {
        // Escape cannot leave while the ending plays.
        return !wlm.playingEnding;
    }

    public void Exit()
    {
        wlm.Leave();
        MainNavigation.instance.OnClickExit(false, true, false);
    }

    public void ExitFinalAnim()
    {
        finalAnim.Leave();
    }

    public void Destroy()
    {
        // Hides the object before clearing the tiles and despawning the level.
        this.gameObject.SetActive(false);
        wlm.ClearTiles();
        wlm.DespawnLevel();
    }
}
