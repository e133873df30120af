/*
 * Spins a car mesh about its local up axis for a menu preview. The spin comes from an idle
 * auto-spin, from pointer drags between ClickDown and ClickUp, and from focus or sequencing modes
 * that steer the mesh to a set angle. Update takes one mode per frame in priority order
 * (sequencing, focus, drag, then coasting), and only the last two write rotationAngle to the mesh.
 * Drags also tilt the local player car through UIRoll and UIPitch, and a press pushes it with a
 * force effect. A delayed RestartIdle, started through Invoke, brings back the idle spin.
 */
using UnityEngine;

/// <summary>
/// Behaviour for the bit in the paused menu where you spin the car
/// </summary>
public class CarRotationUI : MonoBehaviour
{
    [SerializeField]
    private Transform       m_carMesh;
                            
    [SerializeField]
    private float           m_defaultSpeed;

    [SerializeField]
    private float           m_smoothing;

    /// <summary>
    /// Accumulated yaw in degrees. It is never wrapped, so it can grow past 360.
    /// </summary>
    public float            rotationAngle;

    private float           desiredSpeed    = 0.0f;
    private float           rotationSpeed   = 0.0f;

    /// <summary>
    /// When true, the coasting speed eases towards m_defaultSpeed. When false, it decays through
    /// m_slowDownFriction.
    /// </summary>
    private bool            idling          = true;
    [SerializeField]
    private float           m_dragSensitivity;
    [SerializeField]
    private float           m_maxSpeed;
    [SerializeField]
    private float           m_returnToIdleTime;
    [SerializeField]
    private float           m_slowDownFriction;
    [SerializeField]
    private ForceEffect     m_tapEffect;
    [SerializeField]
    private AnimationCurve  m_suspensionCurve;
    [SerializeField]
    private float           m_dragSuspensionSensitivity;
    [SerializeField]
    private float           m_focusSpeed;
    [SerializeField]
    private bool            m_isForShare;

    private bool            focus           = false;
    private float           m_desiredFocusAngle;

    private bool            clicked;

    private float           originalInputPos;
    private float           originalInputYPos;

    private float           m_lastMousePos;

    /// <summary>
    /// While set, Update turns the mesh towards m_desiredFocusAngle at up to 220 degrees per second
    /// and ignores all input.
    /// </summary>
    public bool sequencing = false;

    void OnEnable()
    {
        if (m_isForShare)
        {
            return;
        }

        // Non-share instances restart at -140 degrees on every enable. Share instances keep their
        // last pose.
        SnapToRotation(-140f);
    }

    void Update()
    {
        if (sequencing)
        {
            m_carMesh.localRotation = Quaternion.RotateTowards(m_carMesh.localRotation, Quaternion.AngleAxis(m_desiredFocusAngle, Vector3.up), 220f * Time.deltaTime);
            rotationSpeed = 0.0f;
            // rotationAngle is pinned to the target, so the normal spin resumes from there once
            // sequencing ends.
            rotationAngle = m_desiredFocusAngle;
            return;
        }

        if (focus)
        {
            // Focus copies the mesh's real yaw back into rotationAngle, so leaving focus continues
            // from where the mesh is. m_focusSpeed is a per-frame Slerp fraction, so how fast it
            // eases depends on frame rate.
            rotationAngle = m_carMesh.localRotation.eulerAngles.y;
            m_carMesh.localRotation = Quaternion.Slerp(m_carMesh.localRotation, Quaternion.AngleAxis(m_desiredFocusAngle, Vector3.up), m_focusSpeed);
            return;
        }

        if (clicked)
        {
            // Drag speed is the horizontal gap from an anchor to the pointer, so dragging right
            // gives a negative speed. The factor of 60 makes m_smoothing a per-frame rate at 60
            // fps.
            desiredSpeed = (originalInputPos - Input.mousePosition.x);
            rotationSpeed = Mathf.Lerp(rotationSpeed, desiredSpeed, m_smoothing * Time.deltaTime * 60);
            rotationSpeed = Mathf.Clamp(rotationSpeed, -m_maxSpeed, m_maxSpeed);

            // The anchor chases the pointer by the current speed, so holding the pointer still
            // lets the speed drain to zero. For example, with the anchor at 100, the pointer at
            // 160 and a speed of -20, the anchor moves to 120.
            originalInputPos = Mathf.MoveTowards(originalInputPos, Input.mousePosition.x, Mathf.Abs(rotationSpeed));
            
            // The vertical distance from the press point goes through the suspension curve with
            // its sign kept. It is then split into roll and pitch by the car's forward X and Z, so
            // the tilt follows the car's heading.
            var diff = originalInputYPos - Input.mousePosition.y;
            Car.LocalPlayerCar.UIRoll = (Mathf.Sign(diff) * m_suspensionCurve.Evaluate(Mathf.Abs(diff) * m_dragSuspensionSensitivity)) * Car.LocalPlayerCar.transform.forward.x;
            Car.LocalPlayerCar.UIPitch = (Mathf.Sign(diff) * m_suspensionCurve.Evaluate(Mathf.Abs(diff) * m_dragSuspensionSensitivity)) * Car.LocalPlayerCar.transform.forward.z;
        }
        else
        {
            // When the pointer is released, the tilt is reset every frame.
            if (Car.LocalPlayerCar != null)
            {
                Car.LocalPlayerCar.UIRoll = 0;
                Car.LocalPlayerCar.UIPitch = 0;
            }
            
            if (idling)
            {
                desiredSpeed = Mathf.Lerp(desiredSpeed, m_defaultSpeed, m_smoothing * Time.deltaTime * 60);
            }
            else
            {
                // After a release and before RestartIdle fires, the target speed is a fraction of
                // the current speed. With friction below 1, the spin therefore dies away each
                // frame.
                desiredSpeed = rotationSpeed * m_slowDownFriction;
            }

            rotationSpeed = Mathf.Lerp(rotationSpeed, desiredSpeed, m_smoothing * Time.deltaTime * 60f);
            rotationSpeed = Mathf.Clamp(rotationSpeed, -m_maxSpeed, m_maxSpeed);

            // Share instances keep the tilt from the last drag, using the Y position saved in
            // ClickUp instead of the live pointer.
            if (m_isForShare && Car.LocalPlayerCar != null)
            {
                var diff = originalInputYPos - m_lastMousePos;
                Car.LocalPlayerCar.UIRoll = (Mathf.Sign(diff) * m_suspensionCurve.Evaluate(Mathf.Abs(diff) * m_dragSuspensionSensitivity)) * Car.LocalPlayerCar.transform.forward.x;
                Car.LocalPlayerCar.UIPitch = (Mathf.Sign(diff) * m_suspensionCurve.Evaluate(Mathf.Abs(diff) * m_dragSuspensionSensitivity)) * Car.LocalPlayerCar.transform.forward.z;
                
            }
        }

        // Speed is turned into degrees through frame time and m_dragSensitivity. For example,
        // speed 10 with sensitivity 2 at 60 fps adds about 0.33 degrees per frame.
        rotationAngle += rotationSpeed * Time.deltaTime * m_dragSensitivity;
        
        Quaternion rot = Quaternion.AngleAxis(rotationAngle, new Vector3(0f, 1f, 0f));
        m_carMesh.localRotation = rot;
    }

