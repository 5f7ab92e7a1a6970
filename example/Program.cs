/*
 * Runs the game as a console program: registers and loads the scene, then reads lines such as
 * "left 8", "wait 30" or "restart" from standard input. A key word is held for the given number of
 * frames and then released for one more frame; "wait" runs frames with no key held. After each
 * line Show prints which screen is up, the visible texts, the next three preview names and the
 * board, which Board and Draw rebuild from the world positions of the static and falling cells.
 */
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the engine's part for the game: builds the scene, runs frames with the keys read from
/// standard input, and prints the screen as text after each line.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            // The same seed gives the same sequence of UnityEngine.Random draws.
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }
        // Must come before LoadScene, which looks the builder up by this name.
        Engine.scenes[GameScene.Name] = GameScene.Build;
        SceneManager.LoadScene(GameScene.Name);
        Show();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // The optional second word is the frame count, 1 when it is missing.
            int frames = words.Length > 1 ? int.Parse(words[1]) : 1;
            try
            {
                if (words[0] == "restart")
                {
                    GameScene.control.Restart();
                }
                else
                {
                    // An unknown key name makes Input.Hold throw ArgumentException at the start of
                    // Engine.Frame, before the clock moves; the catch below reports it and the
                    // loop goes on.
                    string[] keys = words[0] == "wait" ? new string[0] : new[] { words[0] };
                    for (int i = 0; i < frames; i++)
                    {
                        Engine.Frame(keys);
                    }
                    if (keys.Length > 0)
                    {
                        // The key is let go at the end of the line.
                        Engine.Frame();
                    }
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message + "; use space, left, right, up, down, w, wait N or restart");
            }
            Show();
        }
    }

    static void Show()
    {
        Control control = GameScene.control;
        // The start screen is reported before game over, and "[playing]" only when neither is
        // active.
        Console.WriteLine(control.StartScreen.activeSelf ? "[start screen]" : control.gameOver.activeSelf ? "[game over]" : "[playing]");
        TextMeshProUGUI[] texts =
        {
            control.scoretext, control.leveltext, control.destroytext, control.totalscore, control.totallevel,
            control.totaldestroy, control.high1, control.high2, control.high3, control.highNew
        };
        Console.WriteLine(string.Join(" | ", texts.Where(text => text.gameObject.activeInHierarchy).Select(text => text.text)));
        // A preview without a sprite prints as an empty name.
        Console.WriteLine("next: " + control.next1.sprite?.name + " " + control.next2.sprite?.name + " " + control.next3.sprite?.name);

        Console.WriteLine(string.Join(Environment.NewLine, Board().Select(row => "|" + row + "|")));
    }

    /// <summary>
    /// The 21 rows of the board, top first: static cells as #, falling cells as @.
    /// </summary>
    public static string[] Board()
    {
        StringBuilder[] board = Enumerable.Range(0, 21).Select(i => new StringBuilder("..........")).ToArray();
        Draw(board, GameScene.control.staticBlocks.transform, '#');
        Draw(board, GameScene.control.controlBlocks.transform, '@');
        return board.Select(row => row.ToString()).ToArray();
    }

    static void Draw(StringBuilder[] board, Transform cells, char mark)
    {
        foreach (Transform cell in cells)
        {
            // Inverse of GameScene.Cell, rounded so float error doesn't shift a cell: x = -0.33
            // gives (2.64 / 0.66) = 4.
            int column = (int)Math.Round((cell.position.x + 2.97f) / 0.66f);
            int row = (int)Math.Round((6.785f - cell.position.y) / 0.66f);
            // Cells off the 10 by 21 board are left out instead of throwing.
            if (column >= 0 && column < 10 && row >= 0 && row < 21)
            {
                board[row][column] = mark;
            }
        }
    }
}
