/*
 * Lays out the three save slots for landscape or portrait and refreshes them together. Start
 * stores the scene's landscape positions and the portrait positions of three marker transforms. It
 * then swaps between the two layouts whenever MobileManager reports a screen size change.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavefileMenu : MonoBehaviour
{
    public List<Savefile> savefiles;

    Vector2 s1pos;
    Vector2 s2pos;
    Vector2 s3pos;

    public Transform s1Vpos;
    public Transform s2Vpos;
    public Transform s3Vpos;

    Vector2 s1posV;
    Vector2 s2posV;
    Vector2 s3posV;

    public SpriteRenderer savefilesLokites;

    public GamepadHotspotGroup gamepadHotspotGroup;

    // Start is called before the first frame update
    void Start()
    {
        // The list must hold at least three savefiles, and only the first three are repositioned.
        s1pos = savefiles[0].transform.localPosition;
        s2pos = savefiles[1].transform.localPosition;
        s3pos = savefiles[2].transform.localPosition;

        s1posV = s1Vpos.localPosition;
        s2posV = s2Vpos.localPosition;
        s3posV = s3Vpos.localPosition;

        // Both layouts are cached before subscribing, so the first call already has them.
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
        OnScreenSizeChanged();
    }

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    public void UpdateSavefiles()
    {
        foreach (Savefile savefile in savefiles)
        {
            savefile.UpdateInfo();
        }
    }

    private void OnScreenSizeChanged()
    {
        // An aspect above 1 (wider than tall) uses the landscape positions and shows the
        // savefilesLokites sprite; any other aspect uses the portrait markers and hides the
        // sprite.
        if (Camera.main.aspect > 1f)
        {
            savefiles[0].transform.localPosition = s1pos;
            savefiles[1].transform.localPosition = s2pos;
            savefiles[2].transform.localPosition = s3pos;
            savefilesLokites.enabled = true;
        }
        else
        {
            savefiles[0].transform.localPosition = s1posV;
            savefiles[1].transform.localPosition = s2posV;
            savefiles[2].transform.localPosition = s3posV;
            savefilesLokites.enabled = false;
        }
    }

    public void Visit()
    {
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }
}
