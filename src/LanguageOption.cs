/*
 * One clickable language entry: it holds a language key, shows its uppercased display name, and
 * switches Localization to that key when clicked. Localization's language-changed event makes
 * every entry re-check itself, so only the current language is drawn opaque.
 */
using UnityEngine;
using TMPro;

public class LanguageOption : MonoBehaviour, GamepadHotspot
{
    public string langOption = "";
    public TextMeshPro tmp;
    public WavyText wavyText;

    // Start is called before the first frame update
    void Start()
    {
        OnLanguageChanged();
        Localization.OnLanguageChanged += OnLanguageChanged;
        // The collider is fitted to the text bounds of the first child, so the clickable area
        // follows the rendered name.
        GetComponent<BoxCollider2D>().size = transform.GetChild(0).GetComponent<TextMeshPro>().textBounds.size;
        GetComponent<BoxCollider2D>().offset = transform.GetChild(0).GetComponent<TextMeshPro>().textBounds.center;
    }

    private void OnDestroy()
    {
        Localization.OnLanguageChanged -= OnLanguageChanged;
    }

    public void Setup(string language, string languageName)
    {
        langOption = language;
        tmp.text = languageName.ToUpper();
    }

    private void OnMouseDown()
    {
        if (MainNavigation.instance.dialogOpen) return;
        // Reselecting the current language does nothing and plays no click.
        if (Localization.instance.getLanguage() != langOption)
        {
            Localization.instance.setLanguage(langOption);
            MainAudio.instance.PlayClick();
        }
    }

    private void OnLanguageChanged()
    {
        // The current language gets full alpha and the rest get 0.25; ForceUpdate runs in both
        // cases.
        if (Localization.instance.getLanguage() == langOption)
        {
            tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 1f);
            wavyText.ForceUpdate();
        }
        else
        {
            tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 0.25f);
            wavyText.ForceUpdate();
        }
    }

    private void OnMouseEnter()
    {
        if (MainNavigation.instance.dialogOpen) return;
        wavyText.ActivateWave();
    }

    private void OnMouseExit()
    {
        wavyText.DeactivateWave();
    }

    public void Select()
    {
        OnMouseEnter();
    }

    public void Click()
    {
        OnMouseDown();
    }

    public void Unselect()
    {
        OnMouseExit();
    }

    public bool IsSelectable()
    {
        return true;
    }

    public Vector2 GetPosition()
    {
        return transform.position;
    }
}
