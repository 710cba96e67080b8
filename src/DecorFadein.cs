/*
 * Fades a sprite's alpha over 0.3 s. When shouldFade is set, it starts transparent, fades out on
 * leave and fades back in on visit, while Spawn always fades in from transparent after delay plus
 * bonusDelay.
 */
using DG.Tweening;
using UnityEngine;

public class DecorFadein : Decor
{
    public bool shouldFade;

    void Start()
    {
        if(shouldFade){
            GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        }
    }

    public override void Spawn(World world, float bonusDelay = 0)
    {
        GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        GetComponent<SpriteRenderer>().DOColor(Color.white, 0.3f).SetDelay(delay + bonusDelay);
    }

    public override void SpawnInstant()
    {
        // Fading decorations stay transparent on instant spawn, and the others become fully
        // opaque.
        if(!shouldFade){
            GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
        }
    }

    public override void Leave(World world)
    {
        if(shouldFade){
            GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 0.3f);
        }
    }

    public override void Visit(World world)
    {
        if(shouldFade){
            GetComponent<SpriteRenderer>().DOColor(Color.white, 0.3f).SetDelay(0);
        }
    }
}
