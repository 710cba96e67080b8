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

        Singleton<MainNavigation>.instance.Disable();

        track = Singleton<MainAudio>.instance.getCurrentMusicTrack();

        Singleton<MainAudio>.instance.SwapMusicTrack(-1);

        tear.transform.position = pos;

        circle.transform.position = pos;

        tear.GetComponent<Animator>().Play("TearFail");

        Vector3 screenPosA = Camera.main.WorldToScreenPoint(tear.position);

        screenPosA.x = (screenPosA.x / Screen.width) - 0.5f;
        screenPosA.y = (screenPosA.y / Screen.height) - 0.5f;

        Singleton<MainVFX>.instance.PlayWave(1f, 0.5f, screenPosA.x, screenPosA.y);

        grivaFailAS.Play();

        Singleton<MainAudio>.instance.DeactivateLowPass();
    }

    /// <summary>
    /// Restores the music track saved in Shoot, then undoes the move that failed.
    /// </summary>
    public void GrivaFailEnd()
    {
        Singleton<MainAudio>.instance.SwapMusicTrack(track);
        Singleton<MainAudio>.instance.DeactivateLowPass();
        Destroy(gameObject);

        Singleton<MainAudio>.instance.PlayReset();

        Singleton<MainNavigation>.instance.Reenable();
        Singleton<MainNavigation>.instance.GetCurrentLevel().Undo(false);
    }

    public void InvertedWave()
    {
        Vector3 screenPosA = Camera.main.WorldToScreenPoint(tear.position);

        screenPosA.x = (screenPosA.x / Screen.width) - 0.5f;
        screenPosA.y = (screenPosA.y / Screen.height) - 0.5f;

        // Uses the same centred coordinates as Shoot so the inverted wave starts at the tear.
        Singleton<MainVFX>.instance.PlayWaveInverted(1f, 0.5f, screenPosA.x, screenPosA.y);
    }
}
