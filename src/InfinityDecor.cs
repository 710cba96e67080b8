/*
 * Decor that stays hidden for SpawnInstant, Leave and Visit and animates only on Spawn. Spawn
 * resets it to quarter scale at the position captured in Awake, then after the inherited delay
 * rises to y 1, grows to 1.5 and runs its colour along the gradient over 1.5 seconds while playing
 * a sound.
 */
using DG.Tweening;
using UnityEngine;

public class InfinityDecor : Decor
{
    private SpriteRenderer sr;
    Vector2 startPos;
    public Gradient grad;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        startPos = sr.transform.localPosition;
    }

    public override void SpawnInstant()
    {
        gameObject.SetActive(false);
    }

    public override void Spawn(World world = null, float bonusDelay = 0)
    {
        print("SPAWN INFINITY");
        gameObject.SetActive(true);
        transform.localScale = Vector3.one * 0.25f;
        transform.localPosition = startPos;
        sr.color = grad.Evaluate(0);

        DOVirtual.DelayedCall(delay, () =>
        {
            transform.DOLocalMoveY(1, 1.5f).SetEase(Ease.OutCubic);
            transform.DOScale(1.5f, 1.5f).SetEase(Ease.OutCubic);
            // Drives v from 0 to 1 across the same 1.5 seconds, so the colour finishes with the
            // move and scale.
            DOVirtual.Float(0f, 1, 1.5f, (v)=> {
                sr.color = grad.Evaluate(v);
            });
            MainAudio.instance.PlaySmokebomb();
        });
    }

    public override void Leave(World world = null)
    {
        gameObject.SetActive(false);
    }

    public override void Visit(World world = null)
    {
        gameObject.SetActive(false);
    }
}
