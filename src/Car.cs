/*
 * Moves one car along a lane in world space using DOTween. StartCar detaches the car and starts a
 * repeating Move, which chains linear tweens of moveSpeed units every 1.6666666 seconds along Z or
 * X. While the car is active and horizontally on screen, Update casts downward rays from the
 * sensor child; when ground on layer 10 runs out, Drop tilts the mesh and FallDown sinks and spins
 * it. Rowdy cars also cast a forward ray in each LateUpdate and swerve aside once when it hits
 * something. Trigger contacts either fling the car off and park it far below, or mark it crashed,
 * and Reset clears the runtime flags before the next StartCar.
 */
using DG.Tweening;
using UnityEngine;

public class Car : MonoBehaviour
{
    /// <summary>
    /// Base distance covered per Move tick; Awake and Reset copy it into moveSpeed, and StartCar
    /// may override that copy.
    /// </summary>
    public float speed;
    /// <summary>
    /// Chooses which siren, if any, StartCar plays.
    /// </summary>
    public CarType carType;

    private Transform particle;
    private Transform sensor;
    private Transform mesh;
    private Camera mainCamera;
    /// <summary>
    /// Lane code: 1 tweens along Z, -1 and every other value tween along X. ScanGround, RowdyScan,
    /// Drop and RowdyBreak test for 1 and -2 and send all other values to their last branch.
    /// </summary>
    private int moveDirection;
    /// <summary>
    /// Distance per tick actually used by Move; it is 50 for cars from behind, 75 for rowdy cars,
    /// otherwise speed.
    /// </summary>
    private float moveSpeed;
    /// <summary>
    /// True from StartCar until Drop or a layer-12 trigger; ScanGround and Crash only run while it
    /// is set.
    /// </summary>
    private bool active;
    /// <summary>
    /// Blocks a second Crash from the same car until Reset clears it.
    /// </summary>
    private bool crashed;
    /// <summary>
    /// Enables RowdyScan; it is cleared on the first forward hit, so a rowdy car swerves at most
    /// once per start.
    /// </summary>
    private bool isRowdy;
    /// <summary>
    /// Flips the sign of Move's step and selects the longer slide offsets in Drop.
    /// </summary>
    private bool comesFromBehind;
    private GameObject shadow;

    /// <summary>
    /// The child order is a fixed contract: 0 particle, 1 sensor, 2 mesh, 3 holding the shadow as
    /// its first child. A prefab with different ordering gets the wrong transforms.
    /// </summary>
    private void Awake()
    {
        particle = transform.GetChild(0);
        sensor = transform.GetChild(1);
        mesh = transform.GetChild(2);
        moveSpeed = speed;
        mainCamera = Camera.main;
        shadow = transform.GetChild(3).GetChild(0).gameObject;
    }

    /// <summary>
    /// Begins driving; call Reset first when reusing a car, because crashed and the particle state
    /// are only cleared there.
    /// </summary>
    public void StartCar(int direction, bool fromBehind, bool rowdy)
    {
        moveDirection = direction;
        comesFromBehind = fromBehind;
        isRowdy = rowdy;
        active = true;

        // The siren only plays if the car is already horizontally inside the camera view when it
        // starts.
        if (IsInViewport(transform))
        {
            switch (carType)
            {
                case CarType.Ambulance:
                    AudioManager.PlayClip(AudioManager.AudioClips.AmbulanceSiren);
                    break;
                case CarType.Police:
                    AudioManager.PlayClip(AudioManager.AudioClips.PoliceSiren);
                    break;
                default:
                    break;
            }
        }

        // Detaching makes the world-space tweens the only thing moving the car, so later movement
        // of the former parent no longer carries it.
        transform.parent = null;

        if(comesFromBehind) { moveSpeed = 50; }
        // Checked after the from-behind rule, so a car that is both rowdy and from behind uses 75.
        if (isRowdy) { moveSpeed = 75; }

        // The repeat interval equals the tween duration in Move, so each new tween starts as the
        // previous one ends and the motion reads as continuous.
        InvokeRepeating(nameof(Move), 0, 1.6666666f);
    }

