/*
 * Pixel logo that shows its next idle sprite every 0.2 s. Spawn turns on a dither overlay, which
 * this class turns off again after four sprite steps, about 0.8 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecorationPixelLogo : Decor
{
    float t;
    public SpriteRenderer logoBody;
    public SpriteRenderer dither;
    public List<Sprite> idleSprites = new List<Sprite>();
    int spriteIndex = 0;

    void Start()
    {
    }

    void Update()
    {
        t += Time.deltaTime;
        if (t > 0.2f)
        {
            spriteIndex = (spriteIndex + 1) % idleSprites.Count;
            t -= 0.2f;
            // Counts single sprite steps, not full loops through the list.
            cyclecount++;
            if(cyclecount >= 4)
            {
                dither.enabled = false;
            }
        }

        logoBody.sprite = idleSprites[spriteIndex];
    }

    int cyclecount = 0;

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        cyclecount = 0;
        dither.enabled = true;
    }

    private void OnMouseDown()
    {

    }
}
