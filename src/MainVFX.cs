/*
 * Drives the scene's shared visuals: the background colour, a full-screen cover fade, two
 * speed-line particle systems, post-processing on a Volume (brightness, chromatic aberration, a
 * colour lookup) and a warp material, plus the corner buttons and four notifications. The flags
 * isBlack, isQuestion and darkMode are the shared state that SetBlackBG, BrightenBack,
 * PlaySpeedLines and getUIColor all read to pick colours. setChromaticAberration, setRedFilter and
 * removeRedFilter only set targets, and Update eases the Volume toward them each frame. Start
 * reads persisted settings, and the screen-size subscription made in Awake is removed in
 * OnDestroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class MainVFX : Singleton<MainVFX>
{
    public SpriteRenderer background;

    public SpriteRenderer cover;

    public ParticleSystem speedLines;

    public ParticleSystem speedLinesWhite;

    public TextParticles textParticles;

    public SpriteRenderer questionBg;

    public UIClickable exitButton;

    public UIClickable backButton;

    public UIClickable leftButton;

    public NotificationWorldUnlock notificationNextWorld;

    public NotificationWorldComplete notificationWorldComplete;

    public NotificationExpansionUnlock notificationExpansionUnlock;

    public NotificationExpansionUnlock notificationFinalLevelUnlock;

    public GameObject popupThanks;

    /// <summary>
    /// Set by SetBlackBG; selects the near-black background, the white speed lines and a white UI
    /// colour.
    /// </summary>
    private bool isBlack = false;

    /// <summary>
    /// Set only through SetBlackBG's second argument; while true, PlaySpeedLines uses the white
    /// particle system.
    /// </summary>
    private bool isQuestion = false;

    /// <summary>
    /// Update adds each frame's delta time; nothing in this class resets it.
    /// </summary>
    public float shineTime = 0f;

    /// <summary>
    /// Current aberration intensity, which Update eases toward tchromAberr, the target that
    /// setChromaticAberration writes.
    /// </summary>
    private float chromAberr = 0f;

    private float tchromAberr = 0f;

    public Volume volume;

    private Tween waveTween;
    private Tween waveTimeTween;

    public Material warpMaterial;

    /// <summary>
    /// Target for the colour lookup, set to 1 or 0 by setRedFilter and removeRedFilter;
    /// tLutContribution is the value eased toward it and written to the Volume.
    /// </summary>
    private float lutContribution = 0f;

    private float tLutContribution = 0f;

    private bool darkMode = false;

    /// <summary>
    /// False from when any notification spawns until SetNotificationClosed runs; IsNotificationOpen
    /// returns its inverse.
    /// </summary>
    public bool notificationClosed = true;

    /// <summary>
    /// When true, getUIColor returns the light grey used in dark mode.
    /// </summary>
    public bool ending = false;

    /// <summary>
    /// Only SetBlackBG stores its background tween here; BrightenBack and SetBlackBG kill it before
    /// starting a new colour.
    /// </summary>
    private Tween bgTween;

    /// <summary>
    /// Shared by doCover and doUncover, so each one kills the other's fade before starting its own.
    /// </summary>
    private Tween coverTween;

    /// <summary>
    /// True while either particle system was started by PlaySpeedLines; a stop call only restores
    /// the background and cursor when it is set.
    /// </summary>
    private bool isPlayingSpeedLines = false;

    /// <summary>
    /// While set, a stop call without worldSpeedLines leaves the particles running.
    /// </summary>
    private bool isPlayingWorldSpeedLines = false;

    public override void Awake()
    {
        base.Awake();
        // Sets up DOTween with recycling off, safe mode on and only errors logged, before Start
        // creates any tweens.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        // MobileManager's event is static, so OnDestroy unsubscribes to stop it from calling into
        // a destroyed object.
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
    }

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    private void Start()
    {
        // Dark mode has to be read before SetBlackBG, because the colour SetBlackBG picks depends
        // on it.
        darkMode = PersistenceSystem.instance.settingsData.darkMode;
        SetBlackBG(isBlack);
        // The stored brightness is divided by 100, so a stored 80 reaches setBrightness as 0.8.
        setBrightness(PersistenceSystem.instance.settingsData.brightness / 100f);
        if (PersistenceSystem.SHOWCASE)
        {
            ShowNothing();
        }
        else
        {
            ShowExit();
        }

        // Kills the tween SetBlackBG just started and fades again, so the starting background
        // comes from here: 240 grey in light mode, 50 in dark mode.
        BrightenBack(doBright: false);
        warpMaterial.SetFloat("_active", 0f);
        QualitySettings.vSyncCount = 1;
        notificationNextWorld.gameObject.SetActive(false);
        notificationWorldComplete.gameObject.SetActive(false);
        notificationExpansionUnlock.gameObject.SetActive(false);
        notificationFinalLevelUnlock.gameObject.SetActive(false);
        // The cover starts opaque black and doUncover fades it out over one second to reveal the
        // scene.
        cover.color = Color.black;
        doUncover();
    }

    /// <summary>
    /// Starting plays the white lines on black, question or dark backgrounds and the normal lines
    /// otherwise. Stopping halts both systems unless world lines are running and this call is not
    /// for world lines. For example, after starting world lines, PlaySpeedLines(false) restores the
    /// background and cursor but leaves the particles playing until PlaySpeedLines(false, true)
    /// arrives.
    /// </summary>
    public void PlaySpeedLines(bool play, bool worldSpeedLines = false)
    {
        if (play)
        {
            if (!isPlayingWorldSpeedLines && worldSpeedLines)
            {
                isPlayingWorldSpeedLines = true;
            }

            if (isBlack || isQuestion || darkMode)
            {
                speedLinesWhite?.Play();
                isPlayingSpeedLines = true;
                if (darkMode && !worldSpeedLines)
                {
                    BrightenBack(doBright: true);
                }
            }
            else
            {
                speedLines?.Play();
                // Stops any colour tween still running on the background before BrightenBack
                // starts the bright one.
                background.DOKill();
                if (!worldSpeedLines)
                {
                    BrightenBack(doBright: true);
                }

                isPlayingSpeedLines = true;
            }

            if (!worldSpeedLines)
            {
                // The cursor turns black against the brightened background; world lines do not
                // change the background, so they leave the cursor alone.
                CursorManager.instance.SetBlack();
            }
        }
        else
        {
            if (!worldSpeedLines && isPlayingSpeedLines)
            {
                BrightenBack(doBright: false);
                CursorManager.instance.SetWhite();
            }

            if ((isPlayingWorldSpeedLines && worldSpeedLines) || !isPlayingWorldSpeedLines)
            {
                isPlayingWorldSpeedLines = false;
                speedLinesWhite?.Stop();
                speedLines?.Stop();
                isPlayingSpeedLines = false;
            }
        }
    }

    public void SetCursorAba(bool isAba)
    {
        CursorManager.instance.SetAba(isAba);
    }

    /// <summary>
    /// Fades the background over 0.2 seconds after delay. In dark mode bright is 60 grey, black is
    /// 20 and the rest 50; in light mode bright is 252, black is 20 and the rest 240.
    /// </summary>
    public void BrightenBack(bool doBright, float delay = 0f)
    {
        if (bgTween.IsActive())
        {
            bgTween.Kill();
        }

        if (darkMode)
        {
            if (doBright)
            {
                background.DOColor(new Color32(60, 60, 60, byte.MaxValue), 0.2f).SetDelay(delay);
            }
            else if (isBlack)
            {
                background.DOColor(new Color32(20, 20, 20, byte.MaxValue), 0.2f).SetDelay(delay);
            }
            else
            {
                background.DOColor(new Color32(50, 50, 50, byte.MaxValue), 0.2f).SetDelay(delay);
            }
        }
        else if (doBright)
        {
            background.DOColor(new Color32(252, 252, 252, byte.MaxValue), 0.2f).SetDelay(delay);
        }
        else if (isBlack)
        {
            background.DOColor(new Color32(20, 20, 20, byte.MaxValue), 0.2f).SetDelay(delay);
        }
        else
        {
            background.DOColor(new Color32(240, 240, 240, byte.MaxValue), 0.2f).SetDelay(delay);
        }
    }

    public Color getMonumentsColor()
    {
        // Dark mode returns a fixed 130 grey; otherwise it returns the background's current
        // colour, which may be partway through a tween.
        if (IsDarkMode())
        {
            return new Color32(130, 130, 130, byte.MaxValue);
        }

        return background.color;
    }

    public Color getMonumentsTopColor()
    {
        return background.color;
    }

    /// <summary>
    /// Fades the cover to opaque with an InSine ease over duration seconds.
    /// </summary>
    public void doCover(float duration = 1f)
    {
        if (coverTween.IsActive())
        {
            coverTween.Kill();
        }

        coverTween = cover.DOFade(1f, duration).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Fades the cover to transparent; Start calls this once to reveal the first frame.
    /// </summary>
    public void doUncover(float duration = 1f)
    {
        if (coverTween.IsActive())
        {
            coverTween.Kill();
        }

        coverTween = cover.DOFade(0f, duration).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Records the flags and then tweens the background over 0.3 seconds to 20, 50 or 240 grey,
    /// checked in that order: black first, then dark mode. The exit and back buttons turn white on
    /// the two dark backgrounds. A question view targets 0.5 chromatic aberration unless the
    /// dark-mode or light branch resets it to 0.
    /// </summary>
    public void SetBlackBG(bool black, bool question = false)
    {
        isBlack = black;
        isQuestion = question;
        if (bgTween.IsActive())
        {
            bgTween.Kill();
        }

        if (question)
        {
            setChromaticAberration(0.5f);
        }
        else
        {
            setChromaticAberration(0f);
        }

        if (black)
        {
            bgTween = background.DOColor(new Color32(20, 20, 20, byte.MaxValue), 0.3f);
            questionBg.DOFade(0f, 0.3f);
            exitButton.SetWhite();
            backButton.SetWhite();
        }
        else if (darkMode)
        {
            bgTween = background.DOColor(new Color32(50, 50, 50, byte.MaxValue), 0.3f);
            questionBg.DOFade(0f, 0.3f);
            exitButton.SetWhite();
            backButton.SetWhite();
            setChromaticAberration(0f);
        }
        else
        {
            bgTween = background.DOColor(new Color32(240, 240, 240, byte.MaxValue), 0.3f);
            questionBg.DOFade(0f, 0.3f);
            exitButton.SetBlack();
            backButton.SetBlack();
            setChromaticAberration(0f);
        }
    }

    /// <summary>
    /// Each Show method leaves only one corner button visible and hides the other two at once.
    /// </summary>
    public void ShowBack()
    {
        exitButton.HideInstant();
        leftButton.HideInstant();
        backButton.Show();
    }

    public void ShowNothing()
    {
        exitButton.HideInstant();
        leftButton.HideInstant();
        backButton.HideInstant();
    }

    public void ShowExit()
    {
        // Mobile builds never show the exit button.
        if (!PersistenceSystem.MOBILE)
        {
            exitButton.Show();
        }
        else
        {
            exitButton.HideInstant();
        }

        leftButton.HideInstant();
        backButton.HideInstant();
    }

    public void ShowLeft()
    {
        exitButton.HideInstant();
        leftButton.Show();
        backButton.HideInstant();
    }

    /// <summary>
    /// Only toggles the sprite renderers, so the buttons keep their own shown or hidden state.
    /// </summary>
    public void SetUIVisible(bool UIvisible)
    {
        exitButton.GetComponent<SpriteRenderer>().enabled = UIvisible;
        leftButton.GetComponent<SpriteRenderer>().enabled = UIvisible;
        backButton.GetComponent<SpriteRenderer>().enabled = UIvisible;
    }

    public void PlayNotificationNextWorldUnlocked(int worldId = 0)
    {
        // In demo builds world ids above 2 spawn nothing, and notificationClosed keeps its
        // previous value.
        if (PersistenceSystem.DEMO && worldId > 2)
        {
            return;
        }

        notificationClosed = false;
        notificationNextWorld.Spawn(worldId);
    }

    public void PlayNotificationNextWorldComplete(int worldId = 0)
    {
        notificationClosed = false;
        notificationWorldComplete.Spawn(worldId);
    }

    public void PlayNotificationExpansionUnlock(int worldId = 0)
    {
        notificationClosed = false;
        notificationExpansionUnlock.Spawn(worldId);
    }

    public void PlayNotificationFinalLevelUnlock(int worldId = 0)
    {
        notificationClosed = false;
        notificationFinalLevelUnlock.Spawn(worldId);
    }

    public void SetNotificationClosed()
    {
        notificationClosed = true;
    }

    /// <summary>
    /// Simulates a click on all four notifications, whichever one is open.
    /// </summary>
    public void CloseNotification()
    {
        notificationNextWorld.SimulateClick();
        notificationWorldComplete.SimulateClick();
        notificationExpansionUnlock.SimulateClick();
        notificationFinalLevelUnlock.SimulateClick();
    }

    private void Update()
    {
        // Moves 10% of the remaining gap each frame; toward 0.5 from 0 that gives 0.05, then
        // 0.095. Inside 0.01 of the target it snaps, so later frames skip the profile write.
        chromAberr = Mathf.Lerp(chromAberr, tchromAberr, 0.1f);
        if (chromAberr != tchromAberr)
        {
            if (volume.profile.TryGet<ChromaticAberration>(out var chromaticAberration))
            {
                chromaticAberration.active = true;
                chromaticAberration.intensity.value = chromAberr;
            }

            if (Mathf.Abs(chromAberr - tchromAberr) < 0.01f)
            {
                chromAberr = tchromAberr;
            }
        }

        // Eases at 5% per frame, so the red filter fades in and out more slowly than the
        // aberration does.
        tLutContribution = Mathf.Lerp(tLutContribution, lutContribution, 0.05f);
        if (lutContribution != tLutContribution)
        {
            if (volume.profile.TryGet<ColorLookup>(out var colorLookup))
            {
                colorLookup.contribution.value = tLutContribution;
                // A URP volume parameter only takes effect when its overrideState is true.
                colorLookup.contribution.overrideState = true;
                colorLookup.active = true;
            }

            if (Mathf.Abs(lutContribution - tLutContribution) < 0.01f)
            {
                lutContribution = tLutContribution;
            }
        }

        // The aspect ratio is sent every frame so the question background's shader follows window
        // resizes.
        questionBg.material.SetFloat("_AR", Camera.main.aspect);
        shineTime += Time.deltaTime;
    }

    public void PlayTextParticles(string word)
    {
        textParticles.Play(word);
    }

    public void setBrightness(float amount)
    {
        print("BRIGHTNESS: " + amount.ToString());
        // Out-of-range input is clamped, so 1.2 acts as 1 and exposure stays at 0.
        amount = Mathf.Clamp(amount, 0f, 1f);
        if (volume.profile.TryGet<ColorAdjustments>(out var colorAdjustments))
        {
            // Maps brightness 0..1 to post exposure -1.5..0. For example 0.5 gives level 0.75 and
            // exposure -0.75; 1 leaves exposure at 0.
            float level = 0.5f + amount * 0.5f;
            colorAdjustments.postExposure.value = -(1f - level) * 3f;
            colorAdjustments.postExposure.overrideState = true;
            colorAdjustments.active = true;
        }
    }

    public void setChromaticAberration(float amount)
    {
        tchromAberr = amount;
    }

    public void setRedFilter()
    {
        lutContribution = 1f;
    }

    public void removeRedFilter()
    {
        lutContribution = 0f;
    }

    /// <summary>
    /// Kills any running wave, resets the shader and runs _time from 0 to 1 over time seconds.
    /// _active jumps to 1, then fades from intensity to 0 over the last half second. With time 3
    /// and intensity 1, it holds at 1 until 2.5 seconds and reaches 0 at 3.
    /// </summary>
    public void PlayWave(float time = 3f, float intensity = 1f, float offsetX = 0f, float offsetY = 0f)
    {
        if (waveTween != null)
        {
            waveTween.Kill();
        }
        if (waveTimeTween != null)
        {
            waveTimeTween.Kill();
        }

        warpMaterial.SetFloat("_active", 1f);
        warpMaterial.SetFloat("_time", 0f);
        warpMaterial.SetFloat("_offsetX", offsetX);
        warpMaterial.SetFloat("_offsetY", offsetY);
        warpMaterial.SetFloat("_intensity", intensity);
        warpMaterial.SetFloat("_AR", Camera.main.aspect);
        waveTimeTween = DOVirtual.Float(0f, 1f, time, delegate(float value)
        {
            warpMaterial.SetFloat("_time", value);
        }).OnComplete(delegate
        {
        });
        // The time tween is kept apart from the fade-out tween so a later wave kills both.
        waveTween = DOVirtual.Float(intensity, 0f, 0.5f, delegate(float value)
        {
            warpMaterial.SetFloat("_active", value);
        }).SetDelay(time - 0.5f).OnComplete(delegate
        {
            warpMaterial.SetFloat("_active", 0f);
        });
    }

    /// <summary>
    /// A single tween runs _time from 1 back to 0 and raises _active at the same time. With time 3,
    /// _active reaches 1 at 0.3 seconds, and the completion handler switches the warp off.
    /// </summary>
    public void PlayWaveInverted(float time = 3f, float intensity = 1f, float offsetX = 0f, float offsetY = 0f)
    {
        if (waveTween != null)
        {
            waveTween.Kill();
        }
        if (waveTimeTween != null)
        {
            waveTimeTween.Kill();
        }

        warpMaterial.SetFloat("_active", 0f);
        warpMaterial.SetFloat("_offsetX", offsetX);
        warpMaterial.SetFloat("_offsetY", offsetY);
        warpMaterial.SetFloat("_intensity", intensity);
        waveTween = DOVirtual.Float(0f, 1f, time, delegate(float value)
        {
            warpMaterial.SetFloat("_time", 1f - value);
            // "_active" fades in over the first tenth of the wave.
            warpMaterial.SetFloat("_active", Mathf.Min(1f, value * 10f));
        }).OnComplete(delegate
        {
            warpMaterial.SetFloat("_active", 0f);
        });
    }

    public bool IsNotificationOpen()
    {
        return !notificationClosed;
    }

    /// <summary>
    /// Calling SetBlackBG with black false clears isBlack and isQuestion and recolours the
    /// background for the new mode.
    /// </summary>
    public void ToggleDarkMode()
    {
        darkMode = !darkMode;
        SetBlackBG(black: false);
    }

    public Color getUIColor()
    {
        // Black takes priority over dark mode and ending; otherwise the UI is near-black on light
        // backgrounds.
        if (isBlack)
        {
            return Color.white;
        }
        if (darkMode || ending)
        {
            return new Color(0.9f, 0.9f, 0.9f, 1f);
        }
        return new Color(0.1f, 0.1f, 0.1f, 1f);
    }

    public bool IsDarkMode()
    {
        return darkMode;
    }

    public bool IsDarkModeOrBlack()
    {
        return darkMode || isBlack;
    }

    public void SpecialBackgroundIntro()
    {
        // Dark mode tweens to 103 grey and light mode to 252 over 0.3 seconds; this tween is not
        // stored in bgTween.
        if (IsDarkMode())
        {
            background.DOColor(new Color32(103, 103, 103, byte.MaxValue), 0.3f);
        }
        else
        {
            background.DOColor(new Color32(252, 252, 252, byte.MaxValue), 0.3f);
        }
    }

    public void UnsetSpecialBackgroundIntro()
    {
        // Dark mode returns straight to 50 grey; light mode goes through BrightenBack, which gives
        // 20 if isBlack is set and 240 otherwise.
        if (IsDarkMode())
        {
            background.DOColor(new Color32(50, 50, 50, byte.MaxValue), 0.3f);
        }
        else
        {
            BrightenBack(doBright: false);
        }
    }

    public void HideBackButton()
    {
        backButton.Hide();
    }

    public void CheckIfOlkoExpansionUnlocked()
    {
        int keyCount = PersistenceSystem.instance.GetGameData().getKeyCount();
        int birdCount = PersistenceSystem.instance.GetGameData().getBirdCount();
        // This check runs first, so 13 keys with 14 birds always shows the final-level
        // notification instead of an expansion one.
        if (keyCount == 13 && birdCount == 14)
        {
            PlayNotificationFinalLevelUnlock();
            return;
        }

        int worldId = -1;
        // Bird counts 3, 6 and 10 map to expansion ids 0, 1 and 2; any other count shows nothing.
        if (birdCount == 3)
        {
            worldId = 0;
        }

        if (birdCount == 6)
        {
            worldId = 1;
        }

        if (birdCount == 10)
        {
            worldId = 2;
        }

        if (worldId != -1)
        {
            PlayNotificationExpansionUnlock(worldId);
        }
    }

    public void CheckIfKeyExpansionUnlocked()
    {
        int keyCount = PersistenceSystem.instance.GetGameData().getKeyCount();
        int birdCount = PersistenceSystem.instance.GetGameData().getBirdCount();
        if (keyCount == 13 && birdCount == 14)
        {
            PlayNotificationFinalLevelUnlock();
            return;
        }

        int worldId = -1;
        // Key counts 8 and 11 map to expansion ids 3 and 4; any other count falls through to the
        // world-complete notification with id 0.
        if (keyCount == 8)
        {
            worldId = 3;
        }

        if (keyCount == 11)
        {
            worldId = 4;
        }

        if (worldId != -1)
        {
            PlayNotificationExpansionUnlock(worldId);
        }
        else
        {
            PlayNotificationNextWorldComplete();
        }
    }

    private void OnScreenSizeChanged()
    {
        if (speedLines != null)
        {
            ParticleSystem.ShapeModule shape = speedLines.shape;
            ParticleSystem.ShapeModule shapeWhite = speedLinesWhite.shape;
            Vector2 horizontalOffset = MobileManager.instance.GetHorizontalOffset();
            Vector2 verticalOffset = MobileManager.instance.GetVerticalOffset();
            // Both emitters are sized to 80% of MobileManager's offsets, x from the horizontal
            // offset and y from the vertical one.
            shape.scale = new Vector2(horizontalOffset.x * 0.8f, verticalOffset.y * 0.8f);
            shapeWhite.scale = new Vector2(horizontalOffset.x * 0.8f, verticalOffset.y * 0.8f);
        }
    }

    public void ShowThanksPopup()
    {
        popupThanks.SetActive(true);
        // Sets MainNavigation's dialogOpen while the popup is showing; OnCloseThanksPopup clears
        // it.
        MainNavigation.instance.dialogOpen = true;
    }

    public void OnCloseThanksPopup()
    {
        popupThanks.SetActive(false);
        MainNavigation.instance.dialogOpen = false;
    }
}
