/*
 * Shows a feedback button only in demo builds and only while the language is English; a click
 * opens a web form in the browser.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FeedbackButton : MonoBehaviour
{
    public SpriteRenderer sr1, sr2;
    bool enabled = true;

    void Start()
    {
        Localization.OnLanguageChanged += OnLanguageChanged;
        // Applies the current language at once rather than waiting for the next change event.
        OnLanguageChanged();

        if(!PersistenceSystem.DEMO)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    void OnDestroy()
    {
        Localization.OnLanguageChanged -= OnLanguageChanged;
    }

    public void OnClickFeedback()
    {
        if (!enabled)
            return;
        Application.OpenURL("https://feedback.example/form");
    }

    void OnLanguageChanged()
    {
        if(Localization.instance.getLanguage()!="en")
        {
            sr1.enabled = false;
            sr2.enabled = false;
            // Any language other than English hides both sprites and blocks clicks through both
            // this flag and the UIClickable.
            enabled = false;
            GetComponent<UIClickable>().usable = false;
        } else
        {
            sr1.enabled = true;
            sr2.enabled = true;
            enabled = true;
            GetComponent<UIClickable>().usable = true;
        }
    }
}
