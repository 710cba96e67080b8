/*
 * Animates a save slot between selected and unselected with DOTween, and shows or hides the
 * campaign and 100 percent monolith variants. The active sprites sit over the inactive ones and
 * are revealed only by fading their alpha.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class SavefileAnimations : MonoBehaviour
{
    public Transform savefileMovable;
    public SpriteRenderer monolithActive;
    public SpriteRenderer monolithActiveCampaign;
    public SpriteRenderer monolithActive100;
    public SpriteRenderer monolithInactive;
    public SpriteRenderer monolithInactiveCampaign;
    public SpriteRenderer monolithInactive100;
    public SpriteRenderer shadow;
    public TextMeshPro tmp;

    // Start is called before the first frame update
    void Start()
    {
        // The active sprites start fully transparent, so only the inactive versions show until
        // SetSelected fades the active ones in.
        monolithActive.color = new Color(1f, 1f, 1f, 0f);
        monolithActiveCampaign.color = new Color(1f, 1f, 1f, 0f);
        monolithActive100.color = new Color(1f, 1f, 1f, 0f);
    }

    public void UpdateVisuals(bool campaignCompleted, bool hundred)
    {
        monolithActiveCampaign.enabled = campaignCompleted;
        monolithInactiveCampaign.enabled = campaignCompleted;

        monolithActive100.enabled = hundred;
        monolithInactive100.enabled = hundred;
    }

    public void SetSelected(bool selected, float duration)
    {
        if (selected)
        {
            // A selected slot rises to local y 0 at full opacity. An unselected slot sinks to
            // -0.2, hides its active sprites, and dims the shadow to 0.5 and the text to 0.3.
            savefileMovable.DOLocalMoveY(0, duration);
            monolithActive.DOFade(1, duration);
            monolithActiveCampaign.DOFade(1, duration);
            monolithActive100.DOFade(1, duration);
            shadow.DOFade(1, duration);
            tmp.DOFade(1, duration);
        } else
        {
            savefileMovable.DOLocalMoveY(-0.2f, duration);
            monolithActive.DOFade(0, duration);
            monolithActiveCampaign.DOFade(0, duration);
            monolithActive100.DOFade(0, duration);
            shadow.DOFade(0.5f, duration);
            tmp.DOFade(0.3f, duration);
        }
    }
}
