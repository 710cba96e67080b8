/*
 * Drives one marker on the overworld map, for a base world or an expansion, and works with both
 * the mouse and the gamepad cursor through its GamepadHotspot members. BigMap calls UpdateState to
 * work out from save data whether the button is active, hoverable and shown, which sprite and
 * unlock tag it uses, and whether it plays a delayed spawn pop. Mouse and gamepad clicks both go
 * through ClickThis. That method either bumps the unlock tag with an error sound or asks BigMap to
 * navigate. Once spawned, Update eases the marker's scale toward a hover or resting size.
 */
using DG.Tweening;
using UnityEngine;

public class BigMapWorldButton : MonoBehaviour, GamepadHotspot {
    public BigMap bigMap;
    /// <summary>
    /// For expansions, save lookups use worldIndex + 9, so index 2 reads entry 11.
    /// isExpansionUnlockable is the exception and takes worldIndex as is.
    /// </summary>
    public int worldIndex;
    public bool expansion;
    public Sprite whiteButtonVersion;
    public Sprite blackButtonVersion;

    public GameObject button;

    /// <summary>
    /// active means unlocked per save data. accessible is set true by every UpdateState. spawned
    /// means the spawn pop has finished or was skipped.
    /// </summary>
    public bool active, spawned, accessible;
    public ParticleSystem ps;
    public bool hover;
    bool hoverGamepad;

    /// <summary>
    /// Expansion unlock threshold, counted in birds when requiresBirds is set and in keys
    /// otherwise.
    /// </summary>
    public int numberRequired;
    public bool requiresBirds;

    public UnlockRequirementsTag unlockTag;

    /// <summary>
    /// An expansion stays hidden while this button is not selectable, unless the save file is
    /// unlocked.
    /// </summary>
    public BigMapWorldButton dependency;

    /// <summary>
    /// Cleared during the spawn pop and when requirements are unmet; clicks and hover scaling both
    /// need it.
    /// </summary>
    public bool hoverable = true;

    public bool debugOnly;

    public GameObject feather;

    /// <summary>
    /// Stops a second delayed spawn from being scheduled while one is pending.
    /// </summary>
    bool spawning;

    public AudioSource asError;

    /// <summary>
    /// Mouse hover is ignored on mobile, while the gamepad cursor is in use, and on inaccessible
    /// buttons.
    /// </summary>
    private void OnMouseEnter() {
        if (PersistenceSystem.MOBILE)
            return;

        if (GamepadCursorManager.instance.usingController) {
            return;
        }
        if (!accessible) {
            return;
        }
        hover = true;
    }

    private void OnMouseExit() {
        if (PersistenceSystem.MOBILE)
            return;

        if (GamepadCursorManager.instance.usingController) {
            return;
        }
        if (!accessible) {
            return;
        }
        hover = false;
    }

    /// <summary>
    /// Unlike hover this has no mobile check, so taps on mobile still click.
    /// </summary>
    private void OnMouseDown() {
        if (GamepadCursorManager.instance.usingController) {
            return;
        }
        ClickThis();
    }

    void ClickThis() {
        // A refused click gives feedback only while the unlock tag is showing: an error sound plus
        // a 0.1-unit upward jolt that eases back in 0.2 s, keeping z at -10.
        if (!accessible || !active || !hoverable) {
            if (unlockTag.isActiveAndEnabled) {
                asError.Play();

                unlockTag.transform.localPosition = new Vector3(0f, 0.1f, -10f);
                unlockTag.transform.DOLocalMove(new Vector3(0f, 0f, -10f), 0.2f);

                print("BONK");
            }
            return;
        }

        // Navigation also needs MainNavigation to be in the BIGMAP state, so clicks during other
        // screens do nothing.
        if (active && MainNavigation.instance.GetState() == MainNavigation.State.BIGMAP) {
            bigMap.ClickButton(worldIndex, expansion);
        }
    }

