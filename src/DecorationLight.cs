/*
 * Light decoration whose particle emission rate follows the light amount as (amount - 0.5) * 20,
 * so an amount of 1 gives 10 per second. Spawn starts the particles after the delay and marks the
 * light visited, and later re-enables then prewarm the particles by one second.
 */
using UnityEngine;
using DG.Tweening;

public class DecorationLight : Decor
{
    public DecorLight dl;
    public ParticleSystem ps;
    bool visited = false;
    private void OnEnable()
    {
        if (visited)
        {
            ps.Simulate(1);
            ps.Play();
        }
    }
    void Update()
    {

        ParticleSystem.EmissionModule em = ps.emission;
        em.rateOverTime = (dl.GetLightAmount() - 0.5f) * 20;
    }

    public override void SpawnInstant()
    {
        ps.Simulate(1);
        ps.Play();
    }

    public override void Spawn(World world, float bonusDelay=0)
    {
        DOVirtual.DelayedCall(delay + bonusDelay, () =>
        {
            ps.Play();
        });
        visited = true;
    }
}
