/*
 * Keeps a TextMeshPro label in step with Localization: the text for textId is looked up at Start,
 * whenever the component is enabled, when SetTextId changes the key and on each OnLanguageChanged
 * while active. Each refresh upper-cases the text when forceCapitalise is set and asks a
 * UIClickable on the same object to update its collider.
 */
using UnityEngine;
using TMPro;

public class LocalisedText : MonoBehaviour {
    private TextMeshPro tmp;
    public string textId;
    public bool forceCapitalise = false;



    /// <summary>
    /// tmp is fetched here and again in Start and OnEnable, so it is set before any refresh runs.
    /// </summary>
    private void Awake () {
    	tmp = GetComponent<TextMeshPro>();    	
    }

    // Use this for initialization
    private void Start () {
    	tmp = GetComponent<TextMeshPro>();
        if(Localization.instance) {
            tmp.text = Localization.instance.get(textId);
            if (forceCapitalise) {
            	tmp.text = tmp.text.ToUpper();
            }
            if (tmp.TryGetComponent(out UIClickable clickable)) {
		    	clickable.UpdateCollider();
		    }
            // The handler is removed again in OnDisable and OnDestroy.
            Localization.OnLanguageChanged += OnLanguageChanged;
        }
    }

    private void OnEnable() {
    	tmp = GetComponent<TextMeshPro>();
    	if (Localization.instance != null) {
            tmp.text = Localization.instance.get(textId);
            if (forceCapitalise) {
            	tmp.text = tmp.text.ToUpper();
            }
            if (tmp.TryGetComponent(out UIClickable clickable)) {
		    	clickable.UpdateCollider();
		    }
            Localization.OnLanguageChanged += OnLanguageChanged;
        }
    }

    private void OnDisable() {
        Localization.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnDestroy() {
        Localization.OnLanguageChanged -= OnLanguageChanged;
    }
    
    private void OnLanguageChanged() {
    	// Skipped while inactive; OnEnable refreshes the text when the object comes back.
    	if (isActiveAndEnabled) {
    		tmp.text = Localization.instance.get(textId);
			if (forceCapitalise) {
            	tmp.text = tmp.text.ToUpper();
            }
			if (tmp.TryGetComponent(out UIClickable clickable)) {
		    	clickable.UpdateCollider();
		    }
		}
    }



    public void SetTextId(string textId) {
    	// The key is stored even with no Localization instance, so a later enable or language
    	// change uses it.
    	this.textId = textId;
    	if(Localization.instance) {
            tmp.text = Localization.instance.get(textId);
            if (forceCapitalise) {
            	tmp.text = tmp.text.ToUpper();
            }
            if (tmp.TryGetComponent(out UIClickable clickable)) {
		    	clickable.UpdateCollider();
		    }
        }
    }
}
