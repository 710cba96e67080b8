/*
 * Eases the scale toward 1.2 times its start size while hovered, usable and not navigating, and
 * back otherwise, covering half the gap each frame. Hover and Unhover only set the flag that
 * Update reads.
 */
using UnityEngine;

public class HoverJuice : MonoBehaviour
{
    private bool hovered = false;

    private Vector3 defaultScale = Vector3.zero;

    UIClickable clickable;
    public bool active = true;

    void Start()
    {
        defaultScale = transform.localScale;
        clickable = GetComponent<UIClickable>();
    }

    // Update is called once per frame
    void Update()
    {
        if(hovered && (MainNavigation.instance.moving == false) && clickable.IsUsable())
        {
            transform.localScale = Vector2.Lerp(transform.localScale, defaultScale * 1.2f, 0.5f);
        }
        else
        {
            transform.localScale = Vector2.Lerp(transform.localScale, defaultScale, 0.5f);
        }
    }

    private void OnEnable()
    {
        // defaultScale is still zero before Start runs, so the first enable keeps the current
        // scale.
        if (defaultScale != Vector3.zero) transform.localScale = defaultScale;
    }

    public void Hover()
    {
        hovered = true;
    }

    public void Unhover()
    {
        hovered = false;
    }
}
