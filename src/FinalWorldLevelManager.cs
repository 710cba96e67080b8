/*
 * Runs the last level of the game and hands off to the ending animation. StartFinalLevel spawns
 * the level from levelPrefabEcho, attaches the echo tile pool and the level UI, and listens for
 * completion. When the level is completed, the UI hides and FinalAnim plays 5 s later;
 * playingEnding stays true until FinalAnim clears it or Leave is called.
 */
using UnityEngine;
using DG.Tweening;

public class FinalWorldLevelManager : WorldLevelManager
{
    public FinalAnim finalAnim;

    public bool playingEnding = false;

    public Transform echoTilePool;


    public void StartFinalLevel()
    {
        SpawnFinalLevel();
        // Despawning also resets FinalAnim's text to hidden for this run.
        finalAnim.Despawn();
    }

    protected void SpawnFinalLevel()
    {
        GameObject level = Instantiate(levelPrefabEcho);
        levelPosition.transform.localPosition = Vector3.zero;
        level.transform.parent = levelPosition;
        level.transform.localPosition = Vector2.zero;

        levelUI.transform.localPosition = Vector2.zero;

        currentLevel = level.GetComponent<Grid>();

        currentLevel.SetUI(levelUI);

        // The pool must be connected before Setup runs.
        level.GetComponent<EchoGrid>().ConnectPool(echoTilePool);

        currentLevel.Setup(levelId, worldId, false);

        GamepadCursorManager.instance.SetGrid(currentLevel, false);
        
        // On completion, this class's OnCompleteLevel override runs.
        currentLevel.onCompleteCallback += OnCompleteLevel;

        currentLevel.StartAnimation();

        // spawn ui
        levelUI.transform.position = level.transform.position;

        levelUI.setCurrentLevel(currentLevel, false);

        levelUI.gameObject.SetActive(true);
        levelUI.Show();
    }

    protected override void OnCompleteLevel()
    {
        levelUI.Hide();
            
        // FinalAnim starts 5 s after completion, so its exit button appears about 23 s after the
        // level is completed.
        DOVirtual.DelayedCall(5, () =>
        {
            finalAnim.gameObject.SetActive(true);
            finalAnim.Play();
        });

        playingEnding = true;
    }

    public void Leave()
    {
        playingEnding = false;
        finalAnim.Leave();
    }

    public void ConnectPool(Transform echoTilePool)
    {
        this.echoTilePool = echoTilePool;
    }

    public void ClearTiles()
    {
        currentLevel.GetComponent<EchoGrid>().ClearTiles();
    }

    /// <summary>
    /// Overridden to do nothing, so screen size changes leave the final level in place.
    /// </summary>
    protected override void OnScreenSizeChanged()
    {
        // do nothing
    }
}
