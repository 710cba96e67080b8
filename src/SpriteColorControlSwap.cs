/*
 * Swaps the SpriteRenderer between the light and dark sprites whenever MainVFX's dark-mode flag
 * changes; dark records the sprite last set, so assignment happens only on transitions.
 */
using UnityEngine;

public class SpriteColorControlSwap : MonoBehaviour
{
    SpriteRenderer sr;

    public Sprite slight;
    public Sprite sdark;
    bool dark;

    // Use this for initialization
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (MainVFX.instance.IsDarkMode() && !dark)
        {
            dark = true;
            sr.sprite = sdark;

        }
        if (!MainVFX.instance.IsDarkMode() && dark)
        {
            dark = false;
            sr.sprite = slight;
        }
    }
}
