/*
 * Turns a GameObject with a 2D collider into a button driven by mouse, touch or a gamepad cursor,
 * and fires the OnClick, OnHold, OnEnter and OnExit events. Unity's mouse callbacks and the
 * gamepad methods Select, Unselect and Click set the hoverMouse, hoverGamepad and holding flags.
 * Update reads those flags each frame to fade the sprite colors and to scale the hover target. In
 * the mouse handlers, clicks and hovers are refused while a dialog is open unless inDialog is set.
 * They are also refused while clickables are blocked, a notification shows, or the clickable is
 * hidden or unusable, and alwaysEnabled lifts every gate but the dialog one.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIClickable : MonoBehaviour, GamepadHotspot {

    public UnityEvent OnClick;
    public UnityEvent OnHold;
    public UnityEvent OnEnter;
    public UnityEvent OnExit;

    /// <summary>
    /// Captured from scaleOnHover in Start; hovering scales toward 1.2 times this and back.
    /// </summary>
    Vector3 defaultScale = Vector3.one;

    public bool hidden;
    public bool toggledOff;
    public bool usable = true;
    public bool playSound = true;
    public bool holding;
    public bool hoverMouse;
    public bool hoverGamepad;
    public bool adaptColliderToText;
    public Transform scaleOnHover;
    public SpriteRenderer sr;
    public SpriteRenderer srKeyboard;
    public SpriteRenderer srGamepad;
    public bool adaptCursorPosToText;

    /// <summary>
    /// Tint target recomputed each Update from dark mode or the force flags; the alpha Update uses
    /// comes from the alpha field, not from this value.
    /// </summary>
    Color baseColor = Color.black;
    /// <summary>
    /// Opacity for the usable state; Show sets 1 when usable and 0.5 when not.
    /// </summary>
    public float alpha = 1;
    private void Start()
    {
        if (scaleOnHover)
        {
            defaultScale = scaleOnHover.localScale;
        }

        if (sr != null)
        {
            color = sr.color;
        }

        // On mobile a fixed collider grows by 0.6 on each axis for touch, so 1 by 0.5 becomes 1.6
        // by 1.1; text-fitted colliders are sized in UpdateCollider instead.
        if (!adaptColliderToText && TryGetComponent(out BoxCollider2D bc))
        {
            baseColliderSize = bc.size;

            if (PersistenceSystem.MOBILE)
            {
                bc.size = baseColliderSize + new Vector2(0.6f, 0.6f);
            }
        }

        UpdateCollider();
    }

    private void OnMouseDown()
    {
        print("CLICKABLE 1");
        // The dialog gate comes first, so even alwaysEnabled clickables ignore clicks while a
        // dialog is open unless they are marked inDialog.
        if (MainNavigation.instance.dialogOpen && !this.inDialog)
        {
            return;
        }
        print("CLICKABLE 2");
        if (!alwaysEnabled)
        {
            if (this.hidden || !usable || !MainNavigation.instance.CanUseClickables() || MainVFX.instance.IsNotificationOpen())
            {
                return;
            }
        }

        if (playSound)
        {
            MainAudio.instance.PlayClick();
        }

        // On desktop the click only fires while the pointer or gamepad cursor hovers (see
        // IsHovered); touch has no hover, so on mobile every press that passes the gates fires.
        // Setting holding starts the per-frame OnHold calls in Update.
        if (IsHovered() || PersistenceSystem.MOBILE)
        {
            OnClick?.Invoke();
            holding = true;
        }

        if (PersistenceSystem.MOBILE)
        {
            OnMouseEnter();

            DOVirtual.DelayedCall(1, delegate
            {
                OnMouseExit();
            });
        }
    }

    public bool alwaysEnabled;

    private Vector2 baseColliderSize;

    /// <summary>
    /// Disables only the BoxCollider2D and marks the clickable hidden; the sprites stay enabled and
    /// Update fades them to alpha 0.
    /// </summary>
    public void Hide()
    {
        if (GetComponent<BoxCollider2D>() != null)
        {
            GetComponent<BoxCollider2D>().enabled = false;
        }

        this.hidden = true;
        hoverMouse = false;
        hoverGamepad = false;
    }

    /// <summary>
    /// Deactivates the GameObject, so Update stops and the sprites vanish at once instead of
    /// fading.
    /// </summary>
    public void HideInstant()
    {
        if (sr != null)
        {
            sr.enabled = false;
        }

        if (srKeyboard != null)
        {
            srKeyboard.enabled = false;
        }

        if (srGamepad != null)
        {
            srGamepad.enabled = false;
        }

        gameObject.SetActive(false);
        this.hidden = true;
        hoverMouse = false;
        hoverGamepad = false;
    }

    /// <summary>
    /// A usable Show re-enables the collider that Hide disabled; an unusable Show leaves the
    /// collider as it is and sets half opacity.
    /// </summary>
    public void Show(bool usable = true, bool toggledOff = false)
    {
        gameObject.SetActive(true);

        if (sr != null)
        {
            sr.enabled = true;
        }

        if (srKeyboard != null)
        {
            if (!PersistenceSystem.MOBILE && !GamepadCursorManager.instance.usingController)
            {
                srKeyboard.enabled = true;
            }
        }
        if (srGamepad != null)
        {
            if (!PersistenceSystem.MOBILE && GamepadCursorManager.instance.usingController)
            {
                srGamepad.enabled = true;
            }
        }

        this.toggledOff = toggledOff;

        if (usable)
        {
            this.usable = true;
            this.alpha = 1;
            GetComponent<Collider2D>().enabled = true;
        }
        else
        {
            this.usable = false;
            this.alpha = 0.5f;
        }


        // Restarting from the base color at alpha 0 makes Update fade the sprite in rather than
        // pop it in.
        if (hidden)
        {
            hidden = false;

            this.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            if(sr != null)
            {
                sr.color = this.color;
            }
        }

        // Unity sends OnMouseEnter only when the pointer crosses the edge, so a clickable shown
        // under a still cursor marks itself hovered here.
        Vector2 cameraPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (GetComponent<Collider2D>().bounds.Contains(cameraPos))
        {
            hoverMouse = true;
        }
    }

    public bool affectedByDarkMode = true;

    void OnMouseEnter()
    {
        if (MainNavigation.instance.dialogOpen && !this.inDialog)
        {
            return;
        }

        if (PersistenceSystem.MOBILE)
        {
            return;
        }
        if (GamepadCursorManager.instance.usingController)
        {
            return;
        }

        if(this.hidden || !usable || !MainNavigation.instance.CanUseClickables() || MainVFX.instance.IsNotificationOpen())
        {
            if(!alwaysEnabled)
            {
                return;
            }
        }



        OnEnter?.Invoke();
        hoverMouse = true;
    }

    /// <summary>
    /// Runs every frame the pointer is over the collider, so OnEnter fires repeatedly and hover
    /// comes back once a blocking gate clears, without the pointer having to leave.
    /// </summary>
    void OnMouseOver()
    {
        if (MainNavigation.instance.dialogOpen && !this.inDialog)
        {
            return;
        }
        if (PersistenceSystem.MOBILE)
        {
            return;
        }
        if (GamepadCursorManager.instance.usingController)
        {
            return;
        }

        if (this.hidden || !usable || !MainNavigation.instance.CanUseClickables() || MainVFX.instance.IsNotificationOpen())
        {
            if (!alwaysEnabled)
            {
                return;
            }
        }

        OnEnter?.Invoke();

        hoverMouse = true;

    }

    /// <summary>
    /// Unhover also ends holding, so moving off the collider stops OnHold.
    /// </summary>
    void OnMouseExit()
    {
        if (PersistenceSystem.MOBILE)
        {
            return;
        }
        if (GamepadCursorManager.instance.usingController)
        {
            return;
        }

        OnExit?.Invoke();

        Unhover();
    }

    private void Update()
    {
        // disableColors dims the clickable and suppresses hover scaling while input is blocked;
        // alwaysEnabled clickables are never dimmed this way.
        bool disableColors = (MainNavigation.instance.dialogOpen && !this.inDialog) || !MainNavigation.instance.CanUseClickables();

        if (alwaysEnabled)
        {
            disableColors = false;
        }

        // Switching input device drops the other device's hover and fires OnExit so listeners can
        // undo their hover effects.
        if (hoverGamepad && !GamepadCursorManager.instance.usingController && hoverGamepad)
        {
            hoverGamepad = false;
            OnExit?.Invoke();
        }

        if (hoverMouse && GamepadCursorManager.instance.usingController && this.hoverMouse)
        {
            hoverMouse = false;
            OnExit?.Invoke();
        }

        // Later assignments win: forceBlack overrides forceWhite, which overrides the dark-mode
        // color.
        if (this.affectedByDarkMode)
        {
            baseColor = MainVFX.instance.getUIColor();
        }

        if (forceWhite)
        {
            baseColor = Color.white;
        }
        if (forceBlack)
        {
            baseColor = Color.black;
        }

        // holding lasts from the click until the left mouse button is released, and OnHold fires
        // every frame in between.
        if (holding && !Input.GetMouseButton(0))
        {
            holding = false;
        }

        if(holding)
        {
            OnHold?.Invoke();
        }

        // Each branch eases this.color toward a target with factor 20 times deltaTime, which is
        // about 0.33 at 60 fps and closes a third of the remaining gap per frame. Hidden targets
        // alpha 0.
        if (hidden)
        {
            baseColor.a = alpha;
            Color dimmerColor = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            this.color = Color.Lerp(this.color, dimmerColor, 20 * Time.deltaTime);
            if (sr != null)
            {
                sr.color = this.color;
            }
            if (srKeyboard != null)
            {
                srKeyboard.color = this.color;
            }
            if (srGamepad != null)
            {
                srGamepad.color = this.color;
            }
        }
        else if (usable && !disableColors && !MainVFX.instance.IsNotificationOpen() && !this.toggledOff)
        {
            Color dimmerColor = new Color(baseColor.r, baseColor.g, baseColor.b, alpha);
            this.color = Color.Lerp(this.color, dimmerColor, 20 * Time.deltaTime);
            if (sr != null)
            {
                sr.color = this.color;
            }
            if (srKeyboard != null)
            {
                srKeyboard.color = this.color;
            }
            if (srGamepad != null)
            {
                srGamepad.color = this.color;
            }
        }
        else
        {
            // Blocked, notified or toggled-off clickables show at half of alpha, so 1 becomes 0.5.
            // An unusable one already at 0.5 stays there unless it is also blocked, when it drops
            // to 0.25.
            Color dimmerColor = new Color(baseColor.r, baseColor.g, baseColor.b, alpha);

            if (disableColors || MainVFX.instance.IsNotificationOpen() || this.toggledOff)
            {
                dimmerColor.a *= 0.5f;
            }
            this.color = Color.Lerp(this.color, dimmerColor, 20 * Time.deltaTime);
            if (sr != null)
            {
                sr.color = this.color;
            }
            if (srKeyboard != null)
            {
                srKeyboard.color = this.color;
            }
            if (srGamepad != null)
            {
                srGamepad.color = this.color;
            }
        }

        // The factor of 50 times deltaTime is about 0.83 at 60 fps, so growth to 1.2 times
        // defaultScale is nearly immediate; on mobile the scale is left alone.
        if (scaleOnHover && !PersistenceSystem.MOBILE)
        {
            if (IsHovered() && !disableColors)
            {
                scaleOnHover.localScale = Vector2.Lerp(scaleOnHover.localScale, defaultScale * 1.2f, 50 * Time.deltaTime);
            }
            else
            {
                scaleOnHover.localScale = Vector2.Lerp(scaleOnHover.localScale, defaultScale, 50 * Time.deltaTime);
            }
        }

        // Only the prompt sprite that matches the current input device is shown, and neither is
        // shown on mobile; this overrides what Show enabled.
        if (srGamepad != null)
        {
            srGamepad.enabled = GamepadCursorManager.instance.usingController && !PersistenceSystem.MOBILE;
        }

        if (srKeyboard != null)
        {
            srKeyboard.enabled = !GamepadCursorManager.instance.usingController && !PersistenceSystem.MOBILE;
        }
    }

    public SpriteRenderer GetSprite()
    {
        return this.sr;
    }

    public void SetBlack()
    {

    }

    public void SetWhite()
    {

    }

    public void Unhover()
    {
        if (holding)
        {
            holding = false;
        }
        hoverMouse = false;
    }

    /// <summary>
    /// Unlike Unhover, this snaps the scale back at once, so scaleOnHover must be assigned.
    /// </summary>
    public void UnhoverInstant()
    {
        if (holding)
        {
            holding = false;
        }

        hoverMouse = false;
        scaleOnHover.localScale = defaultScale;

        print("UNHOVER INSTANT");
    }

    public bool IsUsable()
    {
        return usable && !hidden;
    }

    Color color = Color.white;


    public bool forceWhite;
    public bool forceBlack;

    public bool inDialog;

    /// <summary>
    /// GamepadHotspot counterpart of OnMouseEnter; it skips the dialog and usability gates that the
    /// mouse path applies.
    /// </summary>
    public void Select()
    {
        OnEnter?.Invoke();
        hoverGamepad = true;
    }

    /// <summary>
    /// Routes through OnMouseDown so gamepad presses pass the same gates, sound and hover check as
    /// the mouse.
    /// </summary>
    public void Click()
    {
        OnMouseDown();
    }

    public void Unselect()
    {
        OnExit?.Invoke();
        if (holding)
        {
            holding = false;
        }
        hoverGamepad = false;
    }

    /// <summary>
    /// Only the active state and the component's enabled flag decide this; hidden and usable are
    /// not consulted.
    /// </summary>
    public bool IsSelectable()
    {
        return isActiveAndEnabled;
    }

    /// <summary>
    /// For text-fitted clickables this returns the right edge of the text bounds at their vertical
    /// center: bounds centered at (0,0) with size (4,1) give transform.position plus (2,0).
    /// </summary>
    public Vector2 GetPosition()
    {
        if (adaptColliderToText)
        {
            var size = GetComponent<TextMeshPro>().textBounds.size;
            var halfWidth = new Vector2(size.x / 2, 0);

            return transform.position + GetComponent<TextMeshPro>().textBounds.center + (Vector3)halfWidth;
        }

        return transform.position;
    }

    /// <summary>
    /// Each device's hover counts only while that device is the active one, and an unusable
    /// clickable is never hovered.
    /// </summary>
    bool IsHovered()
    {
        return ((hoverMouse && !GamepadCursorManager.instance.usingController) || (hoverGamepad && GamepadCursorManager.instance.usingController)) && usable;
    }

    public void ForceBlack()
    {
        this.forceBlack = true;
    }

    public void UnforceBlack()
    {
        this.forceBlack = false;
    }

    /// <summary>
    /// Forces TextMeshPro to rebuild first so that textBounds reflects the current text; call this
    /// again after changing the text. Mobile adds the same 0.6 touch margin used in Start.
    /// </summary>
    public void UpdateCollider()
    {
        if (adaptColliderToText)
        {
            GetComponent<TextMeshPro>().ForceMeshUpdate();
            if (PersistenceSystem.MOBILE)
            {
                GetComponent<BoxCollider2D>().size = (Vector2)GetComponent<TextMeshPro>().textBounds.size + new Vector2(0.6f, 0.6f);
                GetComponent<BoxCollider2D>().offset = GetComponent<TextMeshPro>().textBounds.center;
            }
            else
            {
                GetComponent<BoxCollider2D>().size = GetComponent<TextMeshPro>().textBounds.size;
                GetComponent<BoxCollider2D>().offset = GetComponent<TextMeshPro>().textBounds.center;
            }
        }
    }
}
