using UnityEngine;

/// <summary>
/// A light that slowly swells and dims. The light amount runs from 0 to 1 and back once every
/// period seconds, starting at 0.5; the glow sprite's alpha follows it.
/// </summary>
public class DecorLight : MonoBehaviour
{
    public SpriteRenderer glow;
    public float period = 6f;
    private float t;

    void Update()
    {
        t += Time.deltaTime;
        if (glow != null)
        {
            Color c = glow.color;
            glow.color = new Color(c.r, c.g, c.b, GetLightAmount());
        }
    }

    public float GetLightAmount()
    {
        return (Mathf.Sin(t / period * 2 * Mathf.PI) + 1) / 2;
    }
}
