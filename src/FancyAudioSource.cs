using UnityEngine;
using DG.Tweening;

/// <summary>
/// The AudioSource on the same object, played and stopped with optional volume fades. Fades go
/// from silence up to the volume the source was set up with, and back down to silence.
/// </summary>
public class FancyAudioSource : MonoBehaviour
{
    private AudioSource source;
    private float volume;
    private Tween fadeTween;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Also run from Play and Stop, since Awake waits until the object is first active.
    /// </summary>
    void Init()
    {
        if (source != null)
        {
            return;
        }
        // An object set up without a source gets a silent one, so callers never meet a null.
        source = GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        volume = source.volume;
    }

    /// <summary>
    /// Restarts the sound; with a fade it starts silent and rises to full volume over fade
    /// seconds.
    /// </summary>
    public void Play(float fade = 0f)
    {
        Init();
        // A running fade is killed so a pending fade-out cannot stop the sound just started.
        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        source.Play();
        if (fade > 0)
        {
            source.volume = 0;
            fadeTween = source.DOFade(volume, fade);
        }
        else
        {
            source.volume = volume;
        }
    }

    /// <summary>
    /// With a fade the volume falls to zero over fade seconds and the sound stops at the end.
    /// </summary>
    public void Stop(float fade = 0f)
    {
        Init();
        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        if (fade > 0 && source.isPlaying)
        {
            fadeTween = source.DOFade(0, fade).OnComplete(() =>
            {
                source.Stop();
            });
        }
        else
        {
            source.Stop();
        }
    }
}