    /// <summary>
    /// Each call tweens from the current position by one step. Example: moveDirection 1,
    /// comesFromBehind, moveSpeed 50 gives dir -1 and destination z - 50 * -1 = z + 50.
    /// </summary>
    private void Move()
    {
        var destination = 0f;
        var dir = 1;

        if (comesFromBehind) { dir *= -1; }

        if (moveDirection == 1)
        {
            // With dir 1 the lane-1 car moves toward negative Z; coming from behind reverses that.
            destination = transform.position.z - moveSpeed * dir;
            transform.DOMoveZ(destination, 1.6666666f).SetEase(Ease.Linear);
        }
        else
        {
            
            // -1 steps toward negative X. Every other non-1 value, including -2, steps toward
            // positive X, and dir flips either case.
            if (moveDirection == -1) { destination = transform.position.x - moveSpeed * dir; }
            else { destination = transform.position.x + moveSpeed * dir; }

            transform.DOMoveX(destination, 1.6666666f).SetEase(Ease.Linear);
        }
    }

    private void Update()
    {
        // The viewport test comes first, so cars off screen never probe the ground even while
        // active.
        if (!IsInViewport(transform))
        {
            return;
        }

        if (!active) { return; }
        ScanGround();
    }

    private void LateUpdate()
    {
        if (!isRowdy) { return; }
        RowdyScan();
    }

    /// <summary>
    /// Casts three slanted rays, each 6 long, only against layer 10. If the forward ray still hits,
    /// nothing happens. If it misses and both side rays miss, the car drops forward; otherwise it
    /// drops toward the first side whose ray misses, and does nothing if both sides still hit.
    /// </summary>
    private void ScanGround()
    {
        var distance = 6;
        // A mask with only bit 10 set, so colliders on any other layer are ignored.
        var layerMask = 1 << 10;

        if (moveDirection == 1)
        {
            if (!Physics.Raycast(sensor.position, new Vector3(0, -1, 1), distance, layerMask))
            {
                if (!Physics.Raycast(sensor.position, new Vector3(1, -1, 0), distance, layerMask) &&
                    !Physics.Raycast(sensor.position, new Vector3(-1, -1, 0), distance, layerMask))
                {
                    Drop(Vector3.forward);
                }
                else
                {
                    // The -X ray is tested first, so when both side checks would miss, left wins
                    // over right.
                    if (!Physics.Raycast(sensor.position, new Vector3(-1, -1, 0), distance, layerMask)) { Drop(Vector3.left); }
                    else if (!Physics.Raycast(sensor.position, new Vector3(1, -1, 0), distance, layerMask)) { Drop(Vector3.right); }
                }
            }
        }
        else if (moveDirection == -2)
        {
            // For -2 the forward probe slants toward negative X and the side probes slant along Z.
            if (!Physics.Raycast(sensor.position, new Vector3(-1, -1, 0), distance, layerMask))
            {
                if (!Physics.Raycast(sensor.position, new Vector3(0, -1, -1), distance, layerMask) &&
                    !Physics.Raycast(sensor.position, new Vector3(0, -1, 1), distance, layerMask))
                {
                    Drop(Vector3.forward);
                }
                else
                {
                    if (!Physics.Raycast(sensor.position, new Vector3(0, -1, -1), distance, layerMask)) { Drop(Vector3.left); }
                    else if (!Physics.Raycast(sensor.position, new Vector3(0, -1, 1), distance, layerMask)) { Drop(Vector3.right); }
                }
            }
        }
        else
        {
            // The last branch, including -1, probes forward toward positive X.
            if (!Physics.Raycast(sensor.position, new Vector3(1, -1, 0), distance, layerMask))
            {
                if (!Physics.Raycast(sensor.position, new Vector3(0, -1, -1), distance, layerMask) &&
                    !Physics.Raycast(sensor.position, new Vector3(0, -1, 1), distance, layerMask))
                {
                    Drop(Vector3.forward);
                }
                else
                {
                    if (!Physics.Raycast(sensor.position, new Vector3(0, -1, -1), distance, layerMask)) { Drop(Vector3.left); }
                    else if (!Physics.Raycast(sensor.position, new Vector3(0, -1, 1), distance, layerMask)) { Drop(Vector3.right); }
                }
            }
        }
    }

