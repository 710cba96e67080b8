/*
 * Shows a dimmed overlay with a five-second countdown that loads the Splash scene when it reaches
 * zero; Hide cancels the countdown. showing starts true so that the Hide call in Start actually
 * runs and clears the overlay.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class OverlayShowcase : MonoBehaviour
{
    public TextMeshPro tmp1;
    public TextMeshPro tmp2;
    public SpriteRenderer overlay;

    bool showing = true;
    private float t = 5;

    private void Start()
    {
        Hide();
    }

    private void LateUpdate()
    {
        if (showing)
        {
            t -= Time.deltaTime;
            // Ceil rounds up, so the display reads 5 during the first second and reads 0 on the
            // frame the scene loads.
            tmp2.text = Mathf.RoundToInt(Mathf.Ceil(t)).ToString();
            if (t <= 0)
            {
                SceneManager.LoadScene("Splash");
            }
        }
    }

    public void Show()
    {
        if (!showing)
        {
            // Resetting t restarts the countdown from five seconds each time the overlay is shown
            // again.
            t = 5;
            tmp2.text = Mathf.RoundToInt(Mathf.Ceil(t)).ToString();
            overlay.DOFade(0.75f, 0.5f);
            tmp1.gameObject.SetActive(true);
            tmp2.gameObject.SetActive(true);
            showing = true;
        }
    }

    public void Hide()
    {
        if (showing)
        {
            // A fade from Show still running would bring the overlay back, so it is stopped first.
            overlay.DOKill();
            overlay.color = new Color(1, 1, 1, 0);
            tmp1.gameObject.SetActive(false);
            tmp2.gameObject.SetActive(false);
            showing = false;
        }
    }
}
