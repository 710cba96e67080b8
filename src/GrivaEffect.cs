/*
 * Runs the game's ending sequence. Shoot opens a tear at a world point, plays a screen wave, fires
 * a 20 by 20 grid of projectiles after 5 seconds, and once the circle has grown it clears them and
 * asks for the outro video. When the video ends or is skipped, RollCredits lets Update scroll the
 * credits until the thanks button appears (on mobile, OnClickThanks runs at once). OnClickThanks
 * sets up a final olkoGrid. Completing that grid fires OnOlkoGridComplete, which fades to the big
 * map and destroys the effect. Start relies on sourceGrid, so Shoot must be called before this
 * object's first frame.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;

public class GrivaEffect : MonoBehaviour
{
    public GameObject grivaProjectile;
    public Transform tear;
    public Transform circle;
    public Transform creditsPan;
    public Transform letSection;
    public SpriteRenderer overlay;

    public Grid olkoGrid;
    public LevelUI levelUI;

    public AudioSource tearAS;
    public AudioSource splashesAS;
    public AudioSource outroAS;

    public VideoPlayer videoPlayer;
    private bool videoPlaying;
    /// <summary>
    /// Video preparation and the request to play can finish in either order. Whichever of the two
    /// flags is set second calls StartVideo, from onPrepareCompleted or from PlayVideo.
    /// </summary>
    private bool videoPrepared = false;
    private bool videoShouldPlay = false;

    /// <summary>
    /// While true, Update scrolls creditsPan toward the negated letSection position and watches for
    /// arrival.
    /// </summary>
    private bool creditsRoll;

    private Grid sourceGrid;

    public UIClickable thanksButton;

    private List<GameObject> grivaProjectiles = new List<GameObject>();

    private TextMeshPro tmpSkip;
    public TextMeshPro tmpSkipPC;
    public TextMeshPro tmpSkipController;

    public RenderTexture rt;

    /// <summary>
    /// Set by SkipAnimation during the credits. It adds the 4x scroll step on top of the normal
    /// step for the rest of that roll.
    /// </summary>
    private bool fastCredits = false;

    public UIClickable mobileSkipButton;
    public TextMeshPro mobileSkipText;
    public GameObject mobileSkip;

    private bool mobileSkippedCredits = false;

    public UIClickable mobileSkipCreditsButton;
    public TextMeshPro mobileSkipCreditsText;
    public GameObject mobileSkipCredits;

    void Awake()
    {
        olkoGrid.onOlkoCallback += OnOlkoGridComplete;

        // The video sprite stays hidden until StartVideo, so nothing shows while the video is
        // still preparing.
        videoPlayer.GetComponent<SpriteRenderer>().enabled = false;

        if (!PersistenceSystem.MOBILE)
        {
            mobileSkip.SetActive(false);
            mobileSkipCredits.SetActive(false);
        }
        else
        {
            mobileSkip.SetActive(true);

            // On mobile the skip button is active but invisible until StartVideo fades it in.
            mobileSkipText.alpha = 0f;

            mobileSkipButton.HideInstant();

            mobileSkipCredits.SetActive(false);
        }

        GamepadCursorManager.instance.onClickCallback += onClick;
    }

    void OnDestroy()
    {
        // Subscribed in Awake, so released here once the effect is gone.
        GamepadCursorManager.instance.onClickCallback -= onClick;
    }

    void Start()
    {
        // Both handlers are registered before Prepare is called, so the preparation result is not
        // missed.
        videoPlayer.prepareCompleted += onPrepareCompleted;
        videoPlayer.loopPointReached += onVideoFinished;

        videoPlayer.gameObject.SetActive(true);
        videoPlayer.Prepare();

        MainVFX.instance.HideBackButton();

        // Clears rt to fully transparent colour and depth, so it holds no earlier content.
        ClearOutRenderTexture(rt);

        tmpSkipController.alpha = 0;
        tmpSkipPC.alpha = 0f;

        // The skip hint is chosen once, from the input mode at Start. A later switch between
        // controller and keyboard does not change it.
        if (GamepadCursorManager.instance.usingController)
        {
            tmpSkip = tmpSkipController;
        }
        else
        {
            tmpSkip = tmpSkipPC;
        }
        
        sourceGrid.MarkCompleted();
    }

    private void onPrepareCompleted(VideoPlayer vp)
    {
        videoPrepared = true;

        if (videoShouldPlay)
            StartVideo();

        print("VIDEO PREPARED");
    }

    private void StartVideo()
    {
        videoPlayer.gameObject.SetActive(true);
        print("VIDEO ENABLE");
        videoPlayer.GetComponent<SpriteRenderer>().enabled = true;
        videoPlayer.Play();
        outroAS.Play();
        videoPlaying = true;
        MainVFX.instance.ending = true;

        if (PersistenceSystem.MOBILE)
        {
            mobileSkipText.DOFade(1f, 0.5f);
            mobileSkipButton.Show();
        }
        else
        {
            // The PC or controller hint fades in over 0.5 s, stays for 4 s, then fades out over
            // 0.5 s.
            tmpSkip.DOFade(1f, 0.5f)
            .OnComplete(() => {
                tmpSkip.DOFade(0f, 0.5f).SetDelay(4f);
            });
        }
    }

    private void onVideoFinished(VideoPlayer vp)
    {
        // Hides the video and starts the credits, as SkipVideo does, but leaves outroAS and the
        // skip hint untouched.
        videoPlayer.gameObject.SetActive(false);

        videoPlayer.Stop();

        RollCredits();

        videoPlaying = false;
        mobileSkipText.DOFade(0f, 0.5f);
        mobileSkipButton.Hide();
    }

    /// <summary>
    /// Timeline from the call: the tear opens at 0 s. Projectiles spawn at 5 s, on a timer that
    /// ignores time scale. The circle starts growing at 7 s and reaches 10x at 9 s, and then
    /// projectiles are cleared and the video is requested.
    /// </summary>
    public void Shoot(Vector2 pos, Grid sourceGrid)
    {
        this.sourceGrid = sourceGrid;

        MainNavigation.instance.Disable();

        MainNavigation.instance.MegaDisable();

        MainNavigation.instance.GoGrivaEffect();

        MainAudio.instance.SwapMusicTrack(-1);

        tear.transform.position = pos;

        circle.transform.position = pos;

        tear.GetComponent<Animator>().Play("TearOpen");
        tearAS.Play();

        Vector3 screenPosA = Camera.main.WorldToScreenPoint(tear.position);

        // Converts pixel coordinates to offsets from the screen centre in the range -0.5 to 0.5.
        // For example, x = 1440 on a 1920-wide screen gives 0.75 - 0.5 = 0.25.
        screenPosA.x = (screenPosA.x / Screen.width) - 0.5f;
        screenPosA.y = (screenPosA.y / Screen.height) - 0.5f;

        MainVFX.instance.PlayWave(2f, 1f, screenPosA.x, screenPosA.y);

        DOVirtual.DelayedCall(5f, () =>
        {
            Projectiles();
        }, true);
        circle.DOScale(Vector3.one * 10f, 2f).OnComplete(() => { 
            ClearProjectiles();
            
            PlayVideo();

        }).SetDelay(7f);

        thanksButton.HideInstant();

        letSection.gameObject.SetActive(false);
    }

    private void PlayVideo()
    {
        videoShouldPlay = true;

        if (videoPrepared)
            StartVideo();

        print("VIDEO PLAY");
    }

    private void RollCredits()
    {
        creditsRoll = true;

        MainNavigation.instance.moving = false;

        // The grid that triggered the ending is marked completed in Start and demolished once the
        // credits begin.
        sourceGrid.Demolish();

        MainAudio.instance.DeactivateLowPass();
        MainAudio.instance.SwapMusicTrack(15);

        if (PersistenceSystem.MOBILE)
        {
            mobileSkipCredits.SetActive(true);

            mobileSkipCreditsText.alpha = 0f;

            mobileSkipCreditsButton.HideInstant();

            mobileSkipCreditsText.DOFade(1f, 0.5f);
            mobileSkipCreditsButton.Show();
        }
    }

    /// <summary>
    /// Spreads 400 targets over the visible camera rectangle, with the width derived from the
    /// orthographic height times the screen aspect. The step is width/19, so column 0 sits on the
    /// left edge and column 19 on the right. For example, height 10 and width 17.78 give steps of
    /// about 0.936 by 0.526. Every projectile starts at the tear, and its delay grows with the
    /// distance of its target from this object's position.
    /// </summary>
    private void Projectiles()
    {
        float height = Camera.main.orthographicSize * 2f;
        float width = height * Screen.width / Screen.height;

        Vector2 start = (Vector2)Camera.main.transform.position + new Vector2(-width / 2f, -height / 2f);

        for (int a = 0; a < 20; a++)
        {
            for (int b = 0; b < 20; b++)
            {
                print("SETUP PROJECTILE");
                GameObject p = Instantiate(grivaProjectile);
                p.transform.position = tear.transform.position;
                p.GetComponent<GrivaProjectile>().SetupShoot(start + new Vector2((width / 19f) * a, (height / 19f) * b), transform.position);
            
                grivaProjectiles.Add(p);
            }
        }

        splashesAS.Play();
    }

    public void OnClickThanks()
    {
        MainAudio.instance.SwapMusicTrack(-1);

        // If olko 8 is already found, the final grid is skipped and the closing sequence runs
        // directly.
        if (PersistenceSystem.instance.GetGameData().isOlkoFound(8))
        {
            thanksButton.Hide();
            thanksButton.GetComponent<TextMeshPro>().DOFade(0f, 0.5f);
            OnOlkoGridComplete();
            return;
        }

        thanksButton.Hide();

        // Waits 1 s for the button to hide, then builds and shows the final olkoGrid. Navigation
        // and the gamepad cursor are handed back 1 s after that.
        DOVirtual.DelayedCall(1f, () => {

            letSection.gameObject.SetActive(true);

            thanksButton.GetComponent<TextMeshPro>().DOFade(0f, 0.5f);

            olkoGrid.SetupFromData(false, false);

            olkoGrid.StartAnimation(0f);

            olkoGrid.display = levelUI.display;

            levelUI.setCurrentLevel(olkoGrid);

            levelUI.ShowForFinalOlko();

            olkoGrid.SetWorld(8);

            DOVirtual.DelayedCall(1f, () => { MainNavigation.instance.Reenable(); GamepadCursorManager.instance.SetGrid(olkoGrid); }, true);

        }, true);
    }

    private void ClearProjectiles()
    {
        // Destroys every spawned projectile object.
        int a = 0;
        while (a < grivaProjectiles.Count)
        {
            Destroy(grivaProjectiles[a]);
            a++;
        }
    }

    /// <summary>
    /// Timeline: the grid drops 13 units from 2 s to 3 s, and the overlay fades in from 2.5 s to 3
    /// s. Behind the full overlay, the view moves to the big map and the ending visuals are
    /// destroyed. After 3 s more, track 0 starts and the overlay fades out over 2 s. Only then is
    /// this object destroyed and navigation re-enabled.
    /// </summary>
    private void OnOlkoGridComplete()
    {
        olkoGrid.transform.DOLocalMoveY(-13f, 1f).SetEase(Ease.InCubic).SetDelay(2f);
        overlay.DOFade(1f, 0.5f).SetDelay(2.5f).OnComplete(
            () =>
            {
                MainNavigation.instance.GrivaToBigmap();
                Destroy(circle.gameObject);
                Destroy(tear.gameObject);
                Destroy(creditsPan.gameObject);

                MainVFX.instance.ending = false;
                MainVFX.instance.ShowBack();

                DOVirtual.DelayedCall(3f, () =>
                {
                    MainAudio.instance.SwapMusicTrack(0);

                    overlay.DOFade(0f, 2f).OnComplete(() =>
                    {
                        Destroy(gameObject);
                        MainNavigation.instance.Reenable();
                    });
                }, true);
            }
        );
    }

    void Update()
    {
        Vector3 cameraPos = Camera.main.transform.position;
        // Keeps the overlay centred on the camera, so the fade covers the current view wherever
        // the camera is.
        overlay.transform.position = new Vector3(cameraPos.x, cameraPos.y, 0f);

        if (Input.GetKeyDown(KeyCode.S) && videoPlaying)
            SkipVideo();

        if (creditsRoll)
        {
            // These steps add up within a frame. With no keys the pan moves 2 units/s, with Up
            // held 1 unit/s, and with S, Down or fastCredits 6 units/s (5 if Up is also held). At
            // 60 fps the default is about 0.033 units per frame.
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) || fastCredits)
                creditsPan.transform.localPosition = Vector2.MoveTowards(creditsPan.transform.localPosition, -letSection.transform.localPosition, Time.deltaTime * 4f);
            if (Input.GetKey(KeyCode.UpArrow))
                creditsPan.transform.localPosition = Vector2.MoveTowards(creditsPan.transform.localPosition, -letSection.transform.localPosition, Time.deltaTime);
            else
                creditsPan.transform.localPosition = Vector2.MoveTowards(creditsPan.transform.localPosition, -letSection.transform.localPosition, Time.deltaTime * 2f);

            // The equality check can succeed because MoveTowards returns the target exactly once
            // it is within one step. SkipCredits also works by putting the pan straight on that
            // target.
            if (creditsPan.transform.localPosition == -letSection.transform.localPosition)
            {
                if (!PersistenceSystem.MOBILE)
                {
                    thanksButton.GetComponent<TextMeshPro>().alpha = 0f;
                    thanksButton.GetComponent<TextMeshPro>().DOFade(1f, 0.5f);

                    thanksButton.Show();
                }
                else
                {
                    OnClickThanks();
                }

                creditsRoll = false;

                // Runs on every platform. Off mobile this object is already inactive from Awake.
                mobileSkipCredits.SetActive(false);
            }
        }
    }

    private void ClearOutRenderTexture(RenderTexture renderTexture)
    {
        // RenderTexture.active is saved and restored, so GL.Clear affects only the given texture
        // and later rendering keeps its previous target.
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = previousActive;
    }

    /// <summary>
    /// Reached from the S key in Update while the video plays, or through SkipAnimation.
    /// </summary>
    public void SkipVideo()
    {
        videoPlayer.gameObject.SetActive(false);

        videoPlayer.Stop();
        outroAS.DOFade(0f, 0.5f);

        RollCredits();

        videoPlaying = false;

        tmpSkip.gameObject.SetActive(false);

        if (PersistenceSystem.MOBILE)
        {
            mobileSkipText.alpha = 0f;
            mobileSkipButton.HideInstant();
        }
    }

    public void SkipCredits()
    {
        mobileSkippedCredits = true;
        mobileSkipCredits.SetActive(false);
        creditsPan.transform.localPosition = -letSection.transform.localPosition;
    }

    public void SkipAnimation()
    {
        // During the video the first call skips it. During the credits it switches on fast
        // scrolling, which stays on until the credits end.
        print("SKIP ANIMATION");
        if (videoPlaying)
        {
            SkipVideo();
            return;
        }

        if(creditsRoll)
            fastCredits = true;
    }

    private void onClick()
    {
        // A gamepad click is passed to the thanks button only while it is usable.
        if(thanksButton.IsUsable())
        {
            thanksButton.Select();
            thanksButton.Click();
        }
    }
}
