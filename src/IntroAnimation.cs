/*
 * Plays a two-part intro video in a light or dark variant, chosen by MainVFX dark mode, and then
 * reveals a text and a next button. Play picks one pair of players and prepares both of them. When
 * the first player is ready, Reproduce runs a chain of DOTween delayed calls held in currTween,
 * and the end of video 1 hands over to video 2. Skip kills whatever step is pending and moves on
 * while playing is true. Layout follows MobileManager's screen-size event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class IntroAnimation : MonoBehaviour
{
    /// <summary>
    /// Light and dark variants; Play copies one pair into videoPlayer1/videoPlayer2 and deactivates
    /// the other pair.
    /// </summary>
    public VideoPlayer videoPlayer1Light;
    public VideoPlayer videoPlayer2Light;
    public VideoPlayer videoPlayer1Dark;
    public VideoPlayer videoPlayer2Dark;
    VideoPlayer videoPlayer1;
    VideoPlayer videoPlayer2;

    public AudioSource asSFX;
    public TextMeshPro tmp;
    /// <summary>
    /// Set in Play to the controller or PC prompt depending on
    /// GamepadCursorManager.usingController, so it is null until Play has run.
    /// </summary>
    TextMeshPro tmpSkip;
    public TextMeshPro tmpSkipPC;
    public TextMeshPro tmpSkipController;

    public UIClickable nextButton;
    public UnityEvent onClickNext;

    /// <summary>
    /// Holds the pending step of the Reproduce chain and is reassigned at each step, so Skip can
    /// kill the one that has not fired yet.
    /// </summary>
    Tween currTween;
    /// <summary>
    /// The skip-hint fade; its OnComplete replaces it with the fade-out tween.
    /// </summary>
    Tween otherCurrTween;

    Sprite v1StartingSprite;
    Sprite v2StartingSprite;

	public Transform videoTransform;

    /// <summary>
    /// True from Play until the last step of the chain or Skip; decides whether Skip tears the
    /// intro down or only advances.
    /// </summary>
    bool playing;

    public RenderTexture rt;

    Vector2 animationStartPos;

    public GameObject skipMobile;
    public TextMeshPro skipMobileText;
    public UIClickable skipMobileButton;

    private void Awake()
    {
	}

    /// <summary>
    /// Hides all four players until Play picks a pair, and applies the first layout by calling
    /// OnScreenSizeChanged once.
    /// </summary>
    void Start()
    {
		videoPlayer1Dark.gameObject.SetActive(false);
		videoPlayer2Dark.gameObject.SetActive(false);
		videoPlayer1Light.gameObject.SetActive(false);
		videoPlayer2Light.gameObject.SetActive(false);

		// Both variants are hooked so that whichever pair Play selects starts the sequence when
		// preparation finishes.
		videoPlayer1Light.prepareCompleted += Reproduce;
		videoPlayer1Dark.prepareCompleted += Reproduce;

		videoPlayer2Light.prepareCompleted += Video2Prepared;
		videoPlayer2Dark.prepareCompleted += Video2Prepared;

		// Only video 1's end is handled; it is what starts video 2.
		videoPlayer1Light.loopPointReached += OnLoopPointReached;
		videoPlayer1Dark.loopPointReached += OnLoopPointReached;

        animationStartPos = videoTransform.position;

        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
        OnScreenSizeChanged();

        skipMobileButton.HideInstant();
	}

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
	}

	/// <summary>
	/// Needs GamepadCursorManager.instance, MainVFX.instance and MainAudio.instance to exist.
	/// </summary>
	public void Play()
    {
        if(GamepadCursorManager.instance.usingController)
		{
			tmpSkip = tmpSkipController;
		}
		else
		{
			tmpSkip = tmpSkipPC;
		}

		tmpSkipPC.color = new Color(0.75f, 0.75f, 0.75f, 0);
		tmpSkipController.color = new Color(0.75f, 0.75f, 0.75f, 0);

		if(MainVFX.instance.IsDarkMode())
		{
			videoPlayer1 = videoPlayer1Dark;
			videoPlayer2 = videoPlayer2Dark;

			videoPlayer1Light.gameObject.SetActive(false);
			videoPlayer2Light.gameObject.SetActive(false);
		}
		else
		{
			videoPlayer1 = videoPlayer1Light;
			videoPlayer2 = videoPlayer2Light;

			videoPlayer1Dark.gameObject.SetActive(false);
			videoPlayer2Dark.gameObject.SetActive(false);
		}

		videoPlayer1.gameObject.SetActive(true);
		videoPlayer2.gameObject.SetActive(true);

		nextButton.HideInstant();

		MainAudio.instance.SwapMusicTrack(-1);

		tmp.color = new Color(0, 0, 0, 0);
        // The skip prompt gets grey 0.75 on dark and 0.5 on light backgrounds, with alpha 0 so it
        // can fade in later.
        if(MainVFX.instance.IsDarkMode())
        {
			tmpSkip.color = new Color(0.75f, 0.75f, 0.75f, 0);
			skipMobileText.color = new Color(0.75f, 0.75f, 0.75f, 0);
		}
        else
        {
			tmpSkip.color = new Color(0.5f, 0.5f, 0.5f, 0);
			skipMobileText.color = new Color(0.5f, 0.5f, 0.5f, 0);
		}

		MainVFX.instance.BrightenBack(true, 0f);

		playing = true;

        // Prepare is asynchronous; playback starts from prepareCompleted in Reproduce, not here.
        videoPlayer1.Prepare();
        videoPlayer1.time = 0;

		videoPlayer2.Prepare();
		videoPlayer2.time = 0;

		// Keeps the video off to the side while preparing; Reproduce moves it back to zero when
		// playback starts.
		videoTransform.localPosition = new Vector2(100, 0);
	}

    /// <summary>
    /// Timeline from preparation: 2s starts video 1 and the SFX; 31s slides the video up; 32s fades
    /// in tmp; 33s shows next and hides the mobile skip; 36s restores music and clears playing. The
    /// true argument makes each delay ignore timeScale.
    /// </summary>
    void Reproduce(UnityEngine.Video.VideoPlayer v)
    {
        print("VIDEO 1 PREPARED");
		print("REPRODUCE");

        currTween = DOVirtual.DelayedCall(2f, () =>
        {	
                videoPlayer1.gameObject.SetActive(true);
				videoPlayer1.Play();

				videoTransform.localPosition = Vector2.zero;

				asSFX.Play();

                // The hint fades in over 0.5s, stays 4s and fades out over 0.5s; on mobile the
                // tappable skip button is shown as well.
                if(!PersistenceSystem.MOBILE)
                {
				    otherCurrTween = tmpSkip.DOFade(1f, 0.5f).OnComplete(() => { otherCurrTween = tmpSkip.DOFade(0f, 0.5f).SetDelay(4f); });
                }
                else
                {
					otherCurrTween = skipMobileText.DOFade(1f, 0.5f).OnComplete(() => { otherCurrTween = skipMobileText.DOFade(0f, 0.5f).SetDelay(4f); });
                    skipMobileButton.Show(true);
				}

			// Counted from the start of video 1, so this step runs 31s after preparation.
			currTween = DOVirtual.DelayedCall(29f, () =>
				{
					videoTransform.DOLocalMoveY(2.5f, 0.5f).SetEase(Ease.InOutSine);

					currTween = DOVirtual.DelayedCall(1f, () =>
					{
						tmp.DOFade(1f, 0.5f);

						currTween = DOVirtual.DelayedCall(1f, () =>
						{
							nextButton.Show(true);

                            skipMobileButton.Hide();

							currTween = DOVirtual.DelayedCall(3f, () =>
							{
								MainAudio.instance.SwapMusicTrack(0);
								playing = false;

							}, true);
						}, true);
					}, true);
				}, true);
		}, true);
    }

    /// <summary>
    /// Only logs; video 2 is started by OnLoopPointReached.
    /// </summary>
    void Video2Prepared(UnityEngine.Video.VideoPlayer vp)
    {
        print("VIDEO 2 PREPARED");
	}

	/// <summary>
	/// Starts video 2 and deactivates video 1's object once its clip ends.
	/// </summary>
	void OnLoopPointReached(VideoPlayer vp)
	{
		print("LOOP");
        videoPlayer2.Play();
        videoPlayer1.gameObject.SetActive(false);
	}


    /// <summary>
    /// S works in any state; when not playing it only calls OnClickNext.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
            Skip();
    }

	/// <summary>
	/// While playing, kills pending tweens, advances, restores music and hides videos and skip
	/// prompts; afterwards it just advances.
	/// </summary>
	public void Skip()
    {
        if(playing)
        {
            if(currTween != null)
            {
				currTween.Kill();
            }
            if(otherCurrTween != null)
            {
                otherCurrTween.Kill();
            }

            OnClickNext();

            MainAudio.instance.SwapMusicTrack(0);
            asSFX.Stop();

			videoPlayer1.gameObject.SetActive(false);
			videoPlayer2.gameObject.SetActive(false);

			tmpSkip.DOFade(0f, 0.1f);

            skipMobileText.DOFade(0f, 0.1f);
            skipMobileButton.Hide();

            playing = false;
		}
        else
        {
            OnClickNext();
        }
		
	}

    /// <summary>
    /// Fades the background back over 0.5s, reversing Play's instant BrightenBack(true, 0f).
    /// </summary>
    public void OnClickNext()
    {
		onClickNext.Invoke();
		MainVFX.instance.BrightenBack(false, 0.5f);
	}

    /// <summary>
    /// Uses the pair chosen by Play, so Play must have run first.
    /// </summary>
    public void Hide()
    {
        videoPlayer1.Stop();
        videoPlayer2.Stop();

		videoPlayer1.gameObject.SetActive(false);
		videoPlayer2.gameObject.SetActive(false);

		nextButton.HideInstant();
		tmp.color = new Color(0, 0, 0, 0);
    }

    /// <summary>
    /// On mobile, aspect below 1 is portrait (for example 1080x1920 gives 0.5625) and gets a
    /// narrower, lower text and button; mobile also scales the video by 1.3.
    /// </summary>
    void OnScreenSizeChanged()
    {
        if(PersistenceSystem.MOBILE)
        {
            if(Camera.main.aspect < 1)
            {
                tmp.rectTransform.sizeDelta = new Vector2(10, 6);
                tmp.rectTransform.localPosition = new Vector2(0, -4.5f);
                nextButton.transform.localPosition = new Vector2(0, -7);
            }
            else
            {
				tmp.rectTransform.sizeDelta = new Vector2(14, 6);
				tmp.rectTransform.localPosition = new Vector2(0, -4.1f);
				nextButton.transform.localPosition = new Vector2(0, -5);
			}

            videoTransform.localScale = Vector3.one * 1.3f;
        }
        else
        {
            videoTransform.localScale = Vector3.one;
        }
    }
}
