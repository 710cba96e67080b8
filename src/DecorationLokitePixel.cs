/*
 * Pixel-art character that shows its next idle sprite every 0.2 s and can be squeezed. It moves
 * one cell at a time within a 2x2 set of positions, 0..1 on each axis, placed 1.2 units apart from
 * its start position. Moves and squeezes are ignored until Spawn's blink-in sets spawned, and
 * Leave clears that flag again.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DecorationLokitePixel : Decor
{
    float t = 0;
    public SpriteRenderer lokiteBody;
    int spriteIndex = 0;

    public List<Sprite> idleSprites = new List<Sprite>();
    public bool squeezable = false;
    float squeeze = 0;
    public FancyAudioSource asSqueeze;
    public float squeezePower = 1;
    public Transform bodyPivot;
    private Vector2Int pos = new Vector2Int(0, 0);
    private Vector2 startPos;

    void Start()
    {
        startPos = transform.localPosition;
    }
    void Update()
    {
        t += Time.deltaTime;
        if(t > 0.2f)
        {
            // idleSprites must not be empty, or the modulo and the index below throw.
            spriteIndex = (spriteIndex + 1) % idleSprites.Count;
            // Subtracting instead of resetting keeps the leftover time, so t = 0.25 becomes 0.05.
            t -= 0.2f;
        }

        lokiteBody.sprite = idleSprites[spriteIndex];

        float sqX = -(squeeze * squeezePower) / 3;
        float sqY = (squeeze * squeezePower) / 3;

        bodyPivot.localScale = new Vector3(1f + sqX, 1f + sqY, 1);
        // The squeeze decays by 10% per frame: 1 -> 0.9 -> 0.81.
        squeeze = Mathf.Lerp(squeeze, 0, 0.1f);
    }

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        transform.localScale = Vector3.zero;
        spawned = false;
        // Shows the object, hides it, then shows it again, with 0.1 s between steps. Only delay is
        // used here, so bonusDelay has no effect.
        DOVirtual.DelayedCall(delay, () =>
        {
            transform.localScale = Vector2.one;
            DOVirtual.DelayedCall(0.1f, () =>
            {
                transform.localScale = Vector2.zero;
                DOVirtual.DelayedCall(0.1f, () =>
                {
                    transform.localScale = Vector2.one;
                    spawned = true;
                });                
            });
        });
    }

    public override void Leave(World world = null)
    {
        base.Leave(world);
        spawned = false;
    }

    public override void SpawnInstant()
    {
        transform.localScale = Vector2.one;
        spawned = true;
    }

    public void Squeeze()
    {
        if (!spawned)
        {
            return;
        }
        squeeze = 1;
        asSqueeze.Play(0);
    }

    public void MoveRight()
    {
        MoveLokite(new Vector2Int(1, 0));
    }
    public void MoveLeft()
    {
        MoveLokite(new Vector2Int(-1, 0));
    }
    public void MoveUp()
    {
        MoveLokite(new Vector2Int(0, 1));
    }
    public void MoveDown()
    {
        MoveLokite(new Vector2Int(0, -1));
    }

    void MoveLokite(Vector2Int step)
    {
        if (!spawned)
        {
            return;
        }
        pos += step;
        // Stepping past an edge clamps the position, squeezes, and bumps 0.3 units toward that
        // edge before sliding back. From (1,0), MoveRight targets start + (1.5,0) and then start +
        // (1.2,0).
        if(pos.x > 1)
        {
            pos.x = 1;
            Squeeze();
            transform.DOLocalMove(startPos + (Vector2)pos * 1.2f + Vector2.right * 0.3f, 0.1f).OnComplete(
                () =>
                {
                    transform.DOLocalMove(startPos + (Vector2)pos * 1.2f, 0.1f);
                });
        }
        else if (pos.x < 0)
        {
            pos.x = 0;
            Squeeze();
            transform.DOLocalMove(startPos + (Vector2)pos * 1.2f + Vector2.left * 0.3f, 0.1f).OnComplete(
                () =>
                {
                    transform.DOLocalMove(startPos + (Vector2)pos * 1.2f, 0.1f);
                });
        }
        else if (pos.y > 1)
        {
            pos.y = 1;
            Squeeze();
            transform.DOLocalMove(startPos + (Vector2)pos * 1.2f + Vector2.up * 0.3f, 0.1f).OnComplete(
                () =>
                {
                    transform.DOLocalMove(startPos + (Vector2)pos * 1.2f, 0.1f);
                });
        }
        else if (pos.y < 0)
        {
            pos.y = 0;
            Squeeze();
            transform.DOLocalMove(startPos + (Vector2)pos * 1.2f + Vector2.down * 0.3f, 0.1f).OnComplete(
                () =>
                {
                    transform.DOLocalMove(startPos + (Vector2)pos * 1.2f, 0.1f);
                });
        }
        else
        {
            // A step that stays in range slides to its cell in 0.2 s.
            transform.DOLocalMove(startPos + (Vector2)pos * 1.2f, 0.2f);
        }
    }
}
