/*
 * Spawns a textured vehicle model chosen by a saved index, then drives this object forward in
 * repeated linear tween steps and reacts to turns, speed-ups, falls and trigger hits. Awake caches
 * the camera rig and the spinning mesh by child index before LoadCar appends the model.
 * StartBallMovement schedules MoveBall on a fixed period, and Turn cancels that schedule, slides
 * to a marker and then calls StartBallMovement again. The flags crashed and fallStarted stop
 * movement for good, while turnMode and lerpMode carry state between Turn, CameraLerp and the next
 * StartBallMovement.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallScript_CarMode : MonoBehaviour {
    /// <summary>
    /// Vehicle templates indexed by LoadCar; the inspector list must hold at least as many entries
    /// as the highest index used there, up to 12.
    /// </summary>
    public List<GameObject> prefabs = new List<GameObject>();
    /// <summary>
    /// Steps per second; MoveBall runs every 1 / moveSpeed seconds, and each step tween lasts the
    /// same time.
    /// </summary>
    private float moveSpeed;
    /// <summary>
    /// 1 moves along +Z, -1 along +X and -2 along -X; any other value makes MoveBall do nothing.
    /// </summary>
    private int moveDirection = 1;

    private Transform cameraAnchor;
    /// <summary>
    /// Captured once in Awake so that CameraLerp can restore the anchor after offsetting it.
    /// </summary>
    private Vector3 cameraAnchorDefaultLocalPosition;
    private Transform mainCamera;
    private bool lerpMode, turnMode, fallStarted;

    private bool crashed;

    private Transform particle;
    private Transform mesh;

    private void Awake() {
        // Child 0 is the camera anchor and child 1 the mesh; these are read before LoadCar, which
        // appends its model as the last sibling and so leaves indices 0 and 1 unchanged.
        cameraAnchor = transform.GetChild(0);
        cameraAnchorDefaultLocalPosition = cameraAnchor.localPosition;
        mainCamera = transform.GetChild(0).GetChild(0);
        
        LoadCar();

        particle = transform.GetChild(1).GetChild(0);
        mesh = transform.GetChild(1);
    }

    private void LoadCar() {
        // PlayerPrefs returns 0 for a missing key, so a fresh install takes the first branch. A
        // value below 0 or above 35 matches no branch and spawns no model.
        int selectedCar = PlayerPrefs.GetInt("SelectedCar");

        //Normal
        if (selectedCar == 0) {
            // Spawned at the world origin, then parented and given local scale 1 and a local
            // position, so it ends up centred on this object.
            GameObject prefab = Instantiate(prefabs[0], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            // Two renderers under child 2 / child 0 get the same texture; reading .material gives
            // each renderer its own material instance, so the shared template asset is not
            // changed.
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex",Resources.Load("Textures/Cars/Normal/Car_0_0_NormalCar") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex",Resources.Load("Textures/Cars/Normal/Car_0_0_NormalCar") as Texture);
        } else if (selectedCar > 0 && selectedCar < 4) {
            GameObject prefab = Instantiate(prefabs[0], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            // The index is part of the path; for example, selectedCar 2 loads
            // "Textures/Cars/Normal/Car_0_2_NormalCar". If the asset is missing, the cast yields
            // null.
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Normal/Car_0_" + selectedCar + "_NormalCar") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Normal/Car_0_" + selectedCar + "_NormalCar") as Texture);
        } //Combi
        else if (selectedCar > 3 && selectedCar < 8) {
            // Indices 4 to 7 use the second template; for example, 5 loads
            // "Textures/Cars/Combi/Car_0_5_Combi".
            GameObject prefab = Instantiate(prefabs[1], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Combi/Car_0_" + selectedCar + "_Combi") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Combi/Car_0_" + selectedCar + "_Combi") as Texture);
        } //Van
        else if (selectedCar > 7 && selectedCar < 12) {
            GameObject prefab = Instantiate(prefabs[2], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            // From this branch on, several templates use a nonzero local Y, each with its own
            // value, to set the model's height on this object.
            prefab.transform.localPosition = new Vector3(0,0.065f,0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Van/Car_2_" + selectedCar + "_Van") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Van/Car_2_" + selectedCar + "_Van") as Texture);
        } //Truck
        else if (selectedCar > 11 && selectedCar < 16) {
            GameObject prefab = Instantiate(prefabs[3], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0,0.093f,0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Truck/Car_3_" + selectedCar + "_Truck") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Truck/Car_3_" + selectedCar + "_Truck") as Texture);
        }//LKW
        else if (selectedCar > 15 && selectedCar < 20) {
            GameObject prefab = Instantiate(prefabs[4], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0, 0.177f, 0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/LKW/Car_4_" + selectedCar + "_LKW") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/LKW/Car_4_" + selectedCar + "_LKW") as Texture);
        }//Limo
        else if (selectedCar > 19 && selectedCar < 24) {
            GameObject prefab = Instantiate(prefabs[5], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Limo/Car_5_" + selectedCar + "_Limo") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Limo/Car_5_" + selectedCar + "_Limo") as Texture);
        }
        //Taxi
        else if (selectedCar == 24) {
            // Only the single index 24 selects this template; 27, 28 and 35 below are also
            // single-index branches.
            GameObject prefab = Instantiate(prefabs[6], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0, 0.103f, 0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Taxi/Car_6_" + selectedCar + "_Taxi") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Taxi/Car_6_" + selectedCar + "_Taxi") as Texture);
        }
        //Walze
        else if (selectedCar > 24 && selectedCar < 27) {
            GameObject prefab = Instantiate(prefabs[7], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0, 0.180f, 0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Walze/Car_7_" + selectedCar + "_Walze") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Walze/Car_7_" + selectedCar + "_Walze") as Texture);
        }//Ambulance
        else if (selectedCar == 27) {
            GameObject prefab = Instantiate(prefabs[8], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0, 0.126f, 0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Ambulance/Car_8_" + selectedCar + "_Ambulance") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Ambulance/Car_8_" + selectedCar + "_Ambulance") as Texture);
        }//Police
        else if (selectedCar == 28) {
            GameObject prefab = Instantiate(prefabs[9], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = new Vector3(0, 0.090f, 0);
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Police/Car_9_" + selectedCar + "_Police") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Police/Car_9_" + selectedCar + "_Police") as Texture);
        }//Lambo
        else if (selectedCar > 28 && selectedCar < 33) {
            GameObject prefab = Instantiate(prefabs[10], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Lambo/Car_10_" + selectedCar + "_Lambo") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Lambo/Car_10_" + selectedCar + "_Lambo") as Texture);
        } //Rolls
        else if (selectedCar > 32 && selectedCar < 35) {
            GameObject prefab = Instantiate(prefabs[11], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Rolls/Car_999_" + selectedCar + "_Rolls") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Rolls/Car_999_" + selectedCar + "_Rolls") as Texture);
        }//Tank
        else if (selectedCar == 35) {
            GameObject prefab = Instantiate(prefabs[12], Vector3.zero, Quaternion.identity);
            prefab.transform.SetParent(this.transform);
            prefab.transform.SetAsLastSibling();
            prefab.transform.localScale = new Vector3(1, 1, 1);
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Tank/Car_999_" + selectedCar + "_Tank") as Texture);
            prefab.transform.GetChild(2).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load("Textures/Cars/Tank/Car_999_" + selectedCar + "_Tank") as Texture);
        }
    }

    public void StartBallMovement(float speed, int direction, float delay, bool rotate) {
        // After a crash, nothing restarts the movement, including the delayed call that Turn
        // queues.
        if(crashed) {return;}
        
        if (rotate) {
            // Clears the pending-turn flag on the game manager once the turn has actually
            // finished.
            GameObject.Find("GameManager").GetComponent<CarMode>().turnPending = false;
            if (direction == 1) {
                // Yaw 0 faces +Z for direction 1, -90 faces -X for -2, and every other value,
                // including -1, gets +90.
                transform.GetChild(1).DOLocalRotate(new Vector3(0, 0, 0), .5f);
            }
            else if (direction == -2) {
                transform.GetChild(1).DOLocalRotate(new Vector3(0, -90, 0), .5f);
            } else {
                transform.GetChild(1).DOLocalRotate(new Vector3(0, 90, 0), .5f);
            }
        }
        // CameraLerp set this flag during the turn; now the camera glides back onto its
        // repositioned anchor.
        if (lerpMode) 
            StartCamLerp();

        if (turnMode)
            turnMode = false;

        moveSpeed = speed;
        moveDirection = direction;
        // Adds a new repeating call without cancelling any earlier one, so callers cancel first,
        // as Turn and SpeedUp do. For example, speed 2 moves 10.5 units every 0.5 s, which is 21
        // units per second.
        InvokeRepeating("MoveBall", delay, 1f / moveSpeed);
    }

    private void MoveBall() {
        if(crashed) {return;}

        // The step starts from the position at the moment of the call. Because the tween length
        // equals the repeat period, each step begins about when the previous one ends, which gives
        // steady motion.
        if (moveDirection == 1)
            transform.DOMoveZ(transform.position.z + 10.5f, 1f / moveSpeed, false).SetEase(Ease.Linear);
        else if (moveDirection == -1)
            transform.DOMoveX(transform.position.x + 10.5f, 1f / moveSpeed, false).SetEase(Ease.Linear);
        else if (moveDirection == -2)
            transform.DOMoveX(transform.position.x - 10.5f, 1f / moveSpeed, false).SetEase(Ease.Linear);
    }

    private void LetCameraFollow() {
        // Stops any running camera tween before reparenting, so the old tween does not fight the
        // new glide.
        mainCamera.DOPause();
        mainCamera.parent = cameraAnchor;
        // Local zero under the anchor puts the camera exactly on the anchor; OutSine slows it as
        // it arrives.
        mainCamera.DOLocalMove(Vector3.zero, .85f, false).SetEase(Ease.OutSine);
    }

    public void Turn(int direction, Transform marker) {
        turnMode = true;
        // Both the schedule and the in-flight step tween are stopped; otherwise the object would
        // keep sliding past the marker.
        CancelInvoke("MoveBall");
        transform.DOKill();

        if (direction == 1) {
            float x = marker.position.x;
            float distance = marker.position.x - transform.position.x;
            // Duration grows with distance but never drops below 0.5 s; for example, distance 8
            // gives 0.7 s, while distance 4 gives 0.35 s and is raised to 0.5 s. A negative
            // distance is also raised to 0.5 s.
            float duration = .35f * distance / 4f;
            if (duration < .5f)
                duration = .5f;
            // Direction 1 lines up X with the marker; once there, movement resumes after 0.15 s
            // with the mesh rotated to the new heading.
            transform.DOMoveX(x, duration, false).SetEase(Ease.OutSine).OnComplete(() => { StartBallMovement(moveSpeed, direction, .15f, true); });
        }
        else {
            float z = marker.position.z;
            float distance = marker.position.z - transform.position.z;
            float duration = .35f * distance / 4f;
            if (duration < .5f)
                duration = .5f;
            // Every other direction lines up Z with the marker instead, and then resumes the same
            // way.
            transform.DOMoveZ(z, duration, false).SetEase(Ease.OutSine).OnComplete(() => { StartBallMovement(moveSpeed, direction, .15f, true); });
        }
    }

    public void SpeedUp() {
        CancelInvoke("MoveBall");
        // Pauses the current step tween rather than killing it, and the new steps start at once
        // from the current position.
        transform.DOPause();
        // For example, speed 2 becomes 8, so the period drops from 0.5 s to 0.125 s; repeated
        // calls keep multiplying by 4.
        moveSpeed = moveSpeed * 4;
        InvokeRepeating("MoveBall", 0, 1f / moveSpeed);
    }

    private void Update() {
        // Above this height the object counts as still on the track; at or below it, the fall
        // sequence runs.
        if (transform.position.y > 2.4f)
            return;

        // Detaching the anchor leaves the camera where it is in the world while the object drops
        // away; this runs on every frame once falling.
        cameraAnchor.transform.parent = null;
        // The fall sequence must start only once, otherwise a new tween and loop would be stacked
        // on every frame; fallStarted is never reset in this class.
        if (!fallStarted) {
            // Stops new steps; the current step tween is paused two lines below.
            CancelInvoke("MoveBall");
            fallStarted = true;
            ShakeCamera();
            transform.DOPause();
            // Hides a nested object under the camera anchor's subtree at a fixed child path.
            transform.GetChild(0).GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
            // Spins the mesh 45 degrees about X each second, looping without end.
            mesh.DOLocalRotate(new Vector3(45, 0, 0), 1f, RotateMode.FastBeyond360).SetLoops(-1);
            // InQuad makes the drop to y = -500 speed up over 2 s.
            transform.DOMoveY(-500, 2f, false).SetEase(Ease.InQuad);
        }
    }

    private void OnTriggerEnter(Collider collider) {
        // Layer 9 counts as an obstacle; the crashed flag makes a second hit do nothing.
        if (collider.gameObject.layer == 9) {
            if (crashed) {return;}
            crashed = true;
            CancelInvoke("MoveBall");
            // GameOver(true) is called before the sounds and effects below; ShakeCamera also plays
            // the game-over clip, so both the crash and game-over clips are heard.
            GameObject.Find("GameManager").GetComponent<CarMode>().GameOver(true);
            AudioManager.PlayClip(AudioManager.AudioClips.Crash);
            transform.DOPause();
            // Detached so that the shake moves only the camera rig, not the vehicle.
            cameraAnchor.parent = null;
            ShakeCamera();
            particle.gameObject.SetActive(true);
        }
        // Layer 8 marks a collectible.
        if (collider.gameObject.layer == 8) {
            // A disabled renderer marks a crystal that has already been taken, so touching it
            // again adds no second point.
            if (!collider.GetComponent<MeshRenderer>().enabled)
                return;

            // Turns on the crystal's first child before hiding the crystal mesh itself.
            collider.transform.GetChild(0).gameObject.SetActive(true);
            collider.gameObject.GetComponent<MeshRenderer>().enabled = false;
            collider.gameObject.GetComponent<Crystal>().ResetRotation();
            GUIScript.instance.AddCrystal(1);
            AudioManager.PlayClip(AudioManager.AudioClips.CoinCollected);
        }
    }

    private IEnumerator DelayGameOverSound() {
        // Plays the game-over clip one second after the coroutine starts.
        yield return new WaitForSeconds(1);
        AudioManager.PlayClip(AudioManager.AudioClips.GameOver);
    }

    public void CameraLerp(int direction) {
        lerpMode = true;
        // Detaching the camera first keeps it still in the world while the anchor jumps to its new
        // place; StartCamLerp later glides it over.
        mainCamera.parent = null;
        // Direction -2 shifts the anchor by -10 in X and -6 in Y, and -1 by -2 in Y, each relative
        // to its current local position. Every other direction restores the position stored in
        // Awake.
        if (direction == -2)
            cameraAnchor.localPosition = new Vector3(cameraAnchor.localPosition.x - 10, cameraAnchor.localPosition.y - 6, cameraAnchor.localPosition.z);
        else if (direction == -1)
            cameraAnchor.localPosition = new Vector3(cameraAnchor.localPosition.x, cameraAnchor.localPosition.y - 2, cameraAnchor.localPosition.z);
        else
            cameraAnchor.localPosition = cameraAnchorDefaultLocalPosition;
    }

    private void StartCamLerp() {
        mainCamera.parent = cameraAnchor;
        // The glide takes 1.5 s, and lerpMode stays true until it finishes.
        mainCamera.DOLocalMove(Vector3.zero, 1.5f, false).SetEase(Ease.InOutSine).OnComplete(EndLerp);
    }

    private void EndLerp() {
        lerpMode = false;
    }

    public void ShakeCamera() {
        AudioManager.PlayClip(AudioManager.AudioClips.GameOver);
        // Punches the anchor toward (1, 0, 1) for 1.25 s with 10 vibrations and elasticity 1, so
        // it swings back to its start.
        cameraAnchor.DOPunchPosition(new Vector3(1, 0, 1), 1.25f, 10, 1, false).SetEase(Ease.InOutSine);
    }
}
