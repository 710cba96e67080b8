/*
 * Shows a world-complete cloud that awards a key, and dismisses it on click. Spawn reveals the
 * cloud one second after activation. At 1.5 seconds it shows the key with its animation and unlock
 * sound, and clicking becomes possible at 3.5 seconds. A mouse click outside controller mode, or
 * SimulateClick, notifies MainVFX and bursts the cloud. It then fades the text and key, refreshes
 * resources and deactivates the object 1.5 seconds later.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NotificationWorldComplete : MonoBehaviour
{
    public Animator cloudAnimator;

    public GameObject cloud;
    public TextMeshPro text;

    public SpriteRenderer key;
    public Animator keyAnimator;

    public SpriteRenderer cloudSr;

    private bool open = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Spawn(int worldId = 0)
    {
        open = false;

        gameObject.SetActive(true);
        // Zero scale hides the cloud during the first second, while the object is already active.
        transform.localScale = Vector2.zero;
        text.alpha = 1;
        DOVirtual.DelayedCall(1, () =>
        {
            transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            gameObject.SetActive(true);
            cloudAnimator.Play("Appear");
            MainAudio.instance.PlayZoom();
            cloud.transform.DOLocalMoveY(0, 0.2f);
            DOVirtual.DelayedCall(2.5f, () =>
            {
                open = true;
            }, true);
        }, true);
        DOVirtual.DelayedCall(1.5f, () =>
        {
            // Restores full opacity, since an earlier Pop left the key faded to zero.
            key.color = Color.white;
            keyAnimator.Play("Spawn");
            MainAudio.instance.PlayUnlock();
        }, true);
        print("SPAWN");
    }

    public void Pop()
    {
        if (open)
        {
            cloudAnimator.Play("Burst");
            text.DOFade(0, 0.2f);
            key.DOFade(0, 0.2f);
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
            open = false;
        }
    }

        public void UnlockAudio()
    {
        MainAudio.instance.PlayUnlock();
    }
}
