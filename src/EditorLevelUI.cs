/*
 * Runs the editor's buttons, checkboxes, letter selector and win seal for an EditorGrid, and moves
 * levels between the grid and files or the clipboard. setCurrentLevel must be called first,
 * because nearly every method goes through currentLevel. PressExport builds a level code with
 * three flag digits and saves it as a PNG through a file dialog; PressImport loads such a PNG and
 * hands the decoded text to EditorGrid.Import. While a dialog is open, Freeze marks navigation as
 * blocked and the cursor is forced visible, and both success and fail callbacks undo this.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class EditorLevelUI : MonoBehaviour
{
    public TMPro.TextMeshPro tmp;

    public SelectorKey selectorKey;

    /// <summary>
    /// Set by setCurrentLevel; every mode, play, edit and import call goes through it.
    /// </summary>
    EditorGrid currentLevel;

    public UIClickable buttonImport;
    public UIClickable buttonImportText;
    public UIClickable buttonExport;
    public UIClickable buttonExportText;
    public UIClickable buttonEdit1;
    public UIClickable buttonEdit2;
    public UIClickable buttonClear;
    public UIClickable buttonPlay;
    public UIClickable buttonGoBackToEdit;
    
    public UIClickable buttonReddit;

    public EditorCheckbox checkboxArrows;
    public EditorCheckbox checkboxClouds;

    public RenderTexture levelRenderTexture;
    private Texture2D levelTexture;

    private bool choosingFile;
    private bool wasCursorVisible;

    public SimpleFileBrowser.UISkin skin;

    public SpriteRenderer sealSR;

    public AudioSource asLetter;
    public AudioSource asGoEdit;
    public AudioSource asGoPlay;
    public FancyAudioSource asTile;

    public AudioSource asSelectMode;

    public AudioSource asClear;

    void Awake()
    {
        // Letters chosen in the selector come back through OnSelectorSelect.
        selectorKey.onSelectCallback += OnSelectorSelect;
        selectorKey.HideInstant();

        SimpleFileBrowser.FileBrowser.Skin = skin;
    }

    /// <summary>
    /// Calls Edit and SwapToLetters with sound off, so wiring up a level plays no sounds.
    /// </summary>
    public void setCurrentLevel(EditorGrid lvl, bool isDaily = true, int tier = 0)
    {
        tmp.text = "EDIT";

        currentLevel = lvl;
        Edit(false);
        SwapToLetters(false);
    }

    public void HideInstant()
    {
        tmp.enabled = false;
    }

    public void ShowSelector(GridObject target)
    {

        selectorKey.Setup("LOKTABEX?");
        selectorKey.SetTile(target);
        selectorKey.Show();
    }

    public bool SelectorShown()
    {
        return selectorKey.IsShown();
    }

    /// <summary>
    /// Changing a letter changes the level, so any win seal is hidden.
    /// </summary>
    private void OnSelectorSelect(GridObject selTile, string letter)
    {
        selTile.OverrideLetter(letter);

        selectorKey.Hide();
        HideSeal();

        asLetter.Play();
    }

    /// <summary>
    /// The button of the active mode is drawn at half alpha: buttonEdit1 in letters mode,
    /// buttonEdit2 in onions mode.
    /// </summary>
    public void SwapToLetters(bool playSound = true)
    {
        currentLevel.mode = EditorGrid.EDITORMODE.LETTERS;
        buttonEdit2.Show(false, false);
        buttonEdit1.Show(true, false);
        buttonEdit2.alpha = 1;
        buttonEdit1.alpha = 0.5f;

        if (playSound)
            asSelectMode.Play();
    }

    public void SwapToOnions(bool playSound = true)
    {
        currentLevel.mode = EditorGrid.EDITORMODE.ONIONS;
        buttonEdit2.Show(true, false);
        buttonEdit1.Show(false, false);
        buttonEdit2.alpha = 0.5f;
        buttonEdit1.alpha = 1;

        // Leaving letter mode also closes any open letter selector.
        selectorKey.Hide();

        if (playSound)
            asSelectMode.Play();
    }

    public void Play()
    {
        currentLevel.Play();

        buttonEdit1.Hide();
        buttonEdit2.Hide();
        buttonExport.Hide();
        buttonExportText.Hide();
        buttonImport.Hide();
        buttonImportText.Hide();
        buttonPlay.Hide();
        buttonGoBackToEdit.Show(true, false);
        buttonClear.Hide();
        buttonReddit.Hide();

        selectorKey.Hide();

        // The checkbox values are copied onto the grid before test-play, and the checkboxes stay
        // locked until Edit re-enables them.
        currentLevel.allowArrows = checkboxArrows.GetValue();
        currentLevel.allowClouds = checkboxClouds.GetValue();

        checkboxArrows.Disable();
        checkboxClouds.Disable();

        asGoPlay.Play();
    }

    public void Edit(bool playSound=true)
    {
        buttonImport.Show(true, false);
        // The text import and export buttons are hidden at once and shown again only in debug
        // mode.
        buttonImportText.HideInstant();

        if (PersistenceSystem.instance.isDebugMode())
            buttonImportText.Show(true, false);

        buttonExport.Show(true, false);

        buttonExportText.HideInstant();

        if (PersistenceSystem.instance.isDebugMode())
            buttonExportText.Show(true, false);

        buttonEdit1.Show(true, false);
        buttonEdit2.Show(true, false);
        buttonPlay.Show(true, false);
        buttonGoBackToEdit.Hide();
        currentLevel.Edit();
        currentLevel.ResetLevel(false, false, true);

        buttonClear.Show(true, false);
        buttonReddit.Show(true, false);

        checkboxArrows.Reenable();
        checkboxClouds.Reenable();

        if (playSound)
            asGoEdit.Play();
    }

    void Update()
    {
        // Handle rightclick
        if(Input.GetMouseButtonDown(1))
            selectorKey.Hide();
    }

    /// <summary>
    /// Copies the cropped code, with no "$" flags, to the clipboard.
    /// </summary>
    public void PressExportText()
    {
        GUIUtility.systemCopyBuffer = currentLevel.ExtractLevelCode(true);
    }

    public void PressExport()
    {
        // Full 10 by 10 code, then "$" and three digits for arrows, clouds and seal; for example,
        // arrows on, clouds off and seal shown add "$101".
        string code = currentLevel.ExtractLevelCode();
        code = code + "$";
        if (checkboxArrows.GetValue())
        {
            code += "1";
        }
        else
        {
            code += "0";
        }
        if (checkboxClouds.GetValue())
        {
            code += "1";
        }
        else
        {
            code += "0";
        }
        if (sealSR.enabled)
        {
            code += "1";
        }
        else
        {
            code += "0";
        }

        // Built before the dialog opens, so the image holds the frame last rendered at this
        // moment. The image of an earlier export is released first.
        if (levelTexture != null)
            Destroy(levelTexture);
        levelTexture = EditorGridImageProcessor.CreateImage(levelRenderTexture, code);


        print(code);

        // The cursor is forced visible and navigation frozen until OnSaveSuccess or OnSaveFail
        // undoes both.
        CursorManager.instance.OverrideVisible(true);

        SimpleFileBrowser.FileBrowser.ShowSaveDialog(OnSaveSuccess, OnSaveFail, SimpleFileBrowser.FileBrowser.PickMode.Files, false, "", "level.png", "Save As", "Save");
        Freeze();
    }

    private void OnSaveSuccess(string[] paths)
    {
        // An empty path writes nothing, and a write error is only printed; either way the dialog
        // state is undone.
        if (paths[0] != "")
        {
            try
            {
                byte[] bytes = levelTexture.EncodeToPNG();
                System.IO.File.WriteAllBytes(paths[0], bytes);
            }
            catch (Exception ex)
            {
                print(ex.Message);
            }
        }

        Unfreeze();
        CursorManager.instance.OverrideVisible(false);
    }

    private void OnSaveFail()
    {
        Unfreeze();
        CursorManager.instance.OverrideVisible(false);
    }

    public void PressImportText()
    {
        string levelText = GUIUtility.systemCopyBuffer;

        currentLevel.Import(levelText);
    }

    public void PressImport()
    {
        CursorManager.instance.OverrideVisible(true);
        SimpleFileBrowser.FileBrowser.ShowLoadDialog(OnLoadSuccess, OnLoadFail, SimpleFileBrowser.FileBrowser.PickMode.Files, false, "", "", "Load level", "Load");
        Freeze();
    }

    private void OnLoadSuccess(string[] paths)
    {

        if (paths[0].Length != 0)
        {
            // The PNG is decoded using the render texture's size, and any exception from Import is
            // swallowed.
            byte[] fileContent = System.IO.File.ReadAllBytes(paths[0]);

            Vector2Int levelTextureSize = new Vector2Int(levelRenderTexture.width, levelRenderTexture.height);
            string levelText = EditorGridImageProcessor.Load(fileContent, levelTextureSize);
            print(levelText);

            try
            {
                currentLevel.Import(levelText);
            }
            catch (Exception)
            {

            }
        }

        CursorManager.instance.OverrideVisible(false);
        Unfreeze();
    }

    private void OnLoadFail()
    {
        CursorManager.instance.OverrideVisible(false);
        Unfreeze();
    }

    /// <summary>
    /// dialogOpen is shared with MainNavigation and EditorMenu, so opening a file dialog marks the
    /// app as in a dialog.
    /// </summary>
    private void Freeze()
    {
        choosingFile = true;
        MainNavigation.instance.dialogOpen = true;
    }

    private void Unfreeze()
    {
        choosingFile = false;
        MainNavigation.instance.dialogOpen = false;
    }

    public void Clear()
    {
        // Re-runs EditorSetup, which empties every slot and resets the checkboxes and seal through
        // ResetUI.
        currentLevel.EditorSetup(this);
        HideSeal();
        asClear.Play();
    }

    public void ShowSeal()
    {
        sealSR.enabled = true;

        sealSR.transform.localScale = Vector2.zero;

        sealSR.transform.DOScale(Vector3.one, 0.2f).SetDelay(1);

        // A fade started by HideSeal would otherwise clear the colour set here.
        sealSR.DOKill();
        var col = MainVFX.instance.getUIColor();
        col.a = 0.25f;
        sealSR.color = col;
    }

    public void HideSeal()
    {
        // PressExport reads enabled as the seal flag.
        sealSR.enabled = false;
        sealSR.DOColor(Color.clear, 0.2f);
    }

    public void ResetUI()
    {
        HideSeal();
        checkboxClouds.ToggleOff();
        checkboxArrows.ToggleOff();
    }

    public void SetState(bool arrowsAllowed, bool cloudsAllowed, bool seal)
    {
        // Applied on import from the flag digits after "$".
        checkboxClouds.SetState(cloudsAllowed);
        checkboxArrows.SetState(arrowsAllowed);
        if (seal)
        {
            ShowSeal();
        } else
        {
            HideSeal();
        }
    }

    public void PlayTile()
    {
        asTile.Play(0);
    }

    public void ClickReddit()
    {
        Application.OpenURL("https://community.example/levels/");
    }
    public void CloseSelector()
    {
        selectorKey.Hide();
    }
}
