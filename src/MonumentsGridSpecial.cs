/*
 * Rebuilds the monuments grid from data whenever the world is spawned or visited. Spawning plays
 * the grid animation, visiting places the grid instantly, and leaving does nothing.
 */
using UnityEngine;

public class MonumentsGridSpecial : Decor
{
    public MonumentsGrid monGrid;

    public override void SpawnInstant()
    {
    }

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        print("SPAWN MON GRID");

        monGrid.SetupFromData();
        monGrid.StartAnimation();
    }

    public override void Leave(World world = null)
    {
    }

    public override void Visit(World world = null)
    {
        monGrid.SetupFromData();
        monGrid.InstantSpawnGrid();
    }
}
