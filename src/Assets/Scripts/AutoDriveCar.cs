/*
 * Drives a Rigidbody car forward at a constant speed while key or external input steers it around
 * the vertical axis. Update rebuilds the raw input every frame, and FixedUpdate turns it into
 * smoothed steering, a ground check and a velocity that keeps whatever vertical part gravity has
 * given. When a road root is known, FitsOnRoad tests each turn and forward step and drops it if
 * the footprint would leave the road. BeginRecovery starts a short backward slide, which
 * FixedUpdate runs until its time ends or RecoveryStepClear blocks it. OnCollisionEnter filters
 * contacts into wall hits and raises WallHit, gated by the landingGraceUntil and lastWallEvent
 * timestamps that other methods also set.
 */
using UnityEngine;
using KrutoiPovorot;

/// <summary>
/// Awake fetches both components with GetComponent, and FixedUpdate, FitsOnRoad and
/// OnCollisionEnter then use them directly.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(BoxCollider))]
public class AutoDriveCar : MonoBehaviour
{
    [Header("Driving")]
    [Min(0f)] public float speed = 2f;
    [Min(0f)] public float turnSpeed = 100f;
    /// <summary>
    /// Units of steering change per second: at 8 and a 0.02 s fixed step, steering moves 0.16 per
    /// step, so going from 0 to full lock takes 7 steps.
    /// </summary>
    [Min(0f)] public float steeringResponse = 8f;
    public bool invertSteering;

    [Header("Configurable keys")]
    public string leftKey = "A";
    public string rightKey = "D";
    /// <summary>
    /// The arrow keys are added only while the keys are still exactly "A" and "D".
    /// </summary>
    public bool useDefaultArrowAliases = true;

    [Header("Continuous driving surface")]
    public Collider driveSurface;
    private PhysicsMaterial smoothMaterial;

    // Recovery: moves the body itself; it never teleports or turns.
    private float recoveryRemaining;
    private float recoverySpeed;
    private Vector3 recoveryDirection;

    [Header("Ground check")]
    public bool driveOnlyWhenGrounded = true;
    [Min(0.01f)] public float groundCheckDistance = 0.15f;
    /// <summary>
    /// ~0 sets every bit, so by default every layer counts as ground.
    /// </summary>
    public LayerMask groundLayers = ~0;

    [Header("Road boundary")]
    public Transform roadRoot;
    public bool preventLeavingRoad = true;
    /// <summary>
    /// Probes start 1 m above each footprint point and reach roadProbeDepth + 1 down, so they find
    /// road up to roadProbeDepth below the point.
    /// </summary>
    [Min(0.1f)] public float roadProbeDepth = 2f;
    /// <summary>
    /// Added to each half-size of the footprint, so the car must keep this much road beyond its
    /// collider on every side.
    /// </summary>
    [Min(0f)] public float edgeMargin = 0.02f;

    [Header("Wall penalties (road seams and landings are ignored)")]
    public bool penalizeUnmarkedObstacles = true;
    [Min(0f)] public float minWallImpactSpeed = 0.6f;
    /// <summary>
    /// Contacts lower than this fraction of the car's collider height, measured from its bottom,
    /// never count as wall hits.
    /// </summary>
    [Range(0f, 0.8f)] public float minWallContactHeightRatio = 0.15f;
    [Min(0f)] public float landingProtectionSeconds = 0.8f;
    private float landingGraceUntil;              // after landing, within tolerance
    /// <summary>
    /// Starts 10 s in the past so the 1.5 s cooldown cannot block the first hit.
    /// </summary>
    private float lastWallEvent = -10f;           // no double penalties within 1.5 s
    private Vector3 startPosition;
    private Quaternion startRotation;

    /// <summary>
    /// While false, FixedUpdate zeroes the body's velocities and skips every other step.
    /// </summary>
    [HideInInspector] public bool canDrive = true;

    /// <summary>
    /// When true, externalSteering, clamped to -1..+1, replaces the key input in Update.
    /// </summary>
    [HideInInspector] public bool useExternalSteering;
    [HideInInspector] public float externalSteering;

    public bool RecoveryActive => recoveryRemaining > 0f;

    public string LastHitName { get; private set; }

    /// <summary>Signed smoothed steering, -1..+1.</summary>
    public float Steering => steering;

