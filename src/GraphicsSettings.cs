/*
 * Connects the brightness slider to the saved settings and the visual effects, and toggles dark
 * mode.
 */
using UnityEngine;

public class GraphicsSettings : MonoBehaviour
{
    public CustomSlider slider;
    private void Start()
    {
        slider.Init(PersistenceSystem.instance.settingsData.brightness);
        slider.onSliderChanged += OnBrightnessSliderChanged;
    }

    private void OnBrightnessSliderChanged(float value)
    {
        // Stored brightness is the slider value times 100, e.g. 0.4 saves 40, while MainVFX gets
        // 0.4.
        PersistenceSystem.instance.UpdateBrightness (value * 100f);
        MainVFX.instance.setBrightness(value);
    }

    public void ToggleDarkMode()
    {
        MainVFX.instance.ToggleDarkMode();
        PersistenceSystem.instance.SetDarkMode(MainVFX.instance.IsDarkMode());
    }
}
