using DG.Tweening;
using UnityEngine;

/// <summary>
/// Class defining the behaviour of the ball, such as movement speed, sound effect, texture etc.
/// </summary>
public class BallScriptRework : MonoBehaviour
{
    protected float movementSpeed;
    private Transform mainCamera;
    private Transform marker;
    private bool fallStarted;

    void Start()
    {
        // Child order is fixed: 0 is the camera, 1 the direction marker, 2 the visible ball mesh.
        mainCamera = this.transform.GetChild(0);
        marker = this.transform.GetChild(1);
        LoadTexture();
    }

    /// <summary>
    /// Method to change texture according to ball case aka ball number in shop-UI
    /// </summary>
    private void LoadTexture()
    {
        // Shop indices map to textures in groups of ten: 0 is the default, 1-10 set 1, 11-20 set
        // 2, and so on; 53 loads BallsyState6.2. A negative value sets no texture.
        int selectedBall = PlayerPrefs.GetInt("SelectedBall");
        if (selectedBall == 0)
        {
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/100/BallsyState0") as Texture);
        }
        else if (selectedBall > 0 && selectedBall < 11)
        {
            int fileNumber = selectedBall-1;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/100/BallsyState1." + fileNumber) as Texture);
        }
        else if (selectedBall > 10 && selectedBall < 21)
        {
            int fileNumber = selectedBall-11;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/100/BallsyState2." + fileNumber) as Texture);
        }else if (selectedBall > 20 && selectedBall < 31)
        {
            int fileNumber = selectedBall-21;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/250/BallsyState3." + fileNumber) as Texture);
        }else if (selectedBall > 30 && selectedBall < 41)
        {
            int fileNumber = selectedBall-31;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/250/BallsyState4." + fileNumber) as Texture);
        }else if (selectedBall > 40 && selectedBall < 51)
        {
            int fileNumber = selectedBall-41;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/250/BallsyState5." + fileNumber) as Texture);
        }else if (selectedBall > 50)
        {
            int fileNumber = selectedBall-51;
            this.transform.GetChild(2).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Balls/999/BallsyState6." + fileNumber) as Texture);
        }
    }

    /// <summary>
    /// Method to define the movement speed of the ball at the beginning of each round (and after jumpstart pickup)
    /// </summary>
    /// <param name="speed"></param>
    public void StartBallMovement(float speed)
    {
        movementSpeed = speed;
        // Each call to MoveBall covers 12 units of z over one interval, so speed is steps per
        // second; speed 2 gives 24 units per second.
        InvokeRepeating("MoveBall", 0f, 1 / movementSpeed);
    }

    /// <summary>
    /// Method needed to move the ball 1 step forward (aka 1/movementSpeed seconds)
    /// </summary>
    private void MoveBall()
    {
        float zToTravel = this.transform.position.z + 12;
        this.transform.DOMoveZ(zToTravel, 1 / movementSpeed).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Methond needed to respond to jumpstart pickups
    /// </summary>
    public void SpeedUp()
    {
        // The running step is cancelled and its tween paused before doubling, so old and new steps
        // never stack; with speed 2 the next step takes 0.25 s.
        CancelInvoke("MoveBall");
        this.transform.DOPause();
        movementSpeed = movementSpeed * 2;
        InvokeRepeating("MoveBall", 0f, 1 / movementSpeed);
    }

    void Update()
    {
        // check if player falls down
        if (this.transform.position.y > 2.6f )
        {
            return;
        }
        // detach camera to let it keep following ball
        mainCamera.transform.parent = null;
        // detach marker such that ball doesn't constantly turns right direction
        marker.transform.parent = null;
        // The game-over shake, sound and drop must run only once, though this branch is reached
        // every frame while falling.
        if (!fallStarted)
        {
            fallStarted = true;
            ShakeCamera();
            CancelInvoke("MoveBall");
            this.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
            // The forward step tween is paused first so it does not keep pulling the ball along z
            // during the fall.
            this.transform.DOPause();
            this.transform.DOMoveY(-500, 2f).SetEase(Ease.InQuad);
        }
    }

    /// <summary>
    /// Trigger for collision with crystal
    /// Deactivate ball glass dome
    /// Freeze them in the air
    /// Add them to GUIScript.cs
    /// Play sound
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerEnter(Collider collider)
    {
        // spool back and collect effect
        if (collider.transform.GetChild(1).GetComponent<MeshRenderer>().enabled)
        {
            collider.transform.GetChild(0).gameObject.SetActive(true);
            collider.transform.GetChild(1).DOPause();
            collider.transform.GetChild(1).GetComponent<MeshRenderer>().enabled = false;
            collider.transform.GetChild(1).rotation = Quaternion.Euler(Vector3.zero);
            GUIScript.instance.AddCrystal(1);
            AudioManager.PlayClip(AudioManager.AudioClips.CoinCollected);
        }
    }

    /// <summary>
    /// Method that lets the camera shake subtly on collision with grid
    /// </summary>
    public void ShakeCamera()
    {
        AudioManager.PlayClip(AudioManager.AudioClips.GameOver);
        mainCamera.DOPunchPosition(new Vector3(2, 0, 2), 1.25f, 10, 1).SetEase(Ease.InOutSine);
    }
}
