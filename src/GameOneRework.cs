/*
 * Runs a block-stopping game. On a repeating timer, blocks slide in from alternating sides toward
 * a marker, overshoot it, and swing back. If a block finishes its swing without a touch, it falls
 * and the game ends. A touch stops the front block of blockOrder. Its distance from the marker
 * gives one of three outcomes: a miss ends the game, a near hit snaps onto the marker and raises
 * the pitch streak, and anything else is cut down to the overlap while the offcut is flung away.
 * After each stop the ball moves, the direction may turn between the x axis (1) and the z axis
 * (-1, -2), and the marker is placed for the next block. currentScale is kept equal to the
 * marker's scale. A tutorial mode, chosen through PlayerPrefs, pauses or slows Time.timeScale near
 * the marker, using tweens tagged with id 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GameOneRework : MonoBehaviour
{
    #region Variables

    private bool gameOver;
    /// <summary>
    /// Values used are 1 (blocks slide along x and the path advances +z), -1 (blocks slide along z
    /// and the path advances +x) and -2 (blocks slide along z and the path advances -x).
    /// </summary>
    private int direction;
    public float speed;
    private Transform ball;
    private BallScript1Rework ballScript;
    /// <summary>
    /// Ring index into objectPool. Blocks are handed out in order and wrap back to 0, so a block is
    /// reused once the index comes round again.
    /// </summary>
    private int objectPoolIndex;
    /// <summary>
    /// True only until the first SpawnBlock call, which spends one pool block as the fixed base
    /// that the marker and ball start from.
    /// </summary>
    private bool startSequence;
    private Transform marker;
    /// <summary>
    /// Distance between marker and stopped block. It is set in StopBlock before Cut reads it as the
    /// width to slice off.
    /// </summary>
    private float overlap;
    /// <summary>
    /// Size of the next block to spawn. Cut shrinks it, SwapScaling swaps its x and z on a turn,
    /// and it is copied onto marker.localScale.
    /// </summary>
    private Vector3 currentScale;
    /// <summary>
    /// Count of stops since the last direction change; DoDirectionChange uses it to decide when
    /// turns may or must happen.
    /// </summary>
    private int amount;
    public List<Transform> objectPool = new List<Transform>();
    /// <summary>
    /// Blocks spawned but not yet stopped, oldest first. StopBlock, TutorialScan and GameOver
    /// always act on index 0.
    /// </summary>
    private List<Transform> blockOrder = new List<Transform>();
    public List<Transform> crystalPool = new List<Transform>();
    /// <summary>
    /// Crystals following blocks, oldest first. Each stop releases the front entry.
    /// </summary>
    private List<Transform> crystalOrder = new List<Transform>();
    private bool ballDropped;
    /// <summary>
    /// Set when DoDirectionChange turns the path. It stays true through the next spawn, which fixes
    /// the spawn side, and the next stop, which turns the ball.
    /// </summary>
    private bool changeWasBefore;
    private MeshRenderer markerRenderer;
    private int crystalPoolIndex;
    /// <summary>
    /// Which side the next block enters from; its meaning per axis is fixed by GetSpawnPosition.
    /// </summary>
    private bool blockComesFromRight;
    /// <summary>
    /// Direction in force before the last turn. SwapBlockMoveDirection and
    /// SetAdjustedMarkerPosition read it.
    /// </summary>
    private int previousDirection;
    private int cuttedBlocksIndex;
    /// <summary>
    /// Consecutive perfect stops. It drives the pitch changes in PlayMelody and returns to 0 after
    /// a cut or after the ninth perfect.
    /// </summary>
    private int streak;
    /// <summary>
    /// Offcut objects. At most two are created; Cut reuses them round-robin through
    /// cuttedBlocksIndex.
    /// </summary>
    private List<Transform> cuttedBlocks = new List<Transform>();
    private bool gamePaused;
    bool tutorial;
    /// <summary>
    /// Tutorial only. True while the front block is on its return swing; TutorialScan does nothing
    /// until it is set.
    /// </summary>
    bool swingBack;
    Animator vignette;
    /// <summary>
    /// The last two stopped blocks, newest at the end. RandomizeDirection compares entries 0 and 1,
    /// and GetLastBlock returns the newest.
    /// </summary>
    List<Transform> previousBlocks = new List<Transform>();
    GameObject tutorialEndButton;
    GameObject tutorialHand;
    bool tutorialButtonWasActive;
    /// <summary>
    /// Tutorial only. When set, the next touch is scored as a perfect stop whatever the block's
    /// actual position.
    /// </summary>
    bool perfectPositionReached;
    /// <summary>
    /// True while the tutorial intro screen is up with time frozen; the first touch dismisses it
    /// instead of stopping a block.
    /// </summary>
    bool tutorialStart;
    GameObject tutorialScreen;
    /// <summary>
    /// Set once the returning block comes within 0.5 of the marker, so a block that jumps past the
    /// marker between frames is still caught.
    /// </summary>
    bool wasNear;

    #endregion

    /// <summary>
    /// Finds the scene objects by name before SetProperties runs, because SetProperties immediately
    /// toggles tutorialHand, tutorialEndButton and tutorialScreen.
    /// </summary>
    private void Start()
    {
        ball = GameObject.Find("Player").transform;
        ballScript = ball.GetComponent<BallScript1Rework>();
        marker = GameObject.Find("Marker").transform;
        markerRenderer = marker.GetComponentInChildren<MeshRenderer>();
        vignette = GameObject.Find("Vignette").GetComponent<Animator>();
        vignette.SetInteger("New Int", 2);
        tutorialHand = GameObject.Find("TutorialHand");
        tutorialEndButton = GUIScript.instance.tutorialEndButton;
        tutorialScreen = GUIScript.instance.normalTutorialScreen;

        SetProperties();

        // tutorial is only set inside SetProperties, so this check has to come after it.
        if (tutorial)
            GameObject.Find("PauseButton").SetActive(false);
    }

    /// <summary>
    /// Resets the run state and chooses how play begins. The tutorial's first run freezes time
    /// behind the intro screen until a touch. A repeat tutorial starts at 0.8 time scale and normal
    /// play at 0.6, both through StartGame.
    /// </summary>
    void SetProperties()
    {
        startSequence = true;
        tutorialHand.SetActive(false);
        tutorialEndButton.SetActive(false);
        currentScale = new Vector3(12, 3, 12);
        direction = 1;
        streak = 0;

        // Once true, tutorial is never reset by this class; nothing here changes the PlayerPrefs
        // key that CheckForTutorial reads.
        if (CheckForTutorial())
            tutorial = true;

        string keyName = "NormalTutorialReset";
        if (tutorial)
        {
            if (!PlayerPrefs.HasKey(keyName))
                PlayerPrefs.SetInt(keyName, 0);

            if (PlayerPrefs.GetInt(keyName) == 0)
            {
                GUIScript.instance.DisableImage();
                tutorialScreen.SetActive(true);
                tutorialStart = true;
                // With timeScale 0 the scaled WaitForSeconds in StartGame could not finish, so
                // StartGame is left to DisableScreen after the first touch.
                Time.timeScale = 0;
            }
            else
            {
                tutorialScreen.SetActive(false);
                Time.timeScale = 0.8f;
                StartCoroutine(StartGame());
            }
        }
        else
        {
            tutorialScreen.SetActive(false);
            Time.timeScale = 0.6f;
            StartCoroutine(StartGame());
        }
    }

    /// <summary>
    /// Returns true when the key is missing, creating it with 0, or when it holds 0. Any other
    /// stored value means normal mode.
    /// </summary>
    bool CheckForTutorial()
    {
        string keyText = "NormalModeTutorial";

        if (!PlayerPrefs.HasKey(keyText))
        {
            PlayerPrefs.SetInt(keyText, 0);
            return true;
        }

        if (PlayerPrefs.GetInt(keyText) == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// WaitForSeconds and InvokeRepeating run on scaled time, so the 0.6 or 0.8 time scale
    /// stretches these delays. Raising timeScale later also speeds up spawning.
    /// </summary>
    IEnumerator StartGame()
    {
        AudioManager.PlayClip(AudioManager.AudioClips.GameStart);
        yield return new WaitForSeconds(0.3f);
        ballScript.StartBallMovement(speed, direction, 0);
        // With speed 2 a block spawns every 0.5 scaled seconds. MoveBlock and SwingBlockBack use
        // 0.65 and 0.3 of that period, so each block's full swing ends just before the next spawn.
        InvokeRepeating("SpawnBlock", 0, 1f / speed);

        if (!tutorial)
            InvokeRepeating("PumpUpTheDifficulty", 1f / speed, 1f / speed * 2f);

        yield return new WaitForSeconds(0.3f);
        AudioManager.PlayClip(AudioManager.AudioClips.BallRollStart);
    }

    /// <summary>
    /// Compounds the time scale on each tick and stops repeating once it reaches 2. Starting from
    /// 0.6: 0.69, 0.7935, 0.9125 (still +15% since 0.7935 &lt; 0.8), then +7.5% to 0.981 and
    /// 1.0546, then +2.5% per tick.
    /// </summary>
    void PumpUpTheDifficulty()
    {
        if (Time.timeScale >= 2)
        {
            CancelInvoke("PumpUpTheDifficulty");
            return;
        }

        if (Time.timeScale < 1)
        {
            if (Time.timeScale < 0.8f)
                Time.timeScale += Time.timeScale * 0.15f;
            else 
                Time.timeScale += Time.timeScale * 0.075f;
        }
        else
            Time.timeScale += Time.timeScale * 0.025f;
    }

    void Update()
    {
        // While paused or after game over, touches are ignored and the tutorial checks stop.
        if (gamePaused)
        {
            return;
        }

        if (gameOver)
        {
            return;
        }

        GetInput();

        if (!tutorial)
            return;

        TutorialScan();
    }

    /// <summary>
    /// Every touch that begins this frame and is not over a UI element counts. Two fingers landing
    /// together call StopBlock twice, which can stop two blocks.
    /// </summary>
    void GetInput()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                {
                    if (tutorialStart)
                        DisableScreen();
                    else
                        StopBlock();
                }
            }
        }
    }

    /// <summary>
    /// Leaves the tutorial intro and starts the game at 0.8 time scale. The next touch then goes to
    /// StopBlock, because tutorialStart is now false.
    /// </summary>
    void DisableScreen()
    {
        Time.timeScale = 0.8f;
        tutorialStart = false;
        tutorialScreen.SetActive(false);
        GUIScript.instance.EnableImage();
        StartCoroutine(StartGame());
    }

    bool slowMotionActive;

    /// <summary>
    /// Runs every tutorial frame for the front block's return swing. A narrow block (under 4 units
    /// along its moving axis) is frozen exactly on the marker. A wide block first gets slow motion
    /// as it nears the marker, and the player's touch then cuts it. In both cases freezing sets
    /// timeScale 0, pauses the id 0 tween, and snaps the block onto the marker.
    /// </summary>
    void TutorialScan()
    {
        if (blockOrder.Count == 0)
            return;

        var firstBlock = blockOrder[0];

        if (!swingBack)
            return;

        // Narrow blocks use 0.95, the same bound StopBlock uses for a perfect stop in normal play.
        // Wide blocks use 0.05, so they freeze only if they pass almost exactly over the marker.
        float corridor = 0.0f;

        if (direction == 1)
        {
            if (firstBlock.localScale.x < 4f)
                corridor = 0.95f;
            else
                corridor = 0.05f;
        }
        else
        {
            if (firstBlock.localScale.z < 4f)
                corridor = 0.95f;
            else
                corridor = 0.05f;
        }

        // For a narrow block, anywhere within 2.85 (0.95 × 3) already lets a touch count as
        // perfect, before the freeze below.
        if (firstBlock.localScale.x < 4f || firstBlock.localScale.z < 4f)
        {
            if (Vector3.Distance(firstBlock.position, marker.transform.position) < corridor * 3f)
            {
                perfectPositionReached = true;
            }
        }

        if (Vector3.Distance(firstBlock.position, marker.transform.position) < 0.5f && swingBack)
        {
            wasNear = true;
        }

        // Catches a block that entered the 0.5 zone and left it without ever landing inside the
        // corridor on a frame, then freezes it as if it had.
        if (wasNear && Vector3.Distance(firstBlock.position, marker.transform.position) > 0.5f)
        {
            wasNear = false;
            DOTween.Pause(0);
            Time.timeScale = 0f;
            vignette.SetInteger("New Int", 1);
            firstBlock.DOPause();
            firstBlock.position = marker.transform.position;
            perfectPositionReached = true;

            if (direction == 1)
            {
                if (firstBlock.localScale.x < 4f)
                    tutorialHand.SetActive(true);
            }
            else
            {
                if (firstBlock.localScale.z < 4f)
                    tutorialHand.SetActive(true);
            }
        }

        if (Vector3.Distance(firstBlock.position, marker.transform.position) < corridor)
        {
            wasNear = false;
            DOTween.Pause(0);
            Time.timeScale = 0f;
            vignette.SetInteger("New Int", 1);
            firstBlock.DOPause();
            firstBlock.position = marker.transform.position;
            perfectPositionReached = true;

            if (direction == 1)
            {
                if (firstBlock.localScale.x < 4f)
                    tutorialHand.SetActive(true);
            }
            else
            {
                if (firstBlock.localScale.z < 4f)
                    tutorialHand.SetActive(true);
            }
            return;
        }

        // Slow motion starts once per block. StopBlock clears the flag, and a freeze returns
        // earlier, so it is not retriggered.
        if (slowMotionActive)
            return;

        // Slow motion starts when the block is within a fraction of its own width of the marker:
        // 0.55 for wide blocks and 0.3 for narrow ones. For example, with the marker at x 0, a
        // 12-wide block entering from the right overshoots to -14, swings back toward +14, and
        // triggers at x ≥ -6.6.
        float extraTolerance = 0.55f;
        if (direction == 1)
        {
            if (firstBlock.localScale.x < 4)
                extraTolerance = 0.3f;

            if (blockComesFromRight)
            {
                if (firstBlock.position.x >= marker.transform.position.x - firstBlock.localScale.x * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }

            if (!blockComesFromRight)
            {
                if (firstBlock.position.x <= marker.transform.position.x + firstBlock.localScale.x * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }
        }
        else if (direction == -2)
        {
            if (firstBlock.localScale.z < 4)
                extraTolerance = 0.3f;

            if (blockComesFromRight)
            {
                if (firstBlock.position.z >= marker.transform.position.z - firstBlock.localScale.z * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }

            if (!blockComesFromRight)
            {
                if (firstBlock.position.z <= marker.transform.position.z + firstBlock.localScale.z * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }
        }
        else if (direction == -1)
        {
            if (firstBlock.localScale.z < 4)
                extraTolerance = 0.3f;

            if (!blockComesFromRight)
            {
                if (firstBlock.position.z >= marker.transform.position.z - firstBlock.localScale.z * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }

            if (blockComesFromRight)
            {
                if (firstBlock.position.z <= marker.transform.position.z + firstBlock.localScale.z * extraTolerance)
                {
                    SlowMotion(firstBlock);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Drops time to 0.15, then eases it to 0.025 with a tween tagged id 0. Pause, Unpause,
    /// StopBlock and OnDestroy control that tween through the id. Only wide blocks show the hand
    /// here; narrow blocks get it when TutorialScan freezes them.
    /// </summary>
    void SlowMotion(Transform firstBlock)
    {
        slowMotionActive = true;
        Time.timeScale = 0.15f;
        DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.025f, 0.125f).SetId(0).SetEase(Ease.InSine);

        if (direction == 1)
        {
            if (firstBlock.localScale.x >= 4f)
                tutorialHand.SetActive(true);
        }
        else
        {
            if (firstBlock.localScale.z >= 4f)
                tutorialHand.SetActive(true);
        }
    }

    /// <summary>
    /// Called by InvokeRepeating. Each call takes the next pool block, sizes it to currentScale,
    /// places it 55 units from the marker, starts its swing and appends it to blockOrder.
    /// </summary>
    void SpawnBlock()
    {
        Transform block = GetBlockFromPool();

        if (startSequence)
        {
            // The first pool block stays where it is as the base. It becomes GetLastBlock, which
            // positions the marker, and the second pool block is the one that moves.
            previousBlocks.Add(block);
            block = GetBlockFromPool();
            SetMarkerPosition(GetLastBlock().position, false);
            MarkerFade();
            startSequence = false;
        }

        // The side must be decided before GetSpawnPosition and MoveBlock, both of which read
        // blockComesFromRight.
        SwapBlockMoveDirection();
        block.localScale = currentScale;
        block.position = GetSpawnPosition();

        if (!tutorial)
            SpawnCrystal(block);

        MoveBlock(block);
        blockOrder.Add(block);
    }

    /// <summary>
    /// Hands out pool blocks in a fixed cycle with no check that a block is free. An empty pool
    /// throws at the indexer.
    /// </summary>
    Transform GetBlockFromPool()
    {
        Transform block = objectPool[objectPoolIndex];
        objectPoolIndex++;

        if (objectPoolIndex == objectPool.Count)
            objectPoolIndex = 0;

        return block;
    }

    /// <summary>
    /// Outside a turn, sides simply alternate. On the first spawn after a turn the side is fixed
    /// instead. For example, after turning from -2 back to 1 the block comes from the left, and
    /// after turning from -1 back to 1 it comes from the right.
    /// </summary>
    void SwapBlockMoveDirection()
    {
        if (changeWasBefore)
        {
            if (direction == -1)
            {
                blockComesFromRight = false;
            }
            else if (direction == -2)
            {
                blockComesFromRight = true;
            }
            else
            {
                if (previousDirection == -2)
                    blockComesFromRight = false;
                else
                    blockComesFromRight = true;
            }
        }
        else
        {
            blockComesFromRight = !blockComesFromRight;
        }
    }

    /// <summary>
    /// Places the block 55 units from the marker along the moving axis, at y 0. A direction other
    /// than 1, -1 or -2 leaves the origin.
    /// </summary>
    Vector3 GetSpawnPosition()
    {
        Vector3 spawnPosition = Vector3.zero;

        if (direction == 1)
        {
            if (blockComesFromRight)
                spawnPosition = new Vector3(marker.position.x + 55, 0, marker.position.z);
            else
                spawnPosition = new Vector3(marker.position.x - 55, 0, marker.position.z);
        }
        else if (direction == -1)
        {
            if (blockComesFromRight)
                spawnPosition = new Vector3(marker.position.x, 0, marker.position.z - 55);
            else
                spawnPosition = new Vector3(marker.position.x, 0, marker.position.z + 55);
        }
        else if (direction == -2)
        {
            if (blockComesFromRight)
                spawnPosition = new Vector3(marker.position.x, 0, marker.position.z + 55);
            else
                spawnPosition = new Vector3(marker.position.x, 0, marker.position.z - 55);
        }

        return spawnPosition;
    }

    /// <summary>
    /// Random.Range(0, 3) yields 0, 1 or 2, so two spawns in three carry a crystal. It sits 4 units
    /// above the block and is told the marker, direction and side to follow.
    /// </summary>
    void SpawnCrystal(Transform block)
    {
        int decision = Random.Range(0, 3);

        if (decision > 0)
        {
            Transform crystal = crystalPool[crystalPoolIndex];
            crystal.GetComponent<MeshRenderer>().enabled = true;
            crystal.GetChild(0).gameObject.SetActive(false);
            crystal.position = new Vector3(block.position.x, block.position.y + 4, block.position.z);
            crystal.GetComponent<Crystal>().EnableCrystalFollowMode(marker, direction, blockComesFromRight);
            crystalOrder.Add(crystal);
            crystalPoolIndex++;

            if (crystalPoolIndex == crystalPool.Count)
                crystalPoolIndex = 0;
        }
    }

    /// <summary>
    /// Places the marker one 12-unit step forward from the given block, at y 0. For example, a
    /// block at (0, 0, 0) with direction 1 puts the marker at (0, 0, 12); with -1 it goes to (12,
    /// 0, 0), and with -2 to (-12, 0, 0).
    /// </summary>
    void SetMarkerPosition(Vector3 newBlockPosition, bool afterTurn)
    {
        if (direction == 1)
        {
            marker.position = new Vector3(newBlockPosition.x, 0, newBlockPosition.z + 12);
        }
        else if (direction == -1)
        {
            marker.position = new Vector3(newBlockPosition.x + 12, 0, newBlockPosition.z);
        }
        else if(direction == -2)
        {
            marker.position = new Vector3(newBlockPosition.x - 12, 0, newBlockPosition.z);
        }
    }

    /// <summary>
    /// After a turn, sets the marker flush against the side of the last stopped block, using that
    /// block's actual scale and y. For a 12×12 block at the origin, turning 1 → -2 gives (-12, y,
    /// 0), 1 → -1 gives (12, y, 0), and a turn from -2 or -1 back to 1 gives (0, y, 12).
    /// </summary>
    void SetAdjustedMarkerPosition()
    {
        var lastBlock = GetLastBlock();

        if (previousDirection == 1)
        {
            if (direction == -2)
            {
                float tempZ = (lastBlock.localScale.z * 0.5f) + lastBlock.position.z;
                float tempX = (lastBlock.localScale.x * -0.5f) + lastBlock.position.x;
                marker.position = new Vector3(tempX - lastBlock.localScale.z * 0.5f, lastBlock.position.y, tempZ - lastBlock.localScale.x * 0.5f);
            }
            else
            {
                float tempZ = (lastBlock.localScale.z * 0.5f) + lastBlock.position.z;
                float tempX = (lastBlock.localScale.x * 0.5f) + lastBlock.position.x;
                marker.position = new Vector3(tempX + lastBlock.localScale.z * 0.5f, lastBlock.position.y, tempZ - lastBlock.localScale.x * 0.5f);
            }
        }
        else if (previousDirection == -2)
        {
            float tempZ = (lastBlock.localScale.z * 0.5f) + lastBlock.position.z;
            float tempX = (lastBlock.localScale.x * -0.5f) + lastBlock.position.x;
            marker.position = new Vector3(tempX - lastBlock.localScale.z * -0.5f, lastBlock.position.y, tempZ + lastBlock.localScale.x * 0.5f);
        }
        else
        {
            float tempZ = (lastBlock.localScale.z * 0.5f) + lastBlock.position.z;
            float tempX = (lastBlock.localScale.x * 0.5f) + lastBlock.position.x;
            marker.position = new Vector3(tempX - lastBlock.localScale.z * 0.5f, lastBlock.position.y, tempZ + lastBlock.localScale.x * 0.5f);
        }
    }

    /// <summary>
    /// Slides the block past the marker by the marker's full size plus 2 over 0.65/speed scaled
    /// seconds, then starts the return swing. For example, with the marker at x 0 and 12 wide, a
    /// block from the right heads to -14.
    /// </summary>
    void MoveBlock(Transform block)
    {
        // Clearing this for each new spawn makes TutorialScan wait until the front block is on its
        // return swing.
        if (tutorial)
            swingBack = false;

        float duration = 1f / speed * 0.65f;
        float axisDestination = 0.0f;
        float extraTolerance = 2;

        if (direction == 1)
        {
            if (blockComesFromRight)
            {
                axisDestination = marker.position.x - marker.localScale.x - extraTolerance;
            }
            else
            {
                axisDestination = marker.position.x + marker.localScale.x + extraTolerance;
            }

            block.DOMoveX(axisDestination, duration, false).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                SwingBlockBack(block);

            });
        }
        else
        {
            if (direction == -2)
            {
                if (blockComesFromRight)
                {
                    axisDestination = marker.position.z - marker.localScale.z - extraTolerance;
                }
                else
                {
                    axisDestination = marker.position.z + marker.localScale.z + extraTolerance;
                }
            }
            else
            {
                if (blockComesFromRight)
                {
                    axisDestination = marker.position.z + marker.localScale.z + extraTolerance;
                }
                else
                {
                    axisDestination = marker.position.z - marker.localScale.z - extraTolerance;
                }
            }

            block.DOMoveZ(axisDestination, duration, false).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                SwingBlockBack(block);

            });
        }
    }

    /// <summary>
    /// Sends the block back past the marker's other side over 0.3/speed seconds. If this tween
    /// finishes, the block was never stopped; StopBlock and TutorialScan pause the tween, which
    /// keeps the completion from firing.
    /// </summary>
    void SwingBlockBack(Transform block)
    {
        if (tutorial)
            swingBack = true;

        float duration = 1f / speed * 0.3f;
        float axisDestination = 0.0f;

        if (direction == 1)
        {
            if (blockComesFromRight)
            {
                axisDestination = marker.position.x + marker.localScale.x + 2;
            }
            else
            {
                axisDestination = marker.position.x - marker.localScale.x - 2;
            }

            block.DOMoveX(axisDestination, duration, false).SetEase(Ease.InQuad).OnComplete(() =>
            {
                NoPlayerInput(block);

            });
        }
        else
        {
            if (direction == -2)
            {
                if (blockComesFromRight)
                {
                    axisDestination = marker.position.z + marker.localScale.z + 2;
                }
                else
                {
                    axisDestination = marker.position.z - marker.localScale.z - 2;
                }
            }
            else
            {
                if (blockComesFromRight)
                {
                    axisDestination = marker.position.z - marker.localScale.z - 2;
                }
                else
                {
                    axisDestination = marker.position.z + marker.localScale.z + 2;
                }
            }

            block.DOMoveZ(axisDestination, duration, false).SetEase(Ease.InQuad).OnComplete(() =>
            {
                NoPlayerInput(block);
            });
        }
    }

    /// <summary>
    /// Ends the game for a block that completed its swing untouched. Spawning stops, the block
    /// spins and falls to y -120, and the next queued block is hidden. ballDropped keeps GameOver
    /// from dropping a block a second time.
    /// </summary>
    void NoPlayerInput(Transform block)
    {
        CancelInvoke("SpawnBlock");
        int x = Random.Range(0, 360);
        int y = Random.Range(0, 360);
        int z = Random.Range(0, 360);

        AudioManager.PlayClip(AudioManager.AudioClips.Cut);

        block.DORotate(new Vector3(x, y, z), 1f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
        block.DOMoveY(-120, 0.6f, false).SetEase(Ease.InQuad);

        if (blockOrder.Count > 1)
            blockOrder[1].gameObject.SetActive(false);

        ballDropped = true;
        GameOver();
    }

    /// <summary>
    /// Handles a touch on the front block. Normal mode measures its distance from the marker:
    /// greater than the block's width along the axis is a miss, under 0.95 is perfect, and anything
    /// between is a cut. For example, a 12-wide block stopped 3 off keeps 9 units. The tutorial
    /// scores by the state TutorialScan set. A touch at the wrong moment there only flashes the
    /// marker red and leaves the block moving.
    /// </summary>
    void StopBlock()
    {
        if (blockOrder.Count == 0)
            return;

        var firstBlock = blockOrder[0];

        // Touches are ignored while the block is off screen horizontally, such as right after it
        // spawns 55 units away.
        if (!BlockIsInViewport(firstBlock))
            return;

        if (tutorial)
        {
            if(perfectPositionReached)
            {
                perfectPositionReached = false;
                swingBack = false;
                DOTween.Kill(0);
                firstBlock.DOPause();

                // Narrow blocks may have been flagged anywhere within 2.85 of the marker, so they
                // are snapped onto it. PerfectStop is not used in the tutorial.
                if (firstBlock.localScale.x < 4f || firstBlock.localScale.z < 4f)
                        firstBlock.position = marker.transform.position;

                vignette.SetInteger("New Int", 2);
                tutorialHand.SetActive(false);
                Time.timeScale = 0.8f;
                slowMotionActive = false;
                PlayMelody();
                HighlightBlock(firstBlock);
            }
            else if (direction == 1)
            {
                if (slowMotionActive && firstBlock.localScale.x > 4f)
                {
                    firstBlock.DOPause();
                    swingBack = false;
                    DOTween.Kill(0);
                    tutorialHand.SetActive(false);
                    Time.timeScale = 0.8f;
                    slowMotionActive = false;
                    overlap = Vector3.Distance(marker.position, firstBlock.position);
                    Cut(firstBlock);
                }
                else
                {
                    Color currentColor = markerRenderer.material.color;
                    markerRenderer.material.color = new Color(255, 0, 0, 0);
                    markerRenderer.material.DOColor(new Color(255, 0, 0, 0.5f), 0.05f).SetEase(Ease.Flash, 4).OnComplete(() => ResetMarker(currentColor, markerRenderer));

                    AudioManager.PlayClip(AudioManager.AudioClips.Cut);
                    return;
                }
            }
            else
            {
                if (slowMotionActive && firstBlock.localScale.z > 4f)
                {
                    firstBlock.DOPause();
                    swingBack = false;
                    DOTween.Kill(0);
                    tutorialHand.SetActive(false);
                    Time.timeScale = 0.8f;
                    slowMotionActive = false;
                    overlap = Vector3.Distance(marker.position, firstBlock.position);
                    Cut(firstBlock);
                }
                else
                {
                    Color currentColor = markerRenderer.material.color;
                    markerRenderer.material.color = new Color(255, 0, 0, 0);
                    markerRenderer.material.DOColor(new Color(255, 0, 0, 0.5f), 0.05f).SetEase(Ease.Flash, 4).OnComplete(() => ResetMarker(currentColor, markerRenderer));

                    AudioManager.PlayClip(AudioManager.AudioClips.Cut);
                    return;
                }
            }
        }
        else
        {
            firstBlock.DOPause();
            overlap = Vector3.Distance(marker.position, firstBlock.position);

            if (MarkerMissed(overlap))
            {
                AudioManager.PlayClip(AudioManager.AudioClips.Cut);
                GameOver();
                return;
            }

            if (overlap < 0.95f)
            {
                PerfectStop(firstBlock);
                PlayMelody();
                HighlightBlock(firstBlock);
            }
            else
            {
                Cut(firstBlock);

                if (streak > 0)
                {
                    streak = 0;
                    AudioManager.ResetPitch();
                }
            }
        }

        // Keeps only the last two stopped blocks, so RandomizeDirection can compare them.
        previousBlocks.Add(firstBlock);

        if (previousBlocks.Count > 2)
            previousBlocks.Remove(previousBlocks[0]);

        blockOrder.Remove(firstBlock);
        GUIScript.instance.AddCount(1);
        StopCrystal();

        // changeWasBefore being true here means the path turned at the previous stop and this is
        // the first block on the new axis. The ball turns now, and spawning restarts with no
        // delay.
        if (changeWasBefore)
        {
            ballScript.PrepareCameraForTurn(direction);
            ballScript.Turn(direction, marker);
            changeWasBefore = false;
            CancelInvoke("SpawnBlock");
            InvokeRepeating("SpawnBlock", 0, 1f / speed);
        }
        else
        {
            ballScript.MoveToCenter(GetLastBlock().position, direction);
        }

        MarkerFade();
        // The direction change runs before the marker is placed, so the marker follows the new
        // direction or uses the adjusted corner position.
        DoDirectionChange();

        if (changeWasBefore)
            SetAdjustedMarkerPosition();
        else
            SetMarkerPosition(firstBlock.position, false);
    }

    void ResetMarker(Color color, MeshRenderer renderer)
    {
        renderer.material.color = color;
    }

    /// <summary>
    /// Counts perfect stops. The 2nd through 8th in a row each raise the pitch, and the 9th resets
    /// both streak and pitch before the clip plays.
    /// </summary>
    void PlayMelody()
    {
        streak++;

        if (streak > 1 && streak < 9)
        {
            AudioManager.IncreasePitch();
        }
        else if (streak >= 9)
        {
            streak = 0;
            AudioManager.ResetPitch();
        }

        AudioManager.PlayClip(AudioManager.AudioClips.PerfectStop);
    }

    /// <summary>
    /// Throws if no block has been stopped or seeded; the first SpawnBlock seeds one.
    /// </summary>
    public Transform GetLastBlock()
    {
        return previousBlocks[previousBlocks.Count - 1];
    }

    /// <summary>
    /// Fades the block's first child in to 0.85 alpha and back out, as one yoyo of two loops.
    /// </summary>
    void HighlightBlock(Transform block)
    {
        var renderer = block.GetChild(0).GetComponent<MeshRenderer>();
        renderer.material.color = new Color(255, 255, 255, 0);
        renderer.material.DOColor(new Color(255, 255, 255, 0.85f), 0.4f).SetEase(Ease.OutSine).SetLoops(2, LoopType.Yoyo);
    }

    void StopCrystal()
    {
        if (crystalOrder.Count > 0)
        {
            crystalOrder[0].GetComponent<Crystal>().DisableCrystalFollowMode();
            crystalOrder.Remove(crystalOrder[0]);
        }
    }

    /// <summary>
    /// Checks only the viewport x range 0 to 1; vertical position and depth are not tested.
    /// </summary>
    bool BlockIsInViewport(Transform currentBlock)
    {
        var viewPortPosition = Camera.main.WorldToViewportPoint(currentBlock.position);

        if (viewPortPosition.x > 1 || viewPortPosition.x < 0)
            return false;

        return true;
    }

    /// <summary>
    /// Branch 0 keeps the current direction. With forceTurn set, a turn is always attempted. From
    /// direction 1 the x offset of the last two blocks picks the turn side, and a tie is random.
    /// From a z direction, the path goes straight only when z is decreasing, and otherwise turns
    /// back to 1.
    /// </summary>
    int RandomizeDirection(bool forceTurn)
    {
        int decision = Random.Range(0, 2);

        if (forceTurn)
            decision = 1;

        if (decision == 0)
        {
            return direction;
        }
        else
        {
            if (direction == 1)
            {
                // previousBlocks[1] is the block just stopped and [0] the one before. The sideways
                // drift between them along x picks which way the path turns.
                if (previousBlocks[1].position.x < previousBlocks[0].position.x)
                {
                    return -2;
                }
                else if (previousBlocks[1].position.x > previousBlocks[0].position.x)
                {
                    return -1;
                }
                else
                {
                    int extraDecision = Random.Range(0, 2);

                    if (extraDecision == 0)
                    {
                        return -2;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            else
            {
                if (previousBlocks[1].position.z < previousBlocks[0].position.z)
                {
                    return direction;
                }
                else
                {
                    return 1;
                }
            }
        }
    }

    /// <summary>
    /// Counts this stop, then may turn. The tutorial shows its end button at the 4th stop and
    /// forces a turn attempt on every stop after that. Normal play gives a 50% chance on stops 7 to
    /// 10 and forces an attempt from 11. A forced attempt from a z direction can still return the
    /// same direction, in which case amount keeps growing.
    /// </summary>
    void DoDirectionChange()
    {
        amount++;
        int newDirection = direction;

        if (tutorial)
        {
            if (!tutorialEndButton.activeSelf && amount == 4)
                tutorialEndButton.SetActive(true);

            if (amount > 4)
                newDirection = RandomizeDirection(true);
        }
        else
        {
            if (amount > 6 && amount < 11)
                newDirection = RandomizeDirection(false);
            else if (amount > 10)
                newDirection = RandomizeDirection(true);
        }

        if (newDirection != direction)
        {
            // The scale swap must happen while direction still holds its old value, and amount
            // resets so the count starts again on the new axis.
            SwapScaling();
            previousDirection = direction;
            direction = newDirection;
            amount = 0;
            changeWasBefore = true;
        }
    }

    /// <summary>
    /// Waits 5 scaled seconds, then hides the block's second child.
    /// </summary>
    IEnumerator DisableParticle(Transform block)
    {
        yield return new WaitForSeconds(5);
        block.GetChild(1).gameObject.SetActive(false);
    }

    /// <summary>
    /// Flashes the offcut's first child, then copies the kept block's colours onto the offcut. The
    /// call in Cut passes the offcut as block and the kept block as remains.
    /// </summary>
    void FlashBlock(Transform block, Color color, float duration, int flashes, Transform remains)
    {
        block.GetChild(0).GetComponent<MeshRenderer>().material.DOColor(color, duration).SetEase(Ease.Flash, flashes).OnComplete(() =>
        {
            ResetCuttedBlockMaterial(remains, block);
        });
    }

    /// <summary>
    /// Copies _MainColor and _LightmapColor from the first transform's material onto the second's
    /// renderer.
    /// </summary>
    void ResetCuttedBlockMaterial(Transform remains, Transform cutted)
    {
        var renderer = cutted.GetComponent<MeshRenderer>();
        renderer.material.SetColor("_MainColor", remains.GetComponent<MeshRenderer>().material.GetColor("_MainColor"));
        renderer.material.SetColor("_LightmapColor", remains.GetComponent<MeshRenderer>().material.GetColor("_LightmapColor"));
    }

    /// <summary>
    /// On a turn, width and depth trade places so the block keeps its size relative to the new
    /// axis. For example, (9, 3, 12) becomes (12, 3, 9), and the marker matches it.
    /// </summary>
    void SwapScaling()
    {
        currentScale = new Vector3(currentScale.z, currentScale.y, currentScale.x);
        marker.localScale = currentScale;
    }

    /// <summary>
    /// Fades the marker from fully transparent to half alpha over 0.3 seconds whenever it is
    /// repositioned.
    /// </summary>
    void MarkerFade()
    {
        markerRenderer.material.color = new Color(255, 255, 255, 0);
        markerRenderer.material.DOColor(new Color(255, 255, 255, 0.5f), 0.3f).SetEase(Ease.InSine);
    }

    /// <summary>
    /// The miss test uses the block's full width along the moving axis. For a 9-wide block, a
    /// distance of 9.5 misses, while exactly 9 passes to Cut and leaves a zero-width block.
    /// </summary>
    bool MarkerMissed(float tolerance)
    {
        if (direction == 1)
        {
            if (tolerance > currentScale.x)
                return true;
            else
                return false;
        }
        else
        {
            if (tolerance > currentScale.z)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Snaps the block exactly onto the marker and moves the front crystal 4 units above it.
    /// </summary>
    void PerfectStop(Transform block)
    {
        block.position = marker.position;

        if(crystalOrder.Count > 0)
            crystalOrder[0].position = new Vector3(block.position.x, block.position.y + 4, block.position.z);
    }

    void Cut(Transform block)
    {
        Transform remains;

        // The first two cuts create a remnant each. After that the two remnants are reused in
        // turn.
        if (cuttedBlocks.Count < 2)
        {
            Transform cuttedBlock = Instantiate(block, block.position, Quaternion.identity);
            var cuttedRenderer = cuttedBlock.GetComponent<MeshRenderer>();
            cuttedRenderer.material.SetColor("_MainColor", new Color(1f, 1f, 1f, 1f));
            cuttedRenderer.material.SetColor("_LightmapColor", new Color(1f, 1f, 1f, 1f));
            cuttedBlock.GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", null);
            cuttedBlocks.Add(cuttedBlock);
            remains = cuttedBlock;
        }
        else
        {
            if (cuttedBlocksIndex == cuttedBlocks.Count)
                cuttedBlocksIndex = 0;

            Transform cuttedBlock = cuttedBlocks[cuttedBlocksIndex];
            cuttedBlocksIndex++;
            cuttedBlock.gameObject.SetActive(true);
            var cuttedRenderer = cuttedBlock.GetComponent<MeshRenderer>();
            cuttedRenderer.material.SetColor("_MainColor", new Color(1f, 1f, 1f, 1f));
            cuttedRenderer.material.SetColor("_LightmapColor", new Color(1f, 1f, 1f, 1f));
            remains = cuttedBlock;
        }

        // The kept part is the overlap of block and marker, flush with the marker's edge on the
        // block's side, and the offcut sits just beyond that edge. For example, with the marker at
        // x 0 and 12 wide and the block stopped at x 3, the kept part is 9 wide at 1.5 (spanning
        // -3 to 6) and the offcut is 3 wide at 7.5.
        if (direction == 1)
        {
            block.localScale = new Vector3(currentScale.x - overlap, currentScale.y, currentScale.z);
            remains.localScale = new Vector3(overlap, currentScale.y, currentScale.z);

            if (block.position.x > marker.position.x)
            {
                float tempSize = marker.localScale.x * 0.5f;
                block.position = new Vector3(tempSize - block.localScale.x * 0.5f + marker.position.x, marker.position.y, marker.position.z);
                remains.position = new Vector3(tempSize + remains.localScale.x * 0.5f + marker.position.x, marker.position.y, marker.position.z);
            }
            else
            {
                float tempSize = marker.localScale.x * 0.5f * -1f;
                block.position = new Vector3(tempSize + block.localScale.x * 0.5f + marker.position.x, marker.position.y, marker.position.z);
                remains.position = new Vector3(tempSize - remains.localScale.x * 0.5f + marker.position.x, marker.position.y, marker.position.z);
            }
        }
        else
        {
            block.localScale = new Vector3(currentScale.x, currentScale.y, currentScale.z - overlap);
            remains.localScale = new Vector3(currentScale.x, currentScale.y, overlap);

            if (block.position.z > marker.position.z)
            {
                float tempSize = marker.localScale.z * 0.5f;
                block.position = new Vector3(marker.position.x, marker.position.y, tempSize - block.localScale.z * 0.5f + marker.position.z);
                remains.position = new Vector3(marker.position.x, marker.position.y, tempSize + remains.localScale.z * 0.5f + marker.position.z);
            }
            else
            {
                float tempSize = marker.localScale.z * 0.5f * -1f;
                block.position = new Vector3(marker.position.x, marker.position.y, tempSize + block.localScale.z * 0.5f + marker.position.z);
                remains.position = new Vector3(marker.position.x, marker.position.y, tempSize - remains.localScale.z * 0.5f + marker.position.z);
            }
        }

        FlashBlock(remains, new Color(255, 255, 255, 1), 0.6f, 4, block);
        StartCoroutine(DropCuttedBlock(remains, 1, direction));
        // Later blocks and the marker shrink to the kept size. The marker is only moved
        // afterwards, by StopBlock.
        currentScale = block.localScale;
        marker.localScale = currentScale;
    }

    /// <summary>
    /// Takes direction as a parameter because StopBlock can change the field before this 0.5 second
    /// wait ends. The offcut jumps 5 to 8 units away from the marker and 2 to 4 units up (integer
    /// division), spinning, then falls.
    /// </summary>
    IEnumerator DropCuttedBlock(Transform cuttedBlock, float waitTime, int direction)
    {
        yield return new WaitForSeconds(0.5f);

        AudioManager.PlayClip(AudioManager.AudioClips.Cut);
        Vector3 targetPosition = Vector3.zero;
        int power = Random.Range(5, 9);

        if (direction == 1)
        {
            if (cuttedBlock.position.x > marker.position.x)
                targetPosition = new Vector3(cuttedBlock.position.x + power, cuttedBlock.position.y + power / 2, cuttedBlock.position.z);
            else
                targetPosition = new Vector3(cuttedBlock.position.x - power, cuttedBlock.position.y + power / 2, cuttedBlock.position.z);
        }
        else
        {
            if (cuttedBlock.position.z > marker.position.z)
                targetPosition = new Vector3(cuttedBlock.position.x, cuttedBlock.position.y + power / 2, cuttedBlock.position.z + power);
            else
                targetPosition = new Vector3(cuttedBlock.position.x, cuttedBlock.position.y + power / 2, cuttedBlock.position.z - power);
        }

        int x = Random.Range(0, 360);
        int y = Random.Range(0, 360);
        int z = Random.Range(0, 360);

        cuttedBlock.DORotate(new Vector3(x, y, z), 0.4f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
        cuttedBlock.DOJump(targetPosition, power, 1, 0.2f, false).SetEase(Ease.InSine).OnComplete(() =>
        {
            Drop(cuttedBlock);
        });
    }

    /// <summary>
    /// Drops the offcut to y -120 over 0.6 seconds, then disables it.
    /// </summary>
    void Drop(Transform cuttedBlock)
    {
        cuttedBlock.DOMoveY(-120, 0.6f, false).SetEase(Ease.Linear).OnComplete(() =>
        {
            DisableCuttedBlock(cuttedBlock);
        });
    }

    /// <summary>
    /// Pausing stops the offcut's endless rotation loop, and resetting rotation lets Cut reactivate
    /// it axis-aligned.
    /// </summary>
    void DisableCuttedBlock(Transform cuttedBlock)
    {
        cuttedBlock.DOPause();
        cuttedBlock.rotation = Quaternion.Euler(0, 0, 0);
        cuttedBlock.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets gameOver, which stops Update from handling input. The marker flashes red and is then
    /// hidden, the front crystal is released, the front block falls unless NoPlayerInput already
    /// dropped one, spawning stops, and the end screen is requested after 1.5 seconds.
    /// </summary>
    void GameOver()
    {
        AudioManager.ResetPitch();
        gameOver = true;
        markerRenderer.material.color = new Color(255, 0, 0, 0);
        markerRenderer.material.DOColor(new Color(255, 0, 0, 0.5f), 0.6f).SetEase(Ease.Flash, 4).OnComplete(DisableMarker);

        if (crystalOrder.Count > 0)
            crystalOrder[0].GetComponent<Crystal>().DisableCrystalFollowMode();

        if (!ballDropped)
        {
            int x = Random.Range(0, 360);
            int y = Random.Range(0, 360);
            int z = Random.Range(0, 360);

            if (blockOrder.Count > 0)
            {
                blockOrder[0].DOPause();
                blockOrder[0].DORotate(new Vector3(x, y, z), 1f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
                blockOrder[0].DOMoveY(-180, 0.8f, false).SetEase(Ease.InQuad);

                if (blockOrder.Count > 1)
                    blockOrder[1].gameObject.SetActive(false);
            }
        }

        CancelInvoke("SpawnBlock");
        GUIScript.instance.ShowEndScreen(1.5f);
    }

    /// <summary>
    /// Runs when the red marker flash completes; it hides the marker and calls the ball's SpeedUp.
    /// </summary>
    void DisableMarker()
    {
        markerRenderer.enabled = false;
        ballScript.SpeedUp();
    }

    /// <summary>
    /// Stops input through Update. In the tutorial it also hides the hand and end button, remembers
    /// whether the button was shown, and pauses the id 0 slow-motion tween.
    /// </summary>
    public void Pause()
    {
        gamePaused = true;

        if (tutorial)
        {
            if(tutorialHand.activeSelf)
                tutorialHand.SetActive(false);

            if (tutorialEndButton.activeSelf)
            {
                tutorialButtonWasActive = true;
                tutorialEndButton.SetActive(false);
            }

            DOTween.Pause(0);
        }
    }

    /// <summary>
    /// Restores the tutorial overlays: the hand only if slow motion was in progress, and the button
    /// if Pause recorded it.
    /// </summary>
    public void Unpause()
    {
        gamePaused = false;

        if (tutorial)
        {
            if(slowMotionActive)
                tutorialHand.SetActive(true);

            if(tutorialButtonWasActive)
                tutorialEndButton.SetActive(true);

            DOTween.Play(0);
        }
    }

    /// <summary>
    /// Kills any leftover id 0 tween without completing it, so the time-scale tween does not jump
    /// to its end value.
    /// </summary>
    void OnDestroy()
    {
        if (!tutorial)
            return;
        DOTween.Kill(0, false);
    }
}
