/*
 * Map button for the final level that derives a locked, open or complete state from saved game
 * data, plays the matching animation and enters the level when clicked. UpdateInfo must run to
 * load the state, and Start and OnEnable replay the animation for the stored state whenever the
 * object becomes active. Mouse hover and gamepad hover, through the GamepadHotspot methods, both
 * feed the scale-up in Update, and only accessible buttons react.
 */
using UnityEngine;

public class FinalLevelButton : MonoBehaviour, GamepadHotspot
{
    public SpriteRenderer sr;
    public Animator animator;
    public GameObject requirements;
    /// <summary>
    /// True only when the final level is unlocked; it gates hover, clicks and gamepad
    /// selectability.
    /// </summary>
    bool accessible;
    bool hover;
    bool hoverGamepad;

    // 0 -> normal, 1 -> open (colored), 2 -> complete (black)
    int state;
    // Start is called before the first frame update
    void Start()
    {
        if (state == 0)
        {
            animator.Play("normal");
        }
        else if (state == 1)
        {
            animator.Play("open");
        }
        else if (state == 2)
        {
            animator.Play("black");
        }
    }

    private void OnEnable()
    {
        if (state == 0)
        {
            animator.Play("normal");
        }
        else if (state == 1)
        {
            animator.Play("open");
        }
        else if (state == 2)
        {
            animator.Play("black");
        }
    }

    void OnMouseEnter()
    {
        // Mouse hover is ignored while a controller drives the cursor, which leaves hoverGamepad
        // in charge.
        if (GamepadCursorManager.instance.usingController)
        {
            return;
        }

        if (!accessible)
        {
            return;
        }

        hover = true;
    }

    private void OnMouseExit()
    {
        if (GamepadCursorManager.instance.usingController)
        {
            return;
        }

        if (!accessible)
        {
            return;
        }

        hover = false;
    }
    private void OnMouseDown()
    {
        // Debug mode lets a locked button be clicked, and clicks made during a navigation move are
        // dropped.
        if (!accessible && !PersistenceSystem.instance.isDebugMode())
        {
            return;
        }
        if (MainNavigation.instance.moving)
        {
            return;
        }
        MainNavigation.instance.BigmapToFinalLevel();
    }

    public void UpdateInfo()
    {
        // Everything is reset to locked first, so the requirements panel shows only when the level
        // is locked and its requirements are flagged visible.
        requirements.SetActive(false);
        accessible = false;
        int birdCount = PersistenceSystem.instance.GetGameData().getBirdCount();
        int keyCount = PersistenceSystem.instance.GetGameData().getKeyCount();
        if (PersistenceSystem.instance.GetGameData().isFinalLevelUnlocked()) {
            if (PersistenceSystem.instance.GetGameData().isFinalLevelCompleted()) {
                state = 2;
                accessible = true;
            }
            else{
                state = 1;
                accessible = true;
            }
        }
        else{
            state = 0;
            if (PersistenceSystem.instance.GetGameData().areFinalLevelRequirementsVisible()) {
                requirements.SetActive(true);
            }
        }
        
        if (state == 0)
        {
            animator.Play("normal");
        }
        else if (state == 1)
        {
            animator.Play("open");
        }
        else if (state == 2)
        {
            animator.Play("black");
        }

    }

    private void Update()
    {
        if (hover || hoverGamepad)
        {
            if (accessible && !PersistenceSystem.MOBILE)
            {
                // While hovered, the scale closes 20% of the remaining gap toward 1.1 each frame;
                // otherwise it eases back toward 1. On mobile it never scales up.
                transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 1.1f, 0.2f);
                return;
            }
        }
        transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 1, 0.2f);
    }
    public void Select()
    {
        hoverGamepad = true;
    }

    public void Click()
    {
        // Gamepad confirm reuses the mouse click path, including all of its checks.
        OnMouseDown();
    }

    public void Unselect()
    {
        hoverGamepad = false;
    }

    public bool IsSelectable()
    {
        return accessible;
    }

    public Vector2 GetPosition()
    {
        return this.transform.position;
    }
}