    /// <summary>
    /// Casts one horizontal ray of length 12 from the sensor along the lane. A hit plays both
    /// sounds, turns off isRowdy so the check never repeats, and starts the swerve.
    /// </summary>
    private void RowdyScan()
    {
        var distance = 12;
        var layerMask = 1 << 8;
        // Inverting bit 8 makes the ray hit every layer except 8.
        layerMask = ~layerMask;

        if(moveDirection == 1)
        {
            if (Physics.Raycast(sensor.position, new Vector3(0, 0, 1), distance, layerMask))
            {
                AudioManager.PlayClip(AudioManager.AudioClips.AutoHorn);
                AudioManager.PlayClip(AudioManager.AudioClips.EmergencyStop);
                isRowdy = false;
                StartCoroutine(RowdyBreak());
            }
        }
        else if(moveDirection == -2)
        {
            if (Physics.Raycast(sensor.position, new Vector3(-1, 0, 0), distance, layerMask))
            {
                AudioManager.PlayClip(AudioManager.AudioClips.AutoHorn);
                AudioManager.PlayClip(AudioManager.AudioClips.EmergencyStop);
                isRowdy = false;
                StartCoroutine(RowdyBreak());
            }
        }
        else
        {
            if (Physics.Raycast(sensor.position, new Vector3(1, 0, 0), distance, layerMask))
            {
                AudioManager.PlayClip(AudioManager.AudioClips.AutoHorn);
                AudioManager.PlayClip(AudioManager.AudioClips.EmergencyStop);
                isRowdy = false;
                StartCoroutine(RowdyBreak());
            }
        }
    }

