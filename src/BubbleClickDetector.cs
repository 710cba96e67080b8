/*
 * Raises OnClick when its sprite is tapped; the box collider is enabled only on mobile and resized
 * every frame to the sprite renderer's size.
 */
using UnityEngine;
using UnityEngine.Events;

public class BubbleClickDetector : MonoBehaviour
{
    public UnityEvent OnClick;
    BoxCollider2D coll;

    SpriteRenderer sr;

    void Start() {
        coll = GetComponent<BoxCollider2D>();

        sr = GetComponent<SpriteRenderer>();
    }

    private void OnMouseDown() {
        OnClick.Invoke();
    }

    private void Update() {
        coll.enabled = PersistenceSystem.MOBILE;

        coll.size = sr.size;
    }
}
