/*
 * Draws a sprite cursor in place of the system cursor and animates it between a white sprite and a
 * looping black animation through timed transition frames. With a mouse, the sprite follows the
 * pointer, spawns a tap effect on each left click and, in showcase mode, shows an overlay after
 * the pointer stays still. On mobile the cursor object is disabled, and while a controller is in
 * use the mouse handling is skipped. SetAba fades an invert amount on the cursor material.
 */
using UnityEngine;
using DG.Tweening;

public class CursorManager : Singleton<CursorManager>
{
    public GameObject cursorTapPrefab;
    public Sprite cursorWhite;
    public Sprite[] cursorBlack;
    public Sprite[] cursorTransition;
    public Sprite[] cursorTransitionBack;
    public Transform cursorTransform;
    public SpriteRenderer cursorSr;

    /// <summary>
    /// 0 is white, 1 fades to black, 2 loops the black frames and 3 fades back to white; Update
    /// advances one frame every 0.07 seconds in states 1 to 3.
    /// </summary>
    private int effectState = 0;

    private float t;

    private int cursorIndex = 0;

    public OverlayShowcase overlayShowcase;

    private Vector2 previousCursorPos;
    private float tCursorStill;

    public Transform cursorLokiteTransform;

    private bool overrideVisible = false;

    private bool isAba = false;

    Tween abaInvertTween;

    void Start()
    {
        Cursor.visible = false;

        if (PersistenceSystem.MOBILE) {
            cursorTransform.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (effectState == 2)
        {
            t += Time.deltaTime;
            if (t >= 0.07)
            {
                // Subtracting the step keeps leftover time for the next frame, though at most one
                // frame advances per Update.
                t -= 0.07f;

                // The black frames wrap; with 4 sprites the index runs 0, 1, 2, 3, 0.
                cursorIndex = (cursorIndex + 1) % cursorBlack.Length;

                cursorSr.sprite = cursorBlack[cursorIndex];
            }
        }
        else if (effectState == 1)
        {
            t += Time.deltaTime;
            if (t >= 0.07)
            {
                t -= 0.07f;
                cursorIndex++;

                if (cursorIndex < cursorTransition.Length)
                {
                    cursorSr.sprite = cursorTransition[cursorIndex];
                }
                else
                {
                    // At the end of the transition, the black loop starts from its first frame.
                    effectState = 2;
                    cursorIndex = 0;
                    cursorSr.sprite = cursorBlack[0];
                }
            }
        }
        else if (effectState == 3)
        {
            t += Time.deltaTime;
            if (t >= 0.07)
            {
                t -= 0.07f;
                cursorIndex++;

                if (cursorIndex < cursorTransitionBack.Length)
                {
                    cursorSr.sprite = cursorTransitionBack[cursorIndex];
                }
                else
                {
                    effectState = 0;
                    cursorIndex = 0;
                    cursorSr.sprite = cursorWhite;
                }
            }
        }

        // With a controller, this returns before positioning, taps, the showcase timer and the
        // Cursor.visible assignment.
        if (GamepadCursorManager.instance.usingController) {
            return;
        }

        Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        cursorTransform.position = worldPos;

        if (Input.GetMouseButtonDown(0))
        {
            GameObject tap = Instantiate(cursorTapPrefab);

            // The tap is parented to the camera at z 0, so it moves with the view.
            tap.transform.SetParent(Camera.main.transform);

            tap.transform.position = new Vector3(worldPos.x, worldPos.y, 0);
        }

        if (PersistenceSystem.SHOWCASE)
        {
            if (MainNavigation.instance != null && MainNavigation.instance.isInMainMenu())
            {
                // In the main menu the idle timer stays at zero.
                tCursorStill = 0;
            }
            else
            {
                if (worldPos != previousCursorPos)
                {
                    tCursorStill = 0;
                    overlayShowcase.Hide();
                }
                else
                {
                    tCursorStill += Time.deltaTime;
                    // After more than 10 seconds without movement the overlay is shown; any
                    // movement hides it again.
                    if (tCursorStill > 10)
                    {
                        overlayShowcase.Show();
                    }
                }
            }

            previousCursorPos = worldPos;
        }

        // The system cursor is hidden every frame unless OverrideVisible has been set.
        Cursor.visible = overrideVisible;
    }

    /// <summary>
    /// Repeats the mouse positioning from Update on each physics step.
    /// </summary>
    void FixedUpdate() {
        if (GamepadCursorManager.instance.usingController) {
            return;
        }

        Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        cursorTransform.position = worldPos;
    }

    /// <summary>
    /// Repeats the mouse positioning after all Update calls.
    /// </summary>
    void LateUpdate() {
        if (GamepadCursorManager.instance.usingController) {
            return;
        }

        Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        cursorTransform.position = worldPos;
    }

    public void SetWhite()
    {
        // Only states 1 and 2 start the reverse transition, shown from its frame 0 at once; in
        // states 0 and 3 the call does nothing.
        if (effectState == 2 || effectState == 1) //If currently black
        {
            cursorSr.sprite = cursorTransitionBack[0];

            effectState = 3;
            cursorIndex = 0;

            t = 0;
        }
    }

    public void SetBlack()
    {
        // Only states 0 and 3 start the transition to black; in states 1 and 2 the call does
        // nothing.
        if (effectState == 0 || effectState == 3) //If currently white
        {
            cursorSr.sprite = cursorTransition[0];

            effectState = 1;
            cursorIndex = 0;

            t = 0;
        }
    }

    public void SetAba (bool isAba) {
        // A repeated call with the same value is ignored, so the fade isn't restarted.
        if (this.isAba == isAba) {
            return;
        }

        this.isAba = isAba;

        // The earlier fade is stopped so two tweens never set the invert amount at once.
        if (abaInvertTween.IsActive()) abaInvertTween.Kill();
        if (isAba)
        {
            // Fades _InvertAmount from 0 to 1 over 0.2 seconds; a fade that replaces a killed one
            // starts from its end value, not from the current amount.
            abaInvertTween = DOVirtual.Float(0f, 1f, 0.2f, (v) =>
            {
                cursorSr.material.SetFloat("_InvertAmount", v);
            });
        }
        else
        {
            abaInvertTween = DOVirtual.Float(1f, 0f, 0.2f, (v) =>
            {
                cursorSr.material.SetFloat("_InvertAmount", v);
            });
        }
    }

    public void Kidnap(Vector3 pos) {
        // In mouse mode, the next Update, FixedUpdate or LateUpdate overwrites this position.
        cursorTransform.position = pos;
    }

    public void Hide()
    {
        cursorSr.enabled = false;
    }

    public void Show()
    {
        cursorSr.enabled = true;
    }

    public void OverrideVisible (bool over) {
        overrideVisible = over;
    }
}
