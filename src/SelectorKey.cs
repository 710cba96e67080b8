/*
 * Letter picker that takes typed letters from a keyboard, or falls back to an embedded
 * SelectorFixed for touch, a controller or the noKeyboard setting. Each frame while shown, it
 * picks which of the two is visible, reads any key press, and reports a letter, '?' or an arrow
 * symbol through onSelectCallback with the current tile. Choices made in the SelectorFixed are
 * forwarded through the same callback, so callers subscribe only to this object. Show and Hide
 * drive both pieces together, scaling the keyboard popup over 0.1 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class SelectorKey : Selector
{
    /// <summary>
    /// These are the characters accepted from typed text; the check is made on the upper-cased
    /// first character.
    /// </summary>
    public string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ?";
    public SelectorFixed selectorFixed;
    public Transform keyboardPopup;
    /// <summary>
    /// Kept so that a new Show can stop a running hide whose end would deactivate this object.
    /// </summary>
    private Tween selectorTween;

    /// <summary>
    /// Set by setMode. When false, '?' is ignored both as typed text and from the Shift key
    /// combinations.
    /// </summary>
    private bool canQuestion = true;

    private PlayerControls controls;

    private void Awake()
    {
        // Subscribed in Awake so that forwarding works before the first Show.
        selectorFixed.onSelectCallback += OnSelectorFixedChoose;
    }


    public override void Show()
    {
        if (!shown)
        {
            // Killing the running tween stops a pending hide from deactivating this object after
            // it is shown again.
            if (selectorTween.IsActive()) {
                selectorTween.Kill();
            }

            // Setup here runs SelectorFixed.SetOptions, which picks its letters from the current
            // world rather than from this string.
            selectorFixed.Setup("LOKTABEX");
            selectorFixed.Show();
            keyboardPopup.transform.localScale = Vector2.zero;
            selectorTween = keyboardPopup.DOScale(Vector3.one, 0.1f);
            
            // Activation comes after the tween starts. Update then decides which of the popup and
            // the fixed picker stays visible.
            gameObject.SetActive(true);
            shown = true;
        }
    }

    public bool IsShown() {
        return shown;
    }

    /// <summary>
    /// The fixed picker gets the same tile for its line, and the popup opens at the tile itself.
    /// </summary>
    public override void SetTile(GridObject tile)
    {
        this.tile = tile;
        selectorFixed.SetTile(tile);

        keyboardPopup.position = tile.transform.position;
    }

    public override void Hide()
    {
        if (shown)
        {
            print("SELECTOR QUESTION KEY HIDE");
            // Both pieces hide together, and this object deactivates only once the popup has
            // shrunk.
            selectorTween = keyboardPopup.DOScale(0, 0.1f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
            selectorFixed.Hide();
            shown = false;
        }
    }

    public virtual void Update() {
        if (!shown) {
            return;
        }

        // The popup keyboard is used only with no controller, off mobile and without the
        // noKeyboard setting; otherwise the fixed picker shows. Both are toggled every frame, so a
        // change of input takes effect at once.
        bool useKeyboard = !GamepadCursorManager.instance.usingController
         && !PersistenceSystem.MOBILE;


        if (PersistenceSystem.instance.settingsData.noKeyboard && useKeyboard) {
            useKeyboard = false;
        }

        keyboardPopup.gameObject.SetActive(useKeyboard);
        selectorFixed.gameObject.SetActive(!useKeyboard);

        

        if (Input.anyKeyDown)
        {
            // Typed text is checked first: typing 'b' gives "B". A character not in letters is
            // dropped, but the arrow checks below still run.
            if (Input.inputString.Length > 0)
            {
                string letter = Input.inputString.ToUpper()[0].ToString();
                if (letters.Contains(letter))
                {
                    // Returning here also skips the arrow checks for this frame.
                    if (letter == "?" && !canQuestion) {
                        return;
                    }
                    onSelectCallback?.Invoke(tile, letter.ToUpper());
                }
            } else
            {
                // When the press produces no text, the key codes A to Z are checked in order and
                // the first pressed one is sent.
                if (Input.GetKeyDown(KeyCode.A))
                {
                    onSelectCallback?.Invoke(tile, "A");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.B))
                {
                    onSelectCallback?.Invoke(tile, "B");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.C))
                {
                    onSelectCallback?.Invoke(tile, "C");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.D))
                {
                    onSelectCallback?.Invoke(tile, "D");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.E))
                {
                    onSelectCallback?.Invoke(tile, "E");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.F))
                {
                    onSelectCallback?.Invoke(tile, "F");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.G))
                {
                    onSelectCallback?.Invoke(tile, "G");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.H))
                {
                    onSelectCallback?.Invoke(tile, "H");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.I))
                {
                    onSelectCallback?.Invoke(tile, "I");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.J))
                {
                    onSelectCallback?.Invoke(tile, "J");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.K))
                {
                    onSelectCallback?.Invoke(tile, "K");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.L))
                {
                    onSelectCallback?.Invoke(tile, "L");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.M))
                {
                    onSelectCallback?.Invoke(tile, "M");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.N))
                {
                    onSelectCallback?.Invoke(tile, "N");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.O))
                {
                    onSelectCallback?.Invoke(tile, "O");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    onSelectCallback?.Invoke(tile, "P");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Q))
                {
                    onSelectCallback?.Invoke(tile, "Q");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.R))
                {
                    onSelectCallback?.Invoke(tile, "R");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.S))
                {
                    onSelectCallback?.Invoke(tile, "S");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.T))
                {
                    onSelectCallback?.Invoke(tile, "T");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.U))
                {
                    onSelectCallback?.Invoke(tile, "U");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.V))
                {
                    onSelectCallback?.Invoke(tile, "V");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.W))
                {
                    onSelectCallback?.Invoke(tile, "W");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    onSelectCallback?.Invoke(tile, "X");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Y))
                {
                    onSelectCallback?.Invoke(tile, "Y");
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Z))
                {
                    onSelectCallback?.Invoke(tile, "Z");
                    return;
                }

                // Shift with Slash, LeftBracket or Minus gives a question mark, when the level
                // allows one; see setMode.
                if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && canQuestion)
                {
                    if (Input.GetKeyDown(KeyCode.Slash))
                    {
                        onSelectCallback?.Invoke(tile, "?");
                        return;
                    }

                    if (Input.GetKeyDown(KeyCode.LeftBracket))
                    {
                        onSelectCallback?.Invoke(tile, "?");
                        return;
                    }

                    if (Input.GetKeyDown(KeyCode.Minus))
                    {
                        onSelectCallback?.Invoke(tile, "?");
                        return;
                    }
                }
            }
            


            // Arrows are sent as the symbols '>', '<', '^' and 'v', which appear in the world 11
            // set of SelectorFixed. These checks are reached only if no earlier letter branch
            // returned.
            if (Input.GetKeyDown(KeyCode.RightArrow)) {
                onSelectCallback?.Invoke(tile, ">");
                return;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                onSelectCallback?.Invoke(tile, "<"); 
                return;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                onSelectCallback?.Invoke(tile, "^");
                return;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow)){
                onSelectCallback?.Invoke(tile, "v");
                return;
            }
        }
    }

    /// <summary>
    /// Turns typed '?' on or off; the other letters are unaffected.
    /// </summary>
    public override void setMode(bool hasQuestion)
    {
        this.canQuestion = hasQuestion;
    }

    /// <summary>
    /// The fixed picker's tile argument is replaced by this object's tile, which SetTile keeps in
    /// step with it.
    /// </summary>
    private void OnSelectorFixedChoose(GridObject tile, string letter)
    {
        onSelectCallback?.Invoke(this.tile, letter);
    }

    /// <summary>
    /// Placement belongs to the fixed picker, so fitting is passed on to it.
    /// </summary>
    public override void FitToScreen() {
        selectorFixed.FitToScreen();
    }
}
