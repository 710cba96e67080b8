/*
 * Plays a bird animation and sound at a point. Navigation is blocked for 3 s, after which low-pass
 * is turned off, and the object is destroyed at 5 s. Only Shoot also calls MegaDisable. Both
 * timers ignore time scale.
 */
using DG.Tweening;
using UnityEngine;

public class OlkoEffect : MonoBehaviour
{
    public Transform tear;

    public Animator animator;

    public void Shoot(Vector2 pos)
    {
        transform.position = pos;

        MainAudio.instance.PlayOlko();

        animator.Play("BirdShoot");

        MainNavigation.instance.Disable();
        MainNavigation.instance.MegaDisable();

        DOVirtual.DelayedCall(5f, () => { Destroy(gameObject); }, true);

        DOVirtual.DelayedCall(3f, () => { MainAudio.instance.DeactivateLowPass(); MainNavigation.instance.Reenable(); }, true);
    }

    public void ShootBad(Vector2 pos)
    {
        transform.position = pos;

        MainAudio.instance.PlayOlkoBad();

        animator.Play("BirdShootBad");

        MainNavigation.instance.Disable();

        DOVirtual.DelayedCall(5f, () => { Destroy(gameObject); }, true);
        DOVirtual.DelayedCall(3f, () => { MainAudio.instance.DeactivateLowPass(); MainNavigation.instance.Reenable(); }, true);
    }
}
