using UnityEngine;
using DG.Tweening;

/// <summary>
/// One creature of LokiteDance's rings. It circles the dance's centre, even rings one way and odd
/// rings the other, hopping as it goes; the hops run as a wave from the inner rings outwards.
/// Spawn pops the rings in from the inside out, Hide and Show shrink it away and bring it back.
/// </summary>
public class DecorGrivaLokite : MonoBehaviour
{
    private Transform centre;
    private Vector2 localPos;
    private bool evenRing;
    private int ring;

    private float t;
    private Vector3 scale = Vector3.one;
    private Tween scaleTween;

    /// <summary>
    /// localPos is the place on the ring relative to centre; the size it has now is the size it
    /// dances at.
    /// </summary>
    public void SetDance(Transform centre, Vector2 localPos, bool evenRing, int ring)
    {
        this.centre = centre;
        this.localPos = localPos;
        this.evenRing = evenRing;
        this.ring = ring;
        scale = transform.localScale;
    }

    void Update()
    {
        if (centre == null)
        {
            return;
        }

        t += Time.deltaTime;

        // A full turn takes 60 seconds; odd rings turn the other way.
        float angle = t * 2 * Mathf.PI / 60f * (evenRing ? 1 : -1);
        float sin = Mathf.Sin(angle);
        float cos = Mathf.Cos(angle);
        Vector2 onRing = new Vector2(localPos.x * cos - localPos.y * sin, localPos.x * sin + localPos.y * cos);

        // Two hops a second, each ring a little behind the one inside it.
        float hop = Mathf.Abs(Mathf.Sin(t * 2 * Mathf.PI - ring * 0.4f)) * 0.1f;
        transform.position = centre.TransformPoint(onRing + Vector2.up * hop);
    }

    /// <summary>
    /// Pops in from nothing, a ring every 0.1s, so the outermost ring is in by 2s.
    /// </summary>
    public void Spawn()
    {
        KillScale();
        transform.localScale = Vector3.zero;
        scaleTween = transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack).SetDelay(ring * 0.1f);
    }

    public void Hide()
    {
        KillScale();
        scaleTween = transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InCubic);
    }

    public void Show()
    {
        KillScale();
        scaleTween = transform.DOScale(scale, 0.2f).SetEase(Ease.OutCubic);
    }

    void KillScale()
    {
        if (scaleTween.IsActive())
        {
            scaleTween.Kill();
        }
    }
}
