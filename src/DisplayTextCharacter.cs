using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// One glyph of the spelled-word readout. The letter is drawn by the TileTextImage, or by the
/// text when there is none. The display places the glyph's own transform, so wiggles and bobbing
/// move only the body child. Letters are light in dark mode unless the glyph ignores dark mode
/// (the readout then has its own back square).
/// </summary>
public class DisplayTextCharacter : MonoBehaviour
{
    public TileTextImage tti;
    public TextMeshPro tmp;
    public Transform body;
    public SpriteRenderer highlight;

    private CurrentWordDisplay display;
    private int index;
    private string letter = "";
    private bool ignoreDarkMode = false;
    private bool lightLetter = false;
    private bool highlighted = false;
    private Tween wiggleTween;

    /// <summary>
    /// index is the glyph's place in the readout; it sets the phase of the bobbing.
    /// </summary>
    public void Setup(CurrentWordDisplay display, int index)
    {
        this.display = display;
        this.index = index;
        Highlight(false);
    }

    public void IgnoreDarkMode()
    {
        ignoreDarkMode = true;
        UpdateColor(false);
    }

    public void SetText(string text)
    {
        bool changed = text != letter;
        letter = text;

        if (tti != null)
        {
            tti.SetLetter(text);
        }
        else if (tmp != null)
        {
            tmp.text = text;
        }

        // A newly shown letter takes the colour afresh, since hidden sprites are not tinted.
        UpdateColor(changed && text != "");
    }

    /// <summary>
    /// Pops the body up a fifth and lets it settle back over 0.2s.
    /// </summary>
    public void Wiggle()
    {
        if (body == null)
        {
            return;
        }
        if (wiggleTween.IsActive())
        {
            wiggleTween.Kill();
        }
        body.localScale = Vector3.one * 1.2f;
        wiggleTween = body.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Marks the glyph whose wildcard letter is being chosen: its marker shows and it bobs.
    /// </summary>
    public void Highlight(bool hl)
    {
        highlighted = hl;
        if (highlight != null)
        {
            highlight.enabled = hl;
        }
        if (!hl && body != null)
        {
            body.localPosition = new Vector3(body.localPosition.x, 0, body.localPosition.z);
        }
    }

    void Update()
    {
        if (!highlighted || body == null || display == null)
        {
            return;
        }
        // Bobs 0.05 up and down three times every two seconds of the display's clock.
        float y = Mathf.Sin(display.GetT() * 3 * Mathf.PI + index * 0.5f) * 0.05f;
        body.localPosition = new Vector3(body.localPosition.x, y, body.localPosition.z);
    }

    /// <summary>
    /// Recolours when forced or when dark mode has changed since the last colouring.
    /// </summary>
    void UpdateColor(bool force)
    {
        bool light = !ignoreDarkMode && MainVFX.instance.IsDarkModeOrBlack();
        if (!force && light == lightLetter)
        {
            return;
        }
        lightLetter = light;

        if (tti != null)
        {
            if (light)
            {
                tti.TurnWhiteInstant();
            }
            else
            {
                tti.TurnBlackInstant();
            }
        }
        if (tmp != null)
        {
            float a = tmp.color.a;
            tmp.color = light ? new Color(0.9f, 0.9f, 0.9f, a) : new Color(0.1f, 0.1f, 0.1f, a);
        }
    }
}