    /// <summary>
    /// The tag and button are cleared first, so UpdateUnlockState only enables what applies.
    /// spawned is set only after the spawn decision, so a button that arrives with spawned false
    /// can still start its pop.
    /// </summary>
    public void UpdateState(bool resetSpawned = false) {
        if (resetSpawned) {
            spawned = false;
            spawning = false;
        }

        unlockTag.UpdateInfo(0, 0, false);
        button.SetActive(false);

        UpdateUnlockState();

        // Base world 0 is active whatever UpdateUnlockState found.
        if (worldIndex == 0 && expansion == false)
            active = true;

        if (!expansion) {
            // A base world plays the spawn pop while it is unlockable from the previous world
            // (worldIndex - 1) but not yet unlocked. Otherwise the particles stop and the button
            // shows at full size.
            if (PersistenceSystem.instance.GetGameData().isNextWorldUnlockable(worldIndex - 1) && !PersistenceSystem.instance.GetGameData().isWorldUnlocked(worldIndex)) {
                SpawnAnimation();
            } else {
                ps.Stop();
                ps.Clear();
                button.transform.localScale = Vector3.one;
            }
        } else {
            // An expansion pops while it is unlockable but its entry at worldIndex + 9 is not yet
            // unlocked.
            if (PersistenceSystem.instance.GetGameData().isExpansionUnlockable(worldIndex) && !PersistenceSystem.instance.GetGameData().isExpansionUnlocked(worldIndex + 9)) {
                SpawnAnimation();
            } else {
                ps.Stop();
                ps.Clear();
                button.transform.localScale = Vector3.one;
            }
        }

        accessible = true;

        if (active) {
            spawned = true;
        }

        if (PersistenceSystem.instance.isDebugMode()) {
            accessible = true;
        }

        hover = false;
    }

    /// <summary>
    /// Resets spawn state and hides the button at zero scale, so a later UpdateState(true) can
    /// replay the pop from nothing.
    /// </summary>
    public void Hide() {
        spawned = false;
        spawning = false;
        ps.Stop();
        ps.Clear();
        hover = false;
        button.gameObject.SetActive(false);
        button.transform.localScale = Vector3.zero;

        unlockTag.UpdateInfo(0, 0, false);
    }

    /// <summary>
    /// Fades this object's sprite and its first child's together; both must have a SpriteRenderer.
    /// </summary>
    public void FadeIn(float time) {
        GetComponent<SpriteRenderer>().DOFade(1f, time);
        transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(1f, time);
    }

