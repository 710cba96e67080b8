/*
 * Forwards mouse presses on the slider track to the handle's grab.
 */
using UnityEngine;

public class CustomSliderBack : MonoBehaviour
{
    public CustomSliderHandle sliderHandle;

    private void OnMouseDown()
    {
        sliderHandle.OnClickBack();
    }
}
