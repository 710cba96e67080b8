/*
 * Shows the stored display mode and resolution joined by a hyphen on this object's text, refreshed
 * on each graphics-changed event and unhooked on destroy.
 */
using UnityEngine;
using TMPro;

public class ResolutionDebug : MonoBehaviour
{
    private void Start()
    {
        OnGraphicsChanged();
        PersistenceSystem.OnGraphicsChanged += OnGraphicsChanged;
    }

    private void OnDestroy()
    {
        PersistenceSystem.OnGraphicsChanged -= OnGraphicsChanged;
    }

    private void OnGraphicsChanged()
    {
        GetComponent<TextMeshPro>().text = PersistenceSystem.instance.settingsData.graphicsDisplayMode + "-" + PersistenceSystem.instance.settingsData.graphicsResolution;
    }
}
