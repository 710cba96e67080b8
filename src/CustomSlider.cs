/*
 * A horizontal slider whose value is the handle's local x between min and max, reported to
 * listeners as a 0..1 fraction through onSliderChanged. The handle is moved in three ways: by
 * mouse dragging through UpdateHandle, from a saved 0..100 value by Init, or by a gamepad stick in
 * Update while the slider is selected and the click is held.
 */
using UnityEngine;

public class CustomSlider : MonoBehaviour, GamepadHotspot
{
    public delegate void SliderChanged(float normValue);

    public Transform sliderHandle;
    public CircleCollider2D handlecollider;
    public BoxCollider2D boxCollider;
    public float max = 100;
    public float min = 0;

    bool hold = false;
    bool selected = false;

    public event SliderChanged onSliderChanged;

    // Start is called before the first frame update
    void Start()
    {
        // On mobile the handle and track colliders are enlarged for touch.
        if (PersistenceSystem.MOBILE) {
            handlecollider.radius = 0.5f;
            boxCollider.size = new Vector2(0.17f, 1f);
        }
    }

    public void UpdateHandle()
    {
		print("UPDATE HANDLE");
        // The handle is clamped to min..max and the value reported as (x - min) / (max - min).
        sliderHandle.localPosition = new Vector3(Mathf.Clamp(sliderHandle.localPosition.x, min, max), 0);

        onSliderChanged?.Invoke((sliderHandle.localPosition.x - min) / (max - min));
    }

    /// <summary>
    /// Maps a 0..100 value onto min..max and reports it; with the defaults, 40 puts the handle at x
    /// 40 and reports 0.4.
    /// </summary>
    public void Init(float value)
    {
        sliderHandle.localPosition = new Vector3(Mathf.Lerp(min, max, value / 100f), 0);

        onSliderChanged?.Invoke((sliderHandle.localPosition.x - min) / (max - min));
    }

    void Update()
    {
        if (selected && GamepadCursorManager.instance.click && !hold) {
            hold = true;
            GamepadCursorManager.instance.Hold();
        }

        if (selected && !GamepadCursorManager.instance.click && hold) {
            hold = false;
            GamepadCursorManager.instance.Unhold();
        }


        // The stick moves the handle 5 units per second at full tilt. At 60 frames that is about
        // 0.083 per frame, so crossing the default 0..100 takes 20 seconds.
        if (selected && GamepadCursorManager.instance.usingController && hold) {
            float move = GamepadCursorManager.instance.move.x * Time.deltaTime * 5;
            sliderHandle.localPosition = new Vector3(Mathf.Clamp(sliderHandle.localPosition.x + move, min, max), 0);
            onSliderChanged?.Invoke((sliderHandle.localPosition.x - min) / (max - min));
        }
    }

    public void Select()
    {
        selected = true;
    }

    public void Click() {

    }

    public void Unselect()
    {
        selected = false;
    }

    public bool IsSelectable()
    {
        return true;
    }

    /// <summary>
    /// The gamepad cursor uses the handle's world position.
    /// </summary>
    public Vector2 GetPosition()
    {
        return sliderHandle.position;
    }
}
