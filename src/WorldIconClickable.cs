/*
 * Forwards mouse presses on this object's collider to the linked WorldIcon's OnClick.
 */
using UnityEngine;

public class WorldIconClickable : MonoBehaviour
{
    public WorldIcon wi;
    private void OnMouseDown() {
        wi.OnClick();
    }
}
