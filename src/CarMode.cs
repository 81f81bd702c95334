/*
 * Runs one round of the car game. A repeating timer takes blocks from a ring pool, places each one
 * a step ahead of the last stopped block, and tweens it sideways past a marker and back. A touch
 * stops the oldest moving block. A stop close enough to the marker extends the road, may turn it,
 * and moves the marker on. A miss, or a block that finishes its swing back untouched, ends the
 * run. Crystals and cars spawn with each block, Time.timeScale ramps up during play, and in
 * tutorial mode the block is slowed and frozen at the marker until the player taps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FyberPlugin;

public class CarMode: MonoBehaviour {

    private bool gameOver = false;
    /// <summary>
    /// Values used: 1 advances along +z, -1 along +x, -2 along -x, as GetSpawnPosition and
    /// SetMarkerPosition show.
    /// </summary>
    private int direction = 0; // 1 == FRONT
    /// <summary>
    /// Must be above zero: 1/speed is the spawn interval, and every block tween duration is a
    /// fraction of it.
    /// </summary>
    public float speed = 0;
    private Transform ball;
    private BallScript_CarMode ballScript;
    /// <summary>
    /// Used round-robin by GetBlockFromPool, so a block is reused after Count spawns and the pool
    /// size caps how many blocks exist at once.
    /// </summary>
    public List<Transform> objectPool = new List<Transform>();
    int objectPoolIndex = 0;

    /// <summary>
    /// True only until the first SpawnBlock, which uses it to seed previousBlocks with a starting
    /// road block.
    /// </summary>
    bool startSequence = false;

    Transform marker;
    Vector3 currentScale;
    /// <summary>
    /// Stops made since the last direction change; DoDirectionChange compares it against its
    /// thresholds and resets it on a turn.
    /// </summary>
    private int amount = 0;
	private bool ballDropped = false;

    /// <summary>
    /// Moving blocks, oldest first; index 0 is the block a tap stops, and a stop or a game over
    /// acts on it.
    /// </summary>
    private List<Transform> blockOrder = new List<Transform>();
	/// <summary>
	/// Set when a stop picks a new direction; the next spawn and the next stop treat that block as
	/// the corner of the turn.
	/// </summary>
	private bool changeWasBefore = false;
	MeshRenderer markerRenderer;
	MeshRenderer markerRendererLarge;

    public List<Transform> crystalPool = new List<Transform>();
    int crystalPoolIndex = 0;
    /// <summary>
    /// Crystals in spawn order, consumed from the front by StopCrystal as blocks are stopped.
    /// </summary>
    List<Transform> crystalOrder = new List<Transform>();
    bool blockComesFromRight;

    /// <summary>
    /// The last stopped blocks, trimmed to two after each stop; GetLastBlock reads the newest and
    /// RandomizeDirection compares both.
    /// </summary>
    List<Transform> previousBlocks = new List<Transform>();
    CarManager carManager;
    private int previousDirection;
    /// <summary>
    /// Raised with every direction change; StopBlock reads it to place the marker with the
    /// after-turn rule.
    /// </summary>
    internal bool turnPending;
    /// <summary>
    /// Counts down once per car-spawning block; at zero a car is also spawned behind the ball.
    /// </summary>
    private int behindCounter = 0;

    private bool tutorial;
    private GameObject tutorialHand;
    private Animator vignette;
    private GameObject tutorialEndButton;
    private bool swingBack;
    private bool slowMotionActive = false;
    private bool tutorialButtonWasActive;
    internal bool gamePaused = false;
    bool tutorialStart = false;
    private GameObject tutorialScreen;

    void Start () {
        tutorialHand = GameObject.Find("TutorialHand");
        tutorialEndButton = GUIScript.instance.tutorialEndButton;
        ball = GameObject.Find("ZeBall").transform;
        marker = GameObject.Find("Marker").transform;
        ballScript = ball.GetComponent<BallScript_CarMode>();
        carManager = GetComponent<CarManager>();
        
        vignette = GameObject.Find("Vignette").GetComponent<Animator>();
        vignette.SetInteger("New Int", 2);

        markerRenderer = marker.GetComponentInChildren<MeshRenderer>();
        markerRendererLarge = marker.GetChild(1).GetComponent<MeshRenderer>();

        tutorialScreen = GUIScript.instance.carTutorialScreen;
        
        // Must run after the lookups above, since it toggles tutorialHand, tutorialEndButton and
        // tutorialScreen.
        SetProperties();

        // The tutorial flag is only known once SetProperties has run, so this check has to come
        // after it.
        if (tutorial)
            GameObject.Find("PauseButton").SetActive(false);        
    }

    void SetProperties() {
        tutorialHand.SetActive(false);
        tutorialEndButton.SetActive(false);

        startSequence = true;

        // The 12 in z is the forward step between blocks, and MarkerMissed uses x or z as its
        // distance limit.
        currentScale = new Vector3(12, 3, 12);
        direction = 1;
        // Starting at 1 makes the very first car-spawning block also spawn a car behind the ball.
        behindCounter = 1;

        if (CheckForTutorial())
            tutorial = true;

        if (tutorial) {
            if (!PlayerPrefs.HasKey("CarTutorialReset"))
                PlayerPrefs.SetInt("CarTutorialReset", 0);

            // A value of 0 shows the intro screen with time frozen; the first touch then goes to
            // DisableScreen instead of StopBlock.
            if (PlayerPrefs.GetInt("CarTutorialReset") == 0) {
                GUIScript.instance.DisableImage();
                tutorialScreen.SetActive(true);
                tutorialStart = true;
                Time.timeScale = 0;
            } else {
                tutorialScreen.SetActive(false);
                Time.timeScale = 0.8f;
                StartCoroutine(StartGame());
            }
        } else {
            tutorialScreen.SetActive(false);
            // Normal play starts slower than the tutorial, and PumpUpTheDifficulty then raises it.
            Time.timeScale = 0.6f;
            StartCoroutine(StartGame());
        }
    }

    /// <summary>
    /// True when the key is missing (it is created as 0) or holds 0; any other value skips the
    /// tutorial.
    /// </summary>
    bool CheckForTutorial() {
        string key = "CarModeTutorial";
        if (!PlayerPrefs.HasKey(key)) {
            PlayerPrefs.SetInt(key, 0);
            return true;
        }

        if(PlayerPrefs.GetInt(key) == 0) {
            return true;
        } else
            return false;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so at timeScale 0.6 the 0.5 s wait lasts about 0.83 real
    /// seconds.
    /// </summary>
    IEnumerator StartGame() {
        AudioManager.PlayClip(AudioManager.AudioClips.GameStart);
        yield return new WaitForSeconds(0.05f);
        AudioManager.PlayClip(AudioManager.AudioClips.CarStart);
        yield return new WaitForSeconds(0.5f);

        // Walks a fixed child path in the ball hierarchy; the shake only plays while the engine is
        // starting.
        Transform playerMesh = ball.GetChild(1).GetChild(2).GetChild(0);
        playerMesh.DOShakePosition(2, 0.15f, 4, 90).SetEase(Ease.InOutSine);

        yield return new WaitForSeconds(0.6f);

        ballScript.StartBallMovement(speed, direction, 0, false);
        // With speed 2 a block spawns every 0.5 scaled seconds, the first one straight away.
        InvokeRepeating("SpawnBlock", 0, 1/speed);

        // The ramp runs on the same interval but only outside the tutorial, whose speed stays
        // under StopBlock's control.
        if (!tutorial)
            InvokeRepeating("PumpUpTheDifficulty", 1 / speed, 1 / speed);
    }

    /// <summary>
    /// On the first call, the first pool block becomes the starting road and the second is the
    /// block that moves in.
    /// </summary>
    void SpawnBlock() {
        Transform newBlock = GetBlockFromPool();
        if (startSequence) {
            previousBlocks.Add(newBlock);
            newBlock = GetBlockFromPool();
            // Places the marker one step ahead of the starting block, lined up with the ball.
            SetMarkerPosition(GetLastBlock().position, false);
            MarkerFade();
            startSequence = false;
        }

        // Has to come before the position, crystal and car steps, because all of them read
        // blockComesFromRight.
        SwapBlockMoveDirection();
        newBlock.position = GetSpawnPosition();

        if(!tutorial)
            SpawnCrystal(newBlock);

        SpawnCar(newBlock);

        MoveBlock(newBlock);

        newBlock.GetComponent<TheGag>().ToggleMoveState(true);

        // A block entering from the right travels toward negative values, so the sign is -1;
        // SwingBlockBack flips it.
        if (blockComesFromRight)
            newBlock.GetComponent<TheGag>().moveDirection = -1;
        else
            newBlock.GetComponent<TheGag>().moveDirection = 1;
        
        blockOrder.Add(newBlock);
    }

    /// <summary>
    /// The growth rate drops in bands: 8.5% below 0.8, 0.75% up to 1, and 0.5% after that. From 0.6
    /// it takes four ticks (0.651, 0.706, 0.766, 0.832) to leave the first band. The ramp stops
    /// itself at 1.2.
    /// </summary>
    void PumpUpTheDifficulty() {
        if (Time.timeScale >= 1.2) {
            CancelInvoke("PumpUpTheDifficulty");
            return;
        }
        if (Time.timeScale < 1)
            if (Time.timeScale < 0.8f)
                Time.timeScale += Time.timeScale * 0.085f;
            else
                Time.timeScale += Time.timeScale * 0.0075f;
        else
            Time.timeScale += Time.timeScale * 0.005f;
    }

    /// <summary>
    /// Wraps to 0 after the last entry, so with 5 blocks the sixth call returns the first one
    /// again.
    /// </summary>
    Transform GetBlockFromPool() {
        Transform currentObject = objectPool[objectPoolIndex];
        objectPoolIndex++;
        if (objectPoolIndex == objectPool.Count)
            objectPoolIndex = 0;
        return currentObject;
    }

    /// <summary>
    /// Sides normally alternate. After a turn the side is fixed instead: -1 enters from the left,
    /// -2 from the right, and a return to 1 enters from the side opposite the previous direction.
    /// </summary>
    void SwapBlockMoveDirection() {
        if (changeWasBefore) {
            if (direction == -1)
                blockComesFromRight = false;
            else if (direction == -2)
                blockComesFromRight = true;

            else if (previousDirection == -2)
                blockComesFromRight = false;
            else
                blockComesFromRight = true;
        } else
            blockComesFromRight = !blockComesFromRight;
    }

    /// <summary>
    /// The new block starts 55 units off to the side and one step ahead of the last block. Example:
    /// last block at (0,0,24), direction 1, from the right, gives (55,0,36).
    /// </summary>
    Vector3 GetSpawnPosition() {
        Vector3 position = Vector3.zero;
        Transform lastBlock = GetLastBlock();
        if (direction == 1) {
            if (blockComesFromRight) {
                position = new Vector3(lastBlock.position.x + 55f, 0, lastBlock.position.z + currentScale.z);
            } else {
                position = new Vector3(lastBlock.position.x - 55f, 0, lastBlock.position.z + currentScale.z);
            }
        } else if (direction == -1) {
            if (blockComesFromRight) {
                position = new Vector3(lastBlock.position.x + currentScale.x, 0, lastBlock.position.z - 55f);
            } else {
                position = new Vector3(lastBlock.position.x + currentScale.x, 0, lastBlock.position.z + 55f);
            }
        } else if (direction == -2) {
            if (blockComesFromRight) {
                position = new Vector3(lastBlock.position.x - currentScale.x, 0, lastBlock.position.z + 55f);
            } else {
                position = new Vector3(lastBlock.position.x - currentScale.x, 0, lastBlock.position.z - 55f);
            }
        }
        return position;
    }

    /// <summary>
    /// Range(0,3) yields 0, 1 or 2, so two spawns in three get a crystal, placed 4 units above the
    /// block and following the marker.
    /// </summary>
    void SpawnCrystal(Transform block) {
        int chance = UnityEngine.Random.Range(0, 3);
        if (chance > 0) {
            Transform currentObject = crystalPool[crystalPoolIndex];
            currentObject.GetComponent<MeshRenderer>().enabled = true;
            currentObject.GetChild(0).gameObject.SetActive(false);
            currentObject.position = new Vector3(block.position.x, block.position.y + 4, block.position.z);
            currentObject.GetComponent<Crystal>().EnableCrystalFollowMode(marker, direction, blockComesFromRight);
            crystalOrder.Add(currentObject);

            crystalPoolIndex++;
            if (crystalPoolIndex == crystalPool.Count)
                crystalPoolIndex = 0;
        }
    }

    /// <summary>
    /// Skipped for the block spawned right after a turn was chosen.
    /// </summary>
    void SpawnCar(Transform block) {
        if (!changeWasBefore) {

            if (tutorial)
                carManager.SpawnTutorialCar(block, direction, blockComesFromRight);
            else
                carManager.SpawnCar(block, direction);

            behindCounter--;
            if (behindCounter <= 0) {
                // With the counter at 2 a car appears behind the ball on every second spawn;
                // StopBlock sets 4 after a turn, which delays the next one.
                behindCounter = 2;
                if (tutorial)
                    carManager.SpawnCarBehind(ball, direction, true);
                else {
                    int chance = UnityEngine.Random.Range(0, 2);
                    if (chance == 0)
                        carManager.SpawnCarBehind(ball, direction, false);
                    else
                        carManager.SpawnCarBehind(ball, direction, false);
                }
            }
        }
    }

    /// <summary>
    /// The block overshoots to one marker scale past the far side of the marker in 65% of the
    /// interval. With speed 1 that is 0.65 s.
    /// </summary>
    void MoveBlock(Transform block) {
        if (tutorial)
            swingBack = false;

        // Together with the 30% swing back, a block's full pass takes 95% of the spawn interval,
        // so it ends just before the next block spawns.
        float duration = (1 / speed) * 0.65f;
        float destination = 0;

        if (direction == 1) {
            if (blockComesFromRight)
                destination = marker.position.x - marker.localScale.x;
            else
                destination = marker.position.x + marker.localScale.x;
            
            block.DOMoveX(destination, duration).SetEase(Ease.OutQuad).OnComplete(()=> { SwingBlockBack(block); });
        } else {
            if (direction == -2) {
                if (blockComesFromRight)
                    destination = marker.position.z - marker.localScale.z;
                else
                    destination = marker.position.z + marker.localScale.z;
            } else {
                if (blockComesFromRight)
                    destination = marker.position.z + marker.localScale.z;
                else
                    destination = marker.position.z - marker.localScale.z;
            }

            block.DOMoveZ(destination, duration).SetEase(Ease.OutQuad).OnComplete(() => { SwingBlockBack(block); });
        }
    }

    /// <summary>
    /// The return leg passes the marker again toward the entry side, giving the player a second
    /// chance to stop it. Reaching the end of this leg counts as no input.
    /// </summary>
    void SwingBlockBack(Transform block) {
        if (tutorial)
            swingBack = true;

        if (blockComesFromRight)
            block.GetComponent<TheGag>().moveDirection = 1;
        else
            block.GetComponent<TheGag>().moveDirection = -1;

        float duration = (1 / speed) * 0.3f;
        float destination = 0;
        if (direction == 1) {
            if (blockComesFromRight)
                destination = marker.position.x + marker.localScale.x;
            else
                destination = marker.position.x - marker.localScale.x;
            block.DOMoveX(destination, duration).SetEase(Ease.InQuad).OnComplete(() => { NoPlayerInput(block); });
        } else {
            if (direction == -2) {
                if (blockComesFromRight)
                    destination = marker.position.z + marker.localScale.z +1f;
                else
                    destination = marker.position.z - marker.localScale.z -1f;
            } else {
                if (blockComesFromRight)
                    destination = marker.position.z - marker.localScale.z -1f;
                else
                    destination = marker.position.z + marker.localScale.z + 1f;
            }
            block.DOMoveZ(destination, duration).SetEase(Ease.InQuad).OnComplete(() => { NoPlayerInput(block); });
        }
    }

    /// <summary>
    /// The tutorial scan runs after input, so a tap this frame is handled before the scan decides
    /// whether to freeze the block.
    /// </summary>
    void Update() {
        if (gamePaused)
            return;

        if (gameOver)
            return;

        GetInput();
        if (!tutorial)
            return;

        TutorialScan();
    }


    /// <summary>
    /// Touches over UI elements are ignored. Each new touch in a frame gets its own call, so two
    /// taps can stop two blocks.
    /// </summary>
    void GetInput() {
        for (int i = 0; i < Input.touchCount; i++) {
            if (Input.GetTouch(i).phase == TouchPhase.Began) {
                if (!EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId)) {
                    if (tutorialStart)
                        DisableScreen();
                    else
                        StopBlock();
                }
            }
        }
    }

    /// <summary>
    /// The first tap of a tutorial run closes the intro screen and starts play at 0.8.
    /// </summary>
    void DisableScreen() {
        GUIScript.instance.EnableImage();
        Time.timeScale = 0.8f;
        tutorialStart = false;
        tutorialScreen.SetActive(false);
        StartCoroutine(StartGame());
    }


    /// <summary>
    /// Records that the swinging block came within 0.5 of the marker, so it can be caught as soon
    /// as it moves away again.
    /// </summary>
    bool wasNear = false;
    void TutorialScan()
    {
        if (blockOrder.Count == 0)
            return;

        Transform currentBlock = blockOrder[0];

        // Acts only on the return leg, so the outbound pass never triggers the freeze or the slow
        // motion.
        if (!swingBack)
            return;

        if (Vector3.Distance(currentBlock.position, marker.position) < 0.5f && swingBack)
            wasNear = true;

        // Covers a frame step that jumps past the 0.05 window: the block is snapped back onto the
        // marker and time is frozen.
        if (wasNear && Vector3.Distance(currentBlock.position, marker.position) > 0.5f) {
            wasNear = false;
            // Pauses tweens tagged with id 0, which is the slow-motion ramp from SlowMotion.
            DOTween.Pause(0);
            Time.timeScale = 0;

            currentBlock.DOPause();
            currentBlock.position = marker.position;
            vignette.SetInteger("New Int", 1);
        }

        if (Vector3.Distance(currentBlock.position, marker.position) < 0.05f) {
            wasNear = false;
            DOTween.Pause(0);
            Time.timeScale = 0;

            currentBlock.DOPause();
            currentBlock.position = marker.position;


            vignette.SetInteger("New Int", 1);
        } else {
            
            if(slowMotionActive)
                return;

            // Slow motion starts once the returning block is within 5.5 units of the marker on its
            // approach side.
            float marginForStart = 5.5f;

            if (direction == 1) {
                if (blockComesFromRight) {
                    if (currentBlock.position.x >= marker.position.x - marginForStart)
                        SlowMotion();
                } else 
                    if (currentBlock.position.x <= marker.position.x + marginForStart)
                    SlowMotion();
            } else if (direction == -2) {
                if (blockComesFromRight) {
                    if (currentBlock.position.z >= marker.position.z - marginForStart)
                        SlowMotion();
                } else
                    if (currentBlock.position.z <= marker.position.z + marginForStart)
                    SlowMotion();
            } else if (direction == -1) {
                if (!blockComesFromRight) {
                    if (currentBlock.position.z >= marker.position.z - marginForStart)
                        SlowMotion();
                } else 
                    if (currentBlock.position.z <= marker.position.z + marginForStart)
                    SlowMotion();
            }
        }
    }

    /// <summary>
    /// Cuts time to 0.075, then tweens it to 0.025. The tween is tagged id 0 so Pause, Unpause,
    /// StopBlock and OnDestroy can address it. The flag stops this from firing again.
    /// </summary>
    void SlowMotion() {
        slowMotionActive = true;
        Time.timeScale = 0.075f;
        DOTween.To(() => Time.timeScale,
               x => Time.timeScale = x,
               0.025f, 0.075f).SetEase(Ease.InSine).SetId(0);
        tutorialHand.SetActive(true);
    }

    /// <summary>
    /// Only the viewport x range is checked, so a block off the left or right edge ignores the tap.
    /// </summary>
    void StopBlock() {
        if (blockOrder.Count == 0)
            return;

        Transform currentBlock = blockOrder[0];
        if (!BlockIsInViewport(currentBlock))
            return;

        if (tutorial) {
            // Below 0.8 means slow motion or the freeze is active, so the tap is accepted and
            // normal tutorial speed returns.
            if (Time.timeScale < 0.8f) {
                swingBack = false;
                DOTween.Kill(0);
                currentBlock.DOPause();
                vignette.SetInteger("New Int", 2);
                tutorialHand.SetActive(false);
                Time.timeScale = 0.8f;
                slowMotionActive = false;
            } else {
                markerRenderer.enabled = false;
                Color currentColor = markerRendererLarge.material.color;
                markerRendererLarge.material.color = new Color(255, 0, 0, 0);
                markerRendererLarge.material.DOColor(new Color(255, 0, 0, 0.5f), 0.05f).SetEase(Ease.Flash, 4).OnComplete(() => { ResetMarker(currentColor, markerRendererLarge); });
                AudioManager.PlayClip(AudioManager.AudioClips.Cut);
                return;
            }
        } else {
            // A miss ends the run through GameOver. A hit pauses the block's tween so it stays
            // where it was stopped.
            float tolerance = Vector3.Distance(marker.position, currentBlock.position);
            if (MarkerMissed(tolerance, currentBlock.position)) {
                GameOver(false);
                AudioManager.PlayClip(AudioManager.AudioClips.Cut);
                return;
            } else
                currentBlock.DOPause();
        }
        currentBlock.GetComponent<TheGag>().ToggleMoveState(false);

        blockOrder.Remove(currentBlock);
        previousBlocks.Add(currentBlock);
        // Only the last two stopped blocks are kept, which is exactly what RandomizeDirection and
        // GetLastBlock need.
        if (previousBlocks.Count > 2)
            previousBlocks.Remove(previousBlocks[0]);
        
        StopCrystal(currentBlock);
        carManager.StartCar();

        AudioManager.PlayClip(AudioManager.AudioClips.TiltStop);
        GUIScript.instance.AddCount(1);

        MarkerFade();
        // This stop is the corner block of a turn chosen at the previous stop. Restarting the
        // timer makes the next block arrive a full interval later instead of on the old schedule.
        if (changeWasBefore) {
            ballScript.CameraLerp(direction);
            ballScript.Turn(direction, currentBlock);
            changeWasBefore = false;
            behindCounter = 4;
            CancelInvoke("SpawnBlock");
            InvokeRepeating("SpawnBlock", 1 / speed, 1 / speed);
        }

        DoDirectionChange();

        if (changeWasBefore) {
            // Detaching first makes the assigned localScale a world size, and reparenting keeps
            // it. Without the move back to first sibling, reparenting would append the child and
            // shift GetChild(1), which is the large renderer.
            Transform oldMarker = marker.GetChild(0);
            oldMarker.parent = null;
            if (direction == 1)
                oldMarker.localScale = new Vector3(2.8f, 3.1f, 11.9f);
            else
                oldMarker.localScale = new Vector3(11.9f, 3.1f, 2.8f);

            oldMarker.parent = marker;
            oldMarker.SetAsFirstSibling();
            // A turn was just chosen, so the marker is placed relative to the stopped block itself
            // rather than the ball.
            SetMarkerPosition(currentBlock.position, true);
        } else if (turnPending) {
            SetMarkerPosition(currentBlock.position, true);
        } else {
            SetMarkerPosition(currentBlock.position, false);
        }
    }


    /// <summary>
    /// The oldest crystal stops following the marker and drops onto the block that was just
    /// stopped.
    /// </summary>
    void StopCrystal(Transform block) {
        if (crystalOrder.Count > 0) {
            crystalOrder[0].GetComponent<Crystal>().DisableCrystalFollowMode();
            crystalOrder[0].position = new Vector3(block.position.x, block.position.y + 4, block.position.z);
            crystalOrder.Remove(crystalOrder[0]);
        }
    }

    /// <summary>
    /// In the tutorial the end button appears at the fourth stop and every later stop tries a turn.
    /// In normal play stops 7–10 may turn at random and stops from 11 onward always try one.
    /// </summary>
    void DoDirectionChange() {
        amount++;
        int newDirection = direction;

        if (tutorial) {
            if (!tutorialEndButton.activeSelf && amount == 4)
                tutorialEndButton.SetActive(true);

            if (amount > 4) newDirection = RandomizeDirection(true);
        } else {
            if (amount > 6 && amount < 11) newDirection = RandomizeDirection(false);
            else if (amount > 10) newDirection = RandomizeDirection(true);
        }
        
        // amount only resets when the direction really changes, so a failed turn attempt keeps the
        // count climbing.
        if(newDirection != direction) {
            previousDirection = direction;
            direction = newDirection;
            amount = 0;
            changeWasBefore = true;
            turnPending = true;
        }
    }

    /// <summary>
    /// The marker sits 12 units further along the road. Example: direction 1, block at z 36, gives
    /// marker z 48, with x taken from the ball, or from the block after a turn.
    /// </summary>
    void SetMarkerPosition(Vector3 newBlockPosition, bool afterTurn) {
        if (afterTurn) {
            if (direction == 1)
                marker.position = new Vector3(newBlockPosition.x, 0, newBlockPosition.z + 12);
            else if (direction == -1)
                marker.position = new Vector3(newBlockPosition.x + 12, 0, newBlockPosition.z);
            else if (direction == -2)
                marker.position = new Vector3(newBlockPosition.x - 12, 0, newBlockPosition.z);
        }
        else {
            if (direction == 1)
                marker.position = new Vector3(ball.position.x, 0, newBlockPosition.z + 12);
            else if (direction == -1)
                marker.position = new Vector3(newBlockPosition.x + 12, 0, ball.position.z);
            else if (direction == -2)
                marker.position = new Vector3(newBlockPosition.x - 12, 0, ball.position.z);
        }
    }

    /// <summary>
    /// Runs when a block finishes its swing back untouched: it tumbles and falls, the next block is
    /// hidden, and spawning stops.
    /// </summary>
    void NoPlayerInput(Transform block) {
        CancelInvoke("SpawnBlock");

        int x = UnityEngine.Random.Range(0, 360);
        int y = UnityEngine.Random.Range(0, 360);
        int z = UnityEngine.Random.Range(0, 360);

        AudioManager.PlayClip(AudioManager.AudioClips.Cut);
        block.DORotate(new Vector3(x, y, z), 1, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
        block.DOMoveY(-120, 0.6f, false).SetEase(Ease.InQuad);

        if (blockOrder.Count > 1)
            blockOrder[1].gameObject.SetActive(false);

        // Tells GameOver that the falling block is already handled, so it does not drop
        // blockOrder[0] a second time.
        ballDropped = true;
        GameOver(false);
    }

    /// <summary>
    /// With forceTurn the turn is always tried. From forward, the side is picked by comparing x of the
    /// last two stopped blocks, or at random when they match. From a side direction the road either
    /// stays or returns to forward. Needs two entries in previousBlocks.
    /// </summary>
    int RandomizeDirection(bool forceTurn) {
        int newDirection = UnityEngine.Random.Range(0, 2);
        if (forceTurn)
            newDirection = 1;

        if (newDirection == 0) {
            newDirection = direction;
        }
        else {
            if (direction != 1) {
                if (previousBlocks[1].position.z < previousBlocks[0].position.z)
                    newDirection = direction;
                else
                    newDirection = 1;
            }
            else {
                // Example: previousBlocks[0].x is 0 and previousBlocks[1].x is -3, so the road
                // turns to -2.
                if (previousBlocks[1].position.x < previousBlocks[0].position.x)
                    newDirection = -2;
                else if (previousBlocks[1].position.x > previousBlocks[0].position.x)
                    newDirection = -1;
                else {
                    int rng = UnityEngine.Random.Range(0, 2);
                    if (rng == 0)
                        newDirection = -2;
                    else
                        newDirection = -1;
                }
            }
        }
        return newDirection;
    }

    /// <summary>
    /// Called after the tutorial's red flash to show the small marker again and restore the large
    /// marker's colour.
    /// </summary>
    void ResetMarker(Color color, MeshRenderer renderer) {
        if (!markerRenderer.enabled)
            markerRenderer.enabled = true;
        renderer.material.color = color;
    }

    private bool BlockIsInViewport(Transform currentBlock) {
        Vector3 pos = Camera.main.WorldToViewportPoint(currentBlock.position);
        if (pos.x > 1.0f || pos.x < 0.0f)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Both markers are turned on and faded in over 0.3 s, the small one to alpha 0.5 and the large
    /// one to 0.25.
    /// </summary>
    void MarkerFade() {
        markerRenderer.enabled = true;
        markerRendererLarge.enabled = true;

        markerRenderer.material.color = new Color(255, 255, 255, 0);
        markerRenderer.material.DOColor(new Color(255, 255, 255, 0.5f), 0.30f).SetEase(Ease.InSine);

        markerRendererLarge.material.color = new Color(255, 255, 255, 0);
        markerRendererLarge.material.DOColor(new Color(255, 255, 255, 0.25f), 0.30f).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Two tests apply. Full distance must not exceed 12, and the offset along the block's travel
    /// axis must be at most 6. Example: marker x 0 and block x 7 pass the first test (7 &lt; 12)
    /// but fail the second (7 &gt; 6).
    /// </summary>
    bool MarkerMissed(float tolerance, Vector3 position) {
        if (direction == 1) {
            if (tolerance > currentScale.x)
                return true;

            if (position.x > marker.position.x + 6 || position.x < marker.position.x - 6)
                return true;
        } else {
            if (tolerance > currentScale.z)
                return true;

            if (position.z > marker.position.z + 6 || position.z < marker.position.z - 6)
                return true;
        }
        return false;
    }

    public void GameOver(bool crash) {
        // A car that reaches the ball after a miss does not end the run a second time.
        if (gameOver)
            return;

        gameOver = true;

        // A tap miss flashes the large marker red and then calls DisableMarker. A crash hides both
        // markers at once.
        if (!crash) {
            markerRenderer.enabled = false;
            markerRendererLarge.material.DOPause();
            markerRendererLarge.material.color = new Color(255, 0, 0, 0);
            markerRendererLarge.material.DOColor(new Color(255, 0, 0, 0.5f), 0.6f).SetEase(Ease.Flash, 4).OnComplete(DisableMarker);
        } else {
            markerRenderer.enabled = false;
            markerRendererLarge.enabled = false;
        }


        if(crystalOrder.Count > 0)
            crystalOrder[0].GetComponent<Crystal>().DisableCrystalFollowMode();


        // After a tap miss, the oldest block tumbles and falls, and the block behind it is hidden.
        if (!ballDropped) {
            int x = UnityEngine.Random.Range(0, 360);
            int y = UnityEngine.Random.Range(0, 360);
            int z = UnityEngine.Random.Range(0, 360);

            if (blockOrder.Count > 0) {
                blockOrder[0].DOPause();
                blockOrder[0].DORotate(new Vector3(x, y, z), 1, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
                blockOrder[0].DOMoveY(-180, 0.8f, false).SetEase(Ease.InQuad);
                if (blockOrder.Count > 1)
                    blockOrder[1].gameObject.SetActive(false);
            }
        }
        CancelInvoke("SpawnBlock");
  
        // A crash shows the end screen sooner (0.8 against 1.5).
        if (crash)
            GUIScript.instance.ShowEndScreen(0.8f);
        else
            GUIScript.instance.ShowEndScreen(1.5f);
    }

    /// <summary>
    /// Runs after the miss flash ends: it hides both markers and then calls ballScript.SpeedUp.
    /// </summary>
    private void DisableMarker() {
        markerRenderer.enabled = false;
        markerRendererLarge.enabled = false;
        ballScript.SpeedUp();
    }

    /// <summary>
    /// Assumes at least one entry, which the first SpawnBlock provides before any other call to
    /// this method.
    /// </summary>
    public Transform GetLastBlock() {
        return previousBlocks[previousBlocks.Count - 1];
    }

    /// <summary>
    /// The tutorial hand and end button are hidden, and the slow-motion tween is paused so it stops
    /// changing time during the pause.
    /// </summary>
    public void Pause() {
        gamePaused = true;

        if (tutorial) {
            if (tutorialHand.activeSelf)
                tutorialHand.SetActive(false);

            if(tutorialEndButton.activeSelf) {
                tutorialButtonWasActive = true;
                tutorialEndButton.SetActive(false);
            }

            DOTween.Pause(0);
        }
    }

    /// <summary>
    /// The hand only comes back if slow motion was running. The end button comes back if Pause
    /// recorded it as visible.
    /// </summary>
    public void Unpause() {
        gamePaused = false;

        if (tutorial) {
            if(slowMotionActive)
                tutorialHand.SetActive(true);

            if (tutorialButtonWasActive)
                tutorialEndButton.SetActive(true);

            DOTween.Play(0);
        }
    }

    /// <summary>
    /// Kills the id-0 tween so the slow-motion ramp stops writing Time.timeScale once this
    /// component is destroyed.
    /// </summary>
    private void OnDestroy() {
        if (!tutorial)
            return;

        DOTween.Kill(0);
    }
}
