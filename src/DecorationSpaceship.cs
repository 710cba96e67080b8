/*
 * Flies a decoration ship into place, then reveals its cable and a second element through two
 * shader floats, with sounds at flight start and end. Spawn animates to the same end state that
 * SpawnInstant sets at once: ship shown, both floats at 1 and spawned true.
 */
using DG.Tweening;
using UnityEngine;

public class DecorationSpaceship : Decor
{
    public float duration;
    public float moveDistance = 10f;
    public Vector2 moveDirection;
    public SpriteRenderer cableSprite;
    public SpriteRenderer shipSprite;
    public AudioSource asPop;
    public AudioSource asFly;

    /// <summary>
    /// Jumps straight to the state the Spawn sequence ends in.
    /// </summary>
    public override void SpawnInstant()
    {
        shipSprite.enabled = true;
        cableSprite.material.SetFloat("_Cutoff", 1f);
        cableSprite.material.SetFloat("_DudeScale", 1f);
        spawned = true;
    }

    public override void Spawn(World world, float bonusDelay = 0f) 
    {

        shipSprite.enabled = false;
        cableSprite.material.SetFloat("_Cutoff", 0f);
        cableSprite.material.SetFloat("_DudeScale", 0f);
        spawned = false;

        Sequence s = DOTween.Sequence();
        Vector3 initialPosition = transform.localPosition;
        // Starts moveDistance units back along moveDirection from the resting position; a zero
        // moveDirection normalizes to zero and the ship starts at its resting position.
        transform.localPosition = initialPosition - (Vector3)(moveDirection.normalized * moveDistance);
        // Offsets count from the sequence start; with delay 1, bonusDelay 0 and duration 2 the
        // ship flies from 1s to 3s, the cable grows from 3s to 3.75s and _DudeScale rises from
        // 3.5s to 3.725s.
        s.Insert(delay + bonusDelay, transform.DOLocalMove(initialPosition, duration).SetEase(Ease.OutCubic).OnPlay(()=>{
            shipSprite.enabled = true;
            asFly.Play();
        }));
        s.Insert(delay + bonusDelay + duration, cableSprite.material.DOFloat(1, "_Cutoff", 0.75f).SetEase(Ease.OutCubic));
        s.Insert(delay + bonusDelay + duration + 0.275f + 0.225f, cableSprite.material.DOFloat(1, "_DudeScale", 0.225f).OnComplete(()=>{
            asPop.Play();
            spawned = true;
        }));
    }

    void OnDrawGizmos()
    {
        // Shows in the editor the path from the current position back to where Spawn starts the
        // ship.
        Gizmos.DrawLine(transform.position, transform.position - moveDistance * (Vector3)moveDirection.normalized);
    }
}
