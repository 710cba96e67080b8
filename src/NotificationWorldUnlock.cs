/*
 * Shows a world-unlock cloud with the icon of the given world and dismisses it on click. The cloud
 * becomes visible one second after Spawn, becomes clickable 2.5 seconds after that, and
 * deactivates 1.5 seconds after popping. Unlike the expansion and world-complete clouds, Pop here
 * does not refresh the resource display.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NotificationWorldUnlock : MonoBehaviour
{
    public Animator cloudAnimator;

    public GameObject cloud;
    public TextMeshPro text;

    public SpriteRenderer worldIconSr;
    public Sprite[] worldIcons;

    public SpriteRenderer cloudSr;

    private bool open = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Spawn(int worldId = 0)
    {
        print("SPAWN");
        open = false;

        // worldId must be a valid index into worldIcons.
        worldIconSr.sprite = worldIcons[worldId];

        gameObject.SetActive(true);
        transform.localScale = Vector2.zero;
        text.alpha = 1;
        // Icon and text alpha are reset because an earlier Pop faded them to zero.
        worldIconSr.color = Color.white;
        DOVirtual.DelayedCall(1, () =>
        {
            transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            cloudAnimator.Play("Appear");
            MainAudio.instance.PlayZoom();
            DOVirtual.DelayedCall(2.5f, () =>
            {
                open = true;
            }, true);
            print("SPAWN2");
        }, true);
    }

    public void Pop()
    {
        if (open)
        {
            cloudAnimator.Play("Burst");
            text.DOFade(0, 0.2f);
            worldIconSr.DOFade(0, 0.2f);
            MainAudio.instance.PlayCloudPop();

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
        // open blocks repeat clicks, and also clicks that arrive before the cloud has finished
        // appearing.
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
