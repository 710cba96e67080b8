/*
 * Lets the mouse drag a slider handle. A press on the handle or its track grabs it. Each frame
 * while grabbed, the handle follows the mouse x and asks the slider to clamp and report its value.
 */
using UnityEngine;
using DG.Tweening;

public class CustomSliderHandle : MonoBehaviour
{
    public CustomSlider slider;
    bool grabbed = false;

    public void OnClickBack() {
        OnMouseDown();
    }

    private void OnMouseDown()
    {
		if (MainNavigation.instance.dialogOpen) {
			return;
		}
        grabbed = true;

        MainAudio.instance.PlayClick();
    }

    void Update()
    {
        // Releasing the left mouse button ends the grab with a second click sound.
        if (grabbed && !Input.GetMouseButton(0))
        {
            grabbed = false;
            MainAudio.instance.PlayClick();
        }

        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (grabbed)
        {
            transform.position = new Vector2(mousePos.x, transform.position.y);
            transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 1.5f, 0.1f);

            slider.UpdateHandle();
        }
        
        transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one, 0.1f);
    }

        


}
