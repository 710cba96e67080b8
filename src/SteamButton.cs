using UnityEngine;

public class SteamButton : MonoBehaviour
{
    public string url = "https://store.steampowered.com/app/2207440/LOK_Digital/";

    private Vector3 defaultScale;
    // Start is called before the first frame update
    void Start()
    {
        defaultScale = transform.localScale;
    }

    /// <summary>
    /// Opens the address held in url with the platform's default handler.
    /// </summary>
    public void OnClick()
    {
        Application.OpenURL(url);
    }
}
