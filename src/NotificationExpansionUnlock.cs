/*
 * Shows an expansion-unlock cloud with a world icon and an optional key, and dismisses it on
 * click. Spawn activates the object at zero scale and reveals it after one second with the Appear
 * animation. It sets open only after a further 2.5 seconds, so clicks before then are ignored. A
 * mouse click outside controller mode, or an external SimulateClick call, tells MainVFX the
 * notification closed, plays Burst, fades the contents and refreshes resources; the object
 * deactivates 1.5 seconds later.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NotificationExpansionUnlock : MonoBehaviour
{
    public Animator cloudAnimator;

    public GameObject cloud;
    public TextMeshPro text;

    public SpriteRenderer worldIconSr;
    public Sprite[] worldIcons;

    public SpriteRenderer cloudSr;

    public SpriteRenderer key;
    public Animator keyAnimator;

    private bool open = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Spawn(int worldId = 0)
    {
        open = false;

        // worldId indexes worldIcons directly, so it must lie within the array's bounds.
        worldIconSr.sprite = worldIcons[worldId];

        gameObject.SetActive(true);
        transform.localScale = Vector2.zero;
        text.alpha = 1;
        worldIconSr.color = Color.white;
        // The final true runs these delays on unscaled time, so Time.timeScale does not affect
        // them.
        DOVirtual.DelayedCall(1, () =>
        {
            transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            gameObject.SetActive(true);
            cloudAnimator.Play("Appear");
            MainAudio.instance.PlayZoom();
            DOVirtual.DelayedCall(2.5f, () =>
            {
                open = true;
            }, true);
        }, true);

        if (key != null)
        {
            DOVirtual.DelayedCall(1.25f, () =>
            {
                keyAnimator.Play("Spawn");
            }, true);
        }

        print("SPAWN");
    }

    public void Pop()
    {
        if (open)
        {
            cloudAnimator.Play("Burst");
            text.DOFade(0, 0.2f);
            worldIconSr.DOFade(0, 0.2f);
            if (key != null)
            {
                key.DOFade(0, 0.2f);
            }
            MainAudio.instance.PlayCloudPop();
            MainNavigation.instance.UpdateResources();

            DOVirtual.DelayedCall(1.5f, () =>
            {
                gameObject.SetActive(false);
            }, true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && open)
        {
            if (!GamepadCursorManager.instance.usingController)
            { 
                SimulateClick();
            }
        }
    }

    public void SimulateClick()
    {
        if (open)
        {
            print("POP");
            MainVFX.instance.SetNotificationClosed();
            Pop();
            // Cleared after Pop so that a second click during the burst does nothing.
            open = false;
        }
    }

    public void UnlockAudio()
    {
        MainAudio.instance.PlayUnlock();
    }
}
