/*
 * Each frame, copies the RGB of MainVFX's UI colour onto this text and keeps the text's own alpha,
 * so alpha fades still work.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

public class TextColorControl : MonoBehaviour
{
    private TextMeshPro tmp;

    void Start()
    {
        tmp = GetComponent<TextMeshPro>();
    }

    void Update()
    {
        float a = tmp.color.a;
        Color mod = MainVFX.instance.getUIColor();
        tmp.color = new Color(mod.r, mod.g, mod.b, a);
    }
}
