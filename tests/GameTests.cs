/*
 * Checks the game's rules by playing the scene frame by frame: each test gets a freshly loaded
 * scene and its own PlayerPrefs file, feeds keys through Frames and Press, and reads results back
 * as board cells from Program.Board, as Control's fields, or as printed output. Begin queues
 * chosen piece types before starting, and Place puts static cells wherever a test needs a stack,
 * so each rule is reached in a few frames. At 60 frames a second, the frame counts in the tests
 * stand for game time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test builds the example's scene and plays it through the stand-in's frame loop and keys.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// Piece-type indexes into blocks and nexts, as placed in respawnList1; the other types are not
    /// named here.
    /// </summary>
    const int L = 0, Square = 1, T = 2, Long = 4;
    /// <summary>
    /// A temporary file per test keeps saved best results from leaking between tests or into the
    /// user's real file.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();
    readonly StringWriter output = new StringWriter();
    Control control;

    public GameTests()
    {
        // PlayerPrefs reads this variable on every call, so later saves and loads in the test use
        // the temporary file.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        // Captures printed text such as the w rows and "hit", which some tests search.
        Console.SetOut(output);
        Engine.scenes[GameScene.Name] = GameScene.Build;
        // Reloading clears the previous test's objects and builds a new Control.
        SceneManager.LoadScene(GameScene.Name);
        control = GameScene.control;
    }

    public void Dispose()
    {
        File.Delete(prefs);
        // Lets go of the keys held in the test's last frame, so the next test's first press counts.
        Input.Hold(new string[0]);
    }

    static void Frames(int count, params string[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(keys);
        }
    }

    /// <summary>
    /// Holds a key for one frame, then runs frames with no key held.
    /// </summary>
    static void Press(string key, int framesAfter = 1)
    {
        // The key is held for one frame and released after it, so it counts as one press and not
        // as a held key.
        Frames(1, key);
        Frames(framesAfter);
    }

    /// <summary>
    /// Puts these piece types first in the queue, then presses space on the start screen.
    /// </summary>
    void Begin(params int[] pieces)
    {
        // Appends to the scene's empty queue, so these types spawn first, in this order.
        control.respawnList1.AddRange(pieces);
        Press("space", 3);
    }

    /// <summary>
    /// Static cells, as a locked piece leaves them.
    /// </summary>
    void Place(int row, params int[] columns)
    {
        foreach (int column in columns)
        {
            // A copy of block prefab 0 on the Static layer (7) under staticBlocks counts as a
            // locked cell: Board draws it as # and ray casts on that layer hit it from the moment
            // it is created.
            GameObject cell = UnityEngine.Object.Instantiate(control.blocks[0], GameScene.Cell(column, row), default);
            cell.layer = 7;
            cell.transform.parent = control.staticBlocks.transform;
        }
    }

    static int[] AllBut(params int[] columns)
    {
        // For example, AllBut(4, 5) gives 0, 1, 2, 3, 6, 7, 8, 9, a row with a two-cell gap.
        return Enumerable.Range(0, 10).Except(columns).ToArray();
    }

    static List<(int column, int row)> Cells(char mark)
    {
        string[] board = Program.Board();
        // Lists cells top row first and left to right within a row, the order the expected lists
        // in the assertions follow.
        return Enumerable.Range(0, 21).SelectMany(row => Enumerable.Range(0, 10).Where(column => board[row][column] == mark).Select(column => (column, row))).ToList();
    }

    static List<(int column, int row)> Falling()
    {
        return Cells('@');
    }

    /// <summary>
    /// Runs frames until the falling piece's lowest cell reaches this row.
    /// </summary>
    static void FallTo(int row)
    {
        // Capped at 2000 frames so a piece that never gets there ends the loop; with no falling
        // cell at all, Max throws.
        for (int i = 0; i < 2000 && Falling().Max(cell => cell.row) < row; i++)
        {
            Frames(1);
        }
    }

    [Fact]
    public void StartScreenIgnoresKeysUntilSpace()
    {
        Frames(1);
        string[] board = Program.Board();
        Frames(10, "left");
        Frames(10, "down");
        Frames(1, "up");
        // Arrows and up change nothing while the start screen is up.
        Assert.Equal(board, Program.Board());
        Assert.True(control.StartScreen.activeSelf);

        Press("space", 2);
        Assert.False(control.StartScreen.activeSelf);
        // The start sound lasts 0.5 s, so it is still playing three frames later.
        Assert.True(control.sound[3].isPlaying);
    }

    [Fact]
    public void SpawnTakesTheQueueAndPreviewsTheNextThree()
    {
        Begin(T);
        Assert.Equal(new[] { "....@.....", "...@@@...." }, Program.Board().Take(2));
        for (int piece = 0; piece < 8; piece++)
        {
            List<int> queue = control.respawnList1;
            // The three previews name the first three queued types, in order.
            Assert.Equal(queue.Take(3).Select(type => control.nexts[type].name), new[] { control.next1, control.next2, control.next3 }.Select(next => next.sprite.name));
            // The queue never holds the same type twice.
            Assert.Equal(queue.Count, queue.Distinct().Count());
            Press("space", 5);
            Assert.Equal(4, Falling().Count);
        }
    }

    [Fact]
    public void GravityDropsTheSquareARowPerSpeedAndLocksItOnTheFloor()
    {
        Begin(Square, T);
        // Speed is 0.5 s: 30 frames a row, the first step 30 frames after the spawn.
        foreach ((int frames, int row) in new[] { (25, 1), (1, 2), (29, 2), (1, 3) })
        {
            Frames(frames);
            Assert.Equal(row, Falling().Max(cell => cell.row));
        }

        FallTo(20);
        // 40 more frames let the square rest on the floor and lock, and the queued T spawns at the
        // top.
        Frames(40);
        Assert.Equal(new[] { (4, 19), (5, 19), (4, 20), (5, 20) }, Cells('#'));
        // Locked cells are on the Static layer, like the cells that Place makes.
        Assert.All(control.staticBlocks.transform.Cast<Transform>(), cell => Assert.Equal(7, cell.gameObject.layer));
        Assert.Equal(new[] { (4, 0), (3, 1), (4, 1), (5, 1) }, Falling());
    }

    [Fact]
    public void ArrowsRepeatEveryEightFramesAndStopAtStaticCellsAndWalls()
    {
        Begin(Square, T);
        for (int row = 0; row < 21; row++)
        {
            // A wall of static cells in column 2, so column 3 is as far left as the square can go.
            Place(row, 2);
        }
        Frames(3, "left");
        Assert.Equal(4, Falling().Min(cell => cell.column));
        Frames(1, "left");
        Assert.Equal(3, Falling().Min(cell => cell.column));
        Frames(20, "left");
        Assert.Equal(3, Falling().Min(cell => cell.column));

        Frames(1);
        Frames(12, "right");
        Assert.Equal(5, Falling().Min(cell => cell.column));
        Frames(40, "right");
        // The square stops at columns 8 and 9, against the right edge.
        Assert.Equal(8, Falling().Min(cell => cell.column));

        // A held arrow, blocked or not yet due, lets space and up through.
        Frames(1, "right", "space");
        // Space drops and locks the square even while right is held against the wall.
        Assert.Equal(new[] { (8, 19), (9, 19), (8, 20), (9, 20) }, Cells('#').Where(cell => cell.column > 2));
        Frames(5);
        Frames(1, "left", "up");
        // The T turned by up spans three rows; turning it again below brings it back to two.
        Assert.Equal(3, Falling().Select(cell => cell.row).Distinct().Count());
        Frames(1, "right");
        Frames(1, "right", "up");
        Assert.Equal(2, Falling().Select(cell => cell.row).Distinct().Count());
    }

    [Fact]
    public void HoldingDownFallsARowEveryThreeFrames()
    {
        Begin(Square);
        Frames(15, "down");
        Assert.Equal(5, Falling().Max(cell => cell.row));

        // Space still drops the piece between the held arrow's steps.
        Frames(1, "down", "space");
        Assert.Equal(new[] { (4, 19), (5, 19), (4, 20), (5, 20) }, Cells('#'));
    }

    string LongState
    {
        // The first falling child's name carries the long piece's state.
        get { return control.controlBlocks.transform.GetChild(0).gameObject.name; }
    }

    [Fact]
    public void UpTurnsAPieceAroundItsPivotButNotTheSquareAndStepsTheLongPieceThroughItsStates()
    {
        Begin(T, Square, Long);
        Press("up");
        Assert.Equal(new[] { (4, 0), (4, 1), (5, 1), (4, 2) }, Falling());

        // At the left wall the turn pushes the piece back inside.
        Frames(28, "left");
        Press("up");
        int row = Falling().Min(cell => cell.row);
        Assert.Equal(new[] { (0, row), (1, row), (2, row), (1, row + 1) }, Falling());

        Press("space", 5);
        string[] board = Program.Board();
        Press("up");
        // The square is unchanged by up.
        Assert.Equal(board, Program.Board());

        Press("space", 5);
        // The long piece steps through these states in turn, alternating between upright (one
        // column) and flat (one row).
        foreach ((string state, bool upright) in new[] { ("G8", true), ("G7", false), ("G0", true), ("G9", false) })
        {
            Press("up");
            Assert.Equal(state, LongState);
            Assert.Single(Falling().Select(cell => upright ? cell.column : cell.row).Distinct());
        }
    }

    [Fact]
    public void ATurnIntoAStaticCellIsRefused()
    {
        Begin(L, Long);
        // Blocks a cell that the turned L would need.
        Place(0, 4);
        string[] board = Program.Board();
        Press("up");
        Assert.Equal(board, Program.Board());

        Press("space", 5);
        Place(0, 5);
        board = Program.Board();
        Press("up");
        Assert.Equal(board, Program.Board());
        // A refused turn leaves the spawned copy, still named "G9(Clone)".
        Assert.Equal("G9(Clone)", LongState);

        // One column to the right the long piece is free to stand up.
        Frames(4, "right");
        Press("up");
        Assert.Single(Falling().Select(cell => cell.column).Distinct());
        Assert.Equal("G8", LongState);
    }

    [Fact]
    public void SpaceDropsAPieceOntoTheStackAndLocksOneThatRestsThereInPlace()
    {
        Begin(Square, Square);
        // A stack under the square, so it lands on rows 18 and 19.
        Place(20, 4, 5);
        Press("space", 5);
        Assert.Equal(new[] { (4, 18), (5, 18), (4, 19), (5, 19), (4, 20), (5, 20) }, Cells('#'));

        FallTo(17);
        Press("space");
        // Take(4) works because the new cells are in higher rows than the stack, so they come
        // first in the list.
        Assert.Equal(new[] { (4, 16), (5, 16), (4, 17), (5, 17) }, Cells('#').Take(4));
        // One # per static child, so no two locked cells share a board cell.
        Assert.Equal(control.staticBlocks.transform.childCount, Cells('#').Count);
    }

    GameObject RowEffect()
    {
        // Null once the effect is gone; more than one such object would throw.
        return Engine.objects.SingleOrDefault(obj => obj.name == "FadeEffect(Clone)");
    }

    [Fact]
    public void AFullRowIsClearedAndScored()
    {
        Begin(Square);
        Place(20, AllBut(4, 5));
        Place(19, 0);
        Press("space", 2);
        Assert.Equal("..........", Program.Board()[19]);
        // Row 20 is cleared and row 19 (column 0 plus the square's upper half) moves down into it.
        Assert.Equal("#...##....", Program.Board()[20]);
        Assert.Equal("Score : 250", control.scoretext.text);
        Assert.Equal("Destroy : 1", control.destroytext.text);
        Assert.True(control.sound[0].isPlaying);

        Frames(1);
        // The fade effect switches its renderer off and then on again while it is alive, and is
        // destroyed within 51 frames.
        Assert.False(RowEffect().GetComponent<SpriteRenderer>().enabled);
        Frames(20);
        Assert.True(RowEffect().GetComponent<SpriteRenderer>().enabled);
        Frames(30);
        Assert.Null(RowEffect());
    }

    [Fact]
    public void FourRowsAtOnceScore2000AndRaiseTheLevel()
    {
        Begin(Long);
        for (int row = 17; row < 21; row++)
        {
            Place(row, AllBut(0));
        }
        // Stands the long piece upright, then moves it to column 0, the only gap in rows 17 to 20.
        Frames(1, "up");
        Frames(36, "left");
        Press("space", 2);
        Assert.Empty(Cells('#'));
        Assert.Equal("Score : 2000", control.scoretext.text);
        Assert.Equal("Destroy : 4", control.destroytext.text);
        Assert.Equal("Level : 2", control.leveltext.text);
        // One level up takes Speed from 0.5 to 0.45, compared to four decimal places.
        Assert.Equal(0.45f, (float)typeof(Control).GetField("Speed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control), 4);
        Assert.True(control.sound[2].isPlaying);
    }

    [Fact]
    public void TwoFullRowsAreClearedAroundAPartialOne()
    {
        Begin(Long);
        Place(20, AllBut(0));
        Place(19, 1, 2, 3);
        Place(18, AllBut(0));
        Frames(1, "up");
        Frames(36, "left");
        Press("space", 2);
        // The long piece fills rows 17 to 20 of column 0; rows 18 and 20 clear, so its cells from
        // rows 17 and 19 end at 19 and 20, and columns 1 to 3 of row 19 fall to 20.
        Assert.Equal(new[] { (0, 19), (0, 20), (1, 20), (2, 20), (3, 20) }, Cells('#'));
        // 250 per row for two rows, against 2000 for four at once.
        Assert.Equal("Score : 500", control.scoretext.text);
        Assert.Equal("Destroy : 2", control.destroytext.text);
    }

    /// <summary>
    /// Clears a row for 250 points, then blocks the next spawn.
    /// </summary>
    void PlayToGameOver()
    {
        Begin(Square);
        Place(20, AllBut(4, 5));
        Press("space", 2);
        // Blocks the spawn area, so the next piece can't appear.
        Place(1, 4);
        Frames(5);
    }

    [Fact]
    public void ABlockedSpawnEndsTheGameAndSavesBetterResults()
    {
        PlayerPrefs.SetInt("Score", 100);
        PlayerPrefs.SetInt("Level", 5);
        PlayerPrefs.SetInt("Destroy", 0);
        PlayToGameOver();
        Assert.True(control.gameOver.activeSelf);
        Assert.Equal(new[] { "Score : 250", "Level : 1", "Destroy : 1" }, new[] { control.totalscore.text, control.totallevel.text, control.totaldestroy.text });
        // The level 5 beats 1 and is kept, while 250 beats 100 and 1 beats 0, so both are saved
        // and "New best!" shows.
        Assert.Equal(new[] { "Level : 5", "Score : 250", "Destroy : 1" }, new[] { control.high1.text, control.high2.text, control.high3.text });
        Assert.True(control.highNew.gameObject.activeSelf);
    }

    [Fact]
    public void RestartBuildsAFreshGameAndKeepsTheBestResults()
    {
        PlayToGameOver();
        control.Restart();
        // Restart reloads the scene, so the old Control is replaced.
        control = GameScene.control;
        Assert.True(control.StartScreen.activeSelf);
        Assert.Equal("Score : 0", control.scoretext.text);

        // A game that ends with nothing better keeps the saved results.
        Place(1, 4);
        Frames(1);
        Assert.True(control.gameOver.activeSelf);
        // The 250 saved by the earlier game survives the restart through the preferences file.
        Assert.Equal("Score : 250", control.high2.text);
        Assert.False(control.highNew.gameObject.activeSelf);
    }

    [Fact]
    public void WPrintsTheStaticCellsOfEachRow()
    {
        Begin(Square);
        Place(20, 0, 1, 2);
        Place(19, 7);
        output.GetStringBuilder().Clear();
        Frames(1, "w");
        // Keeps only the all-digit lines, one count per board row, top first.
        string[] counts = output.ToString().Split(Environment.NewLine).Where(line => line.All(char.IsDigit) && line != "").ToArray();
        Assert.Equal(Program.Board().Select(row => row.Count(cell => cell == '#').ToString()), counts);
    }

    [Fact]
    public void DestroyObjectRemovesItsObjectAfterSurvriseTimeFrames()
    {
        // The row-clear effect, with its own fade turned off.
        GameObject effect = UnityEngine.Object.Instantiate(control.FadeEffect, default, default);
        effect.GetComponent<FadeEffect>().enabled = false;
        // The effect is still there after 60 frames and gone after the 61st.
        Frames(60);
        Assert.Contains(effect, Engine.objects);
        Frames(1);
        Assert.DoesNotContain(effect, Engine.objects);
    }

    [Fact]
    public void TouchPrintsHitWhileAFallingCellCoversItsCell()
    {
        Begin(Square);
        FallTo(9);
        Assert.DoesNotContain("hit", output.ToString());
        // The square covers columns 4 and 5, so reaching row 10 puts a falling cell on the probe's
        // cell.
        FallTo(10);
        Frames(5);
        Assert.Contains("hit", output.ToString());
    }
}
