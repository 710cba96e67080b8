/*
 * Connects the music and effects sliders to saved settings and MainAudio. Start subscribes before
 * calling Init, so the change that Init raises already runs the handlers and applies the stored
 * volumes at startup.
 */
using UnityEngine.Audio;
using UnityEngine;

public class AudioSettings : MonoBehaviour
{
    public AudioMixer masterMixer;

    public CustomSlider musicSlider;
    public CustomSlider sfxSlider;

    // Start is called before the first frame update
    void Start()
    {
        musicSlider.onSliderChanged += OnMusicSliderChanged;
        sfxSlider.onSliderChanged += OnSfxSliderChanged;

        musicSlider.Init(PersistenceSystem.instance.settingsData.musicVolume);
        sfxSlider.Init(PersistenceSystem.instance.settingsData.sfxVolume);
    }

    private void OnMusicSliderChanged(float value)
    {
        // Sliders report 0..1 and settings hold 0..100: a slider value of 0.4 is saved as 40 and
        // passed to MainAudio as 0.4.
        PersistenceSystem.instance.UpdateMusicVolume(value * 100f);
        MainAudio.instance.SetMusicVolume(value);
    }

    private void OnSfxSliderChanged(float value)
    {
        PersistenceSystem.instance.UpdateSfxVolume(value * 100f);
        MainAudio.instance.SetSfxVolume(value);
    }


}