    /// <summary>
    /// Starts a drag: it clears focus, cancels any pending RestartIdle, records the press point as
    /// the anchor and pushes the car with m_tapEffect.
    /// </summary>
    public void ClickDown()
    {
        focus = false;
        CancelInvoke("RestartIdle");
        clicked = true;
        originalInputPos = Input.mousePosition.x;
        originalInputYPos = Input.mousePosition.y;
        idling = false;

        //apply directional force to car
        var dir = -Car.LocalPlayerCar.transform.forward;
        var pos = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        // The push starts along the car's backward direction. It then swings 45 degrees per third
        // of the shorter screen side that the press lies from this object's screen position,
        // turning away from the car's right for presses to the right. On a 1920x1080 screen, a
        // press 360 px to the right turns it a full 45 degrees.
        var scale = Mathf.Min(Screen.width, Screen.height) / 3.0f;
        var diff = Input.mousePosition.x - pos.x;
        dir = Vector3.RotateTowards(dir, Car.LocalPlayerCar.transform.right, ((diff / scale) * Mathf.Deg2Rad * -45f), 100.0f);
        
        Car.LocalPlayerCar.ApplyForceEffect(m_tapEffect, dir, 0.1f);
    }

    /// <summary>
    /// Ends a drag and schedules the idle spin after m_returnToIdleTime seconds. Until then, the
    /// speed coasts down.
    /// </summary>
    public void ClickUp()
    {
        m_lastMousePos = Input.mousePosition.y;
        clicked = false;
        Invoke("RestartIdle", m_returnToIdleTime);
    }

    private void RestartIdle()
    {
        idling = true;
    }

    /// <summary>
    /// Focus holds until CancelFocus, ClickDown or AddRotationSpeed clears it.
    /// </summary>
    public void GoToRotation(float angle)
    {
        focus = true;
        idling = false;
        m_desiredFocusAngle = angle;
    }

    public void CancelFocus()
    {
        focus = false;
        idling = true;
    }

    /// <summary>
    /// Leaves every steering mode, jumps rotationAngle to the focus angle and sets the speed to
    /// 100. From there the normal coasting rules take over, and a RestartIdle is scheduled.
    /// </summary>
    public void AddRotationSpeed()
    {
        focus = false;
        clicked = false;
        sequencing = false;
        Invoke("RestartIdle", m_returnToIdleTime);
        rotationAngle = m_desiredFocusAngle;
        rotationSpeed = 100f;
    }

    /// <summary>
    /// Sets the mesh, the focus target and rotationAngle together, so no mode pulls the car back
    /// towards an older angle.
    /// </summary>
    public void SnapToRotation(float angle)
    {
        m_carMesh.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
        m_desiredFocusAngle = angle;
        rotationAngle = angle;
    }
}
