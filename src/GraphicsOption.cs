/*
 * One selectable entry in a graphics list, holding either a display-mode or a resolution string as
 * chosen by isDisplayMode. A click, by mouse or through the gamepad Click, stores the value via
 * PersistenceSystem if it differs from the current one. PersistenceSystem's graphics-changed event
 * then calls back, so display-mode entries dim unless they match the stored mode.
 */
using UnityEngine;
using TMPro;

public class GraphicsOption : MonoBehaviour, GamepadHotspot
{
    public string graphicsOption = "";
    public bool isDisplayMode;
    public TextMeshPro tmp;
    public WavyText wavyText;
    public Transform cursorTransform;

    private void Start()
    {
        OnGraphicsChanged();
        // The handler runs once for the starting state and then follows later changes; OnDestroy
        // removes it so the static event no longer reaches a destroyed object.
        PersistenceSystem.OnGraphicsChanged += OnGraphicsChanged;
    }

    private void OnDestroy()
    {
        PersistenceSystem.OnGraphicsChanged -= OnGraphicsChanged;
    }

    public void Setup(string value, bool displayMode)
    {
        graphicsOption = value;
        isDisplayMode = displayMode;
        tmp.text = value;
    }

    private void OnMouseDown()
    {
        // An open dialog blocks clicks and hover, and the gamepad methods route through these
        // handlers, so they are blocked too; exit is not gated, so a wave always stops.
        if (MainNavigation.instance.dialogOpen) return;
        print("click option");
        if (isDisplayMode)
        {
            if (PersistenceSystem.instance.settingsData.graphicsDisplayMode != graphicsOption)
            {
                PersistenceSystem.instance.UpdateDisplayMode(graphicsOption);
                MainAudio.instance.PlayClick();
            }
        }
        else
        {
            if (PersistenceSystem.instance.settingsData.graphicsResolution != graphicsOption)
            {
                PersistenceSystem.instance.UpdateResolution(graphicsOption);
                MainAudio.instance.PlayClick();
            }
        }
    }

    private void OnMouseEnter()
    {
        if (MainNavigation.instance.dialogOpen) return;
        wavyText.ActivateWave();
    }

    private void OnMouseExit()
    {
        wavyText.DeactivateWave();
    }

    private void OnGraphicsChanged()
    {
        print("THIS: " + graphicsOption + " CURRENT: " + PersistenceSystem.instance.settingsData.graphicsDisplayMode);
        if (isDisplayMode)
        {
            // The matching entry is fully opaque and the others are at half alpha; only
            // display-mode entries change here.
            if (PersistenceSystem.instance.settingsData.graphicsDisplayMode == graphicsOption)
            {
                tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 1f);
                wavyText.ForceUpdate();
            }
            else tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 0.5f);
        }
    }


    public void Select()
    {
        OnMouseEnter();
    }

    public void Click()
    {
        OnMouseDown();
    }

    public void Unselect()
    {
        OnMouseExit();
    }

    public bool IsSelectable()
    {
        return true;
    }

    public Vector2 GetPosition()
    {
        return cursorTransform.position;
    }
}
