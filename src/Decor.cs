/*
 * Base decoration behaviour: spawning, instant spawning and leaving do nothing here, and visiting
 * only marks the decoration as spawned.
 */
using DG.Tweening;
using UnityEngine;

public class Decor : MonoBehaviour
{
    public bool spawned = false;
    public float delay = 0.5f;

    public virtual void SpawnInstant(){

    }

    public virtual void Spawn(World world=null, float bonusDelay = 0){
        
    }

    public virtual void Leave(World world = null){

    }

    public virtual void Visit(World world = null){
        spawned = true;
    }
}