    /// <summary>
    /// Stops normal driving for good: active is cleared, the Move repeat is cancelled and running
    /// tweens are paused, and then a short OutSine slide is chosen from lane, origin and fall side.
    /// The mesh tilts 45 degrees over 0.2 s, and only when that tilt completes does FallDown start.
    /// </summary>
    private void Drop(Vector3 direction)
    {
        active = false;

        shadow.SetActive(false);

        CancelInvoke();
        transform.DOPause();
        mesh.DOPause();

        var tiltDuration = 0.2f;
        var targetRotation = Vector3.zero;

        if(moveDirection == 1)
        {
            if (comesFromBehind)
            {
                if (direction == Vector3.forward)
                {
                    // From behind the car slides 18 units along its lane; side falls also move 9
                    // sideways. Cars from the front use 12 and 6.
                    transform.DOMoveZ(transform.position.z + 18, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    // Every slide sets Y to 0, except the forward-only cases, which tween a single
                    // axis and keep the current height.
                    transform.DOMove(new Vector3(transform.position.x - 9, 0, transform.position.z + 18), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x + 9, 0, transform.position.z + 18), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
            }
            else
            {
                if (direction == Vector3.forward)
                {
                    transform.DOMoveZ(transform.position.z - 12, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    transform.DOMove(new Vector3(transform.position.x - 6, 0, transform.position.z - 12), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x + 6, 0, transform.position.z - 12), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
            }
        }
        else if(moveDirection == -2)
        {
            if (comesFromBehind)
            {
                if (direction == Vector3.forward)
                {
                    transform.DOMoveX(transform.position.x - 18, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    transform.DOMove(new Vector3(transform.position.x - 18, 0, transform.position.z - 9), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x - 18, 0, transform.position.z + 9), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
            }
            else
            {
                if (direction == Vector3.forward)
                {
                    transform.DOMoveX(transform.position.x + 12, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    transform.DOMove(new Vector3(transform.position.x + 12, 0, transform.position.z - 6), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x + 12, 0, transform.position.z + 6), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
            }
        }
        else
        {
            if (comesFromBehind)
            {
                if (direction == Vector3.forward)
                {
                    transform.DOMoveX(transform.position.x + 18, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    transform.DOMove(new Vector3(transform.position.x + 18, 0, transform.position.z - 9), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x + 18, 0, transform.position.z + 9), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
            }
            else
            {
                if (direction == Vector3.forward)
                {
                    transform.DOMoveX(transform.position.x - 12, 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(-45, 0, 0);
                }
                else if (direction == Vector3.left)
                {
                    transform.DOMove(new Vector3(transform.position.x - 12, 0, transform.position.z - 6), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, -45);
                }
                else if (direction == Vector3.right)
                {
                    transform.DOMove(new Vector3(transform.position.x - 12, 0, transform.position.z + 6), 1.6666666f).SetEase(Ease.OutSine);
                    targetRotation = new Vector3(0, 0, 45);
                }
            }
        }

        // FallDown receives the same tilt vector, so its spin continues in the tilt's sense.
        mesh.DOLocalRotate(targetRotation, tiltDuration).SetEase(Ease.InOutSine).OnComplete(
            ()=> { FallDown(targetRotation); });
    }

    /// <summary>
    /// Pauses the slide so the fall takes over, sinks the car to Y -500 over 2 s with accelerating
    /// ease, and spins the mesh endlessly. A positive X or Z angle is replaced by its inverse:
    /// (0,0,45) becomes (0,0,315), while (-45,0,0) and (0,0,-45) pass through unchanged.
    /// </summary>
    private void FallDown(Vector3 rotation)
    {
        transform.DOPause();
        transform.DOMoveY(-500, 2f).SetEase(Ease.InQuad);

        if(rotation.x > 0 || rotation.z > 0)
        {
            var newRotation = Quaternion.Euler(rotation);
            newRotation = Quaternion.Inverse(newRotation);

            rotation = newRotation.eulerAngles;
        }

        // FastBeyond360 with infinite loops repeats the spin every 2 seconds until the mesh tweens
        // are paused, as Reset does.
        mesh.DOLocalRotate(rotation, 2, RotateMode.FastBeyond360).SetLoops(-1);
    }

    #region Events
    /// <summary>
    /// Two independent checks. Layer 12 flings the car away regardless of screen position. Layers 9
    /// and 11 only cause a crash when both the car and the other collider are on screen and this
    /// car is active and not yet crashed.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        if(collider.gameObject.layer == 12)
        {
            CancelInvoke();
            active = false;
            transform.DOPause();

            AudioManager.PlayClip(AudioManager.AudioClips.Crash);

            // Requires the layer-12 collider to have a parent carrying TheGag; its moveDirection
            // of 1 picks a 2.75 s fling of 300 units, and any other value picks a 0.75 s fling of
            // 55 units.
            if (collider.transform.parent.GetComponent<TheGag>().moveDirection == 1)
            {
                if (moveDirection == 1)
                {
                    // Every fling also lifts the car 4 units. No branch matches a lane code other
                    // than 1, -2 or -1, so such a car stays paused without ResetGag.
                    transform.DOMove(new Vector3(transform.position.x + 300, transform.position.y + 4, transform.position.z + 12), 2.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }
                else if (moveDirection == -2)
                {
                    transform.DOMove(new Vector3(transform.position.x - 12, transform.position.y + 4, transform.position.z - 300), 2.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }
                else if (moveDirection == -1)
                {
                    transform.DOMove(new Vector3(transform.position.x + 12, transform.position.y + 4, transform.position.z + 300), 2.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }

                // Inverting (0,0,-45) yields a Z angle of 45, so the mesh spins toward 45 degrees
                // every 0.3 s.
                var rotation = new Vector3(0, 0, -45);
                var newRotation = Quaternion.Euler(rotation);
                newRotation = Quaternion.Inverse(newRotation);

                rotation = newRotation.eulerAngles;

                mesh.DOLocalRotate(new Vector3(0, 0, rotation.z), 0.3f, RotateMode.FastBeyond360).SetLoops(-1);
            }
            else
            {
                if (moveDirection == 1)
                {
                    transform.DOMove(new Vector3(transform.position.x - 55, transform.position.y + 4, transform.position.z + 12), 0.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }
                else if (moveDirection == -2)
                {
                    transform.DOMove(new Vector3(transform.position.x + 12, transform.position.y + 4, transform.position.z + 55), 0.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }
                else if (moveDirection == -1)
                {
                    transform.DOMove(new Vector3(transform.position.x - 12, transform.position.y + 4, transform.position.z - 55), 0.75f).SetEase(Ease.OutSine).OnComplete(ResetGag);
                }

                mesh.DOLocalRotate(new Vector3(0, 0, 45), 0.3f, RotateMode.FastBeyond360).SetLoops(-1);
            }

            // The shadow stays hidden until Reset turns it back on.
            shadow.SetActive(false);
        }

        if (collider.gameObject.layer == 9 || collider.gameObject.layer == 11)
        {
            if(!IsInViewport(transform) || !IsInViewport(collider.transform))
            {
                return;
            }

            if (!active || crashed) { return; }
            Crash();
        }
    }

    /// <summary>
    /// Runs when a fling completes: it parks the car at Y -1000 with zero rotation. The mesh spin
    /// is left running.
    /// </summary>
    private void ResetGag()
    {
        transform.DOPause();
        transform.position = new Vector3(0, -1000, 0);
        transform.rotation = Quaternion.Euler(Vector3.zero);
    }

    #endregion

    /// <summary>
    /// Stops movement where the car is and shows the particle child. active stays true, so
    /// ScanGround keeps probing while the car is on screen.
    /// </summary>
    private void Crash()
    {
        crashed = true;
        AudioManager.PlayClip(AudioManager.AudioClips.Crash);

        CancelInvoke();
        transform.DOPause();
        particle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the runtime flags, restores moveSpeed, hides the particle and shows the shadow.
    /// Position, mesh rotation, isRowdy and comesFromBehind are not touched here, and StartCar
    /// overwrites the last two.
    /// </summary>
    public void Reset()
    {
        CancelInvoke();
        transform.DOPause();
        mesh.DOPause();
        moveSpeed = speed;

        if (particle.gameObject.activeSelf) { particle.gameObject.SetActive(false); }

        crashed = false;
        active = false;
        shadow.SetActive(true);
    }

    /// <summary>
    /// Only the horizontal viewport coordinate is checked, so cars above, below or behind the
    /// camera can still count as visible.
    /// </summary>
    private bool IsInViewport(Transform car)
    {
        var carPos = mainCamera.WorldToViewportPoint(car.position);

        if(carPos.x > 1 || carPos.x < 0) { return false; }

        return true;
    }

    /// <summary>
    /// Waits 0.15 s so the sounds lead the swerve, then stops Move for good. The car then moves 12
    /// along its lane and 6 to a random side over 0.75 s, with the mesh yawed over 0.5 s. Nothing
    /// restarts Move, so the car stops after the swerve.
    /// </summary>
    private System.Collections.IEnumerator RowdyBreak()
    {
        yield return new WaitForSeconds(0.15f);

        CancelInvoke();
        transform.DOPause();

        if (moveDirection == 1)
        {
            // The integer overload excludes the upper bound, so dice is 0 or 1, an even choice
            // between the two sides.
            var dice = Random.Range(0, 2);

            if (dice == 0)
            {
                transform.DOMove(new Vector3(transform.position.x - 6, transform.position.y, transform.position.z + 12), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, -45f, 0), 0.5f).SetEase(Ease.Linear);
            }
            else
            {
                transform.DOMove(new Vector3(transform.position.x + 6, transform.position.y, transform.position.z + 12), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, 45f, 0), 0.5f).SetEase(Ease.Linear);
            }

        }
        else if (moveDirection == -2)
        {
            var dice = Random.Range(0, 2);

            if (dice == 0)
            {
                transform.DOMove(new Vector3(transform.position.x - 12, transform.position.y, transform.position.z - 6), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, 45f, 0), 0.5f).SetEase(Ease.Linear);
            }
            else
            {
                transform.DOMove(new Vector3(transform.position.x - 12, transform.position.y, transform.position.z + 6), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, 135f, 0), 0.5f).SetEase(Ease.Linear);
            }
        }
        else
        {
            var dice = Random.Range(0, 2);

            if (dice == 0)
            {
                transform.DOMove(new Vector3(transform.position.x + 12, transform.position.y, transform.position.z - 6), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, -135f, 0), 0.5f).SetEase(Ease.Linear);
            }
            else
            {
                transform.DOMove(new Vector3(transform.position.x + 12, transform.position.y, transform.position.z + 6), 0.75f).SetEase(Ease.OutSine);
                mesh.DOLocalRotate(new Vector3(0, -45f, 0), 0.5f).SetEase(Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Only Ambulance and Police trigger sounds in StartCar; Normal falls through to the default
    /// case.
    /// </summary>
    public enum CarType
    {
        Normal = 0,
        Ambulance = 1,
        Police = 2,
    }
}