    public void FadeOut(float time) {
        GetComponent<SpriteRenderer>().DOFade(0f, time);
        transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0f, time);
    }

    /// <summary>
    /// Starts from inactive and unhoverable, and each early return leaves the button that way, as
    /// does a debugOnly button outside debug mode.
    /// </summary>
    void UpdateUnlockState() {
        active = false;
        hoverable = false;

        if (debugOnly) {
            if (!PersistenceSystem.instance.isDebugMode())
                return;
        }

        if (expansion) {
            // On mobile, until the full game is bought, only the expansion at index 0 can appear.
            if (PersistenceSystem.MOBILE) {
                if (!ShopManager.instance.IsGameUnlocked() && worldIndex != 0) {
                    button.SetActive(false);
                    active = false;
                    hoverable = false;

                    unlockTag.UpdateInfo(0, 0, false);

                    return;
                }
            }

            if (dependency != null && !dependency.IsSelectable() && !PersistenceSystem.instance.GetGameData().getSavefileUnlocked()) {
                button.SetActive(false);
                active = false;
                hoverable = false;

                unlockTag.UpdateInfo(0, 0, false);

                return;
            }

            // An expansion whose save entry is blacked shows the black sprite and skips its
            // requirement check.
            if (PersistenceSystem.instance.GetGameData().isWorldBlacked(worldIndex + 9)) {
                button.GetComponent<SpriteRenderer>().sprite = blackButtonVersion;
                button.SetActive(true);
                active = true;
                hoverable = true;
            } else {
                button.GetComponent<SpriteRenderer>().sprite = whiteButtonVersion;
                //Get Requirements

                if (!requiresBirds) {
                    int keyCount = PersistenceSystem.instance.GetGameData().getKeyCount();
                    // Example: numberRequired 3 with 1 key shows the tag as 1/3 and keeps the
                    // button hidden. An unlocked save file bypasses the check.
                    if (keyCount < numberRequired && !PersistenceSystem.instance.GetGameData().getSavefileUnlocked()) {

                        unlockTag.UpdateInfo(keyCount, numberRequired, requiresBirds);

                        button.SetActive(false);
                        hoverable = false;
                    } else {
                        active = true;
                        hoverable = true;
                        button.SetActive(true);
                    }

                    // With zero keys the tag is cleared and active is forced on, but hoverable
                    // keeps its earlier value. At 0 of 3 the button therefore stays hidden and
                    // clicks are still refused.
                    if (keyCount == 0) {
                        unlockTag.UpdateInfo(0, 0, false);
                        active = true;
                    }
                } else {
                    int birdCount = PersistenceSystem.instance.GetGameData().getBirdCount();
                    if (birdCount < numberRequired && !PersistenceSystem.instance.GetGameData().getSavefileUnlocked()) {

                        unlockTag.UpdateInfo(birdCount, numberRequired, requiresBirds);

                        button.SetActive(false);
                        hoverable = false;
                    } else {
                        active = true;
                        hoverable = true;
                        button.SetActive(true);
                    }

                    // Same zero-count rule as for keys, applied to birds.
                    if (birdCount == 0) {
                        unlockTag.UpdateInfo(0, 0, false);
                        active = true;
                    }
                }
            }
        } else {
            // A base world is active once unlocked or once the previous world allows unlocking it,
            // and only then is its button shown.
            active = PersistenceSystem.instance.GetGameData().isWorldUnlocked(worldIndex) || PersistenceSystem.instance.GetGameData().isNextWorldUnlockable(worldIndex - 1);
            hoverable = active;
            button.SetActive(active);
            if (PersistenceSystem.instance.GetGameData().isWorldBlacked(worldIndex)) {
                button.GetComponent<SpriteRenderer>().sprite = blackButtonVersion;
            } else {
                button.GetComponent<SpriteRenderer>().sprite = whiteButtonVersion;
            }
            // World 8 also takes the black sprite once completed, even when not blacked.
            if (worldIndex == 8) {
                if (PersistenceSystem.instance.GetGameData().isWorldCompleted(worldIndex)) {
                    button.GetComponent<SpriteRenderer>().sprite = blackButtonVersion;
                }
            }
        }
        // The feather shows only on active buttons, from the save's isOlkoFound entry at the same
        // offset used for unlocks.
        if (active) {
            if (expansion) {
                feather.SetActive(PersistenceSystem.instance.GetGameData().isOlkoFound(worldIndex + 9));
            } else {
                feather.SetActive(PersistenceSystem.instance.GetGameData().isOlkoFound(worldIndex));
            }
        }
    }

    /// <summary>
    /// Pops the button from scale 0 to 1 over 0.3 s with hover disabled. Only when the tween
    /// completes does it become hoverable and spawned, start its particles and play the pop sound.
    /// </summary>
    public void Spawn() {
        hoverable = false;
        button.gameObject.SetActive(true);
        button.transform.localPosition = new Vector3(0, 0f, 0f);
        button.transform.localScale = Vector3.zero;
        button.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic).OnComplete(delegate {
            hoverable = true;
            spawned = true;
            ps.Play();
            MainAudio.instance.PlayLokitePop();
        });
    }

    /// <summary>
    /// Replaces the white sprite as well as the current one, so later refreshes keep the substitute
    /// unless the world is blacked.
    /// </summary>
    public void SetSprite(Sprite s) {
        whiteButtonVersion = s;
        button.GetComponent<SpriteRenderer>().sprite = whiteButtonVersion;
    }

    /// <summary>
    /// Each frame the scale closes 20% of the gap to its target: 0.8 when hovered by mouse or
    /// gamepad and active, 0.7 otherwise. From 0.7, one hovered frame gives 0.72.
    /// </summary>
    void Update() {
        if (hoverable && spawned) {
            if (hover || hoverGamepad) {
                if (active) {
                    transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 0.8f, 0.2f);
                } else {
                    transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 0.7f, 0.2f);
                }
            } else {
                transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * 0.7f, 0.2f);
            }
        }
    }

    public void Select() {
        hoverGamepad = true;
    }

    public void Click() {
        ClickThis();
    }

    public void Unselect() {
        hoverGamepad = false;
    }

    /// <summary>
    /// Used by gamepad navigation and by expansion dependency checks.
    /// </summary>
    public bool IsSelectable() {
        return active && hoverable;
    }

    public Vector2 GetPosition() {
        return transform.position;
    }

    /// <summary>
    /// The first call hides the button, waits 0.5 s, then starts particles and Spawn. If a spawn
    /// already happened or is pending, the button shows at full size at once and particles restart
    /// after 0.5 s.
    /// </summary>
    void SpawnAnimation() {
        if (!spawned && !spawning) {
            spawning = true;
            ps.Clear();
            ps.Stop();
            button.gameObject.SetActive(false);
            button.transform.localScale = Vector3.zero;
            DOVirtual.DelayedCall(0.5f, delegate {
                ps.Play();
                Spawn();
            });
        } else {
            button.transform.localScale = Vector3.one;   
            button.gameObject.SetActive(true);
            hoverable = true;
            spawned = true;
            DOVirtual.DelayedCall(0.5f, delegate {
                ps.Play();
            });
        }
    }
}
