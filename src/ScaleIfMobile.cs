using UnityEngine;

/// <summary>
/// On phones, sets this object's scale to the uniform factor, replacing the scale authored in the
/// scene.
/// </summary>
public class ScaleIfMobile : MonoBehaviour
{
    public float scaleIfMobile = 1;
    // Start is called before the first frame update
    void Start()
    {
        if (PersistenceSystem.MOBILE)
        {
            transform.localScale = Vector3.one * scaleIfMobile;
        }
    }
}
