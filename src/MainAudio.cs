/*
 * Central sound hub reached through its singleton instance. One-shot methods play fixed
 * AudioSources, while music, the typewriter loop and two low-pass filters are driven by DOTween
 * tweens. Music tracks cross-fade through SwapMusicTrack, which records when each track was paused
 * using the frame-time counter advanced in Update, so a recently left track can resume instead of
 * restarting. Volumes and filter cutoffs go through exposed parameters on the AudioMixer. Start
 * must run before any music swap, since it builds the release-time array and starts track 0.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.Audio;

public class MainAudio : Singleton<MainAudio>
{
    public AudioSource asWhoosh, asSettle, asClick, asReset;
    public FancyAudioSource asUndo;
    public AudioSource asZoom, asCloudPop, asUnlock, asJingle;
    public FancyAudioSource asImpact, asMonGrab, asMonDrop;
    public AudioSource asLightning, asOlko, asOlkoBad, asSmokeBomb;
    public AudioSource asTypewriter; public AudioSource asWoodclick, asMonumentBuilt;
    public FancyAudioSource asArrowSlide, asLokitePop;

    public AudioSource[] asMusicTracks;
    public AudioSource[] asWordEffects;

    private float[] timeOfRelease;
    private AudioSource currentMusicAS;
    private int currentMusicTrack;
    /// <summary>
    /// The running fade tweens' callbacks read these indices. They are fields rather than captured
    /// loop values, so SwapMusicTrack finishes any earlier fade before overwriting them.
    /// </summary>
    private int musicTrackFadeIn, musicTrackFadeOut;
    private float t;

    private Tween musicFadeIn, musicFadeOut;

    public AudioMixer mixer;

    public bool splash = false;

    void Start()
    {
        // Settings hold volumes as 0 to 100. Dividing by 100 gives the 0 to 1 range that
        // SetMusicVolume and SetSfxVolume expect, e.g. 50 becomes 0.5.
        SetMusicVolume(PersistenceSystem.instance.settingsData.musicVolume / 100f);
        SetSfxVolume(PersistenceSystem.instance.settingsData.sfxVolume / 100f);

        // On a splash screen, volumes are applied but no music state is built and no track starts.
        if (splash) { return; }

        currentMusicAS = asMusicTracks[0];
        timeOfRelease = new float[asMusicTracks.Length];
        // Starting at -1 makes SwapMusicTrack(0) treat track 0 as a change, so track 0 fades in
        // while no track fades out.
        currentMusicTrack = -1;
        SwapMusicTrack(0);
    }

    public void PlayWhoosh()
    {
        // Playback starts a quarter second into the clip, and the random pitch makes each whoosh
        // sound slightly different.
        asWhoosh.time = 0.25f;
        asWhoosh.pitch = Random.Range(0.8f, 1.2f);
        asWhoosh.Play();
    }
    public void PlaySettle() { asSettle.Play(); }
    public void PlayClick() { asClick.Play(); }
    public void PlayReset() { asReset.Play(); }
    public void PlayUndo() { asUndo.Play(); }
    public void PlayZoom() { asZoom.Play(); }
    public void PlayCloudPop() { asCloudPop.Play(); }
    public void PlayUnlock() { asUnlock.Play(); }
    public void PlayJingle() { asJingle.Play(); }
    public void PlayImpact() { asImpact.Play(); }
    public void PlayMonumentGrab() { asMonGrab.Play(); }
    public void PlayMonumentDrop() { asMonDrop.Play(); }
    public void PlayMonumentBuilt() { asMonumentBuilt.Play(); }
    public void PlayLightning() { asLightning.Play(); }
    public void PlayOlko() { asOlko.Play(); }
    public void PlayOlkoBad() { asOlkoBad.Play(); }
    public void PlayArrowSlide() { asArrowSlide.Play(); }
    public void PlayLokitePop() { asLokitePop.Play(); }
    public void PlaySmokebomb() { asSmokeBomb.Play(); }
    public void PlayWoodclick() { asWoodclick.Play(); }

    public int getCurrentMusicTrack() { return currentMusicTrack; }

    public void SwapMusicTrack(int index)
    {
        // Completing a fade, rather than killing it, runs a pending fade-out's OnComplete. The old
        // track is then paused and its release time recorded before the shared index fields
        // change.
        if (musicFadeIn != null && musicFadeIn.IsActive()) { musicFadeIn.Complete(); }
        if (musicFadeOut != null && musicFadeOut.IsActive()) { musicFadeOut.Complete(); }
        // Requesting the current track does nothing beyond finishing running fades. Index -1
        // matches no track, so the loop only fades the current one out and no track becomes
        // current.
        if (index != currentMusicTrack)
        {
            for (int i = 0; i < asMusicTracks.Length; i++)
            {
                if (i == index)
                {
                    // A track released less than 30 seconds ago resumes where it was paused;
                    // otherwise it restarts. For example, released at t=100 and requested at t=120
                    // gives 20, so it resumes.
                    float sinceRelease = t - timeOfRelease[i];
                    // The time > 0 test requires the track to have played before; a stopped or
                    // never-started track takes the restart branch.
                    if (asMusicTracks[i].time > 0 && sinceRelease < 30)
                    {
                        asMusicTracks[i].UnPause();
                    }
                    else
                    {
                        asMusicTracks[i].Stop();
                        asMusicTracks[i].Play();
                    }

                    musicTrackFadeIn = i;
                    musicFadeIn = DOVirtual.Float(0, 1, 1.5f, (float value) =>
                    {
                        asMusicTracks[musicTrackFadeIn].volume = value;
                    });
                }
                else if (i == currentMusicTrack)
                {
                    musicTrackFadeOut = i;
                    // The fade starts from the track's current volume, so a track caught mid-fade
                    // does not jump, and reaches 0 over 1.5 seconds. Only then is the track paused
                    // and stamped with t.
                    musicFadeOut = DOVirtual.Float(asMusicTracks[musicTrackFadeOut].volume, 0f, 1.5f, (float value) =>
                    {
                        asMusicTracks[musicTrackFadeOut].volume = value;
                    }).OnComplete(() =>
                    {
                        asMusicTracks[musicTrackFadeOut].Pause();
                        timeOfRelease[musicTrackFadeOut] = t;
                    });
                }
            }
            if (index == -1)
            {
                currentMusicTrack = -1;
                return;
            }
            currentMusicAS = asMusicTracks[index];
            currentMusicTrack = index;
        }
    }

    void Update()
    {
        // Seconds since this object started, scaled like Time.deltaTime. SwapMusicTrack uses it to
        // measure how long a music track has been paused.
        t += Time.deltaTime;
    }

    public void PlayWordEffect(string word)
    {
        // Each word maps to a fixed slot of asWordEffects. Matching is exact and case-sensitive,
        // and any other word plays nothing.
        if (word == "LOK") { asWordEffects[0].Play(); }
        if (word == "TLAK") { asWordEffects[1].Play(); }
        if (word == "TA") { asWordEffects[2].Play(); }
        if (word == "BE") { asWordEffects[3].Play(); }
        if (word == "LOLO") { asWordEffects[4].Play(); }
        if (word == "ABA") { asWordEffects[5].Play(); }
        if (word == "W") { asWordEffects[6].Play(); }
    }

    private Tween typewriterStopTween;

    public void PlayTypewriter()
    {
        // A fade-out from StopTypewriter still running is undone, so it does not stop the clip.
        if (typewriterStopTween.IsActive())
        {
            typewriterStopTween.Kill();
            asTypewriter.DOFade(1f, 0.1f);
        }
        if (!asTypewriter.isPlaying)
        {
            asTypewriter.Play();
            asTypewriter.DOFade(1f, 0.1f);
        }
    }

    public void StopTypewriter()
    {
        // The loop fades out over 0.1 seconds and only then stops; PlayTypewriter can cancel this
        // tween before it completes.
        typewriterStopTween = asTypewriter.DOFade(0f, 0.1f).OnComplete(() =>
        {
            asTypewriter.Stop();
        });
    }

    private Tween olkoFadeTween;

    public void ActivateLowPass()
    {
        // Killing the previous sweep keeps two tweens from writing the same mixer parameter at
        // once.
        if (olkoFadeTween.IsActive()) { olkoFadeTween.Kill(); }
        // Sweeps the exposed cutoff from 22000 Hz down to 500 Hz in 0.35 seconds.
        olkoFadeTween = DOVirtual.Float(22000f, 500f, 0.35f, (float v) =>
        {
            mixer.SetFloat("cutoffFreq", v);
        });
    }

    public void DeactivateLowPass()
    {
        if (olkoFadeTween.IsActive()) { olkoFadeTween.Kill(); }
        float startCutoff = 500f;
        // Reading the mixer's present value lets the release start where an interrupted sweep left
        // off. If the parameter cannot be read, the sweep starts at 500 Hz and returns to 22000 Hz
        // over 1 second.
        float cutoff; if (mixer.GetFloat("cutoffFreq", out cutoff)) { startCutoff = cutoff; }
        olkoFadeTween = DOVirtual.Float(startCutoff, 22000f, 1f, (float v) =>
        {
            mixer.SetFloat("cutoffFreq", v);
        });
    }

    private Tween lokboyFadeTween;

    /// <summary>
    /// Same sweep as ActivateLowPass, but on a separate mixer parameter with its own tween, so the
    /// two filters are driven independently.
    /// </summary>
    public void ActivateLowPassLokboy()
    {
        if (lokboyFadeTween.IsActive()) { lokboyFadeTween.Kill(); }
        lokboyFadeTween = DOVirtual.Float(22000f, 500f, 0.35f, (float v) =>
        {
            mixer.SetFloat("cutoffFreqLokboy", v);
        });
    }

    public void DeactivateLowPassLokboy()
    {
        if (lokboyFadeTween.IsActive()) { lokboyFadeTween.Kill(); }
        float startCutoff = 500f;
        float cutoff; if (mixer.GetFloat("cutoffFreqLokboy", out cutoff)) { startCutoff = cutoff; }
        lokboyFadeTween = DOVirtual.Float(startCutoff, 22000f, 1f, (float v) =>
        {
            mixer.SetFloat("cutoffFreqLokboy", v);
        });
    }

    public void SetMusicVolume(float value)
    {
        // Log10(0) has no finite value, so zero maps to -80 dB instead.
        if (value == 0)
        {
            mixer.SetFloat("musicVol", -80f);
            return;
        }
        // Converts linear gain to decibels: 1 gives 0 dB, 0.5 gives about -6 dB and 0.1 gives -20
        // dB.
        mixer.SetFloat("musicVol", Mathf.Log10(value) * 20);
    }

    public void SetSfxVolume(float value)
    {
        if (value == 0)
        {
            mixer.SetFloat("sfxVol", -80f);
            return;
        }
        mixer.SetFloat("sfxVol", Mathf.Log10(value) * 20);
    }
}
