/*
 * Smoke decoration that sways around z with a Perlin-noise drift. Spawn clears its particles and
 * plays them again after the delay.
 */
using UnityEngine;
using DG.Tweening;

public class DecorationSmokeDance : Decor
{
    float t;
    float angle;
    public ParticleSystem ps;
    bool visited;
    void OnEnable()
    {
    }
    void Update()
    {
        t += Time.deltaTime;
        // Noise in about 0..1 becomes a change of about ±0.05 degrees per frame.
        angle += (Mathf.PerlinNoise(t, 0) - 0.5f) / 10;
        // Past ±10 degrees, a 0.1 nudge per frame outweighs the drift and keeps the angle near
        // that bound.
        if(angle > 10)
        {
            angle -= 0.1f;
        }
        if (angle < -10)
        {
            angle += 0.1f;
        }
        transform.localEulerAngles = new Vector3(0, 0, angle);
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
