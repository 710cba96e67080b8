/*
 * Tests the level editor through simulated mouse and keyboard input. OpenEditor builds the editor
 * screen by hand, wires each button's OnClick to its EditorLevelUI handler, visits the screen and
 * closes the popup, leaving menu, grid and ui in fields for the tests. Press and ClickSlot send
 * the mouse messages an object would get and toggle mouse buttons around engine frames, and
 * Reachable makes a press fail on a hidden or collider-less object. The board is checked through
 * its level code. The tests cover placing and removing tiles, letters and protectors, test play,
 * the seal flag, text and PNG export and import, and cancelled dialogs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;
using SimpleFileBrowser;
using UnityEngine;
using Xunit;

public class EditorTests
{
    EditorMenu menu;
    EditorGrid grid;
    EditorLevelUI ui;

    // The editor screen as the scene holds it: EditorMenu with its EditorLevelUI (buttons wired to
    // its handlers, the "LOKTABEX?" picker, checkboxes, seal, render texture), its LevelUI and the
    // EditorGrid with the slot prefab; then the visit from the main menu, warning closed.
    void OpenEditor(bool debug = false)
    {
        LevelScreen.Compose();
        // Debug mode is set both as the static flag and as the instance override. Only the text
        // export test asks for it, and that test puts DEBUG back afterwards.
        if (debug) PersistenceSystem.DEBUG = PersistenceSystem.instance.overrideDebug = true;
        GameObject editor = new GameObject("Editor");
        editor.SetActive(false);
        menu = editor.AddComponent<EditorMenu>();
        menu.levelUI = LevelScreen.NewLevelUI(editor, LevelScreen.Manager);

        ui = menu.editorUI = LevelScreen.Add<EditorLevelUI>(editor, "EditorLevelUI");
        // 320 by 180 is the size of the exported PNG and the size SaveAndRead decodes with.
        ui.levelRenderTexture = new RenderTexture(320, 180, 24);
        SelectorKey key = ui.selectorKey = LevelScreen.Add<SelectorKey>(ui.gameObject, "Picker");
        key.keyboardPopup = LevelScreen.Add<Transform>(key.gameObject, "KeyboardPopup");
        // Nine options, one for each letter the picker offers: L, O, K, T, A, B, E, X and ?.
        key.options = Options(key, key.keyboardPopup, 9);
        SelectorFixed fixedPicker = key.selectorFixed = LevelScreen.Add<SelectorFixed>(key.gameObject, "Fixed");
        fixedPicker.options = Options(fixedPicker, fixedPicker.transform, 16);
        fixedPicker.hotspotGroup = LevelScreen.Add<GamepadHotspotGroup>(fixedPicker.gameObject, "Hotspots");
        fixedPicker.hotspotGroup.hotspotObj = fixedPicker.options.Select(o => o.gameObject).ToList();
        LevelScreen.Fill(fixedPicker);
        LevelScreen.Fill(key);
        ui.checkboxArrows = Checkbox("Arrows");
        ui.checkboxClouds = Checkbox("Clouds");
        LevelScreen.Fill(ui);
        // Each button's OnClick is wired here, so the clicks that Press simulates end in these
        // handlers.
        Wire(ui.buttonPlay, ui.Play);
        Wire(ui.buttonGoBackToEdit, () => ui.Edit());
        Wire(ui.buttonEdit1, () => ui.SwapToOnions());
        Wire(ui.buttonEdit2, () => ui.SwapToLetters());
        Wire(ui.buttonExport, ui.PressExport);
        Wire(ui.buttonImport, ui.PressImport);
        Wire(ui.buttonExportText, ui.PressExportText);
        Wire(ui.buttonImportText, ui.PressImportText);
        Wire(ui.buttonClear, ui.Clear);

        GameObject prefab = LevelScreen.GridPrefab(typeof(EditorGrid));
        EditorGrid p = prefab.GetComponent<EditorGrid>();
        // The grid prefab's own slot and UI objects are removed at once. The slot prefab is
        // replaced by one with a BoxCollider2D, because Reachable reads every slot's collider.
        Object.DestroyImmediate(p.editorSlot.gameObject);
        Object.DestroyImmediate(p.editorUI.gameObject);
        p.editorSlot = LevelScreen.Prefab(typeof(EditorSlot)).GetComponent<EditorSlot>();
        p.editorSlot.gameObject.AddComponent<BoxCollider2D>();
        grid = menu.editorGrid = Object.Instantiate(p, editor.transform);
        LevelScreen.Fill(menu);
        menu.popup.SetActive(false);

        menu.Visit();
        Engine.RunFrame();
        menu.OnPopupClose();
        Engine.RunFor(1f);
    }

    /// <summary>
    /// Each option gets a collider so mouse messages can reach it, and a link back to the picker it
    /// belongs to.
    /// </summary>
    static List<SelectorOption> Options(Selector picker, Transform parent, int count) => Enumerable.Range(0, count).Select(i =>
    {
        SelectorOption option = LevelScreen.Add<SelectorOption>(parent.gameObject, "Option" + i);
        option.gameObject.AddComponent<BoxCollider2D>();
        option.selector = picker;
        LevelScreen.Fill(option);
        return option;
    }).ToList();

    EditorCheckbox Checkbox(string name)
    {
        EditorCheckbox box = LevelScreen.Add<EditorCheckbox>(ui.gameObject, name);
        box.gameObject.AddComponent<BoxCollider2D>();
        // A click on the box's own UIClickable flips the box, so Press on a checkbox toggles its
        // value.
        UIClickable click = box.gameObject.AddComponent<UIClickable>();
        LevelScreen.Fill(click);
        click.OnClick.AddListener(box.Toggle);
        box.editorUI = ui;
        LevelScreen.Fill(box);
        return box;
    }

    static void Wire(UIClickable button, UnityEngine.Events.UnityAction action) => button.OnClick.AddListener(action);

    // Mouse messages reach only active objects with an enabled collider, as the engine's input.
    static bool Reachable(Component c) => c.gameObject.activeInHierarchy && c.GetComponent<Collider2D>().enabled;

    /// <summary>
    /// The mouse button is down for exactly one frame after OnMouseDown, so handlers that read
    /// Input see it held. The half second afterwards lets whatever the click started finish.
    /// </summary>
    static void Press(Component button)
    {
        Assert.True(Reachable(button), button.name + " is not clickable");
        button.SendMessage("OnMouseEnter");
        Input.SetMouseButton(0, true);
        button.SendMessage("OnMouseDown");
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        button.SendMessage("OnMouseExit");
        Engine.RunFor(0.5f);
    }

    /// <summary>
    /// Looks the slot up by grid position on each call; Single throws unless exactly one slot has
    /// that position.
    /// </summary>
    EditorSlot Slot(int x, int y) => grid.slotsParent.GetComponentsInChildren<EditorSlot>().Single(s => s.pos == new Vector2Int(x, y));

    /// <summary>
    /// Unlike Press, no OnMouseDown is sent: the click is the button held for one frame while the
    /// slot is hovered. A slot that can't be reached is not hovered, so the press then counts as a
    /// click off the board. Button 1 is the right button.
    /// </summary>
    void ClickSlot(int x, int y, int button = 0, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            EditorSlot slot = Slot(x, y);
            bool hovered = Reachable(slot);
            if (hovered) slot.SendMessage("OnMouseEnter");
            Input.SetMouseButton(button, true);
            Engine.RunFrame();
            Input.SetMouseButton(button, false);
            if (hovered) slot.SendMessage("OnMouseExit");
            Engine.RunFor(0.2f);
        }
    }

    /// <summary>
    /// Only a slot that already holds a tile opens the letter picker, which the assert checks; the
    /// chosen option is then pressed and released.
    /// </summary>
    void Letter(int x, int y, char letter)
    {
        ClickSlot(x, y);
        Assert.True(ui.SelectorShown());
        SelectorOption option = ui.selectorKey.options.Single(o => o.letter == letter.ToString());
        option.SendMessage("OnMouseDown");
        option.SendMessage("OnMouseUp");
        Engine.RunFor(0.2f);
    }

    // L O K and a blank tile in a row: spelling LOK and aiming it at the blank tile wins.
    void PlaceWinnableLevel()
    {
        // Four tiles go on row 5 and letters on the first three, so the fourth stays blank and
        // shows as '#' in the code "4, 1, LOK#".
        foreach (int x in new[] { 3, 4, 5, 6 }) ClickSlot(x, 5);
        Letter(3, 5, 'L');
        Letter(4, 5, 'O');
        Letter(5, 5, 'K');
    }

    /// <summary>
    /// The code is the width, the height, then one line per row from the highest y down. An empty
    /// board gives "".
    /// </summary>
    string Code => grid.ExtractLevelCode(true);

    /// <summary>
    /// Reading the image back gives the level code followed by '$' and three flag digits: "$100"
    /// with arrows on, and "$001" after a win.
    /// </summary>
    string SaveAndRead(string path)
    {
        Press(ui.buttonExport);
        FileBrowser.Answer(path);
        return EditorGridImageProcessor.Load(File.ReadAllBytes(path), new Vector2Int(320, 180));
    }

    void Load(string path)
    {
        Press(ui.buttonImport);
        FileBrowser.Answer(path);
        Engine.RunFor(0.5f);
    }

    static string TempFile(string name) => Path.Combine(Directory.CreateTempSubdirectory("editor-").FullName, name);

    [Fact]
    public void ClicksInEachModePlaceTilesLettersAndProtectors()
    {
        OpenEditor();
        Assert.Equal("", Code);
        // Without debug mode the text export button stays hidden.
        Assert.False(ui.buttonExportText.gameObject.activeSelf);

        ClickSlot(2, 5);
        ClickSlot(3, 5);
        Letter(2, 5, 'T');
        Letter(3, 5, 'A');
        Assert.False(ui.SelectorShown());
        Press(ui.buttonEdit1);
        // After buttonEdit1, each click on a tile adds a protector, written '*' after its cell; on
        // an empty slot the first click lays the tile. So A gets two protectors and (2,4) a tile
        // with one, giving rows "TA**" at y 5 and "#*-" at y 4.
        ClickSlot(3, 5, times: 2);
        ClickSlot(2, 4, times: 2);

        Assert.Equal("2\n2\nTA**\n#*-\n", Code);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void RightClicksTakeOffProtectorsThenTheLetterThenTheTile()
    {
        OpenEditor();
        ClickSlot(4, 4);
        Letter(4, 4, 'B');
        Press(ui.buttonEdit1);
        ClickSlot(4, 4);
        Assert.Equal("1\n1\nB*\n", Code);

        // Each right click undoes one step: first the protector, then the letter, leaving '#'. The
        // tile itself goes only after buttonEdit2.
        ClickSlot(4, 4, 1);
        Assert.Equal("1\n1\nB\n", Code);
        ClickSlot(4, 4, 1);
        Assert.Equal("1\n1\n#\n", Code);
        Press(ui.buttonEdit2);
        ClickSlot(4, 4, 1);
        Assert.Equal("", Code);
        Assert.Null(Slot(4, 4).gridObject);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AnEleventhProtectorOrAClickOutsideTheBoardChangesNothing()
    {
        OpenEditor();
        Press(ui.buttonEdit1);
        // Eleven clicks on an empty slot lay one tile and ten protectors. The twelfth click
        // changes nothing, so a tile holds at most ten protectors.
        ClickSlot(0, 0, times: 11);
        string full = "1\n1\n#**********\n";
        Assert.Equal(full, Code);

        ClickSlot(0, 0);
        Assert.Equal(full, Code);
        // The button is pressed with no slot hovered, so this is a click off the board.
        Input.SetMouseButton(0, true);
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        Engine.RunFor(0.2f);
        Assert.Equal(full, Code);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TestPlayIsWonAndEditReturnsToTheSameLayout()
    {
        OpenEditor();
        PlaceWinnableLevel();
        string layout = Code;
        Assert.Equal("4\n1\nLOK#\n", layout);

        Press(ui.buttonPlay);
        // In test play the slots can't be reached by mouse, so moves go through LevelScreen.Click
        // on the grid.
        Assert.False(Reachable(Slot(3, 5)));
        foreach (int x in new[] { 3, 4, 5 }) LevelScreen.Click(grid, x, 5);
        // Spelling LOK alone does not win; the seal appears only once the word is aimed at the
        // blank tile, and then every tile is blacked.
        Assert.False(ui.sealSR.enabled);
        LevelScreen.Click(grid, 6, 5);
        Assert.True(ui.sealSR.enabled);
        Assert.All(grid.objects, t => Assert.True(t.IsBlacked()));

        // Returning to edit restores the board drawn before play and unblacks every tile.
        Press(ui.buttonGoBackToEdit);
        Assert.Equal(layout, Code);
        Assert.All(grid.objects, t => Assert.False(t.IsBlacked()));
        Assert.True(Reachable(Slot(3, 5)));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheSealFlagOfAnExportFollowsTheWinAndLaterEdits()
    {
        OpenEditor();
        PlaceWinnableLevel();
        Press(ui.buttonPlay);
        foreach (int x in new[] { 3, 4, 5, 6 }) LevelScreen.Click(grid, x, 5);
        Press(ui.buttonGoBackToEdit);

        string path = TempFile("won.png");
        // The last flag digit records the win. After Clear and a load the seal returns visible,
        // and any later edit drops the flags to "$000".
        Assert.EndsWith("$001", SaveAndRead(path));
        Press(ui.buttonClear);
        Assert.False(ui.sealSR.enabled);
        Load(path);
        Assert.True(ui.sealSR.enabled);
        Assert.True(ui.sealSR.color.a > 0);
        Assert.Equal("4\n1\nLOK#\n", Code);

        ClickSlot(0, 0);
        Assert.EndsWith("$000", SaveAndRead(path));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TextExportReadBackByImportGivesTheSameBoard()
    {
        bool debug = PersistenceSystem.DEBUG;
        string clipboard = GUIUtility.systemCopyBuffer;
        try
        {
            // Debug mode shows the text export button, which must be reachable for Press.
            OpenEditor(debug: true);
            ClickSlot(1, 1);
            ClickSlot(2, 1);
            ClickSlot(2, 2);
            Letter(1, 1, 'E');
            Letter(2, 2, '?');
            Press(ui.buttonEdit1);
            ClickSlot(2, 1, times: 2);
            string board = Code;
            // E at (1,1), '?' at (2,2), and a tile with two protectors at (2,1): row y 2 is "-?"
            // and row y 1 is "E#**".
            Assert.Equal("2\n2\n-?\nE#**\n", board);

            Press(ui.buttonExportText);
            Assert.Equal(board, GUIUtility.systemCopyBuffer);
            Press(ui.buttonClear);
            Assert.Equal("", Code);
            Press(ui.buttonImportText);
            Assert.Equal(board, Code);
            // The imported board lands elsewhere on the grid: the '?' drawn at (2,2) comes back at
            // (5,5).
            Assert.Equal("?", Slot(5, 5).gridObject.letter);
            Assert.Empty(Engine.exceptions);
        }
        finally
        {
            PersistenceSystem.DEBUG = debug;
            GUIUtility.systemCopyBuffer = clipboard;
        }
    }

    [Fact]
    public void PngSavedThroughTheBrowserIsAnImageAndLoadsTheSameBoardAndFlags()
    {
        OpenEditor();
        ClickSlot(0, 9);
        ClickSlot(9, 0);
        Letter(9, 0, 'X');
        Press(ui.buttonEdit1);
        ClickSlot(0, 9, times: 10);
        ClickSlot(9, 0, times: 3);
        Press(ui.checkboxArrows);
        string board = grid.ExtractLevelCode();

        string path = TempFile("level.png");
        // Only the arrows checkbox is on, so the flags read 100.
        Assert.Equal(board + "$100", SaveAndRead(path));
        Png png = Png.Open(File.ReadAllBytes(path));
        Assert.Equal((320, 180), (png.Width, png.Height));
        // The y coordinate is flipped as 180 - 1 - 7, because PNG rows run from the top while
        // texture row 0 is the bottom.
        Pixel first = png.GetPixel(6 + 4 * 3 + 1, 180 - 1 - 7);
        Assert.Equal(((byte)'1', (byte)'1', (byte)'1'), (first.R, first.G, first.B));

        Press(ui.buttonClear);
        // Clear resets the checkbox, so the load must set it again from the image's flags.
        Assert.False(ui.checkboxArrows.GetValue());
        Load(path);
        Assert.Equal(board, grid.ExtractLevelCode());
        Assert.True(ui.checkboxArrows.GetValue());
        Assert.False(ui.checkboxClouds.GetValue());
        Assert.False(ui.sealSR.enabled);
        // The ten protectors clicked onto (0,9) read back as 10 hit points.
        Assert.Equal(10, Slot(0, 9).gridObject.GetHp());
        Assert.False(MainNavigation.instance.dialogOpen);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AnImageWithoutALevelCodeLeavesTheEditorRunning()
    {
        OpenEditor();
        ClickSlot(4, 4);
        string path = TempFile("photo.png");
        PngBuilder image = PngBuilder.Create(320, 180, false);
        // A flat grey 320 by 180 image without alpha, carrying no level code.
        for (int x = 0; x < 320; x++) for (int y = 0; y < 180; y++) image.SetPixel(90, 90, 90, x, y);
        File.WriteAllBytes(path, image.Save());

        Load(path);
        // The failed load opens no dialog, keeps the earlier tile, and slots still take clicks.
        Assert.False(MainNavigation.instance.dialogOpen);
        ClickSlot(6, 4);
        Assert.NotNull(Slot(6, 4).gridObject);
        Assert.Contains("#", Code);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ACancelledDialogChangesNothing()
    {
        OpenEditor();
        ClickSlot(4, 4);
        Letter(4, 4, 'K');
        string board = Code;

        // While the import browser is open the grid ignores clicks. Cancelling it and the export
        // browser leaves the board unchanged and lets the grid take clicks again.
        Press(ui.buttonImport);
        ClickSlot(5, 4);
        Assert.Null(Slot(5, 4).gridObject);
        FileBrowser.Cancel();
        Press(ui.buttonExport);
        FileBrowser.Cancel();

        Assert.Equal(board, Code);
        Assert.False(MainNavigation.instance.dialogOpen);
        ClickSlot(5, 4);
        Assert.NotNull(Slot(5, 4).gridObject);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BackspaceInTestPlayTakesBackTheChosenWildcardLetter()
    {
        OpenEditor();
        ClickSlot(3, 5);
        ClickSlot(4, 5);
        Letter(3, 5, 'E');
        Letter(4, 5, '?');
        Press(ui.buttonPlay);
        LevelScreen.Click(grid, 3, 5);
        LevelScreen.Click(grid, 4, 5);
        // Q typed on the wildcard tile shows as Q in the word. Backspace turns it back into '?'
        // and shows the letter chooser again.
        LevelScreen.Key(KeyCode.Q, "q");
        Assert.Equal("EQ", menu.levelUI.display.GetWord());

        LevelScreen.Key(KeyCode.Backspace);

        Assert.Equal("E?", menu.levelUI.display.GetWord());
        Assert.True(grid.selectorSys.questionSelector.IsShown());
        Assert.Empty(Engine.exceptions);
    }
}
