/*
 * Keeps the SpriteRenderer's RGB matched to the UI colour from MainVFX while preserving its alpha;
 * disabling the component freezes the tint.
 */
using UnityEngine;

public class SpriteColorControl : MonoBehaviour
{
    SpriteRenderer sr;

    Color lastColor = Color.red;
    void OnEnable()
    {
        // On the first enable sr is unset, since Start runs after OnEnable, so Update applies the
        // first tint.
        if (sr != null)
        {
            Color col = MainVFX.instance.getUIColor();
            float a = sr.color.a;
            sr.color = new Color(col.r, col.g, col.b, a);
            lastColor = col;

        }

    }
    // Use this for initialization
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        Color col = MainVFX.instance.getUIColor();
        if (col != lastColor)
        {
            float a = sr.color.a;
            sr.color = new Color(col.r, col.g, col.b, a);
            lastColor = col;
        }
    }

    public void IgnoreDarkMode()
    {

        this.enabled = false;
    }

    public void UnignoreDarkMode()
    {
        this.enabled = true;
    }


}
