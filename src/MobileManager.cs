/*
 * Keeps the orthographic camera, background sprites and cover sized to the current screen, and
 * notifies listeners through OnScreenSizeChanged. Sizes are recomputed at start and whenever the
 * pixel size changes. Update polls the screen size every frame but skips recalculation until
 * MainVFX exists, while the ending plays, or while the final level is active. In those cases
 * currentScreenSize is not updated, so the change is applied once the block lifts. The offset
 * getters read the camera size, so they reflect the last recalculation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
public class MobileManager : Singleton<MobileManager>
{
    [SerializeField] public Camera myCamera;
    private Vector2 currentScreenSize;
    public SpriteRenderer background;
    public SpriteRenderer background3;
    public SpriteRenderer cover;
    public delegate void ScreenSizeChanged();
    public static event ScreenSizeChanged OnScreenSizeChanged;

    // Start is called before the first frame update
    void Start()
    {
        currentScreenSize = new Vector2(Screen.width, Screen.height);
        Recalculate(currentScreenSize);
    }

    // Update is called once per frame
    public void Update()
    {
        if (MainVFX.instance == null)
        {
            return;
        }

        Vector2 newSize = new Vector2(Screen.width, Screen.height);
        if (newSize != currentScreenSize)
        {
            if (MainVFX.instance.ending)
            {
                return;
            }

            if (MainNavigation.instance.GetState() == MainNavigation.State.FINAL_LEVEL)
            {
                return;
            }

            Recalculate(newSize);
        }
    }

    private void Recalculate(Vector2 newSize)
    {
        print("RECALCULATE " + newSize.ToString());
        if (newSize.y > newSize.x)
        {
            // In portrait, dividing by aspect keeps the visible width at 12 units; e.g. 1080x1920
            // gives aspect 0.5625 and orthographicSize about 10.67.
            myCamera.orthographicSize = 6 * (1/myCamera.aspect);
        }
        else
        {
            myCamera.orthographicSize = 6;
        }

        PersistenceSystem.instance.ReportGraphicsChange();

        currentScreenSize = newSize;
        // Sprite size in world units is pixels / 60 * 2.2; a 1920x1080 screen gives 70.4 by 39.6.
        background.size = (currentScreenSize / 60.0f) * 2.2f;
        background3.size = (currentScreenSize / 60.0f) * 2.2f;
        cover.size = (currentScreenSize / 60.0f) * 2.2f;

        OnScreenSizeChanged?.Invoke();
        
        print("HEIGHT: " + (myCamera.orthographicSize * 2).ToString());
        print("WIDTH: " + (myCamera.orthographicSize * 2 * myCamera.aspect).ToString());

    }

    public Vector2 GetVerticalOffset()
    {
        return new Vector2(0, -myCamera.orthographicSize * 2);
    }

    public Vector2 GetHorizontalOffset()
    {
        // The horizontal step is never narrower than 20 units, even when the visible width is
        // smaller, such as the 12 units seen in portrait.
        float minWidth = 20;
        return new Vector2((Mathf.Max(myCamera.orthographicSize * 2 * myCamera.aspect, minWidth)), 0);
    }

    public Vector2 GetScreenHSize()
    {
        return new Vector2(myCamera.orthographicSize * 2 * myCamera.aspect, 0);
    }
    
}
