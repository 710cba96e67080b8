/*
 * Main menu screen. Each button raises its UnityEvent, closes the menu's gamepad hotspot group and
 * updates two flags, isInMain and isInMainCore, that other code reads to tell whether the player
 * is on the front screen. Start lays out buttons from saved progress and the showcase, mobile and
 * demo flags, and follows screen-size changes to place the mobile buy button. In showcase builds,
 * Update counts idle time on the front screen, and Play starts an attract sequence. Its prepared,
 * delayed and loop-point callbacks chain the two video players before music and logo return.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using System;
using UnityEngine.Video;
using UnityEngine.Networking;
using VoxelBusters.EssentialKit;

public class MainMenu : MonoBehaviour
{
    public UnityEvent onClickPlay; //Called when pressing play button
    public UnityEvent onClickDaily; //Called when pressing daily button.
    public UnityEvent onClickSettings; //Called when the pressing the settings button.
    public UnityEvent onClickBook; //Called when pressing the book button.
    public UnityEvent onClickCredits; //Called when pressing the credits button
    public UnityEvent onClickSavefiles; //Called when opening the savefiles menu.
    public UnityEvent onClickEditor; //Called when pressing the "Make your own!" button
    public GameObject playButton; //Play button game object
    public GameObject continueButton; //Continue button game object
    public GameObject dailyButton; //Daily button game object
    public GameObject editorButton; //Editor button game object
    public GameObject mainMenuOptions; //Game object with the rest of the buttons
    public SpriteRenderer logo, pill, shadow;

    /// <summary>
    /// Counts up only in showcase mode while on the front screen with no video playing. It is reset
    /// to 0, or to -5 after a video.
    /// </summary>
    public float mainMenuTime = 0f; //Registers how long the player has been in the main menu.
    public VideoPlayer videoPlayer1, videoPlayer2; //When entering showcase mode, this plays the video
    public Transform videoTransform;
    public AudioSource asSFX;
    /// <summary>
    /// Set by Play and cleared when the attract sequence ends. While true, it stops the idle timer
    /// and blocks a second start.
    /// </summary>
    private bool playing = false;

    private Tween currTween, otherCurrTween;

    public RenderTexture rt;

    public bool HIDE_DAILIES = false;

    public GamepadHotspotGroup hotspotGroup;

    public GameObject buyButton;

    public GameObject demoStuff;

    public Boolean isItchBuild;

    void Start()
    {

        //Update the layout of the main menu accordingly.
        UpdateMainMenu();

        UpdateMainMenuDate();

        // Video callbacks are attached once here, and both players stay hidden until Play runs.
        if (PersistenceSystem.SHOWCASE && videoPlayer1 != null)
        {
            videoPlayer1.prepareCompleted += Reproduce;
            videoPlayer2.prepareCompleted += Video2Prepared;
            videoPlayer1.loopPointReached += OnLoopPointReached;
            videoPlayer1.gameObject.SetActive(false);
            videoPlayer2.gameObject.SetActive(false);
            MainVFX.instance.ShowNothing();
        }

        if(PersistenceSystem.MOBILE)
        {
            editorButton.gameObject.SetActive(false);
            MainVFX.instance.ShowNothing();
        }

        demoStuff.gameObject.SetActive(false);
        if (PersistenceSystem.DEMO && !PersistenceSystem.MOBILE)
        {
            editorButton.gameObject.SetActive(false);
            demoStuff.gameObject.SetActive(true);
        }

        // The static event is unsubscribed in OnDestroy, so it no longer reaches this menu after
        // the menu is destroyed.
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;

        // Called once directly so the initial layout matches the current screen.
        OnScreenSizeChanged();
    }

    void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    public void UpdateMainMenu()
    {
        bool hasStarted = PersistenceSystem.instance.GetGameData().startedGame;
        playButton.SetActive(!hasStarted); //Activate the play button when the game has not started
        continueButton.SetActive(hasStarted); //Activate the continue button when the game has started
        // The daily button is hidden here and then set again by UpdateMainMenuDate below.
        dailyButton.SetActive(false);

        // Showcase forces a fresh-player layout and resets the idle timer, so the attract video
        // waits a full 5 seconds.
        if (PersistenceSystem.SHOWCASE) //Showcase mode overrides these settings
        {
            playButton.SetActive(true);
            continueButton.SetActive(false);
            dailyButton.SetActive(false);
            if (mainMenuOptions)
            {
                mainMenuOptions.SetActive(false);
            }
            isInMainCore = true;
            mainMenuTime = 0f;
            playing = false;
        }

        UpdateMainMenuDate();

        GamepadCursorManager.instance.SetHotspotGroup(hotspotGroup);
    }

    public void UpdateMainMenuDate()
    {
        // Visible unless the flag hides dailies or the build is a showcase.
        dailyButton.SetActive(!HIDE_DAILIES && !PersistenceSystem.SHOWCASE);
    }

    public void OnClickPlayButton()
    {
        onClickPlay.Invoke();
        // Play leaves isInMain true but isInMainCore false. A later BackToMain therefore restores
        // the front-screen flag without reporting a change.
        isInMain = true;
        mainMenuTime = 0f;
        isInMainCore = false;

        // Stops any running attract sequence. Each delayed step stores itself in currTween, so
        // killing it cancels whichever step is pending.
        if (PersistenceSystem.SHOWCASE && videoPlayer1 != null)
        {
            videoPlayer1.Stop();
            videoPlayer2.Stop();
            videoPlayer1.gameObject.SetActive(false);
            videoPlayer2.gameObject.SetActive(false);
            currTween.Kill();
            if (otherCurrTween != null)
            {
                otherCurrTween.Kill();
            }
            asSFX.Stop();
        }

        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickDailyButton()
    {
        onClickDaily.Invoke();
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickEditorButton()
    {
        onClickEditor.Invoke();
        isInMain = false;
        isInMainCore = false;
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickSettingsButton()
    {
        onClickSettings.Invoke();
        isInMain = false;
        isInMainCore = false;
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickBookButton()
    {
        onClickBook.Invoke();
        isInMain = false;
        isInMainCore = false;
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickCreditsButton()
    {
        onClickCredits.Invoke();
        isInMain = false;
        isInMainCore = false;
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public void OnClickSavefilesButton()
    {
        onClickSavefiles.Invoke();
        isInMain = false;
        isInMainCore = false;
        GamepadCursorManager.instance.CloseHSGroup(hotspotGroup);
    }

    public bool isInMain = true;
    public bool isInMainCore = true;

    /// <summary>
    /// Quits only while the front screen is shown, so a quit input on a sub-menu does nothing here.
    /// </summary>
    public void QuitIfMain()
    {
        if (isInMainCore)
        {
            print("QUIT");
            Application.Quit();
        }
    }

    public bool getIsInMainCore()
    {
        return isInMainCore;
    }

    /// <summary>
    /// Restores the logo colours and the hotspot group. Returns true only when coming back from a
    /// screen that cleared isInMain, such as settings or credits; coming back after Play returns
    /// false.
    /// </summary>
    public bool BackToMain()
    {
        pill.color = Color.white;
        logo.color = Color.white;
        shadow.color = Color.white;
        isInMainCore = true;
        GamepadCursorManager.instance.SetHotspotGroup(hotspotGroup);
        if (!isInMain)
        {
            isInMain = true;
            mainMenuTime = 0f;
            return true;
        }
        return false;
    }

    void Update()
    {
        if (PersistenceSystem.SHOWCASE && videoPlayer1 != null && isInMainCore && !playing)
        {
            mainMenuTime += Time.deltaTime;
            // After more than 5 seconds idle, the attract sequence starts.
            if (mainMenuTime > 5f && !playing)
            {
                Play();
            }
        }
    }

    private bool waitDate = true;

    public void Play()
    {
        print("SHOWCASE VIDEO PLAY");
        videoPlayer1.gameObject.SetActive(true);
        videoPlayer2.gameObject.SetActive(true);
        // Index -1 fades the current music out without starting another track.
        MainAudio.instance.SwapMusicTrack(-1);
        MainVFX.instance.BrightenBack(true);
        playing = true;
        // Playback begins in Reproduce, which runs when this prepare completes.
        videoPlayer1.Prepare();
        videoPlayer1.time = 0d;
        videoPlayer2.Prepare();
        pill.DOFade(0f, 0.5f);
        logo.DOFade(0f, 0.5f);
        shadow.DOFade(0f, 0.5f);
        // The video is shifted to local x 100 until Reproduce moves it back to the origin.
        videoTransform.localPosition = new Vector2(100f, 0f);
    }

    private void Video2Prepared(VideoPlayer vp)
    {
        print("VIDEO 2 PREPARED");
    }

    private void Reproduce(VideoPlayer v)
    {
        print("SHOWCASE VIDEO REPRODUCE");
        // Timeline: 2 seconds after preparing, video 1 and the effect sound start. Steps of 29, 1,
        // 1 and 3 seconds follow (34 in all), after which music track 0, the logo and the idle
        // timer are restored and video 2 fades away.
        currTween = DOVirtual.DelayedCall(2f, () =>
        {
            videoPlayer1.gameObject.SetActive(true);
            videoPlayer1.GetComponent<SpriteRenderer>().enabled = true;
            videoTransform.localPosition = new Vector2(0f, 0f);
            videoPlayer1.Play();
            asSFX.Play();
            currTween = DOVirtual.DelayedCall(29f, () =>
            {

                currTween = DOVirtual.DelayedCall(1f, () =>
                {

                    currTween = DOVirtual.DelayedCall(1f, () =>
                    {
                        currTween = DOVirtual.DelayedCall(3f, () =>
                        {
                            MainAudio.instance.SwapMusicTrack(0);
                            playing = false;
                            // Starting at -5 means the next attract sequence needs more than 10
                            // seconds of idle time.
                            mainMenuTime = -5f;
                            pill.DOFade(1f, 0.5f);
                            logo.DOFade(1f, 0.5f);
                            shadow.DOFade(1f, 0.5f);
                            videoPlayer2.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f).OnComplete(() =>
                            {
                                videoPlayer2.gameObject.SetActive(false);
                            });
                        });
                    });
                });
            });
        });
    }

    /// <summary>
    /// When video 1 finishes, video 2 is shown at full opacity and takes over until the final step
    /// of Reproduce fades it out.
    /// </summary>
    void OnLoopPointReached(VideoPlayer vp)
    {
        print("LOOP");
        videoPlayer1.gameObject.SetActive(false);
        videoPlayer2.gameObject.SetActive(true);
        videoPlayer2.GetComponent<SpriteRenderer>().color = Color.white;
        videoPlayer1.Stop();
        videoPlayer2.Play();
    }

    public Vector2 GetPosition()
    {
        if (isInMainCore)
        {
            return transform.position;
        }
        // Off the front screen, the position is shifted by the horizontal offset from
        // MobileManager.
        return (Vector2)transform.position + MobileManager.instance.GetHorizontalOffset();
    }

    private void OnScreenSizeChanged()
    {
        if (PersistenceSystem.MOBILE)
        {
            // An aspect below 1 means a portrait screen, so the buy button moves above centre;
            // otherwise it sits to the left.
            if (Camera.main.aspect < 1f)
            {
                buyButton.transform.localPosition = new Vector2(0f, 7f);
            }
            else
            {
                buyButton.transform.localPosition = new Vector2(-6f, 0f);
            }
        }
    }

    public void OnClickMoreGames()
    {
        // The platform tag depends on isItchBuild, and the current language is appended as a query
        // value.
        string platform = "steam";
        if (isItchBuild)
        {
            platform = "pc";
        }
        Application.OpenURL("https://www.publisher.example/more/?from=lok&platform=" + platform + "&lang=" + Localization.instance.getLanguage());
    }
}
