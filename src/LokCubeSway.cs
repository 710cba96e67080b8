/*
 * Bobs the object up and down between local heights 0.1 and 0.3.
 */
using UnityEngine;

public class LokCubeSway : MonoBehaviour
{
    float t;

    void Update()
    {
        t += Time.deltaTime * 1.5f;
        transform.localPosition = new Vector3(0, Mathf.Sin(t) / 10f + 0.2f, 0);
    }
}
