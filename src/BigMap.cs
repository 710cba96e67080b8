/*
 * Controls the overworld map screen: it refreshes every world, key and bird button from save data,
 * zooms the map in or out around a chosen button when moving to or from a world, and runs the
 * intro reveal of the land. Zoom transitions place zoomPivot at the button's position and
 * buttonsTransform at the negated position, then tween the pivot's scale and position over
 * traveltime. A shared fading flag blocks clicks while a transition runs. Both fade directions
 * raise it, but only a fade-in's completed scale tween clears it. Ambient audio fades in after
 * each refresh and fades out on click or Leave.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class BigMap : MonoBehaviour {
    public MainNavigation mn;
    /// <summary>
    /// Base-world buttons; FadeIn and FadeOut look positions up by index in this list, and Start
    /// needs at least four entries.
    /// </summary>
    public List<BigMapWorldButton> buttons;
    /// <summary>
    /// Used only for zoom positions; UpdateButtons and HideAllButtons do not refresh these entries.
    /// </summary>
    public List<BigMapWorldButton> buttonsExpansions;
    public List<BigMapWorldButton> buttonsKeys;
    public List<BigMapWorldButton> buttonsBirds;
    public Transform zoomPivot;
    public Transform buttonsTransform;
    /// <summary>
    /// Holds the target stored by the latest FadeIn, FadeOut or FadeOutFinalLevel; FadeInFinalLevel
    /// tweens toward it without setting it.
    /// </summary>
    Vector2 zoomPos;

    public SpriteRenderer cover;

    /// <summary>
    /// Raised by every fade and cleared only when a fade-in's scale tween completes; while raised,
    /// ClickButton does nothing.
    /// </summary>
    bool fading;

    public Transform landTransform;

    public ParticleSystem ps1;
    public ParticleSystem ps2;
    public ParticleSystem ps3;
    public ParticleSystem ps4;

    public Sprite demoSpriteWorld;

    public AudioSource asSpawn;
    public GameObject arrow;

    public Birds birds;

    public GamepadHotspotGroup hotspotGroup;

    public SpriteRenderer whiteCube, blackCube;

    public FinalLevelButton finalLevelButton;
    public ResourcesDisplay resourceDisplay;
    /// <summary>
    /// Duration in seconds of each zoom tween.
    /// </summary>
    float traveltime = 1f;

    public AudioSource asAmbience;

    /// <summary>
    /// Showcase builds hide the final level button before anything else runs.
    /// </summary>
    public void Awake() {
        if (PersistenceSystem.SHOWCASE) {
            finalLevelButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// On mobile the final level button is moved to a fixed spot, and demo builds swap the sprite
    /// of the world button at index 3.
    /// </summary>
    void Start() {
        if (PersistenceSystem.MOBILE) {
            finalLevelButton.transform.localPosition = new Vector3(3.5f, 4.5f, 0);
        }
        if (PersistenceSystem.DEMO) {
            buttons[3].SetSprite(demoSpriteWorld);
        }
    }

    /// <summary>
    /// Full refresh from save data. resetSpawned is passed to each button so that, when true,
    /// buttons that qualify replay their spawn pop instead of appearing at once.
    /// </summary>
    public void UpdateButtons(bool resetSpawned = false) {
        print("UPDATE BUTTONS");
        foreach (BigMapWorldButton b in buttons) {
            b.UpdateState(resetSpawned);
        }
        foreach (BigMapWorldButton b in buttonsKeys) {
            b.UpdateState(resetSpawned);
        }
        foreach (BigMapWorldButton b in buttonsBirds) {
            b.UpdateState(resetSpawned);
        }
        birds.UpdateBirds();
        // Hands gamepad navigation to this map's hotspots on every refresh.
        GamepadCursorManager.instance.SetHotspotGroup(hotspotGroup);
        // Completing world index 8 swaps the white backdrop cube for the black one.
        bool finishedMap = PersistenceSystem.instance.GetGameData().isWorldCompleted(8);
        print("HAS GIVAD: " + finishedMap);

        whiteCube.enabled = !finishedMap;
        blackCube.enabled = finishedMap;
        finalLevelButton.UpdateInfo();
        resourceDisplay.UpdateResources();

        // Ambience starts half a second later and fades up to volume 0.3 over 0.5 s. ClickButton
        // and Leave fade it back to zero.
        DOVirtual.DelayedCall(0.5f, delegate {
            asAmbience.Play();
            asAmbience.DOFade(0.3f, 0.5f);
        });

        // The hint arrow goes away once world 0 is unlocked or the save file is fully unlocked.
        if (PersistenceSystem.instance.GetGameData().isWorldUnlocked(0) || PersistenceSystem.instance.GetGameData().getSavefileUnlocked())
            HideArrow();
    }

    /// <summary>
    /// Called only from PrepareIntroAnimation, so the buttons can pop in later through
    /// UpdateButtons(true).
    /// </summary>
    void HideAllButtons() {
        foreach (BigMapWorldButton b in buttons) {
            b.Hide();
        }
        foreach (BigMapWorldButton b in buttonsKeys) {
            b.Hide();
        }
        foreach (BigMapWorldButton b in buttonsBirds) {
            b.Hide();
        }
        finalLevelButton.UpdateInfo();

        resourceDisplay.UpdateResources();
    }

    /// <summary>
    /// Ignored mid-transition; otherwise it hands navigation to MainNavigation and fades the
    /// ambience out.
    /// </summary>
    public void ClickButton(int index, bool expansion) {
        if (fading) {
            return;
        }
        mn.BigmapToMap(index, expansion);

        asAmbience.DOFade(0f, 0.5f);
    }

    /// <summary>
    /// Zooms out from a world back to the map. Index -1 centres the zoom on the map origin;
    /// otherwise the expansion or base list supplies the button position.
    /// </summary>
    public void FadeIn(int index, bool expansion) {
        fading = true;
        Vector2 pos;

        if (index != -1) {
            if (expansion) {
                pos = buttonsExpansions[index].transform.localPosition;
            } else {
                pos = buttons[index].transform.localPosition;
            }
        } else {
            pos = Vector2.zero;
        }

        zoomPos = pos;

        // The pivot and the buttons container get opposite offsets before the scale tween starts.
        buttonsTransform.localPosition = -pos;
        zoomPivot.localPosition = pos;

        // Clicks resume only after this tween finishes, traveltime (1 s) later.
        zoomPivot.DOScale(1f, traveltime).SetEase(Ease.OutCubic).OnComplete(delegate {
            fading = false;
        });
        zoomPivot.DOLocalMove(zoomPos, traveltime).SetEase(Ease.OutCubic);

        gameObject.SetActive(true);

        // The arrow is switched off at zero scale, so it stays hidden until IntroAnimation scales
        // it up again.
        arrow.SetActive(false);
        arrow.transform.localScale = Vector2.zero;

        resourceDisplay.UpdateResources();
    }

    /// <summary>
    /// Same zoom-in as FadeIn, but centred on the final level button; the move tween targets the
    /// zoomPos left by an earlier fade.
    /// </summary>
    public void FadeInFinalLevel() {
        fading = true;
        Vector2 pos = finalLevelButton.transform.localPosition;

        buttonsTransform.localPosition = -pos;
        zoomPivot.localPosition = pos;

        zoomPivot.DOScale(1f, traveltime).SetEase(Ease.OutCubic).OnComplete(delegate {
            fading = false;
        });
        zoomPivot.DOLocalMove(zoomPos, traveltime).SetEase(Ease.OutCubic);

        gameObject.SetActive(true);

        arrow.SetActive(false);
        arrow.transform.localScale = Vector2.zero;
    }

    /// <summary>
    /// Zooms in toward a button. The pivot starts at the button and eases to the origin while
    /// scaling to 4, and the map deactivates after 0.5 s, half way through the 1 s tween. fading
    /// stays raised until a later fade-in completes.
    /// </summary>
    public void FadeOut(int index, bool expansion) {
        fading = true;

        Vector2 pos;

        if (expansion) {
            pos = buttonsExpansions[index].transform.localPosition;
        } else {
            pos = buttons[index].transform.localPosition;
        }

        zoomPos = pos;

        zoomPivot.localPosition = pos;
        buttonsTransform.localPosition = -pos;

        zoomPivot.DOLocalMove(Vector2.zero, traveltime).SetEase(Ease.InCubic);
        zoomPivot.DOScale(4f, traveltime).SetEase(Ease.InCubic);

        DOVirtual.DelayedCall(0.5f, delegate {
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Same zoom-in toward the final level button as FadeOut, storing its position in zoomPos.
    /// </summary>
    public void FadeOutFinalLevel() {
        fading = true;

        Vector2 pos = finalLevelButton.transform.localPosition;

        zoomPos = pos;

        zoomPivot.localPosition = pos;
        buttonsTransform.localPosition = -pos;

        zoomPivot.DOLocalMove(Vector2.zero, traveltime).SetEase(Ease.InCubic);
        zoomPivot.DOScale(4f, traveltime).SetEase(Ease.InCubic);

        DOVirtual.DelayedCall(0.5f, delegate {
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Sets the state before the intro: land pushed 6 units down, all buttons hidden, arrow off and
    /// the white backdrop shown whatever the progress. IntroAnimation then raises the land.
    /// </summary>
    public void PrepareIntroAnimation() {
        landTransform.localPosition = Vector3.down * 6f;
        HideAllButtons();
        resourceDisplay.UpdateResources();

        arrow.SetActive(false);

        birds.UpdateBirds();

        whiteCube.enabled = true;
        blackCube.enabled = false;
    }

    /// <summary>
    /// Slides the land from y -6 to -4.44 over 1 s. Half way through, UpdateButtons(true) lets
    /// buttons replay their spawn pop, and the arrow grows from zero over 0.5 s after a further 1 s
    /// delay.
    /// </summary>
    public void IntroAnimation() {
        landTransform.localPosition = Vector3.down * 6f;
        landTransform.DOLocalMoveY(-4.44f, 1f);

        resourceDisplay.UpdateResources();

        birds.UpdateBirds();

        DOVirtual.DelayedCall(0.5f, delegate {
            UpdateButtons(true);

            arrow.SetActive(true);
            arrow.transform.localScale = Vector2.zero;
            arrow.transform.DOScale(1f, 0.5f).SetEase(Ease.InCubic).SetDelay(1f);
        });
    }

    public void PlaySpawnSound() {
        asSpawn.Play();
    }

    public void HideArrow() {
        arrow.SetActive(false);
    }

    /// <summary>
    /// Fades ambience to silence over 0.5 s without stopping the source.
    /// </summary>
    public void Leave() {
        asAmbience.DOFade(0f, 0.5f);
    }
}
