/*
 * Makes a tile that mirrors another grid tile, the reference, which is bound by SetupRef. Each
 * Update copies the reference's colour, inverted flag, text (until its own letter is ejected),
 * body position, shadow scale and hp onto this tile. Mouse clicks and hovers go to the reference
 * along with the echo's own position, and the state queries return the reference's answers. The
 * end-of-turn hp update and ShowHpAs do nothing, so hp changes come only from the reference and
 * protection animations arrive through its onProtectorPlayAnim event.
 */
using UnityEngine;
using DG.Tweening;

public class GridObjectEcho : GridObject
{
    private GridObject reference;
    private bool ejected;
    /// <summary>
    /// Set when a mouse event is forwarded and cleared at the end of the next Update, so a mouse
    /// down and a mouse enter in the same frame forward only the first.
    /// </summary>
    private bool justClicked;

    private void OnEnable()
    {
        // The shadow starts fully transparent; SpawnInstant makes it white again.
        shadowSr.color = new Color(0f, 0f, 0f, 0f);
    }

    public void SetupRef(GridObject refTile, Vector2Int pos, Grid grid)
    {
        clicked = false;
        black = false;
        active = false;
        lifted = false;
        lifted2 = false;
        pendingUnspend = false;
        highlighted = false;
        alwaysBlacked = false;
        alwaysBlackedFromStart = false;
        // Clears any earlier ejection so that Update goes back to copying the reference's text.
        UnejectLetter();
        ejected = false;
        // The handler on the previous reference is taken off, so only this reference drives it.
        if (reference != null)
            reference.protection.onProtectorPlayAnim -= OnProtectionAnim;
        reference = refTile;
        Setup(grid, pos, reference.letter, false, false);

        protection.gameObject.SetActive(true);
        // Hp is copied once here; after that Update copies it only when it changes.
        protection.SetHpValue(reference.GetHp());
        protection.PlayHpEffect(false);
        // Taken off again by the next SetupRef or when this echo is destroyed.
        reference.protection.onProtectorPlayAnim += OnProtectionAnim;
    }

    private void OnDestroy()
    {
        if (reference != null)
            reference.protection.onProtectorPlayAnim -= OnProtectionAnim;
    }

