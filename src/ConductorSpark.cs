using UnityEngine;
using DG.Tweening;

/// <summary>
/// The spark shown when an X tile is clicked while spelling: it flashes in, grows and fades out,
/// then hides its sprite again.
/// </summary>
public class ConductorSpark : MonoBehaviour
{
    public SpriteRenderer sr;

    private Tween scaleTween;
    private Tween fadeTween;

    void Start()
    {
        // Hidden until the first Play, unless a Play came first.
        if (!fadeTween.IsActive())
        {
            sr.enabled = false;
        }
    }

    public void Play()
    {
        // A spark still running starts over from the flash.
        if (scaleTween.IsActive())
        {
            scaleTween.Kill();
        }
        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        sr.enabled = true;
        Color c = sr.color;
        sr.color = new Color(c.r, c.g, c.b, 1);
        transform.localScale = Vector3.one * 0.5f;

        scaleTween = transform.DOScale(Vector3.one * 1.2f, 0.3f).SetEase(Ease.OutCubic);
        fadeTween = sr.DOFade(0, 0.3f).SetEase(Ease.InQuad).OnComplete(() =>
        {
            sr.enabled = false;
        });
    }

    public void SetSortingOrder(int so)
    {
        sr.sortingOrder = so;
    }
}
