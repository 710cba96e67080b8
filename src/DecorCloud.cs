/*
 * Grows a cloud from zero to full scale after its delay, then makes it gently squash and stretch
 * for as long as it stays spawned.
 */
using DG.Tweening;
using UnityEngine;

public class DecorCloud : DecorObject
{
    private Vector2 fluctuatingScale = Vector2.one;
    private float t;

    void Start()
    {
        
    }

    public override void Spawn(World world, float bonusDelay = 0)
    {
        spawned = false;
        transform.localScale = Vector2.zero;

        transform.DOScale(Vector2.one, spawnTime).SetDelay(delay).OnComplete(delegate(){
            t = 0;
            spawned = true;
        });
    }

    void Update()
    {
        t+=Time.deltaTime;

        if(spawned){
            // Example: at t = π/2 the scale is (1.03, 0.97), so width and height swing in opposite
            // directions by at most 3%.
            fluctuatingScale = new Vector3(1+Mathf.Sin(t)*0.03f, 1-Mathf.Sin(t)*0.03f, 1);
            transform.localScale = fluctuatingScale;
        }else{
            return;
        }

    }

    public override void Visit(World world = null)
    {
        spawned = true;
    }
}
