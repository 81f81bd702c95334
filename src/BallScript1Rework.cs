using DG.Tweening;
using UnityEngine;

/// <summary>
/// The ball of normal mode: rolls one block at a time along its direction, turns onto the path's
/// new line and keeps to the centre of the blocks. Skin, fall and camera shake come from
/// BallScriptRework.
/// </summary>
public class BallScript1Rework : BallScriptRework
{
    // 1 is +z, -1 is +x, -2 is -x.
    private int direction = 1;
    private Transform ballCamera;
    private Vector3 cameraStart;

    void Awake()
    {
        ballCamera = this.transform.GetChild(0);
        cameraStart = ballCamera.localPosition;
    }

    /// <summary>
    /// Starts rolling one block (12 units) every 1/speed seconds, the first step after delay seconds.
    /// </summary>
    public void StartBallMovement(float speed, int direction, float delay)
    {
        movementSpeed = speed;
        this.direction = direction;
        InvokeRepeating("MoveBall", delay, 1 / movementSpeed);
    }

    /// <summary>
    /// One step along the direction. It replaces the base's MoveBall for every invoke by name,
    /// the base SpeedUp's included.
    /// </summary>
    private void MoveBall()
    {
        float duration = 1 / movementSpeed;
        if (direction == 1)
            this.transform.DOMoveZ(this.transform.position.z + 12, duration).SetEase(Ease.Linear);
        else if (direction == -1)
            this.transform.DOMoveX(this.transform.position.x + 12, duration).SetEase(Ease.Linear);
        else if (direction == -2)
            this.transform.DOMoveX(this.transform.position.x - 12, duration).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Moves the camera for the new direction as the car mode does: left and down for -2, a little
    /// down for -1, back to its start for 1.
    /// </summary>
    public void PrepareCameraForTurn(int direction)
    {
        // After a fall the camera no longer follows the ball and stays where it is.
        if (ballCamera.parent != this.transform)
            return;

        Vector3 target = cameraStart;
        if (direction == -2)
            target = new Vector3(cameraStart.x - 10, cameraStart.y - 6, cameraStart.z);
        else if (direction == -1)
            target = new Vector3(cameraStart.x, cameraStart.y - 2, cameraStart.z);
        ballCamera.DOLocalMove(target, 1.5f, false).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Stops stepping, slides on along the old axis onto the marker's line (x for the new direction
    /// 1, z otherwise) in a quarter of a step, then rolls on in the new direction. The quick slide
    /// makes up the time that the path's turn takes, as the next block comes at once after it.
    /// </summary>
    public void Turn(int direction, Transform marker)
    {
        CancelInvoke("MoveBall");
        this.transform.DOPause();
        float duration = 0.25f / movementSpeed;

        if (direction == 1)
        {
            this.transform.DOMoveX(marker.position.x, duration).SetEase(Ease.Linear).OnComplete(() => { StartBallMovement(movementSpeed, direction, 0); });
        }
        else
        {
            this.transform.DOMoveZ(marker.position.z, duration).SetEase(Ease.Linear).OnComplete(() => { StartBallMovement(movementSpeed, direction, 0); });
        }
    }

    /// <summary>
    /// After a stop without a turn, slides sideways onto the centre line of the last block in
    /// 0.2 s, which matters after a cut; the forward step runs on, as it tweens the other axis.
    /// </summary>
    public void MoveToCenter(Vector3 blockPosition, int direction)
    {
        if (direction == 1)
            this.transform.DOMoveX(blockPosition.x, 0.2f).SetEase(Ease.OutSine);
        else
            this.transform.DOMoveZ(blockPosition.z, 0.2f).SetEase(Ease.OutSine);
    }

    /// <summary>
    /// Collects a crystal (layer 8) as the car does; it replaces the base's trigger handler.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        // A crystal whose renderer is off has already been collected.
        if (collider.gameObject.layer != 8 || !collider.GetComponent<MeshRenderer>().enabled)
            return;

        collider.transform.GetChild(0).gameObject.SetActive(true);
        collider.GetComponent<MeshRenderer>().enabled = false;
        collider.GetComponent<Crystal>().ResetRotation();
        GUIScript.instance.AddCrystal(1);
        AudioManager.PlayClip(AudioManager.AudioClips.CoinCollected);
    }
}