    /// <summary>Horizontal speed of the car's body.</summary>
    public float CurrentSpeed
    {
        get
        {
            if (!body) return 0f;
            // Dropping the vertical part means falling or climbing does not add to the reported
            // speed.
            return Vector3.ProjectOnPlane(body.linearVelocity, Vector3.up).magnitude;
        }
    }

    /// <summary>True when the ground is felt below the car.</summary>
    public bool IsGrounded { get; private set; }

    private Rigidbody body;
    private BoxCollider carCollider;
    private float input;
    private float steering;   // smoothed, -1..+1

    /// <summary>
    /// Fits the box collider to the combined world bounds of all child renderers; Unity calls Reset
    /// in the editor when the component is added or reset.
    /// </summary>
    private void Reset()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        if (!collider || renderers.Length == 0) return;

        Bounds bounds = renderers[0].bounds;
        foreach (Renderer renderer in renderers) bounds.Encapsulate(renderer.bounds);

        // The renderer bounds are in world space, so the centre is converted to local space and
        // each size is divided by the lossy scale; the 0.0001 floor prevents division by zero on a
        // zero scale axis.
        collider.center = transform.InverseTransformPoint(bounds.center);
        Vector3 scale = transform.lossyScale;
        collider.size = new Vector3(
            bounds.size.x / Mathf.Max(0.0001f, Mathf.Abs(scale.x)),
            bounds.size.y / Mathf.Max(0.0001f, Mathf.Abs(scale.y)),
            bounds.size.z / Mathf.Max(0.0001f, Mathf.Abs(scale.z)));
    }

    private void Awake()
    {
        // Captured before anything moves; RestartCar returns the car to this pose.
        startPosition = transform.position;
        startRotation = transform.rotation;
        if (!roadRoot)
        {
            // Fallback lookup by object name when no road root was assigned.
            GameObject rt = GameObject.Find("Race Track");
            if (rt) roadRoot = rt.transform;
        }
        if (preventLeavingRoad && !roadRoot)
            Debug.LogWarning("AutoDriveCar: assign Road Root to enforce road boundaries.", this);

        body = GetComponent<Rigidbody>();
        carCollider = GetComponent<BoxCollider>();
        body.isKinematic = false;
        body.useGravity = true;
        // Only yaw stays free; FixedUpdate also zeroes angular velocity, so MoveRotation is the
        // only thing that turns the car.
        body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        // Runs after the roadRoot lookup because SetDriveSurface returns early without a road
        // root.
        if (driveSurface) SetDriveSurface(driveSurface);
    }

    private void Update()
    {
        // Rebuilt every frame: holding both keys gives 0, and holding A together with the left
        // arrow gives -2, which the clamp cuts to -1.
        input = 0f;
        if (RaceControls.Held(leftKey)) input -= 1f;
        if (RaceControls.Held(rightKey)) input += 1f;
        if (useDefaultArrowAliases && leftKey == "A" && rightKey == "D")
        {
            if (RaceControls.Held("LeftArrow")) input -= 1f;
            if (RaceControls.Held("RightArrow")) input += 1f;
        }
        input = Mathf.Clamp(input, -1f, 1f);
        // External steering replaces the key result completely, and the inversion below applies to
        // it as well.
        if (useExternalSteering) input = Mathf.Clamp(externalSteering, -1f, 1f);
        if (invertSteering) input = -input;
    }

    private void FixedUpdate()
    {
        if (!canDrive)
        {
            // Velocities are written only on a non-kinematic body.
            if (!body.isKinematic) { body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero; }
            return;
        }
        // Steering eases toward input at steeringResponse per second rather than jumping.
        steering = Mathf.MoveTowards(steering, input, steeringResponse * Time.fixedDeltaTime);
        // Bounds is world-aligned, so a ray from its centre of length extents.y +
        // groundCheckDistance reaches groundCheckDistance below the box's lowest point.
        Bounds bounds = carCollider.bounds;
        bool wasGrounded = IsGrounded;
        IsGrounded = false;
        if (driveSurface)
        {
            // continuous road surface: no joints at mesh-tile seams
            IsGrounded = driveSurface.Raycast(
                new Ray(bounds.center, Vector3.down), out _, bounds.extents.y + groundCheckDistance);
        }
        else
        foreach (RaycastHit hit in Physics.RaycastAll(bounds.center, Vector3.down,
            bounds.extents.y + groundCheckDistance, groundLayers, QueryTriggerInteraction.Ignore))
        {
            // The car's own colliders and children are skipped, otherwise the ray would always
            // report ground.
            if (hit.collider.attachedRigidbody == body || hit.collider.transform.IsChildOf(transform)) continue;
            IsGrounded = true;
            break;
        }
        // The landing grace window opens only on the step where the car goes from airborne to
        // grounded.
        if (IsGrounded && !wasGrounded) landingGraceUntil = Time.time + landingProtectionSeconds;
        // While airborne, nothing steers or pushes the car; its velocity is left alone so gravity
        // and momentum carry it, and any recovery ends.
        if (driveOnlyWhenGrounded && !IsGrounded)
        {
            CancelRecovery();
            return;
        }
        if (RecoveryActive)
        {
            // The last step is clipped to the remaining time: with 0.01 s left and a 0.02 s step,
            // delta covers only 0.01 s.
            float step = Mathf.Min(Time.fixedDeltaTime, recoveryRemaining);
            Vector3 delta = recoveryDirection * recoverySpeed * step;
            // A blocked step ends the recovery and stops horizontal motion while keeping vertical
            // speed.
            if (!RecoveryStepClear(delta))
            {
                CancelRecovery();
                body.linearVelocity = new Vector3(0f, body.linearVelocity.y, 0f);
                return;
            }
            recoveryRemaining = Mathf.Max(0f, recoveryRemaining - Time.fixedDeltaTime);
            // Dividing by the fixed step makes the body travel exactly delta in one physics step;
            // the vertical component is kept so gravity still acts.
            body.linearVelocity = delta / Time.fixedDeltaTime + Vector3.up * body.linearVelocity.y;
            body.angularVelocity = Vector3.zero;
            return;
        }

        // Yaw change per step: steering 1, turnSpeed 100 and a 0.02 s step give 2 degrees.
        Quaternion targetRotation = body.rotation * Quaternion.Euler(0f, steering * turnSpeed * Time.fixedDeltaTime, 0f);
        // Road limits apply only while grounded; a turn that would push the footprint off the road
        // is dropped.
        if (preventLeavingRoad && roadRoot && IsGrounded && !FitsOnRoad(body.position, targetRotation))
            targetRotation = body.rotation;
        body.MoveRotation(targetRotation);

        Vector3 movement = targetRotation * Vector3.forward;
        movement.y = 0f;
        // Zeroing y before normalizing keeps the full speed in the horizontal plane.
        Vector3 horizontal = movement.normalized * speed;
        // The position one step ahead is tested; if it leaves the road, forward motion stops but
        // the car can still turn.
        if (preventLeavingRoad && roadRoot && IsGrounded
            && !FitsOnRoad(body.position + horizontal * Time.fixedDeltaTime, targetRotation))
            horizontal = Vector3.zero;
        horizontal.y = body.linearVelocity.y;
        body.linearVelocity = horizontal;
        body.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Checks a 3×3 grid of points (four corners, four edge midpoints, centre) of the collider
    /// footprint, widened by edgeMargin, at the given pose.
    /// </summary>
    private bool FitsOnRoad(Vector3 position, Quaternion rotation)
    {
        // The whole footprint (corners, edges and centre) must stay on the road.
        Vector3 localScale = transform.lossyScale;
        // The collider's local centre is scaled here and rotated with the pose below, so the grid
        // follows the collider rather than the pivot.
        Vector3 centerOffset = Vector3.Scale(carCollider.center, localScale);
        float halfX = Mathf.Abs(carCollider.size.x * localScale.x) * 0.5f + edgeMargin;
        float halfZ = Mathf.Abs(carCollider.size.z * localScale.z) * 0.5f + edgeMargin;
        for (int x = -1; x <= 1; x++)
        for (int z = -1; z <= 1; z++)
        {
            Vector3 point = position + rotation * (centerOffset + new Vector3(x * halfX, 0f, z * halfZ));
            bool feltRoad = false;
            Ray ray = new Ray(point + Vector3.up, Vector3.down);
            if (driveSurface)
            {
                // A hit counts only if its normal has y above 0.5, meaning the surface is tilted
                // less than 60 degrees from horizontal.
                feltRoad = driveSurface.Raycast(ray, out RaycastHit surfaceHit, roadProbeDepth + 1f)
                           && surfaceHit.normal.y > 0.5f;
            }
            else
            foreach (RaycastHit hit in Physics.RaycastAll(ray, roadProbeDepth + 1f,
                groundLayers, QueryTriggerInteraction.Ignore))
            {
                // Only hits on objects under roadRoot count as road; other ground on the listed
                // layers does not.
                if (hit.collider.attachedRigidbody == body || !hit.collider.transform.IsChildOf(roadRoot) ||
                    hit.normal.y <= 0.5f) continue;
                feltRoad = true;
                break;
            }
            // A single unsupported point rejects the whole pose.
            if (!feltRoad) return false;
        }
        return true;
    }

    /// <summary>
    /// Continuous driving surface: the car and the surface get a material
    /// with no friction, and the car stops colliding with the road's other
    /// colliders, except triggers and marked walls.
    /// </summary>
    public void SetDriveSurface(Collider surface)
    {
        driveSurface = surface;
        // Outside play mode, or without a surface or road root, only the field is stored.
        if (!Application.isPlaying || !driveSurface || !roadRoot) return;
        // Created once and reused on later calls; OnDestroy destroys it.
        if (!smoothMaterial)
            smoothMaterial = new PhysicsMaterial("Car / continuous road - no friction")
                { dynamicFriction = 0f, staticFriction = 0f, bounciness = 0f };
        driveSurface.sharedMaterial = smoothMaterial;
        // Inactive colliders are included, and every car collider is paired with every road
        // collider.
        foreach (Collider car in GetComponentsInChildren<Collider>(true))
        {
            car.sharedMaterial = smoothMaterial;
            foreach (Collider mesh in roadRoot.GetComponentsInChildren<Collider>(true))
            {
                // Collisions stay on for the drive surface, triggers, explicitly marked walls and
                // anything under the car itself.
                if (!mesh || mesh.transform.IsChildOf(transform) || mesh == driveSurface
                         || mesh.isTrigger || IsExplicitWall(mesh)) continue;
                Physics.IgnoreCollision(car, mesh, true);
            }
        }
    }

    private void OnDestroy()
    {
        // The material was created at runtime, so it is destroyed together with the car.
        if (smoothMaterial) Destroy(smoothMaterial);
    }

    /// <summary>Puts the car back at its initial position and rotation.</summary>
    [ContextMenu("Restart car at initial position")]
    public void RestartCar()
    {
        if (!Application.isPlaying || !body) return;
        body.linearVelocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        body.position = startPosition;
        body.rotation = startRotation;
        // Both the body and the transform are set, and SyncTransforms makes physics queries see
        // the new pose at once.
        transform.SetPositionAndRotation(startPosition, startRotation);
        steering = 0f;
        input = 0f;
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Moves the car backwards, against its forward direction, by at most
    /// 2 m over at most 2 s; returns false if the car is not grounded or
    /// the first step is blocked.
    /// </summary>
    public bool BeginRecovery(float distance, float seconds)
    {
        // Refused while driving is off, while airborne, or while a recovery is already running.
        if (!canDrive || !body || !IsGrounded || RecoveryActive) return false;
        // The backward direction is flattened, so recovery never moves the car up or down.
        recoveryDirection = -Vector3.ProjectOnPlane(body.rotation * Vector3.forward, Vector3.up).normalized;
        // Distance and time are each clamped: 1 m over 0.5 s gives 2 m/s, while 5 m over 3 s
        // becomes 2 m over 2 s, or 1 m/s.
        recoverySpeed = Mathf.Clamp(distance, 0.05f, 2f) / Mathf.Clamp(seconds, 0.1f, 2f);
        // The first step is tested before any state changes, so a refused call leaves the car
        // untouched.
        if (!RecoveryStepClear(recoveryDirection * recoverySpeed * Time.fixedDeltaTime)) return false;
        recoveryRemaining = Mathf.Clamp(seconds, 0.1f, 2f);
        // The grace window lasts for the whole recovery plus the landing protection, so bumps
        // while backing up do not count as wall hits.
        landingGraceUntil = Time.time + recoveryRemaining + landingProtectionSeconds;
        return true;
    }

    /// <summary>
    /// A step is clear only if the footprint stays on the road and a box cast along delta meets no
    /// blocking collider.
    /// </summary>
    private bool RecoveryStepClear(Vector3 delta)
    {
        if (!body || !carCollider) return false;
        if (preventLeavingRoad && roadRoot && !FitsOnRoad(body.position + delta, body.rotation)) return false;
        Vector3 center = transform.TransformPoint(carCollider.center);
        Vector3 scale = transform.lossyScale;
        // The cast box is 2% smaller than the collider on each axis, matched to the world scale.
        Vector3 half = Vector3.Scale(carCollider.size * 0.49f,
            new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        // Casts against all layers, ignores triggers, and adds 0.01 to the move distance.
        foreach (RaycastHit hit in Physics.BoxCastAll(
            center, half, delta.normalized, body.rotation, delta.magnitude + 0.01f,
            ~0, QueryTriggerInteraction.Ignore))
        {
            Collider other = hit.collider;
            if (!other || other.transform.IsChildOf(transform) || other == driveSurface) continue;
            // Road pieces block only when they are explicitly marked walls.
            if (roadRoot && other.transform.IsChildOf(roadRoot) && !IsExplicitWall(other)) continue;
            // ground below the car does not block the move
            if (hit.normal.y > 0.65f) continue;
            return false;
        }
        return true;
    }

    public void CancelRecovery() { recoveryRemaining = 0f; }

    /// <summary>Clears all steering input and any recovery.</summary>
    public void ClearSteering()
    {
        CancelRecovery();
        input = 0f;
        steering = 0f;
        externalSteering = 0f;
        // Opens a fresh grace window so contacts right after clearing do not raise WallHit.
        landingGraceUntil = Time.time + landingProtectionSeconds;
    }

    /// <summary>
    /// Walks from the collider up through its parents, looking for a RaceBarrier component or the
    /// "Barrier" tag.
    /// </summary>
    private bool IsExplicitWall(Collider other)
    {
        for (Transform t = other.transform; t; t = t.parent)
        {
            // roadRoot.IsChildOf(t) is true when t is the road root or one of its ancestors, so
            // the walk stops there.
            if (roadRoot && (t == roadRoot || roadRoot.IsChildOf(t)))
                break;   // reached the road: its parents are not walls
            if (t.GetComponent<RaceBarrier>() || t.tag == "Barrier")
                return true;
        }
        return false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Hits are ignored while driving is off, while airborne, during landing grace, or within
        // 1.5 s of the last reported hit.
        if (!canDrive || !IsGrounded || Time.time < landingGraceUntil ||
            Time.time - lastWallEvent < 1.5f) return;
        Collider other = collision.collider;
        if (!other || other.transform.IsChildOf(transform)) return;
        bool explicitWall = IsExplicitWall(other);
        // Unmarked road geometry never counts; other unmarked objects count only when
        // penalizeUnmarkedObstacles is set.
        if (roadRoot && other.transform.IsChildOf(roadRoot) && !explicitWall) return;
        if (!explicitWall && !penalizeUnmarkedObstacles) return;
        Vector3 relative = collision.relativeVelocity;
        float horizontalSpeed = Vector3.ProjectOnPlane(relative, Vector3.up).magnitude;
        // Mostly vertical impacts are ignored: a relative velocity of (0.5, -2, 0) has |y| = 2,
        // above both 0.5 and 0.5 × 0.75.
        if (Mathf.Abs(relative.y) > 0.5f && Mathf.Abs(relative.y) > horizontalSpeed * 0.75f) return;
        Bounds carBounds = carCollider.bounds;
        // For a 1.5 m tall collider and a ratio of 0.15, contacts must be at least 0.225 m above
        // its bottom.
        float minContactY = carBounds.min.y + carBounds.size.y * minWallContactHeightRatio;
        foreach (ContactPoint contact in collision.contacts)
        {
            // Floor- or ceiling-like normals are skipped; only near-horizontal contact normals
            // count.
            if (Mathf.Abs(contact.normal.y) >= 0.45f) continue;
            if (contact.point.y < minContactY) continue;
            // Only the part of the impact speed along the contact normal is compared with the
            // threshold.
            if (Mathf.Abs(Vector3.Dot(relative, contact.normal)) < minWallImpactSpeed) continue;
            lastWallEvent = Time.time;
            LastHitName = other.name;
            // At most one event fires per collision, and the timestamp starts the 1.5 s cooldown.
            WallHit?.Invoke();
            return;
        }
    }

    /// <summary>
    /// Raised by OnCollisionEnter once a contact passes all of its filters.
    /// </summary>
    public System.Action WallHit;
}
