/*
 * One choosable letter in a picker, which reports its letter to its Selector when clicked with the
 * mouse or pressed through the gamepad cursor. Gamepad hover grows the option and its circle
 * backing. Deactivate hides the option and makes it unselectable for the cursor.
 */
using UnityEngine;

public class SelectorOption : MonoBehaviour, GamepadHotspot
{
    public Selector selector;
    public TileTextImage tti;
    public string letter = "L";
    public bool active = true;

    bool clicked = false;
    bool gamepadHover = false;

    public Transform circleBack;

    void Start()
    {
        tti.SetLetter(letter);
    }

    public void SetLetter(string letter)
    {
        this.letter = letter;
        tti.SetLetter(letter);
    }

    private void OnMouseDown()
    {
        clicked = true;
    }

    /// <summary>
    /// Mouse selection fires on release, once a press has reached this option.
    /// </summary>
    private void OnMouseUp()
    {
        if (clicked)
        {
            selector.Select(letter);
        }
    }

    public void Select()
    {
        gamepadHover = true;
    }

    public void Click()
    {
        selector.Select(letter);
    }

    public void Unselect()
    {
        gamepadHover = false;
    }

    public bool IsSelectable()
    {
        return active;
    }

    public Vector2 GetPosition()
    {
        return transform.position;
    }

    void Update()
    {
        if (gamepadHover)
        {
            // Each frame covers half the remaining gap: a hovered option grows from 1 to 1.1, then
            // 1.15, then 1.175 toward 1.2, while its backing grows toward 0.5.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * 1.2f, 0.5f);
            circleBack.localScale = Vector3.Lerp(circleBack.localScale, Vector3.one * 0.5f, 0.5f);

        } else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 0.5f);
            circleBack.localScale = Vector3.Lerp(circleBack.localScale, Vector3.zero, 0.5f);
        }
    }

    public void Deactivate() {
        gameObject.SetActive(false);
        active = false;

    }

    public void Reactivate() {
        gameObject.SetActive(true);
        active = true;
    }


    /// <summary>
    /// Snaps the backing to zero at once instead of shrinking it over several frames.
    /// </summary>
    public void Cleanup() {
        circleBack.localScale = Vector3.zero;
    }
}
