/*
 * Builds, once, concentric rings of lokite instances around this object and forwards Spawn, Leave
 * and Visit to each of them. Spawn also plays a wave effect after 2.25 s. Visit is ignored until
 * that delay has passed, so an early Visit cannot call Show during the spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class LokiteDance : Decor
{
    List<DecorGrivaLokite> lokiteList = new List<DecorGrivaLokite>();
    public GameObject lokitePrefab;
    bool setup;

    bool spawning;

    public override void SpawnInstant()
    {
        SetupDance();
    }

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        spawning = true;
        SetupDance();

        DG.Tweening.DOVirtual.DelayedCall(2.25f, () =>
        {
            MainVFX.instance.PlayWave(3.5f, 0.8f, 0, 0);
            spawning = false;
        });

        foreach (DecorGrivaLokite lokite in lokiteList)
        {
            lokite.Spawn();
        }
    }

    public override void Leave(World world = null)
    {
        foreach (DecorGrivaLokite lokite in lokiteList)
        {
            lokite.Hide();
        }
    }

    public override void Visit(World world = null)
    {
        if (spawning)
        {
            return;
        }

        foreach (DecorGrivaLokite lokite in lokiteList)
        {
            lokite.Show();
        }
    }

    void SetupDance()
    {
        // Guard so that repeated Spawn or SpawnInstant calls do not instantiate the rings a second
        // time.
        if (setup)
        {
            return;
        }

        setup = true;


        for (int ring = 0; ring < 18; ring++)
        {
            // Ring r holds 5(r+1) lokites and ring 0 holds one extra, giving 6 + 5×(2+…+18) = 856
            // in total.
            int loksPerRing = (ring + 1) * 5;

            if (ring == 0)
            {
                loksPerRing += 1;
            }

            for (int i = 0; i < loksPerRing; i++)
            {
                // Sin gives x and cos gives y, so each ring starts straight up and goes clockwise.
                float angle = ((float)i / (float)loksPerRing) * 2 * Mathf.PI;
                Vector2 nextAngle = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                // The radius is 0.52(r+1)+0.3, which puts ring 0 at 0.82 and ring 17 at 9.66.
                Vector2 pos = (nextAngle * (ring + 1) * 0.52f) + (nextAngle * 0.3f);

                GameObject newLokite = Instantiate(lokitePrefab);
                newLokite.transform.parent = this.transform;
                newLokite.transform.localPosition = pos;
                newLokite.transform.localScale = Vector3.one * 0.5f;

                // Each lokite receives the dance centre, its home position, the ring parity and
                // the ring index.
                newLokite.GetComponent<DecorGrivaLokite>().SetDance(transform, pos, ring % 2 == 0, ring);

                lokiteList.Add(newLokite.GetComponent<DecorGrivaLokite>());
            }
        }
    }
}
