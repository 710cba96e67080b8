/*
 * Pulses the object's scale between 0.144 and 0.216 along a sine wave.
 */
using UnityEngine;

public class MonumentsTooltipAnimation : MonoBehaviour
{
    private float t = 0;
    void Update()
    {
        t += Time.deltaTime;
        transform.localScale = ((Vector3.one + Vector3.one * Mathf.Sin(t * 4) * 0.2f)) * 0.18f;
    }
}