    public void Lift()
    {
        currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up * 0.05f + Vector2.left * 0.05f, 0.2f).SetEase(Ease.OutCubic);
        shadow.transform.DOScale(1.05f, 0.2f);
        lifted = true;
    }

    public void Shake()
    {
        currentMoveLocalTween?.Kill();
        // Snaps the body 0.05 down and 0.05 right, the opposite of Lift, then eases back over 0.1
        // s, with the error sound pitched at random between 0.9 and 1.1.
        body.transform.localPosition = bodyStartPosition + Vector2.down * 0.05f + Vector2.right * 0.05f;
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.1f).SetEase(Ease.OutCubic);
        audioSourceError.pitch = Random.Range(0.9f, 1.1f);
        audioSourceError.Play();
        print("SHAKE");
    }

    public void Thud()
    {
        // A lower pitch range (0.7 to 0.9) than Shake, with no movement.
        audioSourceError2.pitch = Random.Range(0.7f, 0.9f);
        audioSourceError2.Play();
        print("SHAKE");
    }

    public void Drop()
    {
        currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.2f).SetEase(Ease.OutCubic);
        shadow.transform.DOScale(1f, 0.2f);
        lifted = false;
    }

    public void ClearIfBed()
    {
        // Restores the letter the tile started with and redraws it.
        letter = startingLetter;
        tileTextImage.SetLetter(letter);
    }

    private void OnMouseExit()
    {
        // While moving, the hover and mouseDown flags are left as they are.
        if (moving)
        {            
            return;
        }

        hover = false;
        mouseDown = false;
    }

    public override void OnMouseDown()
    {
        if (moving)
        {
            return;
        }

        if (spawning)
        {
            return;
        }

        print("GRIDOBJECTECHO ON MOUSE DOWN");

        // The reference handles the click, given this echo's position rather than its own.
        if (!justClicked)
        {
            reference.OnMouseDownEcho(pos, false);
            justClicked = true;
        }        
    }

    public override void OnMouseEnter()
    {
        if (!justClicked)
        {
            reference.OnMouseEnterEcho(pos);
            justClicked = true;
        }        
    }

    public void Spark()
    {
        spark.Play();
    }

    public void UnsetClicked()
    {
        // Blacked echoes keep their clicked state and colour; others fade _Color to white over 0.2
        // s.
        if (!black)
        {
            clicked = false;
            currentColorTween?.Kill();
            currentColorTween = sr.material.DOColor(Color.white, "_Color", 0.2f);            
        }
    }

    public Vector2Int GetPos()
    {
        return pos;
    }

    /// <summary>
    /// These queries all return the reference's state, so the echo never answers for itself.
    /// </summary>
    public bool CanBeCrossed()
    {
        return reference.CanBeCrossed();
    }

    public bool IsClicked()
    {
        return reference.IsClicked();
    }

    public bool IsSpent()
    {
        return reference.IsSpent();
    }

    public bool IsBlacked()
    {
        return reference.IsBlacked();
    }

    public bool IsBlocked()
    {
        return reference.IsBlacked();
    }

    public bool IsLocked()
    {
        return reference.IsLocked();
    }

    public override void Spawn(float delay = 0f)
    {
        print("SPAWN: " + delay);
        // The spawning flag blocks OnMouseDown until the 0.3 s scale tween finishes after the
        // delay; the move and colour tweens run for 0.5 s.
        spawning = true;
        transform.localPosition = startPosition;
        sr.color = new Color(0f, 0f, 0f, 1f);
        body.transform.localPosition = Vector2.zero;
        body.transform.localScale = Vector2.zero;
        currentMoveLocalTween?.Kill();
        currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition, 0.5f).SetDelay(delay).SetEase(Ease.OutCubic);
        currentColorTween?.Kill();
        currentColorTween = sr.material.DOColor(Color.white, 0.5f).SetDelay(delay);
        body.transform.DOScale(Vector2.one, 0.3f).SetDelay(delay).OnComplete(() =>
        {
            spawning = false;
        });
    }

    public override void SpawnInstant()
    {
        body.transform.localPosition = bodyStartPosition;
        sr.color = Color.white;
        shadowSr.color = Color.white;
        body.transform.localScale = Vector3.one;        
    }

    public void Wave()
    {
        waving = true;
        // The delay grows along the grid for a diagonal ripple: pos (4,2) gives (4 + 1) × 0.05 =
        // 0.25 s, and (0,0) starts at once.
        DOVirtual.DelayedCall((pos.x + pos.y * 0.5f) * 0.05f, () =>
        {
            currentMoveLocalTween?.Kill();
            body.transform.localPosition = bodyStartPosition;
            currentMoveLocalTween = body.transform.DOLocalMove(bodyStartPosition + Vector2.up * 0.05f + Vector2.left * 0.05f, 0.2f);
            tileTextImage.TurnWhite();
        });
    }

    protected override void Update()
    {
        base.Update();

        // Until SetupRef has run there is nothing to mirror.
        if (reference == null)
        {
            return;
        }

        sr.material.color = reference.GetSrColor();
        sr.material.SetFloat("_Inverted", reference.GetSrInverted());

        if (!ejected)
        {
            // Once ejected, the echo keeps its own text rather than the reference's.
            tileTextImage.CopyValues(reference.GetTileTextImage());

        }

        body.transform.localPosition = reference.body.transform.localPosition;        
        shadow.transform.localScale = reference.shadow.transform.localScale;
        
        if (hp != reference.GetHp())
        {
            hp = reference.GetHp();
            protection.hp = reference.protection.hp;
        }

        if (justClicked)
        {
            justClicked = false;
        }
    }

    private void OnProtectionAnim(string anim)
    {
        // Plays the same animation by name on the echo's protection and copies the broken flag.
        protection.animator.Play(anim);
        protection.broken = reference.protection.broken;
    }

    /// <summary>
    /// Both hp display paths are no-ops here because hp comes from the reference in Update.
    /// </summary>
    public override void UpdateHpStatusEndTurn(bool animate = false)
    {
        return;
    }

    protected override void ShowHpAs(int i, bool animate = true)
    {
        return;
    }

    public override void EjectLetter(float delay)
    {
        // Text copying stops 0.5 s after the call, whatever delay is passed.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            ejected = true;
        });
        base.EjectLetter(delay);
    }
}
