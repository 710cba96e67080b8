using UnityEngine;

/// <summary>
/// A grid's two letter pickers behind one interface: the key picker chooses a letter for a tile
/// (a '?' tile under TA, an empty tile under BE) and the question picker fills the wildcard being
/// spelled. Both pickers' choices are passed on through onSelectCallback. At most one is open:
/// opening the key picker closes the question picker.
/// </summary>
public class SelectorSystem : MonoBehaviour
{
    public SelectorKey keySelector;
    public SelectorQuestionKey questionSelector;

    public Selector.OnSelectCallback onSelectCallback;

    // The typed letters each picker accepts when W is allowed.
    private string keyLetters;
    private string questionLetters;
    private bool inited = false;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Also run when a picker opens, since Awake waits until this object is first active.
    /// </summary>
    void Init()
    {
        if (inited)
        {
            return;
        }
        inited = true;
        keyLetters = keySelector.letters;
        questionLetters = questionSelector.letters;
        keySelector.onSelectCallback += OnSelect;
        questionSelector.onSelectCallback += OnSelect;
    }

    void OnSelect(GridObject tile, string letter)
    {
        onSelectCallback?.Invoke(tile, letter);
    }

    /// <summary>
    /// Opens the key picker for tile. hasQuestion lets '?' be chosen and hasW lets 'W' be typed.
    /// size is the letter count of a tile, always one: a picker chooses one letter.
    /// </summary>
    public void ShowSelector(int size, bool hasQuestion, bool hasW, GridObject tile)
    {
        Init();
        HideQuestionSelector();

        keySelector.letters = hasW ? keyLetters : keyLetters.Replace("W", "");
        keySelector.setMode(hasQuestion);
        keySelector.SetTile(tile);
        keySelector.Show();
    }

    /// <summary>
    /// Opens the question picker under source, the readout glyph of the wildcard, for the tile
    /// spelled there, or moves it there if already open. A wildcard cannot be filled with '?'.
    /// </summary>
    public void ShowQuestionSelector(bool hasW, GameObject source, GridObject tile)
    {
        Init();
        questionSelector.letters = hasW ? questionLetters : questionLetters.Replace("W", "");
        questionSelector.setMode(false);
        if (tile != null)
        {
            questionSelector.SetTile(tile);
        }
        // Placed before Show, since the picker follows its source every frame once shown.
        questionSelector.PlaceSelector(source.transform);
        questionSelector.Show();
    }

    public void HideQuestionSelector()
    {
        questionSelector.Hide();
    }

    public void Hide()
    {
        keySelector.Hide();
        questionSelector.Hide();
    }

    /// <summary>
    /// Closes both pickers at once, with no animation.
    /// </summary>
    public void HideInstant()
    {
        keySelector.HideInstant();
        keySelector.selectorFixed.HideInstant();
        questionSelector.HideInstant();
        questionSelector.selectorFixed.HideInstant();
    }

    /// <summary>
    /// Places the open pickers again after a screen change; a closed one is placed when opened.
    /// </summary>
    public void FitToScreen()
    {
        if (keySelector.IsShown())
        {
            keySelector.FitToScreen();
        }
        if (questionSelector.IsShown())
        {
            questionSelector.FitToScreen();
        }
    }

    public bool isKeySelectorOpen()
    {
        return keySelector.IsShown();
    }
}
