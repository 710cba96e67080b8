using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Raises and brightens the selected slot, and lowers and dims the others.
/// </summary>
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
        // The active sprites start fully transparent, so a slot appears unselected until
        // SetSelected fades it in.
        monolithActive.color = new Color(1f, 1f, 1f, 0f);
        monolithActiveCampaign.color = new Color(1f, 1f, 1f, 0f);
        monolithActive100.color = new Color(1f, 1f, 1f, 0f);
    }

    public void UpdateVisuals(bool campaignCompleted, bool hundred)
    {
        // Each completion sprite appears in both the active and inactive sets, so it stays visible
        // whether or not the slot is selected.
        monolithActiveCampaign.enabled = campaignCompleted;
        monolithInactiveCampaign.enabled = campaignCompleted;

        monolithActive100.enabled = hundred;
        monolithInactive100.enabled = hundred;
    }

    /// <summary>
    /// The delay argument is passed as the tween duration.
    /// </summary>
    public void SetSelected(bool selected, float delay)
    {
        if (selected)
        {
            savefileMovable.DOLocalMoveY(0, delay);
            monolithActive.DOFade(1, delay);
            monolithActiveCampaign.DOFade(1, delay);
            monolithActive100.DOFade(1, delay);
            shadow.DOFade(1, delay);
            tmp.DOFade(1, delay);
        } else
        {
            savefileMovable.DOLocalMoveY(-0.2f, delay);
            monolithActive.DOFade(0, delay);
            monolithActiveCampaign.DOFade(0, delay);
            monolithActive100.DOFade(0, delay);
            // Unselected slots keep a half visible shadow and faint text instead of hiding them.
            shadow.DOFade(0.5f, delay);
            tmp.DOFade(0.3f, delay);
        }
    }
}
