using UnityEngine;
using DG.Tweening;

public class RainSplash : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Random.Range with ints excludes the upper bound, so this picks Splash1 to Splash3.
        GetComponent<Animator>().Play("Splash" + Random.Range(1, 4).ToString());
    }

    /// <summary>
    /// Destroys the splash; this is meant to be called when the animation finishes.
    /// </summary>
    public void Finish()
    {
        Destroy(gameObject);
    }
}
