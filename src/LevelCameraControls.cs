/*
 * Scrolls the level body up or down at 10 units per second scaled by frame time, keeping its local
 * y between minY and maxY.
 */
using UnityEngine;

public class LevelCameraControls : MonoBehaviour
{
    public Transform levelBody;
    public float minY;
    public float maxY;

    public void OnClickUp()
    {
        // At 60 fps each call moves about 10 × 1/60 ≈ 0.17 units, then y is clamped.
        levelBody.transform.localPosition += Vector3.down * Time.deltaTime * 10f;
        levelBody.transform.localPosition = new Vector2(levelBody.transform.localPosition.x, Mathf.Clamp(levelBody.transform.localPosition.y, minY, maxY));
    }

    public void OnClickDown()
    {
        levelBody.transform.position += Vector3.up * Time.deltaTime * 10f;
        levelBody.transform.localPosition = new Vector2(levelBody.transform.localPosition.x, Mathf.Clamp(levelBody.transform.localPosition.y, minY, maxY));
    }

}
