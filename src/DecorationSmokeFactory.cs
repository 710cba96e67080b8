/*
 * Smoke decoration with no motion of its own. Spawn clears the particles and plays them again
 * after the delay plus any bonus delay, and SpawnInstant prewarms them with one simulated second.
 */
using UnityEngine;
using DG.Tweening;

public class DecorationSmokeFactory : Decor
{
    float t;
    float angle;
    public ParticleSystem ps;
    bool visited;
    void OnEnable()
    {
    }

    public override void SpawnInstant()
    {
        ps.Simulate(1);
        ps.Play();
    }

    public override void Spawn(World world, float bonusDelay = 0)
    {
        ps.Stop();
        ps.Clear();
        DOVirtual.DelayedCall(delay + bonusDelay, () =>
        {
            ps.Play();
        });
    }
}
