/*
 * Routes gamepad confirm and undo callbacks to a popup's positive and negative buttons while the
 * popup is enabled. Enabling pauses the gamepad cursor when a controller is in use and subscribes
 * the handlers; disabling reverses both steps. For 0.2 seconds after enabling, sameFrame makes
 * both handlers ignore input, so the press that opened the popup does not also answer it.
 */
using UnityEngine;
using DG.Tweening;

public class PopupScript : MonoBehaviour
{
    public UIClickable positiveButton;
    public UIClickable negativeButton;

    private bool sameFrame = false;

    void OnEnable()
    {
        if (GamepadCursorManager.instance == null)
        {
            return;
        }

        if (GamepadCursorManager.instance.usingController)
        {
            GamepadCursorManager.instance.StopForABit();
        }

        GamepadCursorManager.instance.onClickCallback += OnPositive;
        GamepadCursorManager.instance.onUndoCallback += OnNegative;

        sameFrame = true;
        DOVirtual.DelayedCall(0.2f, () =>
        {
            sameFrame = false;
        }, true);
    }

    void OnDisable()
    {
        if (GamepadCursorManager.instance.usingController)
        {
            GamepadCursorManager.instance.Unstop();
        }

        GamepadCursorManager.instance.onClickCallback -= OnPositive;
        GamepadCursorManager.instance.onUndoCallback -= OnNegative; 
    }

    void OnPositive()
    {
        if (sameFrame)
        {
            return;
        }

        // Buttons that are inactive or disabled are skipped instead of being clicked.
        if (positiveButton.isActiveAndEnabled)
        {
            positiveButton.Select();
            positiveButton.Click();
        }
    }

    void OnNegative()
    {
        if (sameFrame)
        {
            return;
        }

        if (negativeButton.isActiveAndEnabled)
        {
            negativeButton.Select();
            negativeButton.Click();
        }
    }
}
