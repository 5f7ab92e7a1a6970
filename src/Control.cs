/*
 * Runs a falling-block game on a grid of 0.66-unit steps, keeping the falling piece's cells as
 * children of controlBlocks and moving them under staticBlocks when they land. Update adds a fall
 * step each time timeCount, summed in FixedUpdate, passes Speed, and Movement then applies
 * arrow-key shifts, rotation and the space-key hard drop. Collision uses 2D raycasts against the
 * "Static" layer mask rather than a grid array. Landing schedules DestroyLine, which clears full
 * rows and updates score, count, level and fall interval. An empty controlBlocks schedules
 * RespawnBlock, which takes the next piece from a queue and opens game over with PlayerPrefs bests
 * when the spawn cells are occupied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Random = UnityEngine.Random;

public class Control : MonoBehaviour
{
    /// <summary>
    /// Grows by each clear's bonus in DestroyLine and is compared with the stored "Score" best on
    /// game over.
    /// </summary>
    private int Score = 0;
    /// <summary>
    /// Recomputed as Destroys / 4 + 1 after each clear, so 0 to 3 give level 1 and 4 to 7 give
    /// level 2.
    /// </summary>
    private int Level = 1;
    /// <summary>
    /// The level Speed was last scaled for; DestroyLine scales Speed by 0.9 when Level differs from
    /// it.
    /// </summary>
    private int SpeedLevel = 1;
    /// <summary>
    /// Credited by DestroyLine from the bonus size: 1, 2, 3 or 4 per clear.
    /// </summary>
    private int Destroys = 0;

    /// <summary>
    /// Prefabs indexed by the queue values 0 to 6; RespawnBlock creates one instance of the chosen
    /// prefab per spawn cell.
    /// </summary>
    public GameObject[] blocks;
    /// <summary>
    /// Parent of the falling cells. Child order matters: child 1 is the rotation pivot, and child
    /// 0's name selects the rotation rule and holds the rotation state.
    /// </summary>
    public GameObject controlBlocks;
    /// <summary>
    /// Parent of landed cells; DestroyLine moves its children down after a row is removed.
    /// </summary>
    public GameObject staticBlocks;
    /// <summary>
    /// While active, Update returns before gravity and input; Begin hides it.
    /// </summary>
    public GameObject StartScreen;

    [SerializeField]
    private float Speed;
    [SerializeField]
    private float timeCount;
    /// <summary>
    /// Hard-drop flag set by space in Movement and cleared when the piece lands.
    /// </summary>
    public bool Down=false;
    /// <summary>
    /// Set in Update when any cell has a static collider within one step below. The next timed step
    /// recounts, then either lands the piece or clears the flag without moving.
    /// </summary>
    private bool isBottom;

    /// <summary>
    /// Holds the same array as the chosen shape field, since C# arrays are references, so the
    /// game-over shift in RespawnBlock also changes that shape's stored positions.
    /// </summary>
    public Vector3[] xlist;
    /// <summary>
    /// Spawn positions per shape, used as local positions under controlBlocks; each array's second
    /// entry becomes child 1, the rotation pivot.
    /// </summary>
    public Vector3[] LBlock;
    public Vector3[] QuadBlock;
    public Vector3[] TBlock;
    public Vector3[] JBlock;
    public Vector3[] IBlock;
    public Vector3[] SBlock;
    public Vector3[] ZBlock;

    /// <summary>
    /// Frames the left arrow has been held since the last left step. It is not reset while the move
    /// is blocked, so the piece moves on the first free frame.
    /// </summary>
    private int LeftPressed;
    private int RightPressed;
    /// <summary>
    /// Frames of soft drop counted toward the next forced step; kept between presses.
    /// </summary>
    private int DownPressed;
    /// <summary>
    /// The int default is 0, so every held frame can move until the first frame with no arrow key
    /// sets it to 4.
    /// </summary>
    private int RepeatDelay;

    [SerializeField]
    private Vector2 center;

    /// <summary>
    /// Hits from the latest row scan in DestroyLine or the "w" debug key.
    /// </summary>
    public RaycastHit2D[] line;

    public TextMeshProUGUI scoretext;
    public TextMeshProUGUI leveltext;
    public TextMeshProUGUI totalscore;
    public TextMeshProUGUI totallevel;
    public TextMeshProUGUI destroytext;
    public TextMeshProUGUI totaldestroy;
    public TextMeshProUGUI high1;
    public TextMeshProUGUI high2;
    public TextMeshProUGUI high3;
    /// <summary>
    /// Shown on game over when any of the three stored bests was beaten.
    /// </summary>
    public TextMeshProUGUI highNew;

    public GameObject gameOver;
    public GameObject FadeEffect;
    /// <summary>
    /// Used by index: 0, 1 and 2 for clears of rising bonus, and 3 in Begin, where its playing
    /// state also blocks a second start.
    /// </summary>
    public AudioSource[] sound;

    /// <summary>
    /// Queue of upcoming piece indices. RespawnBlock refills it to six distinct values, spawns and
    /// removes the first, and shows the next three in next1 to next3.
    /// </summary>
    public List<int> respawnList1;
    public SpriteRenderer next1;
    public SpriteRenderer next2;
    public SpriteRenderer next3;
    /// <summary>
    /// Preview sprites indexed like blocks.
    /// </summary>
    public Sprite[] nexts;

    private void Start()
    {
        // RespawnBlock runs before the start screen is dismissed. The piece stays still because
        // Update returns early while StartScreen is active.
        Application.targetFrameRate = 60;
        RespawnBlock();
        // Seeds the three stored bests only when "Score" is missing, so the game-over comparisons
        // have values to read.
        if (!PlayerPrefs.HasKey("Score"))
        {
            PlayerPrefs.SetInt("Score", 0);
            PlayerPrefs.SetInt("Level", 1);
            PlayerPrefs.SetInt("Destroy", 0);
        }
    }

    private void FixedUpdate()
    {
        // Summing on the fixed step keeps the fall timer independent of frame rate.
        timeCount += Time.fixedDeltaTime;
    }

    void Update()
    {
        // Checked before the early returns so it works on the start screen; Begin ignores repeats
        // once its sound is playing.
        if (Input.GetKeyDown("space"))
        {
            Invoke("Begin", 0.02f);
        }

        if (StartScreen.activeSelf)
        {
            return;
        }
        if (gameOver.activeSelf)
        {
            return;
        }

        // Every frame with no piece schedules another call. RespawnBlock's child-count guard makes
        // the extra calls return without spawning.
        if (controlBlocks.transform.childCount == 0)
        {
            Invoke("RespawnBlock", 0.025f);
        }

        // Only sets the flag. Clearing it is left to the timed step below, which recounts so a
        // piece that has slid off its support keeps falling.
        foreach (Transform controlBlock in controlBlocks.transform)
        {
            Debug.DrawRay(controlBlock.transform.position, Vector2.down * 0.66f);
            if (Physics2D.Raycast(controlBlock.transform.position, Vector2.down, 0.66f, LayerMask.GetMask("Static")))
            {
                isBottom = true;
            }
        }

        // With a 0.02 s fixed step and Speed 1, a step comes after 50 fixed updates.
        if (timeCount>Speed && controlBlocks.transform.childCount > 0)
        {
            timeCount = 0;

            // Counts cells resting on a static collider at step time. If none do, the flag is
            // stale, so it is cleared and the break skips this step's move.
            int bottom=0;
            foreach (Transform controlBlock in controlBlocks.transform)
            {
                if (isBottom)
                {
                    foreach (Transform controlBlockChild in controlBlocks.transform)
                    {
                        if (Physics2D.Raycast(controlBlockChild.transform.position, Vector2.down, 0.66f, LayerMask.GetMask("Static")))
                        {
                            bottom++;
                        }
                    }
                    if (bottom == 0)
                    {
                        isBottom = false;
                        break;
                    }

                    // Always takes child 0, because reparenting removes it from controlBlocks; all
                    // cells move to staticBlocks on layer 7. DestroyLine runs 0.02 s later.
                    do
                    {
                        controlBlocks.transform.GetChild(0).transform.gameObject.layer = 7;
                        controlBlocks.transform.GetChild(0).transform.parent = staticBlocks.transform;
                    } while (controlBlocks.transform.childCount > 0);

                    Invoke("DestroyLine", 0.02f);
                }
                else
                {
                    // Reached only while isBottom is false, moving each cell down one step.
                    controlBlock.transform.position += Vector3.down * 0.66f;
                }
            }
            // Keeps the rotation pivot in step with the move.
            UpdateCenter();
        }
        // Debug key: prints the hit count of each row, using the same 21-row scan as DestroyLine.
        if (Input.GetKeyDown("w"))
        { 
            float y = 6.785f;
            for (int j = 0; j < 21; j++)
            {
                line = Physics2D.RaycastAll(new Vector2(-3.5f, y), Vector3.right, 7, LayerMask.GetMask("Static"));
                print(line.Length);
                y -= 0.66f;
            }
        }

        // Input runs after gravity on every frame a game is in progress.
        Movement();
    }

    private void UpdateCenter()
    {
        // Without this guard GetChild(1) would throw once all cells have been moved to
        // staticBlocks.
        if (controlBlocks.transform.childCount == 0) 
        {
            return;
        }
        center = controlBlocks.transform.GetChild(1).transform.position;
    }

    /// <summary>
    /// Auto-repeat: while RepeatDelay is 4 the first step comes after 4 frames held; after that
    /// RepeatDelay becomes 8, so repeats come every 8 frames. Letting go of both arrows resets
    /// RepeatDelay to 4.
    /// </summary>
    private void Movement()
    {
        // Left wins when both arrows are held; the final else resets the delay only when neither
        // is held.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            LeftPressed++;
            bool canMove = LeftPressed >= RepeatDelay;
            if (canMove && RepeatDelay == 4)
            {
                RepeatDelay = 8;
            }

            // The move is blocked by any cell with a static collider within one step to the left,
            // or with x below -3.615 + 1 = -2.615.
            foreach (Transform controlBlock in controlBlocks.transform)
            {
                if (Physics2D.Raycast(controlBlock.transform.position, Vector2.left, 0.66f, LayerMask.GetMask("Static")))
                {
                   canMove = false;
                }
                else if (controlBlock.transform.position.x < -3.615f+1)
                {
                    canMove = false;
                }
            }

            if (canMove)
            {
                foreach (Transform controlBlock in controlBlocks.transform)
                {
                    controlBlock.transform.position += Vector3.left * 0.66f;
                    // Runs once per cell; the value left after the last cell is child 1's new
                    // position.
                    UpdateCenter();
                }

                LeftPressed = 0;
            }
        }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                RightPressed++;
                bool canMove = RightPressed >= RepeatDelay;
                if (canMove && RepeatDelay == 4)
                {
                    RepeatDelay = 8;
                }

                // Mirror of the left case, with the limit at x above 3.6 - 1 = 2.6.
                foreach (Transform controlBlock in controlBlocks.transform)
                {
                    if (Physics2D.Raycast(controlBlock.transform.position, Vector2.right, 0.66f, LayerMask.GetMask("Static")))
                    {
                        canMove = false;
                    }
                    else if (controlBlock.transform.position.x > 3.6f-1)
                    {
                        canMove = false;
                    }
                }
                if (canMove)
                {
                    foreach (Transform controlBlock in controlBlocks.transform)
                    {
                        controlBlock.transform.position += Vector3.right * 0.66f;
                        UpdateCenter();
                    }
                    RightPressed = 0;
                }
            }
            else
            {
                RepeatDelay = 4;
            }

        // Soft drop: on every third held frame timeCount is pushed past Speed, so the next Update
        // performs a fall step at once.
        if (Input.GetKey(KeyCode.DownArrow))
        {   
            if (controlBlocks.transform.childCount > 0)
            {
                DownPressed++;
                if (DownPressed >= 3)
                {
                    timeCount = Speed + 1;
                    DownPressed = 0;
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.UpArrow) && controlBlocks.transform.childCount > 0)
        {
            // Child 0's name picks the rule. A first character of R means no rotation; G uses four
            // fixed states named by the second character; any other name uses the generic pivot
            // rotation below.
            string currentBlockStatus=controlBlocks.transform.GetChild(0).transform.gameObject.name;

            if (currentBlockStatus[0] == 'R')
            {
                return;
            }
            if (currentBlockStatus[0] == 'G')
            {
                // A local copy read fresh from child 1; it hides the field for this branch.
                Vector3 center = controlBlocks.transform.GetChild(1).transform.position;

                // States cycle 9 → 8 → 7 → 0 → 9; the final else catches 0 and any other
                // character. Each state places children 0, 2 and 3 in a line through child 1,
                // alternating vertical and horizontal, with the two-cell end flipping sides: G9 →
                // G8 puts them at +0.66, +1.32 and -0.66 in y.
                if (currentBlockStatus[1] == '9')
                {
                    // Zero-length casts test the target cell points a quarter cell up and right of
                    // each cell center for static cells. The piece moves, and the state name moves
                    // on, only when all three are free.
                    RaycastHit2D hit1 = Physics2D.Raycast(center + new Vector3(0, -0.66f, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit2 = Physics2D.Raycast(center + new Vector3(0, +1.32F, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit3 = Physics2D.Raycast(center + new Vector3(0, +0.66F, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    if (!hit1 && !hit2 && !hit3)
                    {
                        // Child 1 is never moved, so it stays the pivot for the next state.
                        controlBlocks.transform.GetChild(0).transform.position = center + new Vector3(0, +0.66f, 0);
                        controlBlocks.transform.GetChild(2).transform.position = center + new Vector3(0, 1.32f, 0);
                        controlBlocks.transform.GetChild(3).transform.position = center + new Vector3(0, -0.66f, 0);
                        controlBlocks.transform.GetChild(0).transform.gameObject.name = "G8";
                    }
                }
                else if (currentBlockStatus[1] == '8')
                {
                    RaycastHit2D hit1 = Physics2D.Raycast(center + new Vector3(0.66f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit2 = Physics2D.Raycast(center + new Vector3(1.32f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit3 = Physics2D.Raycast(center + new Vector3(-0.66f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    if (!hit1 && !hit2 && !hit3)
                    {
                        controlBlocks.transform.GetChild(0).transform.position = center + new Vector3(0.66f, 0, 0);
                        controlBlocks.transform.GetChild(2).transform.position = center + new Vector3(1.32f, 0, 0);
                        controlBlocks.transform.GetChild(3).transform.position = center + new Vector3(-0.66f, 0, 0);
                        controlBlocks.transform.GetChild(0).transform.gameObject.name = "G7";
                    }
                }
                else if (currentBlockStatus[1] == '7')
                {
                    RaycastHit2D hit1 = Physics2D.Raycast(center + new Vector3(0, 0.66f, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit2 = Physics2D.Raycast(center + new Vector3(0, -1.32f, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit3 = Physics2D.Raycast(center + new Vector3(0, -0.66f, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    if (!hit1 && !hit2 && !hit3)
                    {
                        controlBlocks.transform.GetChild(0).transform.position = center + new Vector3(0, -0.66f, 0);
                        controlBlocks.transform.GetChild(2).transform.position = center + new Vector3(0, -1.32f, 0);
                        controlBlocks.transform.GetChild(3).transform.position = center + new Vector3(0, 0.66f, 0);
                        controlBlocks.transform.GetChild(0).transform.gameObject.name = "G0";
                    }
                }
                else
                {
                    RaycastHit2D hit1 = Physics2D.Raycast(center + new Vector3(-0.66f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit2 = Physics2D.Raycast(center + new Vector3(-1.32f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    RaycastHit2D hit3 = Physics2D.Raycast(center + new Vector3(0.66f, 0, 0) + new Vector3(0.25f, 0.25f, 0), new Vector2(-0.5f, -0.5f), 0, LayerMask.GetMask("Static"));
                    if (!hit1 && !hit2 && !hit3)
                    {
                        controlBlocks.transform.GetChild(0).transform.position = center + new Vector3(-0.66f, 0, 0);
                        controlBlocks.transform.GetChild(2).transform.position = center + new Vector3(-1.32f, 0, 0);
                        controlBlocks.transform.GetChild(3).transform.position = center + new Vector3(0.66f, 0, 0);
                        controlBlocks.transform.GetChild(0).transform.gameObject.name = "G9";
                    }
                }

                // Wall kick after a fixed-state turn. Each cell is checked against positions
                // already shifted by earlier cells, so the piece steps back once for each cell
                // still past x -3 or 3.6 or above y 6.785. Only the upward case refreshes the
                // pivot.
                foreach (Transform controlBlock in controlBlocks.transform)
                {
                    if (controlBlock.transform.position.x < -3)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.right * 0.66f;
                        }
                    }
                    if (controlBlock.transform.position.x > 3.6f)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.left * 0.66f;
                        }
                    }
                    else if (controlBlock.transform.position.y > 6.785f)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.down * 0.66f;
                        }
                        UpdateCenter();
                    }
                }
            // Returning here also skips the space and hard-drop handling for this frame.
            return;
            }

            // First pass of the generic rotation: each cell's target is computed without moving
            // anything, and the whole turn is cancelled if any target overlaps a static collider.
            foreach (Transform controlBlock in controlBlocks.transform)
            {
                Vector3 controlBlockVector= controlBlock.transform.position;

                // Step rule about the pivot: a cell above it and not to its right moves right;
                // below and not left moves left; left and not above moves up; right and not below
                // moves down. Applied twice, (0,+0.66) goes to (+0.66,+0.66), then to (+0.66,0), a
                // clockwise quarter turn; the pivot itself matches no case and stays put.
                if (controlBlockVector.x < center.x + 0.6f && controlBlockVector.y > center.y + 0.6f)
                {
                    controlBlockVector += Vector3.right * 0.66f;
                }
                else if (controlBlockVector.x > center.x - 0.6f && controlBlockVector.y < center.y - 0.6f)
                {
                    controlBlockVector += Vector3.left * 0.66f;
                }
                else if (controlBlockVector.x < center.x - 0.5f && controlBlockVector.y < center.y + 0.6f)
                {
                    controlBlockVector += Vector3.up * 0.66f;
                }
                else if (controlBlockVector.x > center.x + 0.5f && controlBlockVector.y > center.y - 0.6f)
                {
                    controlBlockVector += Vector3.down * 0.66f;
                }

                if (controlBlockVector.x < center.x + 0.6f && controlBlockVector.y > center.y + 0.6f)
                {
                    controlBlockVector += Vector3.right * 0.66f;
                }
                else if (controlBlockVector.x > center.x - 0.6f && controlBlockVector.y < center.y - 0.6f)
                {
                    controlBlockVector += Vector3.left * 0.66f;
                }
                else if (controlBlockVector.x < center.x - 0.5f && controlBlockVector.y < center.y + 0.6f)
                {
                    controlBlockVector += Vector3.up * 0.66f;
                }
                else if (controlBlockVector.x > center.x + 0.5f && controlBlockVector.y > center.y - 0.6f)
                {
                    controlBlockVector += Vector3.down * 0.66f;
                }

                // A 0.5-long diagonal cast from a quarter cell up and right crosses the target
                // cell's middle.
                if (Physics2D.Raycast(controlBlockVector+new Vector3(0.25f,0.25f,0), new Vector2(-1, -1), 0.5f, LayerMask.GetMask("Static")))
                {
                    // Returning here also skips the hard drop for this frame.
                    return;
                }
            }

            // Second pass applies the same two steps to every cell except the pivot, then kicks
            // the piece back inside the same limits. Here each kick refreshes the pivot.
            foreach (Transform controlBlock in controlBlocks.transform)
            {
                if (controlBlock.GetSiblingIndex()!=1)
                {
                    if (controlBlock.transform.position.x < center.x + 0.6f && controlBlock.transform.position.y > center.y + 0.6f)
                    {
                        controlBlock.transform.position += Vector3.right * 0.66f;
                    }
                    else if (controlBlock.transform.position.x > center.x - 0.6f && controlBlock.transform.position.y < center.y - 0.6f)
                    {
                        controlBlock.transform.position += Vector3.left * 0.66f;
                    }
                    else if (controlBlock.transform.position.x < center.x - 0.5f && controlBlock.transform.position.y < center.y + 0.6f)
                    {
                        controlBlock.transform.position += Vector3.up * 0.66f;
                    }
                    else if (controlBlock.transform.position.x > center.x + 0.5f && controlBlock.transform.position.y > center.y - 0.6f)
                    {
                        controlBlock.transform.position += Vector3.down * 0.66f;
                    }

                    if (controlBlock.transform.position.x < center.x + 0.6f && controlBlock.transform.position.y > center.y + 0.6f)
                    {
                        controlBlock.transform.position += Vector3.right * 0.66f;
                    }
                    else if (controlBlock.transform.position.x > center.x - 0.6f && controlBlock.transform.position.y < center.y - 0.6f)
                    {
                        controlBlock.transform.position += Vector3.left * 0.66f;
                    }
                    else if (controlBlock.transform.position.x < center.x - 0.5f && controlBlock.transform.position.y < center.y + 0.6f)
                    {
                        controlBlock.transform.position += Vector3.up * 0.66f;
                    }
                    else if (controlBlock.transform.position.x > center.x + 0.5f && controlBlock.transform.position.y > center.y - 0.6f)
                    {
                        controlBlock.transform.position += Vector3.down * 0.66f;
                    }

                    if (controlBlock.transform.position.x < -3)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.right * 0.66f;
                        }
                        UpdateCenter();
                    }
                    else if (controlBlock.transform.position.x > 3.6f)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.left * 0.66f;
                        }
                        UpdateCenter();
                    }
                    else if (controlBlock.transform.position.y > 6.785f)
                    {
                        foreach (Transform controlBlock2 in controlBlocks.transform)
                        {
                            controlBlock2.transform.position += Vector3.down * 0.66f;
                        }
                        UpdateCenter();
                    }
                }
            }
        }
        // The press that starts a game does not also drop the piece: Begin hides the start screen
        // only after 0.02 s, and until then Update returns before Movement.
        if (Input.GetKeyDown("space"))
        {
            if (StartScreen.activeSelf)
            {
                return;
            }
            Down = true;
        }

        // Hard drop: the piece falls one cell at a time, at most 20 rows in a single frame, until
        // a cell finds a layer 7 object directly below. The "Static" mask keeps the cast from
        // stopping at the cell's own collider.
        if (Down)
        {
            for (int i = 0; i < 20; i++)
            {
                foreach (Transform controlBlock in controlBlocks.transform)
                {
                    RaycastHit2D hit = Physics2D.Raycast(controlBlock.transform.position, Vector2.down, 0.66f, LayerMask.GetMask("Static"));

                    // Landing uses the same reparenting loop as the timed step and also schedules
                    // DestroyLine.
                    if (hit&&hit.transform.gameObject.layer==7)
                    {
                        do
                        {
                            controlBlocks.transform.GetChild(0).transform.gameObject.layer = 7;
                            controlBlocks.transform.GetChild(0).transform.parent = staticBlocks.transform;
                        } while (controlBlocks.transform.childCount > 0);

                        Invoke("DestroyLine", 0.02f);
                        Down = false;
                        break;
                    }
                }
                if (!Down)
                {
                    break;
                }
                // Cells move only after every cell has been checked clear in this pass.
                foreach (Transform controlBlock in controlBlocks.transform)
                {
                    controlBlock.transform.position += Vector3.down * 0.66f;
                }
            }
        }
    }

        private void RespawnBlock()
        {
            // Returns while more than one child remains, so the repeated calls scheduled from
            // Update spawn only once.
            if (controlBlocks.transform.childCount > 1) 
            {
                return;
            }

            // Random.Range with ints excludes 7, giving 0 to 6. Leftovers stay queued, so each new
            // draw must differ from them: with [3,5,0,2,6] left, only 1 or 4 can be added.
            while (respawnList1.Count < 6)
            {
                int blockIndex = Random.Range(0, 7);
                while (respawnList1.Contains(blockIndex))
                {
                    blockIndex = Random.Range(0, 7);
                }
                respawnList1.Add(blockIndex);
            }

            // Maps the queue head to a shape; any other value leaves xlist as it was.
            if (respawnList1[0] == 0)
                {
                    xlist = LBlock;
                }
            else if (respawnList1[0] == 1)
                {
                    xlist = QuadBlock;
                }
            else if (respawnList1[0] == 2)
                {
                    xlist = TBlock;
                }
            else if (respawnList1[0] == 3)
                {
                    xlist = JBlock;
                }
            else if (respawnList1[0] == 4)
                {
                    xlist = IBlock;
                }
           else if (respawnList1[0] == 5)
                {
                    xlist = SBlock;
                }
            else if (respawnList1[0] == 6)
                {
                    xlist = ZBlock;
                }

            foreach (var cellPosition in xlist)
            {
                // The cast is treated as a hit on the spawn cell. A hit means the new piece
                // overlaps landed cells: every spawn position moves up a step and the game-over
                // panel is filled.
                if (Physics2D.Raycast(cellPosition+ new Vector3(0.25f,0.25f,0), new Vector2(-1, -1), 0.5f, LayerMask.GetMask("Static")))
                {
                    int i = 0;
                    foreach (var cell in xlist)
                    {
                        xlist[i] += Vector3.up * 0.66f;
                        i++;
                    }

                    totalscore.text = scoretext.text;
                    totallevel.text = leveltext.text;
                    totaldestroy.text = destroytext.text;

                    // Each stored best is replaced only when strictly exceeded; any replacement
                    // shows highNew.
                    if (PlayerPrefs.GetInt("Level") < Level)
                    {
                        PlayerPrefs.SetInt("Level", Level);
                        highNew.gameObject.SetActive(true);
                    }

                    if (PlayerPrefs.GetInt("Score") < Score)
                    {
                        PlayerPrefs.SetInt("Score", Score);
                        highNew.gameObject.SetActive(true);
                    }

                    if (PlayerPrefs.GetInt("Destroy") < Destroys)
                    {
                        PlayerPrefs.SetInt("Destroy", Destroys);
                        highNew.gameObject.SetActive(true);
                    }

                    high1.text = "Level : " + PlayerPrefs.GetInt("Level");
                    high2.text = "Score : " + PlayerPrefs.GetInt("Score");
                    high3.text = "Destroy : " + PlayerPrefs.GetInt("Destroy");
                    gameOver.SetActive(true);
                }
            }

            foreach (var cellPosition in xlist)
            {
                // Placed by world position, then set as a local position under controlBlocks.
                GameObject block1 = Instantiate(blocks[respawnList1[0]], cellPosition, transform.rotation);
                block1.transform.parent = controlBlocks.transform;
                block1.transform.localPosition = cellPosition;
                // Cells pushed above y 7 by the game-over shift are removed. Unity destroys at the
                // end of the frame, so they still count as children when the pivot is read below.
                if (block1.transform.position.y > 7)
                {
                    Destroy(block1);
                }
            }

            // Remove takes the first matching value, which is index 0 because the queue holds
            // distinct values.
            respawnList1.Remove(respawnList1[0]);
            next1.sprite = nexts[respawnList1[0]];
            next2.sprite = nexts[respawnList1[1]];
            next3.sprite = nexts[respawnList1[2]];

            // Resetting the timer gives the new piece a full interval before its first fall;
            // clearing isBottom drops the last piece's landing state.
            center = controlBlocks.transform.GetChild(1).transform.position;
            timeCount = 0;
            isBottom = false;
        }

    private void Begin()
    {
        // A playing start sound marks a game already begun, so later space presses do nothing
        // here.
        if (sound[3].isPlaying)
        {
            return;
        }
        StartScreen.SetActive(false);
        sound[3].Play();
    }

    private void DestroyLine()
    {
        // Scans 21 rows from y 6.785 downward in 0.66 steps, each cast running 7 units right from
        // x -3.5. A row is cleared when it hits more than 9 static colliders.
        float y = 6.785f;
        int Bonus=0;

        for (int j = 0; j < 21; j++)
        {
            line = Physics2D.RaycastAll(new Vector2(-3.5f, y), Vector3.right, 7, LayerMask.GetMask("Static"));
            if (line.Length > 9)
            {
                foreach (var hit in line)
                {
                    Destroy(hit.transform.gameObject);
                }

                // The effect is placed at the cleared row's height, read from the first hit's
                // transform.
                Instantiate(FadeEffect, new Vector3(0, line[0].transform.position.y, 0), transform.rotation);

                // Every landed cell at or above the cleared row moves down one step.
                foreach (Transform staticBlocksElement in staticBlocks.transform)
                {
                    if (staticBlocksElement.transform.position.y >= y)
                    {
                        staticBlocksElement.transform.position -= Vector3.up * 0.66f;
                    }
                }

                // Bonus doubles for each further row in the same scan: 250, 500, 1000, 2000.
                if (Bonus == 0)
                {
                    Bonus = 250;
                }
                else
                {
                    Bonus += Bonus;
                }
            }
            y -= 0.66f;
        }

        if (Bonus > 0)
        {
            Score += Bonus;

            // One row gives 1 and two give 2; 1000 gives 3, and anything above 1000 gives 4.
            if (Bonus == 250)
            {
                Destroys++;
            }
            else if (Bonus == 500)
            {
                Destroys+=2;
            }
            else if (Bonus == 1000)
            {
                Destroys += 3;
            }
            else if (Bonus > 1000)
            {
                Destroys += 4;
            }
            // For example, Destroys 9 gives 9 / 4 + 1 = 3.
            Level = Destroys / 4 + 1;

            // Runs at most once, because SpeedLevel is set to Level inside. Speed drops by 10% per
            // clear that changes the level, however many levels it gains: Speed 1 becomes 0.9.
            while (SpeedLevel != Level)
            {
                Speed *= 0.9f;
                SpeedLevel = Level;
            }

            scoretext.text = "Score : " + Score;
            destroytext.text = "Destroy : " + Destroys;
            leveltext.text = "Level : " + Level;

            // A 2000 bonus is the only value above 1500, so sound[2] plays only for four rows at
            // once.
            if (Bonus == 250)
            {
                sound[0].Play();
            }
            else if (Bonus == 500 || Bonus == 1000)
            {
                sound[1].Play();
            }
            else if (Bonus > 1500)
            {
                sound[2].Play();
            }
        }
    }

    public void Restart()
    {
        // Reloading the active scene restores every field to its scene value, while the
        // PlayerPrefs bests remain.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
