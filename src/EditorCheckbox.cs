/*
 * Keeps a boolean shown as a checked or unchecked sprite. Toggle is the only path that also calls
 * HideSeal on the editor UI; ToggleOff and SetState change the value without it.
 */
using UnityEngine;

public class EditorCheckbox : MonoBehaviour
{
    private bool value;
    public EditorLevelUI editorUI;

    public Sprite spriteChecked;
    public Sprite SpriteUnckecked;
    public SpriteRenderer sr;

    public void Toggle()
    {
        value = !value;
        if (value)
        {
            sr.sprite = spriteChecked;
        }
        else
        {
            sr.sprite = SpriteUnckecked;
        }

        editorUI.HideSeal();
    }

    public void ToggleOff()
    {
        value = false;
        sr.sprite = SpriteUnckecked;
    }

    public void SetState(bool v)
    {
        value = v;
        if (value)
        {
            sr.sprite = spriteChecked;
        }
        else
        {
            sr.sprite = SpriteUnckecked;
        }
    }

    public bool GetValue(){
        return value;
    }

    /// <summary>
    /// Disable and Reenable hide or show the box through its UIClickable, and Reenable also resets
    /// its alpha to 1.
    /// </summary>
    public void Disable(){
        GetComponent<UIClickable>().Show(false, false);
    }

    public void Reenable(){
        GetComponent<UIClickable>().Show(true, false);
        GetComponent<UIClickable>().alpha = 1;
    }
}
