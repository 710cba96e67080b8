/*
 * Level tests that open a level of the table through LevelScreen, drive it with clicks, keys and
 * drags, and then check tiles, grid state, undo and reset, saving, the final echo level,
 * monuments, HUD panels and the solver. Each test calls Open, OpenFinal or Compose, so each one
 * starts on a new save folder and a newly composed screen. The static helpers turn cell
 * coordinates into clicks and into rows of letters, with y counted from the bottom row. Most tests
 * end by asserting that Engine.exceptions is empty, so errors thrown inside the frame loop also
 * fail them.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static LevelScreen;

public class LevelTests
{
    /// <summary>
    /// Clicks the cells in the order given, and each Click runs its own frames, so a word is
    /// spelled exactly as a player would tap it letter by letter.
    /// </summary>
    static void Spell(Grid grid, params (int x, int y)[] cells)
    {
        foreach (var (x, y) in cells) Click(grid, x, y);
    }

    /// <summary>
    /// Only for a cell that holds a tile: Tile returns null for an empty cell, as the first test
    /// shows for (0,0) of level 0-2.
    /// </summary>
    static bool Black(Grid grid, int x, int y) => Tile(grid, x, y).IsBlacked();

    /// <summary>
    /// Reports whether any delegate in the invocation list is bound to the target; a null list
    /// means nothing is subscribed.
    /// </summary>
    static bool Handles(Delegate handlers, object target) => handlers != null && handlers.GetInvocationList().Any(d => d.Target == target);

    /// <summary>
    /// Joins the letters of row y from column from up to size.x - 1, so every cell in that range
    /// must hold a tile; in level 0-2 the bottom row starts at x = 1, which gives "LOK".
    /// </summary>
    static string Row(Grid grid, int y, int from = 0) =>
        string.Concat(Enumerable.Range(from, grid.size.x - from).Select(x => Tile(grid, x, y).letter));

    [Fact]
    public void LevelLoadsWithItsLettersPositionsAndProtectors()
    {
        // Indices are 0-based, so world 0 level 2 is the level the HUD labels "1-3" below.
        Grid grid = Open(0, 2);

        Assert.Equal(7, grid.objects.Count);
        Assert.Equal("LOKE", Row(grid, 1));
        Assert.Equal("LOK", Row(grid, 0, 1));
        Assert.Null(Tile(grid, 0, 0));
        // Sorting by -y and then by x reads the top row left to right and then the bottom row, so
        // the third entry, hp 1, is the tile at (2,1), the same tile whose protection is checked
        // next.
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0 }, grid.objects.OrderBy(t => -t.pos.y).ThenBy(t => t.pos.x).Select(t => t.hp));
        Assert.Equal(1, Tile(grid, 2, 1).protection.hp);
        Assert.All(grid.objects, t => Assert.True(t.transform.localPosition == (Vector3)grid.GetLocalPositionFromPos(t.pos)));
        Assert.Equal("A tile with a shield takes two hits.", grid.tmp.text);
        Assert.Equal("1-3", UI.tmp.text);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void LokBlacksOutItsWordAndTheClickedTile()
    {
        Grid grid = Open(0, 1);
        // L, O and K along the top row make the word; the grid then waits in the LOK state for a
        // target click.
        Spell(grid, (0, 1), (1, 1), (2, 1));
        Assert.Equal(Grid.State.LOK, grid.state);

        // The three tiles of the word and the clicked (3,0) go dark, so sorting the dark tiles by
        // x reads L, O, K and then the clicked tile's letter; (3,1) and (0,0) stay lit.
        Click(grid, 3, 0);

        Assert.Equal(Grid.State.SPELLING, grid.state);
        Assert.Equal("LOKE", string.Concat(grid.objects.Where(t => t.IsBlacked()).OrderBy(t => t.pos.x).Select(t => t.letter)));
        Assert.True(Black(grid, 3, 0) && !Black(grid, 3, 1) && !Black(grid, 0, 0));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TlakBlacksOutTwoTilesInLine()
    {
        Grid grid = Open(2, 0);
        Spell(grid, (0, 1), (1, 1), (2, 1), (3, 1));
        Assert.Equal(Grid.State.TLAK, grid.state);

        // The first target click leaves (0,0) lit; every tile is dark only after the second click,
        // at (3,0).
        Click(grid, 0, 0);
        Assert.False(Black(grid, 0, 0));
        Click(grid, 3, 0);

        Assert.All(grid.objects, t => Assert.True(t.IsBlacked()));
        Assert.Equal(Grid.State.SPELLING, grid.state);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TaBlacksOutEveryTileOfTheClickedLetter()
    {
        Grid grid = Open(1, 0);
        Spell(grid, (0, 0), (1, 0));
        Assert.Equal(Grid.State.TA, grid.state);

        // The first two tiles spell TA, and clicking (2,0) then darkens every tile of the level.
        Click(grid, 2, 0);

        Assert.All(grid.objects, t => Assert.True(t.IsBlacked()));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BeWritesThePickedLetterOnABlankTile()
    {
        Grid grid = Open(2, 1);
        Spell(grid, (0, 0), (1, 0));
        Assert.Equal(Grid.State.BE, grid.state);
        // Clicking (0,1) opens no picker; clicking (2,1) does, and typing K closes it and makes
        // the top row read LOKE.
        Click(grid, 0, 1);
        Assert.False(grid.selectorSys.isKeySelectorOpen());

        Click(grid, 2, 1);
        Assert.True(grid.selectorSys.isKeySelectorOpen());
        Key(KeyCode.K, "k");

        Assert.False(grid.selectorSys.isKeySelectorOpen());
        Assert.Equal("LOKE", Row(grid, 1));
        Assert.True(Black(grid, 0, 0) && Black(grid, 1, 0) && !Black(grid, 2, 1));
        Spell(grid, (0, 1), (1, 1), (2, 1), (3, 1));
        Assert.All(grid.objects, t => Assert.True(t.IsBlacked()));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void UndoPutsBackTheWordInProgressThenTheLastMove()
    {
        Grid grid = Open(0, 1);
        Spell(grid, (0, 1), (1, 1), (2, 1), (3, 1));
        Spell(grid, (0, 0), (1, 0));

        // The first undo drops only the word in progress: no tile stays clicked and the earlier
        // blackout of (3,1) remains.
        Key(KeyCode.Z);
        Assert.Empty(grid.clickedTiles);
        Assert.False(Tile(grid, 0, 0).IsClicked());
        Assert.True(Black(grid, 3, 1));

        // The second undo takes back the finished word, and spelling both rows afterwards still
        // solves the level.
        Key(KeyCode.Z);
        Assert.DoesNotContain(grid.objects, t => t.IsBlacked());
        Assert.Equal(Grid.State.SPELLING, grid.state);
        Spell(grid, (0, 0), (1, 0), (2, 0), (3, 0));
        Spell(grid, (0, 1), (1, 1), (2, 1), (3, 1));
        Assert.True(grid.IsSolved());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ResetPutsBackTheWholeLevel()
    {
        Grid grid = Open(0, 2);
        // LOK aimed at the shielded (2,1), and then a two-letter word left in progress, before the
        // reset.
        Spell(grid, (1, 0), (2, 0), (3, 0), (2, 1));
        Spell(grid, (0, 1), (1, 1));

        Key(KeyCode.R);

        Assert.DoesNotContain(grid.objects, t => t.IsBlacked() || t.IsClicked());
        Assert.Equal(1, Tile(grid, 2, 1).hp);
        Assert.Empty(grid.clickedTiles);
        // An index of 0 shows the reset also rewound the command history.
        Assert.Equal(0, grid.commandManager.index);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BlackingOutEveryTileWinsOnceAndSavesTheLevel()
    {
        Grid grid = Open(0, 0);
        int wins = 0;
        // Counts the win callbacks; spelling the bottom row wins, and the later click, undo, reset
        // and three seconds of frames must neither fire the callback again nor relight any tile.
        grid.onCompleteCallback += () => wins++;

        Spell(grid, (0, 0), (1, 0), (2, 0), (3, 0));
        Assert.Equal(1, wins);
        Click(grid, 0, 0);
        Key(KeyCode.Z);
        Key(KeyCode.R);
        Engine.RunFor(3f);

        Assert.Equal(1, wins);
        Assert.All(grid.objects, t => Assert.True(t.IsBlacked()));
        Assert.Equal(1, Manager.GetCurrentLevel().GetLevelNumber());
        Assert.Empty(Engine.exceptions);
        // Running Program.Run again on the same folder and then reading PersistenceSystem checks
        // that 0-0 is recorded as completed and 0-1 is not.
        Program.Run(Folder);
        Assert.True(PersistenceSystem.instance.GetGameData().isLevelCompleted(0, 0));
        Assert.False(PersistenceSystem.instance.GetGameData().isLevelCompleted(0, 1));
    }

    [Fact]
    public void OffLineClicksAndWordsThatAreNoPowerChangeNothing()
    {
        Grid grid = Open(0, 1);
        // OKE starts off the first letter and is no power word; the clicks at (3,0) and (0,0) are
        // then off the line, so only the three typed tiles stay clicked and no command is
        // recorded.
        Spell(grid, (1, 1), (2, 1), (3, 1));
        Click(grid, 3, 0);
        Click(grid, 0, 0);

        Assert.Equal(new[] { Tile(grid, 1, 1), Tile(grid, 2, 1), Tile(grid, 3, 1) }, grid.clickedTiles);
        Assert.False(Tile(grid, 3, 0).IsClicked() || Tile(grid, 0, 0).IsClicked());
        Assert.Equal("OKE", LevelScreen.Display.GetWord());
        Assert.Equal(Grid.State.SPELLING, grid.state);
        Assert.Equal(0, grid.commandManager.index);
        Assert.DoesNotContain(grid.objects, t => t.IsBlacked());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ProtectorTakesAHitBeforeTheTileGoesDark()
    {
        Grid grid = Open(0, 2);
        // LOK on the bottom row aimed at (2,1): the word's end tiles go dark while the shielded
        // target only drops from hp 1 to 0.
        Spell(grid, (1, 0), (2, 0), (3, 0), (2, 1));

        GridObject shielded = Tile(grid, 2, 1);
        Assert.False(shielded.IsBlacked());
        Assert.Equal(0, shielded.hp);
        Assert.True(Black(grid, 1, 0) && Black(grid, 3, 0));

        Spell(grid, (0, 1), (1, 1), (2, 1), (3, 1));
        Assert.True(shielded.IsBlacked());
        Assert.True(grid.IsSolved());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void FinalLevelWinsWhenItsRealTilesAreDark()
    {
        EchoGrid grid = OpenFinal();
        // The block has 16 tiles and its bottom row starts at hp 1, so spelling all four rows once
        // is not enough; the level is solved only after the bottom row is spelled a second time.
        Assert.Equal(16, grid.objects.Count);
        Assert.Equal("LOKE", Row(grid, 0));
        Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(1, Tile(grid, x, 0).hp));

        for (int y = 0; y < 4; y++) Spell(grid, (0, y), (1, y), (2, y), (3, y));
        Assert.False(grid.IsSolved());
        Spell(grid, (0, 0), (1, 0), (2, 0), (3, 0));
        Engine.RunFor(1f);

        Assert.True(grid.IsSolved());
        Assert.True(PersistenceSystem.instance.GetGameData().isFinalLevelCompleted());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void MonumentIsBuiltWhenEveryPieceIsOnItsSlotsAndUndoReturnsAPiece()
    {
        // World index 12 opens the monuments prefab; dragging each piece's first tile onto the
        // cells (0,0) and (2,0) builds the monument, which reads LOKE.
        MonumentsGrid grid = (MonumentsGrid)Open(12, 0);
        MonumentPiece[] pieces = grid.GetComponentsInChildren<MonumentPiece>();
        Drag(pieces[0].tiles[0], grid.GetPositionFromPos(new Vector2(0, 0)));
        Assert.False(grid.IsBuilt());
        Drag(pieces[1].tiles[0], grid.GetPositionFromPos(new Vector2(2, 0)));

        Assert.True(grid.IsBuilt());
        Assert.Equal("LOKE", Row(grid, 0));

        // Undo returns only the last piece: pieces[1] goes back to the dropped position
        // (-100,-100), pieces[0] stays at (0,0), and the grid holds no tiles.
        Key(KeyCode.Z);
        Assert.False(grid.IsBuilt());
        Assert.Empty(grid.objects);
        Assert.Equal(Vector2Int.one * -100, pieces[1].GetDroppedPos());
        Assert.Equal(Vector2Int.zero, pieces[0].GetDroppedPos());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void WordDisplayStartsEmpty()
    {
        Open(0, 1);

        // Right after the level opens, the word display has no characters and its back square has
        // zero size.
        Assert.Empty(LevelScreen.Display.charsTransform.GetComponentsInChildren<DisplayTextCharacter>());
        Assert.Equal(Vector2.zero, LevelScreen.Display.backSquare.size);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void HintPanelReopensAfterItsHintsGetFewer()
    {
        Open(0, 1);
        // The panel's link to the HUD is set by hand before its buttons are used; two next-hint
        // clicks show "LOK\nLOK".
        UI.hintPanel.ui = UI;
        UI.OnClickHintButton();
        UI.OnClickNextHintButton();
        UI.OnClickNextHintButton();
        Assert.Equal("LOK\nLOK", UI.hintPanel.hintText.text);

        UI.hintPanel.SetHint("TA");
        // After SetHint cuts the list down to one hint, pressing the button twice must show that
        // single hint again.
        UI.OnClickHintButton();
        UI.OnClickHintButton();

        Assert.Equal("TA", UI.hintPanel.hintText.text);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void SolverInASceneAndGeneratorBoardsSeeTheLevelAsItIs()
    {
        Compose();
        // Adding the solver to the composed scene and running one frame makes it solve its layout
        // in its own frame code.
        LOKSolver solver = Add<LOKSolver>(Map.gameObject, "Solver");
        solver.levelTilesData = "4\n1\nLOKE";
        Engine.RunFrame();
        Assert.Equal("LOK", solver.firstSolution.Single().word);

        // TA aimed at K: the T with a protector keeps one hp, so the level stays unsolved.
        Assert.False(LOKSolver.Solve("3\n1\nT*AK"));
        Assert.True(LOKSolver.Solve("3\n1\nTAK"));

        // A generator board's clone knows the letters already on it ("F" when none is unused).
        GenLevelBoard board = new GenLevelBoard();
        board.AddTile(Vector2Int.zero, "D", 1, true);
        Assert.Equal("F", board.Clone().GetUnusedTileValue(new[] { "D" }));
    }

    [Fact]
    public void UndoWhileTheProjectileWaitsStopsItsFlight()
    {
        Grid grid = Open(0, 1);
        // Undo comes right after the target click, before the projectile lands; after two seconds
        // no projectile is left and no tile is dark.
        Spell(grid, (0, 1), (1, 1), (2, 1));
        Click(grid, 3, 0);
        Key(KeyCode.Z);
        Engine.RunFor(2f);

        Assert.Empty(LevelScreen.Display.projectilesTransform.GetComponentsInChildren<LokiteProjectile>());
        Assert.DoesNotContain(grid.objects, t => t.IsBlacked());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void PickerStaysInFrontAtTheTopAndReopensRightAfterClosing()
    {
        Grid grid = Open(2, 1);
        SelectorFixed picker = grid.selectorSys.keySelector.selectorFixed;
        picker.Show();
        Engine.RunFor(0.5f);
        // Hide followed at once by Show must leave the picker active after its animations have
        // run.
        picker.Hide();
        picker.Show();
        Engine.RunFor(0.5f);
        Assert.True(picker.gameObject.activeSelf);

        // A picker whose top would leave the screen moves down and stays in front of the grid.
        Selector plain = Add<Selector>(grid.gameObject, "Picker");
        plain.top = Add<Transform>(plain.gameObject, "Top");
        plain.top.localPosition = new Vector3(0, 20, 0);
        plain.SetTile(Tile(grid, 0, 1));
        Assert.Equal(-1, plain.transform.position.z);
        Assert.True(plain.transform.position.y < 0);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void DestroyedEndingLetsGoOfTheGamepadClick()
    {
        Grid grid = Open(0, 0);
        // The effect is built while inactive, so Fill and olkoGrid are set before activation
        // subscribes it to the gamepad click; DestroyImmediate must unsubscribe it.
        GameObject go = new GameObject("GrivaEffect");
        go.SetActive(false);
        GrivaEffect effect = go.AddComponent<GrivaEffect>();
        Fill(effect);
        effect.olkoGrid = grid;
        go.SetActive(true);
        Assert.True(Handles(GamepadCursorManager.instance.onClickCallback, effect));

        UnityEngine.Object.DestroyImmediate(go);

        Assert.False(Handles(GamepadCursorManager.instance.onClickCallback, effect));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void EchoesStayWholeThroughTwoQuickResizesAndFollowOnlyTheirTile()
    {
        EchoGrid grid = OpenFinal();
        // The pool has an echo for every cell of the view; the 16 cells of the block take none.
        int echoes = grid.echoTileParent.childCount - 16;
        // The private echoTiles list is read by reflection so that its count can be compared with
        // the pool's children.
        var list = (System.Collections.IList)typeof(EchoGrid).GetField("echoTiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
        // The finally block restores 1920x1080, so a failing step does not leave a different
        // screen size behind for later tests.
        try
        {
            // Two resizes only one frame apart test that both rebuilds together leave the echo
            // count unchanged.
            Screen.SetResolution(1280, 720, false);
            Engine.RunFrame();
            Screen.SetResolution(1920, 1080, false);
            Engine.RunFor(3f);
        }
        finally
        {
            Screen.SetResolution(1920, 1080, false);
        }
        Assert.Equal(echoes, grid.echoTileParent.GetComponentsInChildren<GridObjectEcho>().Length);
        Assert.Equal(echoes, list.Count);

        GridObjectEcho echo = (GridObjectEcho)list[0];
        GridObject first = Tile(grid, 0, 0), second = Tile(grid, 1, 0);
        // Pointing the echo at a second tile must drop its handler on the first tile's protector,
        // and destroying the echo must drop the handler on the second.
        echo.SetupRef(first, echo.pos, grid);
        echo.SetupRef(second, echo.pos, grid);
        Assert.False(Handles(first.protection.onProtectorPlayAnim, echo));
        UnityEngine.Object.DestroyImmediate(echo.gameObject);
        Assert.False(Handles(second.protection.onProtectorPlayAnim, echo));
        Assert.Empty(Engine.exceptions);
    }
}
