/*
 * Drives the in-level interface: setCurrentLevel configures the undo and reset buttons, the level
 * label and star, the dictionary and hint panels, the circles behind the buttons and the prev/next
 * arrows for a given Grid, and hands that Grid this display. Show, Hide, HideInstant, HideALot,
 * SetForEditor and SetForPlay toggle the editing and showing flags, which gate Update's shortcuts
 * and Show. Undo and reset requests from clicks, the right mouse button, Z and R all go through
 * OnClickUndo and OnClickReset to the current Grid, with a sound only when the Grid reports
 * success. Gamepad level navigation arrives through GamepadCursorManager callbacks and works only
 * when setCurrentLevel found a neighbouring level.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class LevelUI : MonoBehaviour {
	public WorldLevelManager wlm;

	/// <summary>
	/// Set only by setCurrentLevel; undo, reset and the keyboard shortcuts do nothing while it is
	/// null.
	/// </summary>
	private Grid currentLevel;

	public CurrentWordDisplay display;
	public UIClickable undoButton;
	public UIClickable resetButton;

	public GameObject topRight;
	public TextMeshPro tmp;

	public SpriteRenderer star;

	public GameObject dictionaryAndHintGroup;
	public GameObject hintButtonAndPanel;
	public LokDictionary dictionary;
	public HintPanel hintPanel;

	private int uiMode = 0;

	/// <summary>
	/// editing is set by SetForEditor and cleared by SetForPlay; while it is true, undo, reset,
	/// Show and Update return at once.
	/// </summary>
	private bool editing;
    /// <summary>
    /// True after Show, ShowForFinalOlko or SetForPlay, false after any hide or SetForEditor;
    /// Update ignores input while it is false.
    /// </summary>
    private bool showing;
    public bool hideTopRight;
    /// <summary>
    /// When true, setCurrentLevel scales in and whitens the circles behind the buttons and Hide
    /// fades them out; when false they are scaled to zero.
    /// </summary>
    public bool showUICircles;


	public Transform undoBack;
    public Transform undoBackSm;
	public Transform resetBack;
    public Transform resetBackSm;
    public Transform backBack;
    public Transform toprightBack;

	public UIClickable arrowPrev;
	public UIClickable arrowNext;

	/// <summary>
	/// When true, setCurrentLevel, Show and SetForPlay never show undo and reset, and
	/// setCurrentLevel also turns off topRight and the dictionary group.
	/// </summary>
	public bool finalOlko;

    /// <summary>
    /// Recomputed on every setCurrentLevel from wlm; OnGamepadLeft and OnGamepadRight act only when
    /// the matching flag is true.
    /// </summary>
    bool canMoveLeft = false;
    bool canMoveRight = false;

	/// <summary>
	/// OnDestroy removes these same two handlers.
	/// </summary>
	void Start () {
		GamepadCursorManager.instance.onNextLevelCallback += this.OnGamepadRight;
		GamepadCursorManager.instance.onPrevLevelCallback += this.OnGamepadLeft;
	}


	void OnDestroy () {
		GamepadCursorManager.instance.onNextLevelCallback -= this.OnGamepadRight;
		GamepadCursorManager.instance.onPrevLevelCallback -= this.OnGamepadLeft;
	}

	//Game
	public virtual void setCurrentLevel(Grid lvl, bool isDaily = false, int tier = 0) {
		print("UI SET CURRENT LEVEL "+(lvl.isSpecial).ToString());
		// Stores the level and hands it this display.
		this.currentLevel = lvl;

		star.enabled = lvl.isSpecial;

		this.currentLevel.display = this.display;

		if (!finalOlko) {
			undoButton.Show(true);
			resetButton.Show(true);
		}
        

        // Daily levels show a dash and the tier, so tier 3 gives "-3"; other levels show the
        // Grid's id string.
        if (isDaily) {
        	tmp.text = "-"+tier.ToString();
        }
        else{
        	tmp.text = lvl.getIdString();        	
        }
		
		// The star's x offset depends only on the label length: a 3-character label puts it at 3 *
		// -0.6 - 0.6 = -2.4.
		tmp.ForceMeshUpdate();
		star.transform.localPosition = new Vector3(tmp.text.Length*-.6f-.6f,0f, 0f);


		// Refreshes the dictionary and clears the hint panel, then closes both, so a new level
		// starts with neither open.
		dictionary.UpdateDictionary();
		hintPanel.Reset();
		dictionary.Close();
		hintPanel.Close();

		print(PersistenceSystem.instance.GetGameData().isDictionaryDiscovered());
		// The group is visible only once the saved game data marks the dictionary as discovered;
		// later checks may still turn it off.
		dictionaryAndHintGroup.SetActive(PersistenceSystem.instance.GetGameData().isDictionaryDiscovered());

        if (!isDaily) {
        	hintPanel.SetHint(lvl.getHint());
        }

        if (!hideTopRight) {
        	topRight.SetActive(true);
        }
        // hideTopRight overrides the discovery check above by hiding the dictionary group again.
        if (hideTopRight) {
        	dictionaryAndHintGroup.SetActive(false);
        	
        }

        undoButton.gameObject.SetActive(true);

        // All four undo and reset circles are zeroed first, then only the small ones are shown on
        // mobile and the large ones elsewhere.
        if (showUICircles) {
        	undoBack.localScale = Vector3.zero;
            undoBackSm.localScale = Vector3.zero;
        	resetBack.localScale = Vector3.zero;
            resetBackSm.localScale = Vector3.zero;
            if (PersistenceSystem.MOBILE) {
                undoBackSm.localScale = Vector3.one;
                resetBackSm.localScale = Vector3.one;
            }
            else{
                undoBack.localScale = Vector3.one;
                resetBack.localScale = Vector3.one;
            }
            backBack.localScale = Vector3.one;
            toprightBack.localScale = Vector3.one;

            undoBack.GetComponent<SpriteRenderer>().color = Color.white;
            undoBackSm.GetComponent<SpriteRenderer>().color = Color.white;
            resetBack.GetComponent<SpriteRenderer>().color = Color.white;
            resetBackSm.GetComponent<SpriteRenderer>().color = Color.white;
            backBack.GetComponent<SpriteRenderer>().color = Color.white;
            toprightBack.GetComponent<SpriteRenderer>().color = Color.white;
        }
        else{
        	// Here the circles may be unassigned, so each is null-checked before being hidden.
        	if (undoBack != null) {
        		undoBack.localScale = Vector3.zero;	
        	}
            if (undoBackSm != null) {
                undoBackSm.localScale = Vector3.zero;   
            }
        	if (resetBack != null) {
        		resetBack.localScale = Vector3.zero;	
        	}
            if (resetBackSm != null) {
                resetBackSm.localScale = Vector3.zero;  
            }
        	if (backBack != null) {
        		backBack.localScale = Vector3.zero;	
        	}
        	if (toprightBack != null) {
        		toprightBack.localScale = Vector3.zero;	
        	}
        }

        resetButton.gameObject.SetActive(true);

        // Runs after the buttons were activated above, so hidden navigation UI or finalOlko
        // switches them back off; the activations must come first.
        if (!MainNavigation.instance.visibleUI || finalOlko) {
        	undoButton.gameObject.SetActive(false);
        	resetButton.gameObject.SetActive(false);
        	dictionaryAndHintGroup.SetActive(false);
        }

        if (!MainNavigation.instance.visibleUI || finalOlko) {
        	topRight.SetActive(false);
        }

        // Hints are hidden for daily levels and for world 0, shown for all others.
        if (isDaily || lvl.getWorldId() == 0) {
        	hintButtonAndPanel.SetActive(false);
        }
        else{
        	hintButtonAndPanel.SetActive(true);
        }
        

        if (lvl is EditorGrid) {
        	(lvl as EditorGrid).playUI = this;
        }

        // Both flags start false; the arrows are only evaluated when arrowNext is assigned, and
        // with no wlm both arrows hide and gamepad navigation stays off.
        canMoveLeft = false;
        canMoveRight = false;

        if (arrowNext != null) {
        	if (wlm != null) {
        		if (wlm.CanMoveToNextLevel()) {
		    		arrowNext.Show(true);
                    canMoveRight = true;
		    	}
		    	else{
		    		arrowNext.Hide();
		    	}
		    	if (wlm.CanMoveToPrevLevel()) {
		    		arrowPrev.Show(true);
                    canMoveLeft = true;
		    	}
		    	else{
		    		arrowPrev.Hide();
		    	}
		    }
		    else{
		    	arrowPrev.Hide();
		    	arrowNext.Hide();
		    }
		    
		}
	}


	/// <summary>
	/// withKey is passed on to Undo; the undo sound plays only when Undo returns true.
	/// </summary>
	public void OnClickUndo(bool withKey = false) {
		if (editing) {
			return;
		}
		if (this.currentLevel != null && this.currentLevel.Undo(withKey)) {
			print("PLAY UNDO");
			MainAudio.instance.PlayUndo();
		}
		
	}


	public void OnClickReset(bool withKey = false) {
		print("RESET");
		if (editing) {
			return;
		}
		// The reset sound plays only when ResetLevel returns true.
		if (this.currentLevel != null && this.currentLevel.ResetLevel(withKey)) {
		MainAudio.instance.PlayReset();
		}
	}

	/// <summary>
	/// Hides the buttons without animation and turns off topRight; unlike Hide it leaves the
	/// display, dictionary and hint panel as they are.
	/// </summary>
	public virtual void HideInstant() {
		this.undoButton.HideInstant();
		this.resetButton.HideInstant();
		this.topRight.SetActive(false);
        showing = false;
	}

	//UI GENERAL 

	public virtual void Hide() {
		this.undoButton.Hide();
		this.resetButton.Hide();
		this.display.Hide();
		this.dictionary.Close();
		this.hintPanel.Close();

		// The circles fade out over 0.2 seconds; the small variants are checked because they can
		// be unassigned.
		if (showUICircles) {
            undoBack.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            if (undoBackSm)
                undoBackSm.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            resetBack.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            if (resetBackSm)
                resetBackSm.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            backBack.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            toprightBack.GetComponent<SpriteRenderer>().DOFade(0, .2f);
            MainVFX.instance.HideBackButton();
        }

        showing = false;
	}

	/// <summary>
	/// Only turns off the dictionary and hint group and stops input handling; buttons and display
	/// stay as they are.
	/// </summary>
	public void HideALot() {
		dictionaryAndHintGroup.SetActive(false);
		showing = false;

	}

	/// <summary>
	/// Repeats the panel reset of setCurrentLevel but leaves the level label, arrows and circles
	/// untouched.
	/// </summary>
	public void Show() {
		if (editing) {
			return;
		}

		if (!finalOlko) {
			undoButton.Show(true);
			resetButton.Show(true);
		}
		

		display.Show();
		
		dictionary.UpdateDictionary();
		hintPanel.Reset();
		dictionary.Close();
		hintPanel.Close();

		showing = true;
	}

	/// <summary>
	/// Hides undo and reset, shows the word display and sets showing, so Update handles input
	/// again.
	/// </summary>
	public void ShowForFinalOlko() {
		
		undoButton.Hide();
		resetButton.Hide();
		display.Show();

		showing = true;
	}

	public void ShowForInfoLevel() {
		tmp.text = "";
	}

	public void ShowUnlock(int worldId = 0) {
		MainVFX.instance.PlayNotificationNextWorldUnlocked(worldId);
	}

	//KEYBOARD CONTROLLER
	protected virtual void Update () {
		// Shortcuts work only when not editing, while showing and with a level set: the right
		// mouse button undoes, Z undoes with withKey true, R resets with withKey true.
		if (editing) {
			return;
		}

		if (!showing) {
			return;
		}

		if (this.currentLevel != null) {

			if (Input.GetMouseButtonDown(1)) {
				OnClickUndo();
			}

			if (Input.GetKeyDown(KeyCode.R)) {
				OnClickReset(true);
			}
			if (Input.GetKeyDown(KeyCode.Z)) {
				OnClickUndo(true);
			}

		}


	}




	// INFORMATION BUTTONS
	public void OnClickDictionaryButton() {
		dictionary.Toggle();
	}

	/// <summary>
	/// Closing the hint panel here and the dictionary in OnOpenHintPanel keeps at most one of the
	/// two open.
	/// </summary>
	public void OnOpenDictionary() {
		this.hintPanel.Close();
	}

	public void OnClickHintButton() {
		hintPanel.Toggle();
	}

	/// <summary>
	/// Advances the hint only while the panel is open.
	/// </summary>
	public void OnClickNextHintButton () {
		if (hintPanel.IsOpen()) {
			hintPanel.ShowNextHint();
		}
	}

	public void OnOpenHintPanel() {
		this.dictionary.Close();
	}

	/// <summary>
	/// Hides topRight, the dictionary group and the buttons at once and blocks input until
	/// SetForPlay.
	/// </summary>
	public void SetForEditor() {
		this.topRight.SetActive(false);
		this.dictionaryAndHintGroup.SetActive(false);
		undoButton.HideInstant();
		resetButton.HideInstant();
		editing = true;
        showing = false;
	}

	/// <summary>
	/// Does not bring back topRight or the dictionary group; those are set by setCurrentLevel.
	/// </summary>
	public void SetForPlay() {
		
		if (!finalOlko) {
			undoButton.Show(true);
			resetButton.Show(true);
		}
		
		editing = false;
        showing = true;
	}

	

	/// <summary>
	/// On mobile only, scales the word display to 1.3 and raises it further on portrait screens:
	/// aspect 0.5 gives y = 5 + 7 * 0.5 = 8.5, while aspect 1 or more keeps y at 5.
	/// </summary>
	public void FitToScreen () {
	    if (PersistenceSystem.MOBILE) {
	        if (Camera.main.aspect < 1.0f) {
	            display.transform.localPosition = new Vector2(0, 5 + 7 * (1 - Camera.main.aspect));
	            display.transform.localScale = Vector2.one*1.3f;
	        }
	        else {

	            display.transform.localPosition = new Vector2(0, 5);
	            display.transform.localScale = Vector2.one*1.3f;
	        }
	    }

	}

	/// <summary>
	/// Both arrow handlers do nothing when wlm is unassigned.
	/// </summary>
	public void OnClickRight() {
		if (this.wlm != null) {
			this.wlm.Next();
		}
	}

	public void OnClickLeft() {
		if (this.wlm != null) {
			this.wlm.Prev();
		}
	}

    /// <summary>
    /// Gamepad versions of the arrows, allowed only when setCurrentLevel found a previous or next
    /// level.
    /// </summary>
    public void OnGamepadLeft() {
        print("LEFT 1");
        if (canMoveLeft) {
            print("LEFT 2");
            OnClickLeft();
        }
    }

    public void OnGamepadRight() {
        print("RIGHT 1");
        if (canMoveRight) {
            print("RIGHT 2");
            OnClickRight();
        }
    }


	
}
