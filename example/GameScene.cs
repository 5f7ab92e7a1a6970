/*
 * Builds the game's scene in code: one Control object whose fields get block prefabs, spawn
 * shapes, screen objects, texts, sounds, preview renderers and a fade-effect prefab, plus a floor
 * collider and a probe object. Cell maps a board column and row to world space, and Shape and the
 * helper methods turn that into the values Control holds. Program and the tests register Build as
 * the scene builder and load it through SceneManager, then reach the game through the static
 * control field, which each load replaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// The game's scene, built in code as the engine would load it, with Control's fields set as the
/// inspector would set them.
/// </summary>
public static class GameScene
{
    public const string Name = "Game";
    /// <summary>
    /// Set by Build, so it points at the newest scene's Control; callers re-read it after a reload.
    /// </summary>
    public static Control control;

    /// <summary>
    /// Column 0 sits at x = -2.97 and row 0 at y = 6.785, with 0.66 units per cell and rows
    /// counting down; for example, Cell(4, 10) is (-0.33, 0.185). Program.Draw inverts this
    /// mapping, so both must change together.
    /// </summary>
    public static Vector3 Cell(int column, int row)
    {
        return new Vector3(-2.97f + 0.66f * column, 6.785f - 0.66f * row);
    }

    /// <summary>
    /// A spawn shape from column, row pairs; the second cell is the pivot.
    /// </summary>
    static Vector3[] Shape(params int[] cells)
    {
        // Expects exactly eight numbers, four column, row pairs; fewer throws
        // IndexOutOfRangeException, and any past the eighth are ignored.
        return Enumerable.Range(0, 4).Select(i => Cell(cells[2 * i], cells[2 * i + 1])).ToArray();
    }

    static GameObject Block(string name)
    {
        GameObject block = new GameObject(name);
        // The collider is one cell wide, so ray casts against a block cover exactly its cell.
        block.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        block.AddComponent<BoxCollider2D>().size = new Vector2(0.66f, 0.66f);
        // Taken out of the scene so the template itself is neither updated, drawn nor hit by ray
        // casts; only copies made by Instantiate join the scene.
        Engine.MakePrefab(block);
        return block;
    }

    static TextMeshProUGUI Text(string name, string text, GameObject parent = null)
    {
        GameObject obj = new GameObject(name);
        // Texts given the gameOver parent count as inactive in the hierarchy while gameOver is
        // off, so Program.Show leaves them out.
        obj.transform.parent = parent?.transform;
        TextMeshProUGUI component = obj.AddComponent<TextMeshProUGUI>();
        component.text = text;
        return component;
    }

    static AudioSource Sound(string name, float clipLength)
    {
        AudioSource source = new GameObject(name).AddComponent<AudioSource>();
        source.clipLength = clipLength;
        return source;
    }

    public static void Build()
    {
        control = new GameObject("Control").AddComponent<Control>();
        // Prefab order is the piece-type index that the tests use (0 L, 1 square, 2 T, 4 long),
        // and the fifth prefab's name G9 is what the long piece's state check reads.
        control.blocks = new[] { "L", "R", "T", "J", "G9", "S", "Z" }.Select(Block).ToArray();
        control.LBlock = Shape(3, 1, 4, 1, 5, 1, 5, 0);
        control.QuadBlock = Shape(4, 0, 4, 1, 5, 0, 5, 1);
        control.TBlock = Shape(3, 1, 4, 1, 5, 1, 4, 0);
        control.JBlock = Shape(3, 0, 4, 1, 3, 1, 5, 1);
        control.IBlock = Shape(4, 1, 5, 1, 3, 1, 6, 1);
        control.SBlock = Shape(3, 1, 4, 1, 4, 0, 5, 0);
        control.ZBlock = Shape(3, 0, 4, 1, 4, 0, 5, 1);
        control.controlBlocks = new GameObject("controlBlocks");
        control.staticBlocks = new GameObject("staticBlocks");
        control.StartScreen = new GameObject("StartScreen");
        control.gameOver = new GameObject("gameOver");
        control.gameOver.SetActive(false);
        control.totalscore = Text("totalscore", "", control.gameOver);
        control.totallevel = Text("totallevel", "", control.gameOver);
        control.totaldestroy = Text("totaldestroy", "", control.gameOver);
        control.high1 = Text("high1", "", control.gameOver);
        control.high2 = Text("high2", "", control.gameOver);
        control.high3 = Text("high3", "", control.gameOver);
        control.highNew = Text("highNew", "New best!", control.gameOver);
        control.highNew.gameObject.SetActive(false);
        control.scoretext = Text("scoretext", "Score : 0");
        control.leveltext = Text("leveltext", "Level : 1");
        control.destroytext = Text("destroytext", "Destroy : 0");
        control.sound = new[] { Sound("one row", 0.5f), Sound("two or three rows", 0.5f), Sound("four rows", 0.5f), Sound("start", 0.5f) };
        control.next1 = new GameObject("next1").AddComponent<SpriteRenderer>();
        control.next2 = new GameObject("next2").AddComponent<SpriteRenderer>();
        control.next3 = new GameObject("next3").AddComponent<SpriteRenderer>();
        // Same index order as blocks, so nexts[type] is the preview sprite for piece type type.
        control.nexts = new[] { "L", "O", "T", "J", "I", "S", "Z" }.Select(name => new Sprite { name = name }).ToArray();
        GameObject fade = new GameObject("FadeEffect");
        fade.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "row" };
        fade.AddComponent<FadeEffect>();
        fade.AddComponent<DestroyObject>();
        Engine.MakePrefab(fade);
        control.FadeEffect = fade;
        control.respawnList1 = new List<int>();
        // Speed is not public, so it is set by reflection; 0.5 s per row gives the 30-frame steps
        // the gravity test counts at 60 frames a second.
        typeof(Control).GetField("Speed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, 0.5f);

        // The floor lies just under row 20 on the "Static" layer, outside staticBlocks.
        GameObject floor = new GameObject("floor") { layer = 7 };
        // Cell(0, 21).y is -7.075, so the 0.66-high floor's top edge is -6.745, the bottom edge of
        // row 20; its 6.6 width, centred on x = 0, spans all ten columns.
        floor.transform.position = new Vector3(0, Cell(0, 21).y);
        floor.AddComponent<BoxCollider2D>().size = new Vector2(6.6f, 0.66f);

        // Sits on the board cell (4, 10); the touch test expects "hit" printed once the falling
        // square reaches that row.
        GameObject probe = new GameObject("probe");
        probe.transform.position = Cell(4, 10);
        probe.AddComponent<Touch>();
    }
}
