using UnityEngine;

/// <summary>
/// A decoration that pops in when its world spawns; spawnTime is how long the pop-in lasts.
/// </summary>
public class DecorObject : Decor
{
    public float spawnTime = 0.3f;
}
