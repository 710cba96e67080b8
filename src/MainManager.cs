/*
 * Screen navigation controller. GoToState moves the UI camera between the main menu, settings, big
 * map, world map and level positions, playing a whoosh for animated moves. Switching between the
 * big map and a world map instead darkens a full-screen cover, snaps the camera while the cover is
 * opaque and then fades it back, holding the state change until halfway through. OnClickExit maps
 * a back action onto the current state.
 */
using UnityEngine;
using DG.Tweening;

public class MainManager : MonoBehaviour
{
    public Camera mainCamera; //The camera used by the UI.

    //We can use these variable references to various states
    public MainMenu mainMenu;
    public WorldMap worldMap;
    public BigMap bigMap;
    public SettingsMenu settingsMenu;

    /// <summary>
    /// Starts at MAINMENU, the enum's first value, so a request for the main menu before any other
    /// move is ignored.
    /// </summary>
    private State currentState; //The current state

    public SpriteRenderer cover;

    //This determines which state the manager is in
    public enum State
    {
        MAINMENU,
        BIGMAP,
        WORLDMAP,
        SETTINGS,
        LEVEL,
    }

    void Start()
    {
        //Make sure all menus are in the right position.
        PersistenceSystem.instance.loadSettingsFromJson();
        PersistenceSystem.instance.loadDailiesFromJson();

        // The cover begins fully opaque black and fades out over 2 seconds with an ease-out curve.
        cover.color = new Color(0, 0, 0, 1);
        cover.DOFade(0f, 2f).SetEase(Ease.OutCubic);
        // Places the world map 100 units and the settings menu 20 units below the main menu. Later
        // camera targets are taken from these positions.
        worldMap.transform.position = mainMenu.transform.position + new Vector3(0f, -100f, 0f);
        settingsMenu.transform.position = mainMenu.transform.position + new Vector3(0f, -20f, 0f);
    }

    public void GoToState(State s)
    {
        if (s == currentState)
        {
            return;
        }

        // Kept so the transitions below can depend on where the move came from.
        State oldState = currentState;

        currentState = s; //Set the current state to the desired state

        switch (s) //We need to differentiate the transitions going to different states
        {
            case State.MAINMENU:

                mainCamera.transform.DOMove(mainMenu.transform.position + Vector3.back * 10f, 0.75f).OnComplete(() =>
                {
                });

                MainAudio.instance.PlayWhoosh();

                break;
            case State.BIGMAP:

                // Coming from a world map, MapToBigmap has already snapped the camera under the
                // cover, so no tween or whoosh is added.
                if (oldState == State.WORLDMAP)
                {
                    break;
                }

                MainAudio.instance.PlayWhoosh();
                // The big map target is 20 units below this manager's own position, not below the
                // big map object.
                mainCamera.transform.DOMove(transform.position + new Vector3(0f, -20f, 0f) + Vector3.back * 10f, 0.75f);
                settingsMenu.gameObject.SetActive(false);
                bigMap.gameObject.SetActive(true);
                bigMap.UpdateButtons();

                break;

            case State.WORLDMAP:

                // Only the return from a level animates. Other arrivals snap; BigmapToMap calls
                // this while the cover is opaque, which hides the snap.
                if (oldState == State.LEVEL)
                {
                    mainCamera.transform.DOMove(worldMap.transform.position + Vector3.back * 10f, 0.75f);
                    MainAudio.instance.PlayWhoosh();
                }
                else
                {
                    mainCamera.transform.position = worldMap.transform.position + Vector3.back * 10f;
                }

                settingsMenu.gameObject.SetActive(false);

                break;
            case State.SETTINGS:

                mainCamera.transform.DOMove(settingsMenu.transform.position + Vector3.back * 10f, 0.75f);
                settingsMenu.gameObject.SetActive(true);
                bigMap.gameObject.SetActive(false);

                MainAudio.instance.PlayWhoosh();

                break;
            case State.LEVEL:
                mainCamera.transform.DOMove(worldMap.transform.position + Vector3.down * 20f + Vector3.back * 10f, 0.75f);
                MainAudio.instance.PlayWhoosh();
                break;
        }
    }

    public void OnClickExit()
    {
        // Back action: on the main menu it quits the application, sub-screens return to the main
        // menu, a world map returns to the big map, and a level exits through the world map.
        switch (currentState)
        {
            case State.MAINMENU:
                Application.Quit();
                break;
            case State.BIGMAP:
                GoToState(State.MAINMENU);
                break;
            case State.WORLDMAP:
                MapToBigmap();
                break;
            case State.SETTINGS:
                GoToState(State.MAINMENU);
                break;
            case State.LEVEL:
                worldMap.ExitLevel();
                break;
        }
    }

    public bool BigmapToMap(int index, bool expansion)
    {
        // The state changes only when the delayed call runs 0.5 seconds later, so this check still
        // passes during that window.
        if (currentState != State.BIGMAP)
        {
            return false;
        }

        cover.DOFade(1f, 0.5f).SetEase(Ease.OutCubic);
        DOVirtual.DelayedCall(0.5f, () =>
        {
            mainCamera.transform.position = worldMap.transform.position + Vector3.back * 10f;
            GoToState(State.WORLDMAP);
            cover.DOFade(0f, 0.5f).SetEase(Ease.OutCubic);
        }
        );
        // The world is selected and shown right away, while the cover is still darkening.
        worldMap.SetCurrentWorld(index, expansion);
        worldMap.ShowFromMenu();

        return true;
    }

    public bool MapToBigmap()
    {
        if (currentState != State.WORLDMAP)
        {
            return false;
        }

        cover.DOFade(1f, 0.5f).SetEase(Ease.OutCubic);
        DOVirtual.DelayedCall(0.5f, () =>
        {
            mainCamera.transform.position = bigMap.transform.position + Vector3.back * 10f;
            GoToState(State.BIGMAP);
            cover.DOFade(0f, 0.5f).SetEase(Ease.OutCubic);
            // The big map fade-in receives the world index and expansion flag that the world map
            // holds at that moment.
            bigMap.FadeIn(worldMap.getCurrentWorldIndex(), worldMap.isInExpansions());
        }
        );
        bigMap.UpdateButtons();

        return true;
    }
}
