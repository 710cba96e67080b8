/*
 * Draws one icon in the world strip: a grey or black sprite by completion state, enlarged when
 * selected. The icon's background fades with horizontal distance from the screen centre, and
 * clicks are accepted only while it stays fairly visible. SetCompleted only stores flags, so it
 * must come before Show, which applies them.
 */
using DG.Tweening;
using UnityEngine;

public class WorldIcon : MonoBehaviour
{
    bool selected;
    bool shown;

    public Transform wrap;

    public SpriteRenderer icon;
    public SpriteRenderer back;

    public Sprite blackSprite;
    public Sprite greySprite;

    bool completed;

    public WorldIconsDisplay wid;
    public int worldId;
    bool showFeather;
    public Transform feather;
    float alpha;
    public CircleCollider2D circleCollider;
    public void Awake()
    {
        
    }

    public void SetCompleted(bool completed, bool showFeather = false)
    {
        this.completed = completed;
        this.showFeather = showFeather;
    }

    public void Show()
    {
        shown = true;
        if (completed)
        {
            icon.sprite = blackSprite;
        }
        else
        {
            icon.sprite = greySprite;
        }

        if (showFeather)
            feather.localScale = Vector3.one * 5;
        else
            feather.localScale = Vector3.zero;

        // A selected icon grows to full scale and fades in with a collider radius of 2. An
        // unselected one shrinks to 0.3, fades out, hides the feather and gets a larger radius of
        // 4.
        if (selected)
        {
            wrap.DOScale(1f, 0.2f);
            icon.DOFade(1f, 0.2f);

            circleCollider.radius = 2;
        }
        else
        {
            wrap.DOScale(0.3f, 0.2f);
            icon.DOFade(0.0f, 0.2f);

            circleCollider.radius = 4;
            feather.localScale = Vector3.zero;
        }
    }

    public void Select(bool completed=false)
    {
        if (!selected)
        {
            selected = true;
            Show();
        }
    }

    public void Deselect(bool completed = false)
    {
        if (selected)
        {
            selected = false;
            // The refresh is skipped while the icon is hidden, so deselecting never makes it
            // reappear.
            if(shown)
                Show();
        }
    }

    public void Hide()
    {
        shown = false;
        wrap.DOScale(0f, 0.2f);
        icon.DOFade(0f, 0.2f);
        feather.localScale = Vector3.zero;
    }

    public void HideInstant()
    {
        shown = false;
        wrap.localScale = Vector3.zero;
        icon.color = new Color(1,1,1,0);
        feather.localScale = Vector3.zero;
    }

    public void SetImages(Sprite greySprite, Sprite blackSprite)
    {
        this.blackSprite = blackSprite;
        this.greySprite = greySprite;
    }

    public void SetInverted(bool inverted)
    {
        back.material.SetInt("_Invert", inverted ? 1 : 0);
    }

    public void SetSprite(Sprite s)
    {
        this.greySprite = s;
        icon.sprite = s;
    }

    public void SetupWorldIcon(WorldIconsDisplay wid, int id)
    {
        this.wid = wid;
        this.worldId = id;
    }

    public void OnClick()
    {
        if (MainVFX.instance.IsNotificationOpen()) return;

        // alpha comes from Update, so clicks on icons whose background has mostly faded are
        // ignored.
        if (alpha < 0.2f)
            return;

        wid.ClickWorldIcon(worldId);
    }

    private void Update()
    {
        var color = MainVFX.instance.getUIColor();
        // ext is a quarter of the screen's half-size x.
        float ext = Mathf.Abs(MobileManager.instance.GetScreenHSize().x / 4);

        

        // alpha is 1 at |x| = ext and 0 at 1.25 * ext, and it is not clamped: with ext 2, x = 2.25
        // gives 0.5, and points nearer the centre exceed 1.
        alpha = remap(Mathf.Abs(this.transform.position.x), ext, ext + ext / 4, 1, 0);
        color.a = alpha;
        back.color = color;
    }

    float remap(float value, float low1, float high1, float low2, float high2)
    {
        // Linear map of value from [low1, high1] onto [low2, high2]; it divides by zero if low1
        // equals high1.
        return low2 + (value - low1) * (high2 - low2) / (high1 - low1);
    }
}
