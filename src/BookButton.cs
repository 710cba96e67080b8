/*
 * Opens an external web page in the system browser when OnClick is invoked.
 */
using UnityEngine;

public class BookButton : MonoBehaviour
{
    Vector3 defaultScale;
    void Start() {
        defaultScale = transform.localScale;
    }

    public void OnClick() {
        Application.OpenURL("https://www.author-site.example/lok");

    }
}
