/*
 * Runs a floating text effect that starts hidden. Play shows it, sets the text and picks a random
 * delay, opacity, scale, speed and offset. Particles farther from the parent's origin start later
 * and are smaller. Update waits out the delay, then drives colour, scale and height from the
 * curves as t grows, and hides the object once t reaches 1.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TextParticle : MonoBehaviour
{
    public TextMeshPro tmp;
    float t;
    public Gradient colorOverTime;
    public Gradient colorOverTimeIfDarkmode;

    public AnimationCurve yOverTime;
    public AnimationCurve scaleOverTime;

    float delay;
    bool playing;
    float randomOpacity;
    float randomAcceleration;
    float randomScale;
    Vector2 offset;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Play(string text)
    {
        gameObject.SetActive(true);
        tmp.text = text;
        // A local distance of 40 gives 1. At distance 20 this is 0.5, which adds about 0.017 s of
        // delay and halves the scale.
        float distToCenter = transform.localPosition.magnitude / 40f;
        delay = Random.Range(0f, 0.2f) + (distToCenter/30f);
        randomOpacity = Random.Range(0.05f, 0.1f);
        randomScale = Random.Range(0.4f, 0.8f) * (1-distToCenter);
        randomAcceleration = Random.Range(1.2f, 2f);
        offset = Random.insideUnitCircle * Random.Range(0f, 1.5f);

        playing = true;
        t = 0;
        
        if (MainVFX.instance.IsDarkMode())
        {
            tmp.color = colorOverTimeIfDarkmode.Evaluate(0);
        }
        else
        {
            tmp.color = colorOverTime.Evaluate(0);
        }
        tmp.transform.localScale = Vector2.one * scaleOverTime.Evaluate(0);
        tmp.transform.localPosition = (Vector2.up * yOverTime.Evaluate(0))*0.5f;
    }

    private void Update()
    {
        if (!playing)
        {
            return;
        }

        if (delay > 0)
        {
            delay -= Time.deltaTime;
            return;
        }

        // A speed of 1.2 to 2 means t goes from 0 to 1 in about 0.83 s down to 0.5 s.
        t += Time.deltaTime*randomAcceleration;

        if (MainVFX.instance.IsDarkMode())
        {
            tmp.color = colorOverTimeIfDarkmode.Evaluate(t);
        }
        else
        {
            tmp.color = colorOverTime.Evaluate(t);
        }
        // Alpha is cut to 5 to 10 percent of the gradient's value.
        tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, tmp.color.a * randomOpacity);
        tmp.transform.localScale = Vector2.one * scaleOverTime.Evaluate(t)*randomScale;
        tmp.transform.localPosition = (Vector2.up * yOverTime.Evaluate(t)) + offset;
        if (t >= 1)
        {
            playing = false;
            gameObject.SetActive(false);
        }
    }
}
