/*
 * A clickable text button that loads the Splash scene and waves its text while the mouse is over
 * it.
 */
using UnityEngine;
using TMPro;

public class ExitShowcaseButton : MonoBehaviour
{
    public TextMeshPro tmp;
    public WavyText wavyText;


    private void OnMouseDown()
    {
        print("click option");

		UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
    }

    private void OnMouseEnter()
    {
        wavyText.ActivateWave();
    }

    private void OnMouseExit()
    {
        wavyText.DeactivateWave();
    }
}
