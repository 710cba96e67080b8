/*
 * Animates a decoration body with a breathing stretch and an optional squeeze when it is clicked.
 * Start randomizes the phase and speed so that copies do not pulse in step. Spawn scales the
 * object in from zero and plays a pop sound after the delay.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class DecorationLokite : Decor
{
    float t = 0;
    float randSpeed;
    public Transform lokiteBody;
    public bool squeezable = false;
    float squeeze = 0;
    public FancyAudioSource asSqueeze;
    public float squeezePower = 1;
    void Start()
    {
        randSpeed = UnityEngine.Random.Range(0.9f, 1.1f);
        t = UnityEngine.Random.Range(0, 100f);
        // Forces z to -1 at start.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1);
    }

    void Update()
    {
        t += Time.deltaTime * 3 * randSpeed;
        // A sine wave is mapped to 0..1 and eased. It widens and narrows the body by up to 10% on
        // opposite axes.
        float resT = easeInOutSine((Mathf.Sin(t) + 1) / 2);
        float sqX = 0;
        float sqY = 0;
        if (squeezable)
        {
            // A squeeze of 1 with power 1 scales x by -1/3 and y by +1/3 on top of the breathing.
            sqX = -(squeeze * squeezePower) / 3;
            sqY = (squeeze * squeezePower) / 3;
        }
        lokiteBody.localScale = new Vector3(1 - resT * 0.1f + sqX, 1 + resT * 0.1f + sqY, 1);
        // The squeeze decays by 20% each frame, 1 -> 0.8 -> 0.64, so the decay speed depends on
        // the frame rate.
        squeeze = Mathf.Lerp(squeeze, 0, 0.2f);
    }

    float easeInOutSine(float x)
    {
        return -(Mathf.Cos(Mathf.PI * x) - 1) / 2f;
    }

    float easeInOutCubic(float x)
    {
        return x < 0.5 ? 4 * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 3) / 2;
    }

    public override void Spawn(World world, float bonusDelay = 0)
    {
        transform.localScale = Vector2.zero;
        transform.DOScale(Vector2.one, 0.3f).SetDelay(delay + bonusDelay);

        DOVirtual.DelayedCall(delay + bonusDelay, 
        () => {
            MainAudio.instance.PlayLokitePop();
        });
    }

    private void OnMouseDown()
    {
        // Clicks are ignored while navigation is moving or a notification is open.
        if (MainNavigation.instance.moving || MainVFX.instance.IsNotificationOpen())
        {
            return;
        }
        if (squeezable)
        { 
            squeeze = 1;
            asSqueeze.Play(0);
        }
    }
}
