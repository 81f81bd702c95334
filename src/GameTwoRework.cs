/*
 * Runs a lane game in which pooled blocks slide sideways in front of a rolling ball, and each
 * touch tries to stop the front block inside a window around its target. Start reads PlayerPrefs
 * flags and either shows a frozen tutorial screen, which the first touch dismisses, or calls
 * StartGame at once. StartGame drives SpawnBlock and, outside the tutorial, PumpUpTheDifficulty
 * through InvokeRepeating. SpawnBlock appends to activeBlocks and StopBlock takes the first entry,
 * scoring it or calling GameOver; a block whose slide tween finishes also calls GameOver. In the
 * tutorial, TutorialScan slows and then freezes Time.timeScale as the front block nears its
 * target, StopBlock restores it, and Pause, Unpause and OnDestroy act on the id-0 tween that
 * carries the slow motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.EventSystems;

public class GameTwoRework : MonoBehaviour
{
    /// <summary>
    /// Blocks reused in a ring by SpawnBlock; each needs child 0 (a tile whose child 0 is the arrow
    /// and child 1 the highlight mesh) and child 1 (a crystal with two children), plus a FlipTile
    /// somewhere below it.
    /// </summary>
    public List<Transform> objectPool = new List<Transform>();
    /// <summary>
    /// Blocks spawned but not yet stopped, in spawn order. Index 0 is the only block a touch acts
    /// on, and it is the one lit by MarkBlockAsFirst.
    /// </summary>
    List<Transform> activeBlocks = new List<Transform>();
    int objectPoolIndex;

    Transform ball;
    BallScriptRework ballScript;

    /// <summary>
    /// Sets the ball speed, the spawn interval (1 / speed seconds) and each block's crossing time
    /// (4 / speed), so it must be positive.
    /// </summary>
    public float speed;

    bool gameOver;

    /// <summary>
    /// The _TopLight value read from the front block before it is brightened. StopBlock writes it
    /// back.
    /// </summary>
    float defaultTopLight;

    /// <summary>
    /// Counts spawn calls to pick wave sizes. The tutorial resets it to 0 after ten, so tutorial
    /// waves always hold one block.
    /// </summary>
    int phaseCounter;
    bool gamePaused;
    bool tutorial;

    Animator vignette;
    GameObject tutorialEndButton;
    GameObject tutorialHand;
    bool tutorialButtonWasActive;
    bool slowMotionActive;
    /// <summary>
    /// Tutorial cache for the front block: 0 means not yet checked, and 1 means it is a flipper
    /// whose direction is in currentFlipDir. StopBlock resets it to 0 after a successful stop.
    /// </summary>
    int flipper;
    int currentFlipDir;
    bool spamPrevent;

    public bool easyMode;

    bool tutorialStart;

    GameObject tutorialScreen;

    private void Start()
    {
        ball = GameObject.Find("Player").transform;
        ballScript = ball.GetComponent<BallScriptRework>();
        vignette = GameObject.Find("Vignette").GetComponent<Animator>();
        // Value 2 is the normal vignette state. TutorialScan sets 1 at a freeze and StopBlock sets
        // 2 again.
        vignette.SetInteger("New Int", 2);
        tutorialHand = GameObject.Find("TutorialHand");
        tutorialEndButton = GUIScript.instance.tutorialEndButton;
        if (easyMode) { tutorialScreen = GUIScript.instance.easyTutorialScreen; }
        else { tutorialScreen = GUIScript.instance.tiltTutorialScreen; }

        phaseCounter = 0;
        tutorialHand.SetActive(false);
        tutorialEndButton.SetActive(false);

        // In the tutorial, the ResetTutorial flag decides whether the intro screen shows. A value
        // of 0 shows it with time frozen (timeScale 0) until the first touch calls DisableScreen,
        // and any other value starts play at normal speed.
        if (CheckForTutorial()) { tutorial = true; }
        if (tutorial)
        {
            if (easyMode)
            {
                if (!PlayerPrefs.HasKey("EasyTutorialReset")) { PlayerPrefs.SetInt("EasyTutorialReset", 0); }
                if (PlayerPrefs.GetInt("EasyTutorialReset") == 0)
                {
                    GUIScript.instance.DisableImage();
                    tutorialScreen.SetActive(true);
                    tutorialStart = true;
                    Time.timeScale = 0;

                }
                else
                {
                    tutorialScreen.SetActive(false);
                    Time.timeScale = 1;
                    StartCoroutine(StartGame());
                }

            }
            else
            {
                if (!PlayerPrefs.HasKey("TiltTutorialReset")) { PlayerPrefs.SetInt("TiltTutorialReset", 0); }
                if (PlayerPrefs.GetInt("TiltTutorialReset") == 0)
                {
                    GUIScript.instance.DisableImage();
                    tutorialScreen.SetActive(true);
                    tutorialStart = true;
                    Time.timeScale = 0;
                }
                else
                {
                    tutorialScreen.SetActive(false);
                   Time.timeScale = 1;
                   StartCoroutine(StartGame());
                }

            }

           
        }
        else
        {
            tutorialScreen.SetActive(false);
            // Outside the tutorial, tilt mode starts at 0.8 time scale, which PumpUpTheDifficulty
            // later raises.
            if (easyMode) { Time.timeScale = 1; }
            else { Time.timeScale = 0.8f; }
            StartCoroutine(StartGame());
        }

        if(tutorial)
        {
            GameObject.Find("PauseButton").SetActive(false);
        }
    }

    bool CheckForTutorial()
    {
        // Scene build index 2 maps to the tilt flag and 4 to the easy flag; other scenes keep the
        // empty key. A missing flag is created as 0, and 0 means the tutorial still runs. Nothing
        // in this class sets the flag to another value.
        int buildIndex = SceneManager.GetActiveScene().buildIndex;
        string key = string.Empty;
        if (buildIndex == 2) { key = "TiltModeTutorial"; }
        if (buildIndex == 4) { key = "EasyModeTutorial"; }

        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetInt(key, 0);
            return true;
        }
        else
        {
            if (PlayerPrefs.GetInt(key) == 0) { return true; }
        }

        return false;
    }

    private void Update()
    {
        if (gamePaused) { return; }
        if (gameOver) { return; }

        GetInput();

        // The ball's height falling below 2.6 ends the run and flashes the current front block
        // red.
        if (ball.transform.position.y < 2.6f)
        {
            if (gameOver) { return; }
            // This uses activeBlocks[0], so a block must already be active when the ball drops.
            Highlight(activeBlocks[0], new Color(255, 0, 0, 0.5f));
            GameOver();
        }

        if (!tutorial) { return; }
        TutorialScan();
    }

    void TutorialScan()
    {
        // Each branch does the same thing: inside a window of ±8 around a target x, it starts slow
        // motion and shows the hand. Within 0.2 of the target it freezes time, pauses the block
        // tween, snaps the block onto the target and darkens the vignette until StopBlock releases
        // it.
        if (activeBlocks.Count == 0) { return; }
        Transform currentBlock = activeBlocks[0];

        if(easyMode)
        {
            if (Vector3.Distance(currentBlock.position, new Vector3(0, currentBlock.position.y, currentBlock.position.z)) < 0.2f)
            {
                DOTween.Pause(0);
                Time.timeScale = 0;
                currentBlock.DOPause();
                currentBlock.position = new Vector3(0, currentBlock.position.y, currentBlock.position.z);
                vignette.SetInteger("New Int", 1);
            }
            else
            {
                if (currentBlock.position.x >= -8 && currentBlock.position.x <= 8)
                {
                    SlowMotion();
                    tutorialHand.SetActive(true);
                }
                if (slowMotionActive) { return; }
            }
        }

        else
        {
            // The flipper check runs once per block. A flipper's target is ±6, the middle of the
            // wider accept ranges in StopBlock; for example, direction 1 accepts -0.1 to 12.1,
            // whose middle is 6.
            if (flipper == 0)
            {
                if (currentBlock.GetComponentInChildren<FlipTile>().isFlipper) { flipper = 1; currentFlipDir = currentBlock.GetComponentInChildren<FlipTile>().flipDir; }
                else { flipper = 0; }
            }

            if (flipper == 1)
            {
                if (currentFlipDir == 1)
                {
                    if (Vector3.Distance(currentBlock.position, new Vector3(6, currentBlock.position.y, currentBlock.position.z)) < 0.2f)
                    {
                        DOTween.Pause(0);
                        Time.timeScale = 0;
                        currentBlock.DOPause();
                        currentBlock.position = new Vector3(6, currentBlock.position.y, currentBlock.position.z);
                        vignette.SetInteger("New Int", 1);
                    }
                    else
                    {
                        if (currentBlock.position.x >= -2 && currentBlock.position.x <= 14)
                        {
                            SlowMotion();
                            tutorialHand.SetActive(true);
                        }
                        if (slowMotionActive) { return; }
                    }
                    
                }
                else
                {
                    if (Vector3.Distance(currentBlock.position, new Vector3(-6, currentBlock.position.y, currentBlock.position.z)) < 0.2f)
                    {
                        DOTween.Pause(0);
                        Time.timeScale = 0;
                        currentBlock.DOPause();
                        currentBlock.position = new Vector3(-6, currentBlock.position.y, currentBlock.position.z);
                        vignette.SetInteger("New Int", 1);
                    }
                    else
                    {
                        if (currentBlock.position.x >= -14 && currentBlock.position.x <= 2)
                        {
                            SlowMotion();
                            tutorialHand.SetActive(true);
                        }
                        if (slowMotionActive) { return; }
                    }
                }
            }
            else
            {
                if (Vector3.Distance(currentBlock.position, new Vector3(0, currentBlock.position.y, currentBlock.position.z)) < 0.2f)
                {
                    DOTween.Pause(0);
                    Time.timeScale = 0;
                    currentBlock.DOPause();
                    currentBlock.position = new Vector3(0, currentBlock.position.y, currentBlock.position.z);
                    vignette.SetInteger("New Int", 1);
                }
                else
                {
                    if (currentBlock.position.x >= -8 && currentBlock.position.x <= 8)
                    {
                        SlowMotion();
                        tutorialHand.SetActive(true);
                    }
                    if (slowMotionActive) { return; }
                }
            }

        }

    }

    void SlowMotion()
    {
        // Started once for the tile in range; StopBlock clears the flag after the stop.
        if (slowMotionActive) { return; }
        Time.timeScale = 0.3f;
        slowMotionActive = true;
        // The tween has id 0 so DOTween.Pause(0), Play(0) and Kill(0) elsewhere can reach it. It
        // eases timeScale from 0.3 down to 0.1.
        DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.1f, 0.05f).SetEase(Ease.InSine).SetId(0);
    }

    void PumpUpTheDifficulty()
    {
        // Runs every 5 seconds after 5 seconds outside the tutorial. Below scale 1 it grows by 10%
        // and from 1 upward by 2.5%, and it stops once the scale reaches 2. Starting from 0.8, it
        // goes 0.88, 0.968, 1.0648, then about 1.0914.
        if(Time.timeScale >= 2) { CancelInvoke("PumpUpTheDifficulty"); return; }
        if(Time.timeScale < 1) { Time.timeScale += Time.timeScale * 0.1f; }
        else { Time.timeScale += Time.timeScale * 0.025f; }
    }

    void GetInput()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                // Touches that begin over a UI element are skipped, so buttons do not also stop a
                // block. Every other new touch counts, and two fingers landing in one frame call
                // StopBlock twice.
                if (!EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                {
                    if (tutorialStart) { DisableScreen(); }
                    else { StopBlock(); }
                }
            }
        }
    }

    void DisableScreen()
    {
        GUIScript.instance.EnableImage();
        // The scale must be 1 before StartGame, because its WaitForSeconds would never finish at
        // timeScale 0.
        Time.timeScale = 1;
        tutorialStart = false;
        tutorialScreen.SetActive(false);
        StartCoroutine(StartGame());
    }

    IEnumerator StartGame()
    {
        AudioManager.PlayClip(AudioManager.AudioClips.GameStart);
        yield return new WaitForSeconds(0.3f);
        ballScript.StartBallMovement(speed);
        // The first wave spawns at once, then one wave every 1 / speed seconds; for example, speed
        // 2 gives a wave every 0.5 s.
        InvokeRepeating("SpawnBlock", 0, 1 / speed);
        if(!tutorial) { InvokeRepeating("PumpUpTheDifficulty", 5, 5); }
        StartCoroutine(DelayBallRollSound());
    }

    IEnumerator DelayBallRollSound()
    {
        yield return new WaitForSeconds(0.3f);
        AudioManager.PlayClip(AudioManager.AudioClips.BallRollStart);
    }

    void SpawnBlock()
    {
        int waveSize = 0;

        phaseCounter++;
        // Spawns 1 to 10 are single blocks. Spawns 11 to 20 are 1 or 2 blocks (Random.Range's int
        // upper bound is exclusive), and later spawns are 1 to 3. In the tutorial the end button
        // appears on the seventh spawn.
        if (phaseCounter <= 10)
        { 
            if (phaseCounter == 7 && tutorial && !tutorialEndButton.activeSelf) { tutorialEndButton.SetActive(true); }
            waveSize = 1;
        }
        else if (phaseCounter > 10 && phaseCounter <= 20)
        {  
            if (tutorial) { phaseCounter = 0; waveSize = 1; }
            else { waveSize = Random.Range(1, 3); }
        }
        else
            waveSize = Random.Range(1, 4);

        for (int i = 0; i < waveSize; i++)
        {
            Transform block = objectPool[objectPoolIndex];
            // Pooled blocks can return with flipper offsets, so the tile and crystal go back to
            // their default local positions first.
            block.GetChild(0).localPosition = Vector3.zero;
            block.GetChild(1).localPosition = new Vector3(0, 1.5f, 0);
            if (!easyMode)
            {
                // Only the first two blocks of a wave in tilt mode can become flippers, each with
                // a 1-in-2 chance. A flipper's tile and crystal are moved 0.5 toward its flip
                // direction.
                if (i < 2 && IsFlipper())
                {
                    if (!tutorial) { RandomizeCrystal(block); }
                    int flipDir = RandomizeDirection();
                    block.GetComponentInChildren<FlipTile>().PrepareFlip(flipDir);
                    if (flipDir == 1) { block.GetChild(0).localPosition = new Vector3(0.5f, 0, 0); block.GetChild(1).localPosition = new Vector3(0.5f, -1.5f, 0); }
                    else { block.GetChild(0).localPosition = new Vector3(-0.5f, 0, 0); block.GetChild(1).localPosition = new Vector3(-0.5f, -1.5f, 0); }
                    ActivateArrow(block, flipDir);
                }
            }
            else
            {
                if (!tutorial) { RandomizeCrystal(block); }
            }
            // The start x is 72 on the side given by dir, pushed further out per wave slot: 24 per
            // slot for normal blocks, or 36 per slot less localScale.x for flippers. For example,
            // dir -1 with i = 1 for a normal block gives -72 - 24 = -96.
            int dir = RandomizeDirection();
            float zeroPointFix;
            if (dir == 1)
            {
                if(block.GetComponentInChildren<FlipTile>().isFlipper)
                {
                    zeroPointFix = (72 * dir) + (i * 36) - block.localScale.x;
                } else
                {
                    zeroPointFix = (72 * dir) + (i * 24);
                }
                
            }
            else
            {
                if (block.GetComponentInChildren<FlipTile>().isFlipper)
                {
                    zeroPointFix = (72 * dir) - (i * 36) + block.localScale.x;
                } else
                {
                    zeroPointFix = (72 * dir) - (i * 24);
                }
                
            }
            // The first block into an empty list becomes the front block straight away. Later
            // blocks are lit by StopBlock when they reach the front.
            if (activeBlocks.Count == 0) { MarkBlockAsFirst(block); }
            activeBlocks.Add(block);
            // Each slot in a wave sits 12 further along z, starting 36 ahead of the ball.
            block.position = new Vector3(zeroPointFix, 0, ball.position.z + 36 + (i * 12));
            MoveBlock(block, dir);
            objectPoolIndex++;
            // The pool index wraps, so a wave can reuse a block that is still active if the pool
            // is smaller than the number of blocks on screen.
            if (objectPoolIndex == objectPool.Count) { objectPoolIndex = 0; }
        }
        // A wave of several blocks needs more time. Spawning restarts after waveSize seconds, which
        // keeps the next wave from landing on top of this one.
        if(waveSize > 1) { CancelInvoke("SpawnBlock"); InvokeRepeating("SpawnBlock", waveSize, 1 / speed); }
    }


    void RandomizeCrystal(Transform block)
    {
        int odds = 0;
        // A crystal shows on 1 block in 4 in easy mode and 1 in 2 in tilt mode.
        if(easyMode) { odds = 4; }
        else { odds = 2; }
        if (Random.Range(0, odds) == 0)
        {
            Transform crystal = block.GetChild(1);
            crystal.GetChild(1).GetComponent<MeshRenderer>().enabled = true;
            crystal.GetChild(0).gameObject.SetActive(false);
            crystal.rotation = Quaternion.Euler(Vector3.zero);
            // Any earlier spin tween is killed before a new looping one starts, so spins from
            // reused blocks do not stack. The new spin turns 180° per second and loops forever.
            crystal.GetChild(1).DOKill();
            crystal.GetChild(1).rotation = Quaternion.Euler(Vector3.zero);
            crystal.GetChild(1).DOLocalRotate(new Vector3(0, 180, 0), 1, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1); 
        }
    }

    void MarkBlockAsFirst(Transform block)
    {
        MeshRenderer renderer = block.GetChild(0).GetComponent<MeshRenderer>();
        // Accessing renderer.material gives this renderer its own material instance, so the
        // brightening affects only this block.
        defaultTopLight = renderer.material.GetFloat("_TopLight");
        renderer.material.SetFloat("_TopLight", 2.5f);
    }

    void ActivateArrow(Transform block, int flipDirection)
    {
        Transform arrow = block.GetChild(0).GetChild(0);
        if (flipDirection == 1) { arrow.rotation = Quaternion.Euler(new Vector3(0, 90, 0)); }
        else { arrow.rotation = Quaternion.Euler(new Vector3(0, -90, 0)); }
        arrow.gameObject.SetActive(true);
    }

    bool IsFlipper()
    {
        if (Random.Range(0, 2) == 0) { return false; }
        return true;
    }

    int RandomizeDirection()
    {
        // Random.Range(0, 2) returns 0 or 1, and 0 becomes -1, so the result is always ±1.
        int direction = Random.Range(0, 2);
        if (direction == 0) direction = -1;
        return direction;
    }

    void MoveBlock(Transform block, float direction)
    {
        // The block slides to the mirrored x (-72 × direction) over 4 / speed seconds. If it
        // reaches the far side without being stopped, OnComplete ends the game.
        block.DOMoveX(-72 * direction, 1 / speed * 4).SetEase(Ease.Linear).OnComplete(GameOver);
    }

    void StopBlock()
    {
        if (activeBlocks.Count == 0) { return; }
        Transform block = activeBlocks[0];
        // A touch is ignored while the front block is off screen horizontally (viewport x outside
        // 0 to 1).
        Vector3 blockLocalToScreen = Camera.main.WorldToViewportPoint(block.position);
        if (blockLocalToScreen.x > 1 || blockLocalToScreen.x < 0) { return; }

        //Decision If Tutorial or Game Mode
        if (!tutorial)
        {
            // Killing the tween also drops its OnComplete, so a stopped block cannot trigger
            // GameOver later.
            block.DOKill();
            FlipTile flipTile = block.GetComponentInChildren<FlipTile>();
            if (!flipTile.isFlipper) { AudioManager.PlayClip(AudioManager.AudioClips.TiltStop); }
            block.GetChild(0).GetComponent<MeshRenderer>().material.SetFloat("_TopLight", defaultTopLight);
            if (flipTile.isFlipper) { flipTile.StartFlip(); }

            if (flipTile.isFlipper)
            {
                // Accept ranges are open intervals: flippers use (-0.1, 12.1) for a right flip or
                // (-12.1, 0.1) for a left flip, and normal blocks use (-6.1, 6.1). A miss calls
                // GameOver and returns before removal, so the block stays at index 0.
                if (flipTile.flipDir == 1) //Right
                {
                    if (block.position.x <= -0.1f || block.position.x >= 12.1f)
                    {
                        Highlight(block, new Color(255, 0, 0, 0.5f));
                        GameOver();
                        return;
                    }
                    else
                    {
                        Highlight(block, new Color(0, 255, 0, 0.8f));
                        // A successful flipper scores after a 0.5 s delay, while a normal block
                        // scores at once.
                        StartCoroutine(DelayScore());

                    }
                }
                else
                {
                    if (block.position.x <= -12.1f || block.position.x >= 0.1f)
                    {
                        Highlight(block, new Color(255, 0, 0, 0.5f));
                        GameOver();
                        return;
                    }
                    else
                    {
                        Highlight(block, new Color(0, 255, 0, 0.8f));
                        StartCoroutine(DelayScore());
                    }
                }

            }

            else
            {
                if (block.position.x <= -6.1f || block.position.x >= 6.1f)
                {
                    Highlight(block, new Color(255, 0, 0, 0.5f));
                    GameOver();
                    return;
                }
                else
                {
                    Highlight(block, new Color(0, 255, 0, 0.5f));
                    GUIScript.instance.AddCount(1);
                }
            }
        }
        else
        {
            // The tutorial uses the same ranges, but with closed bounds. A miss only flashes red
            // and returns, so the player can try again on the same frozen block with no game over.
            FlipTile flipTile = block.GetComponentInChildren<FlipTile>();
            if (!flipTile.isFlipper) { AudioManager.PlayClip(AudioManager.AudioClips.TiltStop); }

            if (flipTile.isFlipper)
            {
                if (flipTile.flipDir == 1) //Right
                {
                    if (block.position.x >= -0.1f && block.position.x <= 12.1f)
                    {
                        Highlight(block, new Color(0, 255, 0, 0.5f));
                        GUIScript.instance.AddCount(1);
                        // A success kills the id-0 slow-motion tween before resetting the scale to
                        // 1; otherwise the tween would keep writing Time.timeScale. The block
                        // tween is paused rather than killed, so its OnComplete does not run while
                        // it stays paused.
                        DOTween.Kill(0);
                        Time.timeScale = 1;
                        vignette.SetInteger("New Int", 2);
                        tutorialHand.SetActive(false);
                        slowMotionActive = false;
                        block.DOPause();

                        if (flipTile.isFlipper) { flipTile.StartFlip(); }
                    }
                    else
                    {
                        FastHighlight(block, new Color(255, 0, 0, 0.5f));
                        return;
                    }
                }
                else
                {
                    if (block.position.x >= -12.1f && block.position.x <= 0.1f)
                    {
                        Highlight(block, new Color(0, 255, 0, 0.5f));
                        GUIScript.instance.AddCount(1);
                        DOTween.Kill(0);
                        Time.timeScale = 1;
                        vignette.SetInteger("New Int", 2);
                        tutorialHand.SetActive(false);
                        slowMotionActive = false;
                        block.DOPause();

                        if (flipTile.isFlipper) { flipTile.StartFlip(); }
                    }
                    else
                    {

                        FastHighlight(block, new Color(255, 0, 0, 0.5f));
                        return;
                    }

                }
            }
            else
            {
                if (block.position.x >= -6.1f && block.position.x <= 6.1f)
                {
                    Highlight(block, new Color(0, 255, 0, 0.5f));
                    GUIScript.instance.AddCount(1);
                    DOTween.Kill(0);
                    Time.timeScale = 1;
                    vignette.SetInteger("New Int", 2);
                    tutorialHand.SetActive(false);
                    slowMotionActive = false;
                    block.DOPause();
                }
                else
                {
                    
                    FastHighlight(block, new Color(255, 0, 0, 0.5f));
                    return;
                }
            }
            block.GetChild(0).GetComponent<MeshRenderer>().material.SetFloat("_TopLight", defaultTopLight);
            flipper = 0;

        }
        // After any success the next block becomes the front block and gets the bright top light.
        activeBlocks.Remove(block);
        if (activeBlocks.Count > 0) { MarkBlockAsFirst(activeBlocks[0]); }
    }

    IEnumerator DelayScore()
    {
        yield return new WaitForSeconds(0.5f);
        GUIScript.instance.AddCount(1);
    }

    void FastHighlight(Transform block, Color color)
    {
        MeshRenderer renderer = block.GetChild(0).GetChild(1).GetComponent<MeshRenderer>();
        // Tweens the highlight mesh to the colour with a flash ease, then ResetHighlight clears
        // it.
        renderer.material.DOColor(color, 0.3f).SetEase(Ease.Flash,2).OnComplete(() => ResetHighlight(renderer, color));
    }

    void Highlight(Transform block, Color color)
    {
        MeshRenderer renderer = block.GetChild(0).GetChild(1).GetComponent<MeshRenderer>();
        renderer.material.DOColor(color, 0.3f).SetEase(Ease.Flash, 2).OnComplete(() => ResetHighlight(renderer, color));
    }

    void ResetHighlight(MeshRenderer renderer, Color color)
    {
        // Unity colour channels run from 0 to 1, so the 255 values here set a white colour with
        // alpha 0.
        renderer.material.color = new Color(255, 255, 255, 0);
    }

    void GameOver()
    {
        // The flag makes repeat calls do nothing, since a missed stop, the ball drop and every
        // block's tween completion can each call this.
        if (gameOver) { return; }
        gameOver = true;
        CancelInvoke("SpawnBlock");
        ballScript.SpeedUp();
        GUIScript.instance.ShowEndScreen(1.5f);
    }

    public void Pause()
    {
        gamePaused = true;
        // In the tutorial, pausing also hides the hand and end button and pauses the id-0
        // slow-motion tween. The button's earlier visibility is remembered so Unpause can restore
        // it.
        if (tutorial)
        {
            if (tutorialHand.activeSelf) { tutorialHand.SetActive(false); }
            if (tutorialEndButton.activeSelf)
            {
                tutorialButtonWasActive = true;
                tutorialEndButton.SetActive(false);
            }
            DOTween.Pause(0);
        }
    }

    public void Unpause()
    {
        gamePaused = false;
        if (tutorial)
        {
            // The hand comes back only if slow motion was running when play was paused.
            if (slowMotionActive) { tutorialHand.SetActive(true); }
            if (tutorialButtonWasActive) { tutorialEndButton.SetActive(true); }
            DOTween.Play(0);
        }
    }

    private void OnDestroy()
    {
        // Killing id-0 tweens on destroy stops a leftover slow-motion tween from writing the
        // global Time.timeScale once this object is gone.
        if (!tutorial) { return; }
        DOTween.Kill(0);
    }
}
