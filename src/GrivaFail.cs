/*
 * Plays the failed-tear effect. Shoot saves the current music track, silences music, places the
 * tear and circle, and plays the fail animation, wave and sound. GrivaFailEnd restores the saved
 * track, destroys the effect, re-enables navigation and undoes the last step on the current level.
 * It depends on Shoot having stored the track first.
 */
using UnityEngine;
using DG.Tweening;

public class GrivaFail : MonoBehaviour
{
    public Transform tear;
    public Transform circle;

    public AudioSource grivaFailAS;

    private int track;

    public void Shoot(Vector2 pos, Grid sourceGrid)
    {

        MainNavigation.instance.Disable();

        // The track is read before switching to -1, so GrivaFailEnd can bring it back.
        track = MainAudio.instance.getCurrentMusicTrack();

        MainAudio.instance.SwapMusicTrack(-1);

        tear.transform.position = pos;

        circle.transform.position = pos;

        tear.GetComponent<Animator>().Play("TearFail");

        Vector3 screenPosA = Camera.main.WorldToScreenPoint(tear.position);

        screenPosA.x = (screenPosA.x / Screen.width) - 0.5f;
        screenPosA.y = (screenPosA.y / Screen.height) - 0.5f;

        MainVFX.instance.PlayWave(1f, 0.5f, screenPosA.x, screenPosA.y);

        grivaFailAS.Play();

        MainAudio.instance.DeactivateLowPass();
    }

    public void GrivaFailEnd()
    {
        MainAudio.instance.SwapMusicTrack(track);
        MainAudio.instance.DeactivateLowPass();
        // Unity defers Destroy to the end of the frame, so the calls below still run.
        Destroy(gameObject);

        MainAudio.instance.PlayReset();

        MainNavigation.instance.Reenable();
        MainNavigation.instance.GetCurrentLevel().Undo(false);
    }

    public void InvertedWave()
    {
        // Uses the same centre-relative screen coordinates as Shoot, for the inverted wave.
        Vector3 screenPosA = Camera.main.WorldToScreenPoint(tear.position);

        screenPosA.x = (screenPosA.x / Screen.width) - 0.5f;
        screenPosA.y = (screenPosA.y / Screen.height) - 0.5f;

        MainVFX.instance.PlayWaveInverted(1f, 0.5f, screenPosA.x, screenPosA.y);
    }
}
