/*
 * Moves the camera between the big map and a world map, hiding each jump behind a half-second
 * screen cover. Each transition sets state, and clickExit reads it to decide whether exiting
 * covers the screen or returns to the big map.
 */
using UnityEngine;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
    public Camera cam;

    public BigMap bigMap;
    public WorldMap worldMap;

    public enum State { BIGMAP, WORLDMAP, LEVEL}
    State state;
    // Start is called before the first frame update
    void Start()
    {
        bigMap.UpdateButtons();
    }

    public void clickExit()
    {
        // In the LEVEL state, exiting does nothing here.
        switch (state)
        {
            case State.BIGMAP:
                MainVFX.instance.doCover(0.5f);
                break;
            case State.WORLDMAP:
                MapToBigmap();
                break;
        }
    }

    public bool BigmapToMap(int index, bool expansion)
    {
        MainVFX.instance.doCover(0.5f);
        // The camera jumps only once the 0.5 s cover has finished, and then the screen uncovers;
        // the map setup below runs immediately.
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(worldMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
        });
        bigMap.FadeOut(index, expansion);
        worldMap.SetCurrentWorld(index, expansion);
        worldMap.ShowFromMenu(0);
        state = State.WORLDMAP;
        return true;
    }
    public bool MapToBigmap()
    {
        MainVFX.instance.doCover(0.5f);
        DOVirtual.DelayedCall(0.5f, () => {
            MoveCameraToPosInstant(bigMap.transform.position);
            MainVFX.instance.doUncover(0.5f);
            // The big map fades in around the world that was just left.
            bigMap.FadeIn(worldMap.getCurrentWorldIndex(), false);
        });
        bigMap.UpdateButtons();
        state = State.BIGMAP;
        return true;
    }

    void MoveCameraToPos(Vector2 pos)
    {
        cam.transform.DOMove(new Vector3(pos.x, pos.y, -10), 0.5f).SetEase(Ease.InOutSine);
    }

    void MoveCameraToPosInstant(Vector2 pos)
    {
        cam.transform.position = new Vector3(pos.x, pos.y, -10);
    }
}
