/*
 * Particle decoration. Spawn clears the system and, after the delay, plays it at 8x simulation
 * speed for one second before dropping to 2x. Visit and SpawnInstant prewarm it by simulating 10
 * seconds, and Leave stops and clears it.
 */
using UnityEngine;
using DG.Tweening;

public class DecorationMiniParticles : Decor
{
    public ParticleSystem ps;
    void OnEnable()
    {
    }

    public override void SpawnInstant()
    {
        ps.Simulate(10);
        ps.Play();
    }

    public override void Spawn(World world, float bonusDelay = 0)
    {
        ps.Stop();
        ps.Clear();
        DOVirtual.DelayedCall(delay, () =>
        {
            var main = ps.main;
            main.simulationSpeed = 8;
            ps.Play();
            DOVirtual.DelayedCall(1, () =>
            {
                main.simulationSpeed = 2;
            });
        });
    }

    public override void Leave(World world = null)
    {
        ps.Stop();
        ps.Clear();
    }

    public override void Visit(World world = null)
    {
        ps.Simulate(10);
        ps.Play();
    }
}
