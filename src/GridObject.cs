/*
 * A single letter tile on a grid. It is placed and drawn at its cell, it forwards mouse input to
 * the owning Grid, and it animates its state. Setup must run first: it binds the grid, position,
 * letter and sprite renderer that nearly every other method uses. The flags black, active, clicked
 * and hp are changed by the game calls and then shown by Splash, Activate and Deactivate. Those
 * methods tween the material's "_Color" and "_Inverted" values, the letter tint and the protection
 * counter. Each animated channel keeps one stored tween, which is killed before it is replaced so
 * that two tweens never drive the same property.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class GridObject : MonoBehaviour {
    protected Grid grid;
    public Vector2Int pos;
    public List<Sprite> cellSprites = new List<Sprite>();
    public GameObject body;
    public GameObject shadow;
    /// <summary>
    /// Displays the hp counter; every hp change shown on screen goes through ShowHpAs or a direct
    /// SetHpValue call on it.
    /// </summary>
    public TileProtection protection;
    public GameObject debugTag;
    public TextMeshPro tmpDebug;

    protected Vector2 startPosition;
    protected Vector2 bodyStartPosition;
    protected bool clicked = false;
    /// <summary>
    /// Set when Blackout or FullBlackout finds no hp left. Cleared by HealForOne, UnsetSpent and
    /// unset-always-blacked paths. Read by CanBeCrossed and IsSpent.
    /// </summary>
    protected bool black = false;
    [SerializeField]
    protected bool active = false;
    public SpriteRenderer sr;
    public SpriteRenderer shadowSr;

    public TileTextImage tileTextImage;
    [SerializeField]
    protected bool lifted = false;
    [SerializeField]
    protected bool lifted2 = false;
    protected Vector2 tpos;

    protected bool hover = false;
    protected bool moving = false;
    /// <summary>
    /// Like tpos and isBeingEdited's reader, this is not read anywhere in this class.
    /// </summary>
    protected bool pendingUnspend = false;

    protected string startingLetter;

    public ConductorSpark spark;

    public string letter;
    public AudioSource audioSourceClick;
    public AudioSource audioSourceError;
    public AudioSource audioSourceError2;
    public FancyAudioSource audioSourceSpark;
    public FancyAudioSource audioSourceImpactBe;
    public FancyAudioSource audioSourceSmoke;

    /// <summary>
    /// After the mouse button is released, mouseDown stays true for this many seconds, counted down
    /// in Update. This blocks a second click from OnMouseDown and drags from OnMouseEnter.
    /// </summary>
    protected float mouseDownCooldown = 0.1f;

    /// <summary>
    /// hp is the real protection count. displayHp is what the counter shows, which is hp minus one
    /// while active and clamped at zero in Splash.
    /// </summary>
    public int hp = 0;
    public int displayHp = 0;

    public TileTextImage tileTextQuestion;
    public SpriteRenderer tileTextQuestionCircle;
    public SpriteRenderer backQuestionSr;

    protected bool mouseDown = false;

    protected float t = 0;
    protected float tSway = 0;

    /// <summary>
    /// Zero-based level index parsed from a numeric letter, or -1 for non-numeric or disabled
    /// tiles.
    /// </summary>
    protected int levelNumber = -1;

    public SpriteRenderer feather;
    public SpriteRenderer star;

    public SpriteRenderer lockImage;
    public SpriteRenderer pavementTA;
    public Sprite otherPavementImage;

    /// <summary>
    /// Phase offset in radians for the sway sine in Update, so tiles activated with different
    /// counters do not sway in step.
    /// </summary>
    protected int swayOffsetCounter = 0;

    protected bool highlighted = false;
    /// <summary>
    /// alwaysBlacked keeps UnsetSpent from clearing black. alwaysBlackedFromStart and superBlacked
    /// also stop unsetAlwaysBlackedIfNotFromStart.
    /// </summary>
    protected bool alwaysBlacked = false;
    protected bool alwaysBlackedFromStart = false;
    protected bool superBlacked = false;

    public bool isNumber = false;

    protected bool isSecret = false;
    protected bool isRevealed = false;

    /// <summary>
    /// One stored tween per channel: whole-tile position, body local position, and material colour.
    /// Each method kills the running one before starting its own.
    /// </summary>
    protected Tween currentMoveTween;
    protected Tween currentMoveLocalTween;
    protected Tween currentColorTween;

    protected bool waving = false;
    protected bool blocked = false;
    protected bool locked = false;

    protected string secretLetter = "";

    protected bool isBeingEdited = false;

    public Animator smokebombAC;

    protected bool spawning = false;

    bool bed = false;

    /// <summary>
    /// Must be called before any other method, because it assigns grid, pos, letter and sr. A
    /// letter that parses as an integer makes the tile a level tile: "3" gives isNumber true and
    /// levelNumber 2, while "X" leaves levelNumber -1.
    /// </summary>
    public void Setup(Grid grid, Vector2Int pos, string letter, bool alwaysBlacked = false, bool superBlacked = false) {
        this.alwaysBlacked = alwaysBlacked;
        this.alwaysBlackedFromStart = alwaysBlacked;
        this.superBlacked = superBlacked;
        this.pos = pos;
        this.grid = grid;
        this.letter = letter.ToString();
        int tempLevelNumber = 0;
        if (int.TryParse(letter, out tempLevelNumber)) {
            this.isNumber = true;
            this.levelNumber = tempLevelNumber - 1;
        }

        this.tileTextImage.SetLetter(this.letter);

        ShowHpAs(0, false);
        // The tile's root sits at its cell position, and startPosition remembers that position as
        // the target for MoveIn, MoveOut and Spawn.
        transform.localPosition = grid.GetLocalPositionFromPos(pos);

        startPosition = grid.GetLocalPositionFromPos(pos);

        tileTextQuestion.Hide();

        SetSorting();
        // The body's prefab offset becomes the rest position. Every lift, shake and drop offset
        // below is measured from it.
        bodyStartPosition = body.transform.localPosition;
        this.sr = body.GetComponent<SpriteRenderer>();

        // Picks one of three cell sprites in a diagonal pattern. For pos (2,5) the index is
        // (7+300)%3 = 1. The +300 keeps the dividend positive for sums down to -300, since C# %
        // returns a negative result for a negative dividend.
        int n = ((pos.x + pos.y) +300) %3;
        sr.sprite = cellSprites[n];

        startingLetter = letter;

        // The constructor flag only sets black (or uses up hp) and splashes; it does not hide the
        // protection counter the way setAlwaysBlacked does.
        if (this.alwaysBlacked){
            Blackout(true);
        }

        feather.gameObject.SetActive(false);
        star.gameObject.SetActive(false);

    }

    /// <summary>
    /// Clears the smoke sprite so the last frame of a poof animation is not left drawn while the
    /// tile is disabled.
    /// </summary>
    void OnDisable() {
        if (smokebombAC != null){
            smokebombAC.GetComponent<SpriteRenderer>().sprite = null;
        }
        
    }

    /// <summary>
    /// Layer order comes from x−y in steps of 10, so tiles further right or lower draw over their
    /// neighbours. For pos (3,1) the base is 1020: the body is 1020, the question back 1021, the
    /// letter 1022, the question circle 1079 and the question text 1080. The large +59 and +60 keep
    /// the question marker above nearby tiles' bodies and letters.
    /// </summary>
    void SetSorting() {
        int sor = 1000+(pos.x - pos.y) * 10;
        body.GetComponent<SpriteRenderer>().sortingOrder = sor;
        backQuestionSr.sortingOrder = sor+1;
        tileTextImage.SetSortingOrder(sor+2);
        tileTextQuestionCircle.sortingOrder = sor+59;
        tileTextQuestion.SetSortingOrder(sor+60);
        feather.sortingOrder = sor+1;
        lockImage.sortingOrder = sor+2;
        if (pavementTA != null){
            pavementTA.sortingOrder = sor+1;
        }
        
        star.sortingOrder = sor+1;
        protection.SetSortingOrder(sor+1);
        debugTag.GetComponent<SpriteRenderer>().sortingOrder = sor+1;
        tmpDebug.sortingOrder = sor+2;
        spark.SetSortingOrder(sor+2);
    }

    /// <summary>
    /// Unlike SetLetter, this also replaces startingLetter, so ClearIfBed later restores this
    /// letter.
    /// </summary>
    public void OverrideLetter(string letter){
        this.letter = letter;

        startingLetter = letter;
        tileTextImage.SetLetter(letter);
    }

    public void ShowFeather(){
        feather.gameObject.SetActive(true);
    }

    public void ShowStar(){
        star.gameObject.SetActive(true);
    }

    /// <summary>
    /// Moves the tile to a new cell over 0.2 s. It also updates startPosition so later Move and
    /// Spawn animations use the new cell. SetSorting runs last, so its orders are the ones that
    /// remain.
    /// </summary>
    public void ChangePosition(Vector2Int newPos) {
        pos = newPos;
        if(currentMoveTween.IsActive()) currentMoveTween?.Kill();
        currentMoveTween = transform.DOLocalMove(grid.GetLocalPositionFromPos(pos), 0.2f);

        int sor = 1000+(pos.x - pos.y) * 10;
        body.GetComponent<SpriteRenderer>().sortingOrder = sor;
        tileTextImage.SetSortingOrder(sor+1);
        protection.SetSortingOrder(sor+1);
        spark.SetSortingOrder(sor+4);
        startPosition = grid.GetLocalPositionFromPos(pos);
        SetSorting();
    }

    public void OverrideRandomSprite(Sprite sprite){
        sr.sprite = sprite;
    }

    /// <summary>
    /// Adds one hp. With reveal false, the counter keeps showing the old displayHp until something
    /// else refreshes it.
    /// </summary>
    public void AddProtector(bool reveal = true) {
        hp++;
        if (reveal) {
            displayHp = hp;
            ShowHpAs(displayHp, false);
        }
    }
    public int GetHp() {
        return hp;
    }
    public void SetHp(int newHp) {
        hp = newHp;
        displayHp = hp;
        ShowHpAs(displayHp, false);
    }


    /// <summary>
    /// Raises the body diagonally up-left by 0.05 on each axis and grows the shadow. tSway is reset
    /// when the rise completes, so the sway starts from phase zero.
    /// </summary>
    public void Lift() {
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f, 0.2f).SetEase(Ease.OutCubic)
            .OnComplete(() => {
                lifted2 = true;
                tSway = 0;
            });
        shadow.transform.DOScale(1.05f, 0.2f);
        lifted = true;
    }

    /// <summary>
    /// Does nothing while MainNavigation reports movement. Otherwise the body jumps 0.05 down-right
    /// of its current rest (flat or lifted) and eases back in 0.1 s, with a randomly pitched error
    /// sound.
    /// </summary>
    public void Shake(){
        if (MainNavigation.instance.moving){
            return;
        }
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();

        if (!lifted){
            body.transform.localPosition = bodyStartPosition + Vector2.down*0.05f + Vector2.right*0.05f;
            currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.1f).SetEase(Ease.OutCubic);
        } else {
            body.transform.localPosition = bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f + Vector2.down*0.05f + Vector2.right*0.05f;
            currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f, 0.1f).SetEase(Ease.OutCubic);
        }

        audioSourceError.pitch = Random.Range(0.9f, 1.1f);
        audioSourceError.Play();
        
    }

    public void Thud(){
        audioSourceError2.pitch = Random.Range(0.7f, 0.9f);
        audioSourceError2.Play();
    }

    /// <summary>
    /// Leaves an active tile raised. ForceDrop below lowers it regardless of active.
    /// </summary>
    public void Drop() {
        if (!active) {
            if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
            currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.2f).SetEase(Ease.OutCubic);
            shadow.transform.DOScale(1f, 0.2f);
            lifted = false;
            lifted2 = false;
        }
    }

    public void ForceDrop() {
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.2f).SetEase(Ease.OutCubic);
        shadow.transform.DOScale(1f, 0.2f);
        lifted = false;
        lifted2 = false;
    }
    /// <summary>
    /// Only a tile marked by a non-empty SetLetter call gets its starting letter back.
    /// </summary>
    public void ClearIfBed(){
        if(!bed){
            return;
        }
        letter = startingLetter;
        tileTextImage.SetLetter(letter);
    }

    /// <summary>
    /// A drag: entering with the left button held counts as dragging over this tile. Skipped while
    /// moving, or while mouseDown is still within its cooldown after this tile's own click.
    /// </summary>
    public virtual void OnMouseEnter() {
        if (moving) {
            return;
        }
        if (mouseDown) {

            return;
        }

        hover = true;

        if (Input.GetMouseButton(0)) {
            if (moving) {
                return;
            }
            if (grid is EchoGrid) {
                ((EchoGrid)grid).SetEchoClick(pos);
            }
            grid.DragObject(this);
        }

    }

    /// <summary>
    /// Same as OnMouseEnter, but for a cell position supplied by the caller and without the
    /// mouseDown check.
    /// </summary>
    public virtual void OnMouseEnterEcho(Vector2Int pos) {
        if (moving) {
            return;
        }

        hover = true;

        if (Input.GetMouseButton(0)) {
            if (moving) {
                return;
            }
            if (grid is EchoGrid) {
                ((EchoGrid)grid).SetEchoClick(pos);
            }
            grid.DragObject(this);
        }
    }

    /// <summary>
    /// Leaving the tile clears mouseDown at once, so re-entering can drag without waiting for the
    /// cooldown.
    /// </summary>
    protected void OnMouseExit() {
        if (moving) {
            return;
        }

        hover = false;
        mouseDown = false;
    }

    /// <summary>
    /// A click is forwarded once per press. mouseDown blocks repeats until Update's cooldown or
    /// OnMouseExit clears it, and clicks are ignored while moving or spawning.
    /// </summary>
    public virtual void OnMouseDown() {
        if (moving) {
            return;
        }
        if (spawning) {
            return;
        }
        if (!mouseDown) {
            if (grid is EchoGrid) {
                ((EchoGrid)grid).SetEchoClick(pos);
            }

            grid?.ClickObject(this);

            mouseDown = true;
            mouseDownCooldown = 0.1f;
        }
        
    }


    /// <summary>
    /// ignoreMouseDown lets a caller force the click through even while mouseDown is set. This path
    /// does not set mouseDown itself.
    /// </summary>
    public virtual void OnMouseDownEcho(Vector2Int pos, bool ignoreMouseDown = false) {
        if (moving) {
            return;
        }
        if (spawning) {
            return;
        }
        if (!mouseDown || ignoreMouseDown) {
            if (grid is EchoGrid) {
                ((EchoGrid)grid).SetEchoClick(pos);
            }

            grid.ClickObject(this);
            mouseDownCooldown = 0.1f;
        }
        
    }

    /// <summary>
    /// Tints the tile light gray (0.8) over 0.2 s. An "X" tile also sparks, but only when
    /// isSpelling is true.
    /// </summary>
    public void SetClicked(bool isSpelling = false) {
        clicked = true;
        if(currentColorTween.IsActive()) currentColorTween?.Kill();
        currentColorTween = sr.material.DOColor(new Color(0.8f, 0.8f, 0.8f), "_Color", 0.2f);
        if (letter == "X" && isSpelling) {
            Spark();
        }
    }

    public void Spark() {
        spark.Play();
        audioSourceSpark.Play(0.0f);
    }

    /// <summary>
    /// A black tile keeps its current colour; only the clicked flag is cleared.
    /// </summary>
    public void UnsetClicked() {
        if (!black) {
            if(currentColorTween.IsActive()) currentColorTween?.Kill();
            currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);
        }
        clicked = false;
    }
    /// <summary>
    /// Uses up one hp before blackening. With hp 2 the result is hp 1, not black and no longer
    /// active; with hp 0 the tile becomes black. shouldApplyImmediately decides whether the visuals
    /// update now or wait for a later Splash.
    /// </summary>
    public void Blackout(bool shouldApplyImmediately) {
        if (hp == 0) {
            black = true;
        } else {
            hp--;
            black = false;
            this.active = false;
        }
        if (shouldApplyImmediately) {
            Splash();
        }
        
    }

    /// <summary>
    /// Ignores hp and blackens at once, dropping hp to zero.
    /// </summary>
    public void FullBlackout() {
        black = true;
        hp = 0;
        Splash();
    }

    /// <summary>
    /// The reverse of Blackout: a black tile is un-blackened first; otherwise one hp is added and
    /// the raw hp is shown.
    /// </summary>
    public void HealForOne(bool shouldApplyImmediately) {
        if (black) {
            black = false;
            
            if (shouldApplyImmediately) {
                Splash();
            }
        } else {

            hp++;

            protection.SetHpValue(hp);
            
        }
    }

    /// <summary>
    /// Brings every visual in line with the current state. Crossable tiles (black, or active with
    /// no hp left) get the inverted material. A grey letter marks black tiles and a white letter
    /// marks active zero-hp ones, unless Wave already whitened them. beProjectile skips the colour
    /// change and adds its own impact sound.
    /// </summary>
    public void Splash(bool animate = false, bool beProjectile = false) {
        if (tileTextImage.GetLetter() != letter ){
            tileTextImage.SetLetter(letter);
            tileTextImage.Show();
        }
        if (black || (active && hp == 0)) {
            if (!beProjectile) {
                if(currentColorTween.IsActive()) currentColorTween?.Kill();
                currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);
                sr.material.DOFloat(1, "_Inverted", 0.2f);
            }
            if (!waving) {
                if (active && hp == 0) {
                    tileTextImage.TurnWhite();
                } else {
                    tileTextImage.TurnGray();
                }
                
            }

        } else {

            if (!clicked) {
                if(currentColorTween.IsActive()) currentColorTween?.Kill();
                currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);
            } else {
                if(currentColorTween.IsActive()) currentColorTween?.Kill();
                currentColorTween = sr.material.DOColor(new Color(0.8f, 0.8f, 0.8f), "_Color", 0.2f);
            }

            sr.material.DOFloat(0f, "_Inverted", 0.2f);

            tileTextImage.TurnBlack();

        }
        // Active tiles show one less than hp, clamped at zero: hp 3 shows 2, and hp 0 shows 0.
        if (active) {
            displayHp = Mathf.Max(hp-1, 0);
            ShowHpAs(displayHp, animate);
        } else {
            displayHp = hp;
            ShowHpAs(displayHp, animate);
        }

        // The animated impact knocks a flat body down-right and springs it back. A lifted,
        // inactive body is snapped to rest and then re-lifted. Active lifted tiles are left to
        // their sway.
        if (animate) {
            if (!waving) {
                if (!lifted) {
                    if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
                    body.transform.localPosition = bodyStartPosition + new Vector2(0.05f, -0.1f);
                    currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.2f);
                } else {
                    if (!active) {
                        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
                        body.transform.localPosition = bodyStartPosition;
                        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f, 0.2f);
                    }
                }
            }

            MainAudio.instance.PlayImpact();
            if (beProjectile) {
                audioSourceImpactBe.Play(0.0f);
            }
            

        }
        if (clicked && animate && !lifted) {
            UnsetClicked();
        }

    }

        /// <summary>
        /// Has no effect on alwaysBlacked or superBlacked tiles, which stay black. Blocked or
        /// locked tiles keep a grey letter.
        /// </summary>
        public void UnsetSpent() {
            if (!alwaysBlacked && !superBlacked) {
                black = false;
                sr.enabled = true;
                if(currentColorTween.IsActive()) currentColorTween?.Kill();
                currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);
                sr.material.DOFloat(0, "_Inverted", 0.2f);
                if (!blocked && !locked) {
                    tileTextImage.TurnBlack();
                } else {
                    tileTextImage.TurnGray();
                }
            }
            
        }

    /// <summary>
    /// Reverses one Blackout step in state only; nothing is redrawn here.
    /// </summary>
    public void UnsetSpentAba() {
        if (black) {
            black = false;
        } else {
            hp += 1;
        }
        
    }

    /// <summary>
    /// Marks the tile active and lifts it. With hp 0, displayHp becomes -1, so the tile shows the
    /// crossable look (white letter, inverted material) instead of a counter. swayOffsetCounter is
    /// stored for Update's sway phase.
    /// </summary>
    public void Activate(bool animate = true, int swayOffsetCounter = 0) {
        this.swayOffsetCounter = swayOffsetCounter;
        if(currentColorTween.IsActive()) currentColorTween?.Kill();
        currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);
        displayHp = hp - 1;

        if (displayHp < 0) {
            tileTextImage.TurnWhite();
            sr.material.DOFloat(1f, "_Inverted", 0.2f);
        } else {
            ShowHpAs(displayHp, animate);
        }
        active = true;

        Lift();
    }

    /// <summary>
    /// With shouldApplyImmediately, it restores the full hp count and the black or normal look.
    /// Otherwise only the letter of a tile that was active turns grey. A clicked tile gets its gray
    /// tint re-applied either way.
    /// </summary>
    public void Deactivate(bool shouldApplyImmediately = true) {
        if (shouldApplyImmediately) {
            displayHp = hp;
            ShowHpAs(displayHp, shouldApplyImmediately);

            if (!black) {
                sr.material.DOFloat(0f, "_Inverted", 0.2f);
                if (!blocked && !locked) {
                    tileTextImage.TurnBlack();
                } else {
                    tileTextImage.TurnGray();
                }
            } else {
                sr.material.DOFloat(1f, "_Inverted", 0.2f);
                tileTextImage.TurnGray();
            }

        } else {
            if (active) {
                tileTextImage.TurnGray();
            }
            
        }
        if (clicked) {
            SetClicked();
        }
        active = false;
    }

    /// <summary>
    /// A no-op unless active, and it leaves the body where it is.
    /// </summary>
    public void DeactivateAbaTargetIfActive() {
        if (active) {
            tileTextImage.TurnGray();
            displayHp = hp;
            ShowHpAs(displayHp, false);
            active = false;
        }
        
    }


    public Vector2Int GetPos() {
        return pos;
    }

    /// <summary>
    /// Matches the crossable look that Splash and Activate draw.
    /// </summary>
    public bool CanBeCrossed() {
        return black || (active && hp == 0);
    }

    public bool IsClicked() {
        return clicked;
    }

    /// <summary>
    /// Numeric level tiles never count as spent, even when black.
    /// </summary>
    public bool IsSpent() {
        return black && !isNumber;
    }

    public bool IsBlacked() {
        return black;
    }

    public bool IsBlocked() {
        return blocked || locked;
    }

    public bool IsLocked() {
        return locked;
    }

    /// <summary>
    /// Slides the tile 20 units left (or right) over 1 s. moving stays true, blocking mouse input,
    /// until a later MoveIn completes.
    /// </summary>
    public void MoveOut(float delay, bool forward = true) {
        moving = true;
        if(currentMoveTween.IsActive()) currentMoveTween?.Kill();
        if (forward) {
            currentMoveTween = transform.DOLocalMove(startPosition + Vector2.left*20, 1).SetDelay(delay).SetEase(Ease.InCubic);
        } else {
            currentMoveTween = transform.DOLocalMove(startPosition + Vector2.right*20, 1).SetDelay(delay).SetEase(Ease.InCubic);
        }
    }

    /// <summary>
    /// Starts 20 units to the side opposite MoveOut's default and slides back into startPosition.
    /// moving is cleared only on completion.
    /// </summary>
    public void MoveIn(float delay, bool flip = false) {
        moving = true;
        if(currentMoveTween.IsActive()) currentMoveTween?.Kill();
        if (!flip) {
            transform.localPosition = startPosition + Vector2.right*20;
        } else {
            transform.localPosition = startPosition + Vector2.left*20;
        }
        currentMoveTween = transform.DOLocalMove(startPosition, 1).SetDelay(delay).SetEase(Ease.OutCubic).OnComplete(() => {
            moving = false;
        });
    }

    /// <summary>
    /// Grows the body and shadow from zero scale while fading the material to white. spawning,
    /// which blocks clicks, is cleared when the body's 0.3 s scale tween ends. All tweens wait for
    /// delay first.
    /// </summary>
    public virtual void Spawn(float delay = 0.0f) {
        spawning = true;
        transform.localPosition = startPosition;
        sr.color = new Color(0, 0, 0, 1);
        shadowSr.color = new Color(0, 0, 0, 0);
        shadowSr.transform.localScale = Vector2.zero;
        body.transform.localPosition = Vector2.zero;
        body.transform.localScale = Vector2.zero;
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.5f).SetDelay(delay).SetEase(Ease.OutCubic);
        if(currentColorTween.IsActive()) currentColorTween?.Kill();
        currentColorTween = sr.material.DOColor(Color.white, 0.5f).SetDelay(delay);
        shadowSr.DOColor(Color.white, 0.5f).SetDelay(delay);
        shadowSr.transform.DOScale(Vector2.one, 0.3f).SetDelay(delay+0.05f);
        body.transform.DOScale(Vector2.one, 0.3f).SetDelay(delay).OnComplete(() => {
            spawning = false;
        });
    }

    /// <summary>
    /// Kills every spawn tween and hides the shadow. The body keeps whatever scale it had reached.
    /// </summary>
    public void StopSpawn(){
        shadowSr.transform.localScale = Vector2.zero;
        body.transform.DOKill();
        shadowSr.DOKill();
        shadowSr.transform.DOKill();
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
        if(currentColorTween.IsActive()) currentColorTween?.Kill();
    }

    public void ScaleZero(){
        body.transform.localScale = Vector2.zero;
        shadowSr.transform.localScale = Vector2.zero;
    }

    /// <summary>
    /// Pops the whole tile to full scale after delay, in real time. Random.Range(0,3) returns 0, 1
    /// or 2, so about one spawn in three flickers off and on for 0.1 s each before spawning is
    /// cleared.
    /// </summary>
    public void SpawnPixel(float delay = 0.0f){
        spawning = true;
        transform.localScale = Vector2.zero;
        protection.gameObject.SetActive(false);
        sr.color = new Color(0, 0, 0, 1);
        shadowSr.color = new Color(0, 0, 0, 1);
        shadowSr.transform.localScale = Vector2.one;
        body.transform.localPosition = Vector2.zero;
        if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
        DG.Tweening.DOVirtual.DelayedCall(delay,()=>{
            this.transform.localScale = Vector2.one;
            
            if (Random.Range(0,3) == 2){
                DG.Tweening.DOVirtual.DelayedCall(0.1f,()=>{
                    this.transform.localScale = Vector2.zero;
                    DG.Tweening.DOVirtual.DelayedCall(0.1f,()=>{
                        this.transform.localScale = Vector2.one;
                        spawning = false;
                    },ignoreTimeScale:true);
                },ignoreTimeScale:true);
            } else {
                spawning = false;
            }
        },ignoreTimeScale:true);
        
    }

    /// <summary>
    /// Puts the tile straight into its spawned look without tweens, but keeps the protection
    /// counter hidden.
    /// </summary>
    public virtual void SpawnInstant(){
        body.transform.localPosition = bodyStartPosition;
        sr.color = Color.white;
        shadowSr.color = Color.white;
        shadowSr.transform.localScale =Vector3.one;
        body.transform.localScale = Vector3.one;
        protection.gameObject.SetActive(false);
        spawning = false;
    }

    /// <summary>
    /// The text image is updated only for an empty letter; a non-empty letter is stored and marks
    /// the tile for ClearIfBed. The clicked flag is reset without any colour change.
    /// </summary>
    public void SetLetter(string letter) {

        this.letter = letter;
        if (letter == ""){
            tileTextImage.SetLetter(letter);
        }
        tileTextImage.SetBed(this.letter != "");
        bed = this.letter != "";
        clicked = false;
    }

    /// <summary>
    /// Each step of pitchIncrease raises the pitch by one equal-tempered semitone: 12 gives about
    /// 2.0, one octave up. Silent while MainNavigation reports movement.
    /// </summary>
    public void MakeSound(int pitchIncrease) {
        if (MainNavigation.instance.moving) {
            return;
        }
        audioSourceClick.volume = 1;
        audioSourceClick.pitch = Mathf.Pow(1.05946f, pitchIncrease);
        audioSourceClick.Play();
    }

    protected virtual void ShowHpAs(int i, bool animate = true) {
        protection.SetHpValue(i);
        if (animate) {
            protection.PlayHpEffect(animate);
        }
    }

    /// <summary>
    /// Redraws the counter from hp, showing one less while active. Here it is passed to the counter
    /// without the clamp that Splash applies.
    /// </summary>
    public virtual void UpdateHpStatusEndTurn(bool animate = false) {
        if (active) {
            displayHp = hp-1;
        } else {
            displayHp = hp;
        }
        protection.SetHpValue(displayHp);
        protection.PlayHpEffect(animate);
    }

    public void SetDebugNumber(int number) {
        tmpDebug.text = number.ToString();
    }

    /// <summary>
    /// Runs every frame. It shows the debug tag only while Tab is held in debug mode and a debug
    /// number is set, counts down the click cooldown once the button is up, and sways active lifted
    /// tiles.
    /// </summary>
    protected virtual void Update() {
        if (Input.GetKey(KeyCode.Tab) && PersistenceSystem.instance.isDebugMode()) {
            if (tmpDebug.text != "") {
                debugTag.SetActive(true);
            }
        } else {
            debugTag.SetActive(false);
        }

        if (!Input.GetMouseButton(0) && mouseDown) {
            mouseDownCooldown -= Time.deltaTime;
            if (mouseDownCooldown <= 0) {
                mouseDown = false;
            }
        }

        Vector3 up = Vector2.up*0.05f + Vector2.left*0.05f;
        Vector3 bodyStart = bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f;

        if (active && lifted2) {
            tSway += Time.deltaTime * 10f;

            // The target swings ±0.0375 along the up-left diagonal around the lifted position.
            // tSway grows by 10 per second, so one swing takes about 0.63 s. The 0.1 lerp per
            // frame smooths the follow, at a rate that depends on frame rate.
            body.transform.localPosition = Vector3.Lerp(body.transform.localPosition, bodyStart + (up*0.75f)*(Mathf.Sin(tSway - swayOffsetCounter)), 0.1f);
        }

    }

    /// <summary>
    /// Staggers the wave by cell: pos (4,2) waits (4+1)×0.05 = 0.25 s, in real time. The waving
    /// flag stays set, so later Splash calls leave the body and letter tint alone.
    /// </summary>
    public void Wave(bool raise = true, bool hideIfNoNumber = false) {
        waving = true;
        DG.Tweening.DOVirtual.DelayedCall((pos.x + pos.y*0.5f)*0.05f, ()=>{
            if(currentMoveLocalTween.IsActive()) currentMoveLocalTween?.Kill();
            body.transform.localPosition = bodyStartPosition;
            if (raise) {
                currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up*0.05f + Vector2.left*0.05f, 0.2f);
            }
                if (!isNumber && hideIfNoNumber){
                    tileTextImage.HideFade(0.2f);
                } else{
            tileTextImage.TurnWhite();

                }
            },ignoreTimeScale:true);
            
    }

    /// <summary>
    /// Moves the letter to the UI layer behind other UI (order -20) and then fades it out after
    /// delay.
    /// </summary>
    public virtual void EjectLetter(float delay) {
        
        tileTextImage.SetSortingLayer(SortingLayer.NameToID("UI"));
        tileTextImage.SetSortingOrder(-20);
        DG.Tweening.DOVirtual.DelayedCall(delay, ()=>{tileTextImage.HideFade(0.5f);},ignoreTimeScale:true);
    }

    /// <summary>
    /// Puts the letter back on the body's layer, two orders above it, as SetSorting does.
    /// </summary>
    public virtual void UnejectLetter() {
        tileTextImage.SetSortingLayer(sr.sortingLayerID);
        tileTextImage.SetSortingOrder(sr.sortingOrder+2);
        tileTextImage.Show();
    }

    public void WorldGridLightUp() {
        tileTextImage.TurnWhite();
    }

    public void WorldGridLightDown() {
        tileTextImage.TurnGray();
    }

    /// <summary>
    /// Skips repeated calls with the same value and tiles that are black. Un-highlighting restores
    /// black or grey text depending on blocked or locked.
    /// </summary>
    public void Highlight(bool hl) {
        if (highlighted == hl){
            return;
        }
        if (black){
            return;
        }
        highlighted = hl;
        if (!highlighted){
            backQuestionSr.gameObject.SetActive(false);
            if (!blocked && !locked){
                tileTextImage.TurnBlackInstant();
            } else {
                tileTextImage.TurnGreyInstant();
            }
        } else {
            backQuestionSr.gameObject.SetActive(true);
            tileTextImage.TurnWhiteInstant();
        }
    }

    public void EmitQuestion(string value) {
        tileTextQuestion.Emit(value);
    }

    /// <summary>
    /// Numeric tiles are unblocked first, so a blackened level tile is not also drawn as blocked.
    /// The counter is hidden.
    /// </summary>
    public void setAlwaysBlacked(bool fromStart) {
        if (isNumber){
            blocked = false;
        }
        alwaysBlackedFromStart = fromStart;
        alwaysBlacked = true; 
        FullBlackout();
        protection.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tiles blackened from the start or superBlacked stay black for good.
    /// </summary>
    public void unsetAlwaysBlackedIfNotFromStart() {
        if (alwaysBlackedFromStart){
            return;
        }
        if (superBlacked){
            return;
        }
        if (isNumber){
            blocked = false;
        }
        if (alwaysBlacked) {
            alwaysBlacked = false;
            UnsetSpent();
        }
    }
    public void HideLetter() {
        if (!isNumber) {
            tileTextImage.Hide();
        }
    }
    public void ShowLetter() {
        if (!isNumber) {
            tileTextImage.Show();
        }
    }

    public void unsetAlwaysBlacked() {
        if (black) {
            alwaysBlacked = false;
            UnsetSpent();
        }
    }

    /// <summary>
    /// Turns the tile into an empty, permanently black cell that is no longer a level tile.
    /// </summary>
    public void disableLevel() {
        alwaysBlacked = true;
        letter = "";
        secretLetter = "";
        levelNumber = -1;
        isNumber = false;
        tileTextImage.SetLetter("");
        startingLetter = "";
        Blackout(true);
    }

    public void lockLevel() {
        locked = true;
        lockImage.gameObject.SetActive(true);
        tileTextImage.gameObject.SetActive(false);
    }

    public void unlockLevel() {
        locked = false;
        lockImage.gameObject.SetActive(false);
        tileTextImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ignored in debug mode, so every level stays playable there.
    /// </summary>
    public void blockLevel() {
        if (PersistenceSystem.instance.isDebugMode()){
            return;
        }
        tileTextImage.TurnGray();
        blocked = true;
    }

    public void unblockLevel() {
        tileTextImage.TurnBlack();
        blocked = false;
    }

    /// <summary>
    /// The same -1 as for non-numeric tiles is returned after disableLevel.
    /// </summary>
    public int GetLevel() {
        if (isNumber) {
            return levelNumber;
        }
        return -1;
    }

    /// <summary>
    /// A "=" argument does not mark the tile secret, because the local copy is emptied before the
    /// check.
    /// </summary>
    public void SetSecretLetter(string secretLetter) {
        this.secretLetter = secretLetter;
        if (secretLetter == "=") {
            secretLetter = "";
        }

        if (secretLetter != "") {
            isSecret = true;
        }
    }

    public void Unreveal() {
        HideLetter();
        protection.gameObject.SetActive(false);
        
        isRevealed = false;
    }

    public bool NeedsToBeRevealed() {
        return isSecret && !isRevealed;
    }

    /// <summary>
    /// Does nothing for non-secret, always-blacked or numeric tiles. A tile already revealed just
    /// re-applies the secret letter, either black and hidden or shown with its counter. The first
    /// reveal hides everything and then shows the letter, with the optional smoke effect after a
    /// random 0.3–1.5 s real-time delay.
    /// </summary>
    public void Reveal(bool playEffect, bool alreadyBlacked = false) {
        if (!isSecret){
            return;
        }
        if (alwaysBlacked){
            return;
        }
        if (isNumber) {
            return;
        }
        

        if (isRevealed) {
            if(alreadyBlacked){
                letter = secretLetter;
                HideLetter();
                protection.gameObject.SetActive(false);

                Blackout(true);
            } else {
                letter = secretLetter;
                ShowLetter();
                protection.gameObject.SetActive(true);
                ShowHpAs(GetHp());
            }
            return;
        }

        HideLetter();
        protection.gameObject.SetActive(false);

        letter = secretLetter;
        if (letter != "") {
            tileTextImage.SetLetter(letter);
        } else {
            tileTextImage.SetLetter(letter);
            ShowLetter();
            isRevealed = true;
            return;
        }

        if (playEffect) {
            DOVirtual.DelayedCall(Random.Range(0.3f,1.5f), ()=>{
                // Random.Range(1,4) yields 1, 2 or 3, choosing among three poof animation states.
                smokebombAC.Play("Poof"+Random.Range(1,4));
                audioSourceSmoke.Play(0.0f);
                letter = secretLetter;
                ShowLetter();
                protection.gameObject.SetActive(true);
                ShowHpAs(GetHp());},ignoreTimeScale:true);
        } else {
            ShowLetter();
            protection.gameObject.SetActive(true);
            ShowHpAs(GetHp());
        }
        // Set before the delayed effect runs, so NeedsToBeRevealed turns false at once.
        isRevealed = true;
    }

    public bool IsRevealed() {
        return isRevealed;
    }

    public Color GetSrColor() {
        return sr.material.color;
    }

    public float GetSrInverted() {
        return sr.material.GetFloat("_Inverted");
    }

    public TileTextImage GetTileTextImage(){
        return tileTextImage;
    }

    /// <summary>
    /// Disabling the collider stops Unity's OnMouse callbacks, so the tile ignores clicks while
    /// being edited.
    /// </summary>
    public void setEdited(bool ed){
        isBeingEdited = ed;
        GetComponent<Collider2D>().enabled = !ed;
    }

    public void ShowPavement(){
        if (pavementTA != null){
            pavementTA.enabled = true;

            // Cells in columns 0–4 switch to the alternative pavement sprite; the rest keep the
            // prefab's sprite.
            if ((pos.x < 5)){
                pavementTA.sprite = otherPavementImage;
            }
        }
    }

}
