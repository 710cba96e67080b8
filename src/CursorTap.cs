/*
 * Resets scale to one on mobile and destroys its own object when OnAnimationEnd is called.
 */
using UnityEngine;
using DG.Tweening;

public class CursorTap : MonoBehaviour
{

    void Start()
    {
        if (PersistenceSystem.MOBILE)
        {
            transform.localScale = Vector2.one * 1;
        }
    }

    public void OnAnimationEnd()
    {
        Destroy(this.gameObject);
    }
}
