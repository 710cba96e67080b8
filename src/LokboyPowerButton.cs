/*
 * Acts as the power switch for an in-game screen, saving its on/off state in PersistenceSystem. A
 * mouse click, or the gamepad special button while the screen is visited in map mode, toggles the
 * screen. Turning it on moves the pip down and spawns the logo and battery. The startup sound
 * plays after 1 s. After 3 s the grid is revealed, inGameDecors spawn and the audio low-pass is
 * removed. Turning it off cancels those pending calls, restores the black screen, hides everything
 * and reapplies the low-pass. Visit and SpawnInstant restore the saved state without animation.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static GamepadCursorManager;

public class LokboyPowerButton : Decor
{
    public List<Decor> inGameDecors = new List<Decor>();
    /// <summary>
    /// Leave clears this flag and Visit sets it again; the gamepad path also needs world, which
    /// only Visit assigns.
    /// </summary>
    bool visited = true;
    bool on;
    public Transform pip;
    public SpriteRenderer blackScreen;
    public SpriteRenderer blackScreen2;
    public DecorationPixelLogo pixelLogo;
    public WorldGrid grid;
    public DecorDigital battery;
    public AudioSource asClick;
    public AudioSource asStartup;
    /// <summary>
    /// These hold the pending delayed calls so that switching off can cancel them before they fire.
    /// </summary>
    DG.Tweening.Tween tween1;
    DG.Tweening.Tween tween2;

    Vector2 pipStartPos;

    public SpriteRenderer gamepadButtonSprite;

    World world;

    void Awake()
    {
        // Captured before any tween moves the pip; TurnOnLokboyInstant reuses its x coordinate.
        pipStartPos = pip.transform.localPosition;
    }

    void Start()
    {
        // When the saved state is off, the low-pass is applied from the start to match the dark
        // screen.
        if (!PersistenceSystem.instance.GetGameData().lokboyOn)
        {
            MainAudio.instance.ActivateLowPassLokboy();
        }

        // The subscription is removed in OnDestroy, so a destroyed button is not called back.
        GamepadCursorManager.instance.onSpecialCallback += OnPressSpecial;
    }

    private void OnDestroy()
    {
        GamepadCursorManager.instance.onSpecialCallback -= OnPressSpecial;
    }

    void Update()
    {
        // The gamepad hint is visible only while a controller is the active input.
        gamepadButtonSprite.enabled = GamepadCursorManager.instance.usingController;
    }

    void OnPressSpecial()
    {
        if (!world)
        {
            return;
        }
        if (visited && world.IsMapMode())
        {
            OnMouseDown();
        }
    }

    /// <summary>
    /// Unity calls this on a click on the collider; OnPressSpecial also calls it directly for
    /// gamepad input.
    /// </summary>
    private void OnMouseDown()
    {
        asClick.Play();

        if (!on)
        {
            PersistenceSystem.instance.setLokboyOn(true);
            on = true;

            tween1 = DOVirtual.DelayedCall(1f, () =>
            {
                {
                    asStartup.Play();
                }
            });

            // The pip sits at y -0.4 when on and at y 0.06 when off.
            pip.DOLocalMoveY(-0.4f, 0.2f);
            blackScreen.enabled = false;
            // During the 3 s boot the grid stays hidden and blackScreen2 covers the screen; the
            // delayed call below swaps them.
            grid.gameObject.SetActive(false);
            blackScreen2.gameObject.SetActive(true);
            pixelLogo.Spawn();
            battery.Spawn();
            tween2 = DOVirtual.DelayedCall(3f, () =>
             {
                 grid.StartAnimationPixel();
                 grid.gameObject.SetActive(true);
                 blackScreen2.gameObject.SetActive(false);

                 foreach (Decor decor in inGameDecors)
                 {
                     decor.Spawn();
                 }

                 MainAudio.instance.DeactivateLowPassLokboy();
             });
        }
        else
        {
            // Without these kills, a boot still pending when the switch is turned off would later
            // reveal the grid and remove the low-pass.
            if (DG.Tweening.TweenExtensions.IsActive(tween2))
            {
                tween2.Kill();
            }

            if (DG.Tweening.TweenExtensions.IsActive(tween1))
            {
                tween1.Kill();
            }

            PersistenceSystem.instance.setLokboyOn(false);
            on = false;

            pip.DOLocalMoveY(0.06f, 0.2f);
            blackScreen.enabled = true;
            grid.gameObject.SetActive(false);
            blackScreen2.gameObject.SetActive(false);
            pixelLogo.Leave();
            battery.Leave();

            foreach (Decor decor in inGameDecors)
            {
                decor.Leave();
            }

            MainAudio.instance.ActivateLowPassLokboy();
        }
    }

    public override void SpawnInstant()
    {
        // Only the on state is restored here; when the saved state is off, nothing changes.
        if (PersistenceSystem.instance.GetGameData().lokboyOn)
        {
            TurnOnLokboyInstant();
        }
    }

    public override void Visit(World world = null)
    {
        if (PersistenceSystem.instance.GetGameData().lokboyOn)
        {
            TurnOnLokboyInstant();
        }
        else
        {
            TurnOffLokboyInstant();
        }

        this.world = world;
        visited = true;
    }

    public override void Leave(World world = null)
    {
        // world is cleared, so gamepad presses are ignored until the next Visit.
        base.Leave(world);
        this.world = null;
        visited = false;
    }

    void TurnOffLokboyInstant()
    {
        if (DG.Tweening.TweenExtensions.IsActive(tween2))
        {
            tween2.Kill();
        }

        if (DG.Tweening.TweenExtensions.IsActive(tween1))
        {
            tween1.Kill();
        }

        // Visit calls this only when the saved value is already false, so the same value is
        // written again.
        PersistenceSystem.instance.setLokboyOn(false);
        on = false;

        pip.localPosition = new Vector3(pip.localPosition.x, 0.06f, pip.localPosition.z);
        blackScreen.enabled = true;
        grid.gameObject.SetActive(false);
        blackScreen2.gameObject.SetActive(false);
        pixelLogo.Leave();
        battery.Leave();

        foreach (Decor decor in inGameDecors)
        {
            decor.Leave();
        }
    }

    void TurnOnLokboyInstant()
    {
        on = true;
        pip.transform.localPosition = new Vector2(pipStartPos.x, -0.4f);
        blackScreen.enabled = false;
        // The grid and blackScreen2 are toggled and then set back, ending with the grid active and
        // blackScreen2 hidden, the same as after the delayed boot.
        grid.gameObject.SetActive(false);
        blackScreen2.gameObject.SetActive(true);
        battery.SpawnInstant();
        grid.SpawnInstant();
        grid.gameObject.SetActive(true);
        blackScreen2.gameObject.SetActive(false);

        foreach (Decor decor in inGameDecors)
        {
            decor.SpawnInstant();
        }

        MainAudio.instance.DeactivateLowPassLokboy();
    }
}
