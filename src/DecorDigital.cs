/*
 * Makes a decoration pop in with a digital flicker: it is hidden at spawn, appears after its
 * delay, vanishes 0.1 s later and reappears 0.1 s after that; leaving hides it at once.
 */
using DG.Tweening;
using UnityEngine;

public class DecorDigital : Decor
{
    public float spawnTime = 0.3f;

    void Start()
    {
        
    }

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        transform.localScale = Vector3.zero;

        DOVirtual.DelayedCall(delay, delegate() {
            transform.localScale = Vector2.one;

            DOVirtual.DelayedCall(0.1f, delegate() {
                transform.localScale = Vector2.zero;
                DOVirtual.DelayedCall(0.1f, delegate() {
                    transform.localScale = Vector2.one;
                });
            });
        });
    }

    public override void Leave(World world = null)
    {
        transform.localScale = Vector3.zero;
    }
}
