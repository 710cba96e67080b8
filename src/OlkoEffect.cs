using DG.Tweening;
using UnityEngine;

public class OlkoEffect : MonoBehaviour
{
    public Transform tear;

    public Animator animator;

    public void Shoot(Vector2 pos)
    {
        transform.position = pos;

        Singleton<MainAudio>.instance.PlayOlko();

        animator.Play("BirdShoot");

        Singleton<MainNavigation>.instance.Disable();
        Singleton<MainNavigation>.instance.MegaDisable();

        DOVirtual.DelayedCall(5f, () => { Destroy(gameObject); }, true);

        // Input comes back at 3s, before the object is destroyed at 5s, so the last 2s of the
        // animation play while the player can move.
        DOVirtual.DelayedCall(3f, () => { Singleton<MainAudio>.instance.DeactivateLowPass(); Singleton<MainNavigation>.instance.Reenable(); }, true);
    }

    public void ShootBad(Vector2 pos)
    {
        transform.position = pos;

        Singleton<MainAudio>.instance.PlayOlkoBad();

        animator.Play("BirdShootBad");

        Singleton<MainNavigation>.instance.Disable();

        DOVirtual.DelayedCall(5f, () => { Destroy(gameObject); }, true);
        DOVirtual.DelayedCall(3f, () => { Singleton<MainAudio>.instance.DeactivateLowPass(); Singleton<MainNavigation>.instance.Reenable(); }, true);
    }
}
