/*
 * Moves one pooled projectile from launch to impact for a Projectile-type WeaponProperties asset.
 * A spawner calls Setup and optionally SetDelay; the rocket resets itself whenever the pool
 * enables or fast-instantiates it. Update waits out the delay, fires the launch effects and wall
 * check through DoFireVisual, then steers toward a destination taken from the target, a remembered
 * hit location or a detour waypoint. Both arrival in Update and contact in OnTriggerEnter end the
 * flight through VisualDestroy, whose one-time guard lets the hit reach the target only once. The
 * hidden rocket returns to the pool two seconds after that.
 */
using UnityEngine;

public class WeaponRocket : MonoBehaviour
{
    /// <summary>
    /// May be null for shots fired at no car; Unity's null check also catches a target that is
    /// destroyed mid-flight.
    /// </summary>
    private Car m_target;
    private Car m_source;

    [SerializeField]
    private MeshRenderer m_rocketMesh;
    [SerializeField]
    private ParticleSystem m_rocketParticles;

    [SerializeField]
    private float m_wobbleAmplitude;
    [SerializeField]
    private float m_wobbleFrequency;

    private WeaponProperties m_definition;
    /// <summary>
    /// Miss rockets explode on walls and ground; any other hit type ignores those and ends only on
    /// the target or on arrival.
    /// </summary>
    private WeaponInstance.HitType m_hitType;
    private int m_points;
    private bool m_locked;
    /// <summary>
    /// Random phase added inside the sine, so rockets fired together do not wobble in step.
    /// </summary>
    private float m_wobbleOffset;

    /// <summary>
    /// Set by VisualDestroy; it stops Update and makes later VisualDestroy calls return false.
    /// </summary>
    private bool m_reachedDestination;
    private float m_timeLive;
    private float m_delay;

    /// <summary>
    /// While this is true, m_offset holds a world-space waypoint and the real offset waits in
    /// m_finalDestination.
    /// </summary>
    private bool m_intermediatePosition;
    private Vector3 m_finalDestination;

    /// <summary>
    /// Target position captured at Setup. Update uses it as the destination base when m_target is
    /// null, so with no target at Setup, m_offset acts as a world position.
    /// </summary>
    private Vector3 m_hitLocation = Vector3.zero;
    private Vector3 m_offset = Vector3.zero;
    private Transform m_fireParent;


    /// <summary>
    /// Swaps the stored offset out for a world waypoint, and Update swaps it back when the rocket
    /// reaches the waypoint. It has to follow Setup, which sets m_offset, and DoFireVisual calls it
    /// once the delay ends.
    /// </summary>
    public void SetIntermediatePosition(Vector3 position)
    {
        m_intermediatePosition = true;
        m_finalDestination = m_offset;
        m_offset =  position;
    }

    /// <summary>
    /// Freezes the rocket: Update returns early and child particles pause. Nothing in this class
    /// clears m_locked, including Reset.
    /// </summary>
    public void Lock()
    {
        m_locked = true;
        foreach (var particleSystem in gameObject.transform.GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Pause();
        }
    }

    public void Setup(WeaponProperties definition, Car target, Car source, Vector3 offset, 
        WeaponInstance.HitType hitType, int points, Transform fireParent)
    {
        m_definition = definition;
        m_target = target;
        m_timeLive = 0;
        m_fireParent = fireParent;

        if (target != null)
        {
            m_hitLocation = target.transform.position;
        }
        else
        {
            m_hitLocation = Vector3.zero;
        }

        m_source = source;
        m_offset = offset;
        m_hitType = hitType;
        m_points = points;
        m_wobbleOffset = UnityEngine.Random.Range(0f, 360f);
    }

    void OnFastInstantiate()
    {
        Reset();
    }

    void OnEnable()
    {
        Reset();
    }

    /// <summary>
    /// Clears per-flight state and shows the mesh and trail again. The Setup data, m_offset and
    /// m_locked are left as they are, so each launch needs its own Setup call.
    /// </summary>
    public void Reset()
    {
        m_reachedDestination = false;
        m_intermediatePosition = false;
        m_timeLive = 0;
        m_delay = 0;

        if (m_rocketMesh != null)
        {
            m_rocketMesh.enabled = true;
        }

        if (m_rocketParticles != null)
        {
            m_rocketParticles.Play();
        }
    }

    public void SetDelay(float time)
    {
        m_delay = time;
    }

    /// <summary>
    /// For non-miss shots, casts a ray from the source car toward the target against the walls
    /// layer. If a wall lies in the way within the target distance, it fans out around the up axis
    /// looking for a clear line and sets a waypoint along it. It then spawns the muzzle effect and
    /// plays the fire sound.
    /// </summary>
    public void DoFireVisual()
    {
        if (m_hitType != WeaponInstance.HitType.Miss && m_target != null)
        {
            RaycastHit hit;
            Ray ray = new Ray(m_source.BodyMeshColliderHome.transform.position, (m_target.transform.position - transform.position).normalized);
            if (Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls))
            {
                // The angles are tried in this order: 0 and -10, then 10 and -20, 20 and -30, 30
                // and -40, and 40 and -50 degrees. If all ten are blocked, no waypoint is set and
                // the rocket flies straight.
                for (int j = 0; j < 5; j++)
                {
                    ray.direction = Quaternion.AngleAxis(j * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                    if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls))
                    {
                        // A clear line at j*10 degrees places the waypoint one step further out,
                        // at (j+1)*10 degrees.
                        ray.direction = Quaternion.AngleAxis((j + 1) * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;

                        // The waypoint sits half the rocket-to-target distance out from the ray
                        // origin, for example 8 units for a target 16 units away, with y flattened
                        // to the origin's height.
                        Vector3 point = ray.origin + (Vector3.Distance(m_target.transform.position, transform.position) * 0.5f) * ray.direction;
                        SetIntermediatePosition(new Vector3(point.x, ray.origin.y, point.z));
                        break;
                    }
                    ray.direction = Quaternion.AngleAxis((j + 1) * -10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                    if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls))
                    {
                        Vector3 point = ray.origin + (Vector3.Distance(m_target.transform.position, transform.position) * 0.5f) * ray.direction;
                        SetIntermediatePosition(new Vector3(point.x, ray.origin.y, point.z));
                        break;
                    }

                }
            }

        }

        if (m_definition.m_fireVisual != null)
        {
            Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_fireVisual, m_fireParent, transform.position, m_definition.m_fireVisual.rotation * transform.rotation);
        }

        m_definition.m_fireAudioLink.Play(transform, false);
    }

    void OnTriggerEnter(Collider other)
    {
        // Wall and ground contacts end only Miss rockets; for hit rockets the code falls through
        // to the target check below.
        if (other.tag == Tags.Walls || other.tag == Tags.AIWalls || other.gameObject.layer == Layers.Ground || other.gameObject.layer == Layers.HigherGround)
        {
            if (m_hitType == WeaponInstance.HitType.Miss)
            {
                VisualDestroy();
                Transform explosion = m_definition.m_missExplosion;
                if (other.tag == Tags.Walls || other.tag == Tags.AIWalls)
                {
                    explosion = m_definition.m_missExplosionWall;
                }
                if (explosion != null)
                {
                    RaycastHit hitInfo;
                    // Casts from one unit behind the rocket along its heading, up to 10 units, to
                    // find the surface point and normal. Without a hit, the rocket position and a
                    // forward normal are used.
                    Vector3 normal = Vector3.forward;
                    Vector3 position = transform.position;
                    int layerMask = (1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls);
                    Ray ray = new Ray(transform.position - transform.forward, transform.forward);
                    if (Physics.Raycast(ray, out hitInfo, 10f, layerMask))
                    {
                        normal = hitInfo.normal;
                        position = hitInfo.point;
                    }
                    // Placed 0.1 units back along the heading and rotated so the prefab's up
                    // follows the surface normal, with a fixed 270 degree X turn applied in local
                    // space first.
                    Game.Instance.TryPooledInstantiateSelfReturn(explosion, null, position - transform.forward * 0.1f, Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(270f, 0f, 0f));
                }
                PlayGlobalMissEffect();
                m_definition.m_hitTargetAudioLink.Play(transform, false);
                return;
            }
        }

        // Requires a collider tagged Player under the same root as the target. VisualDestroy comes
        // last in the condition, so it only runs for a matching non-miss contact, and its false
        // result after an earlier end stops a second hit report.
        if (m_target != null
            && other.tag == Tags.Player
            && other.transform.root == m_target.transform.root
            && m_hitType != WeaponInstance.HitType.Miss
            && VisualDestroy())
        {
            m_target.DoWeaponVisualHit(m_definition, m_hitType, m_points, m_source, transform.position, 0);
        }
    }

    /// <summary>
    /// Ends the flight once and returns true only the first time; callers rely on that result to
    /// report a hit exactly once. The hidden object stays alive for 2 seconds before ReturnToPool
    /// runs.
    /// </summary>
    public bool VisualDestroy()
    {
        if (m_reachedDestination)
            return false;

        if (m_source == Car.LocalPlayerCar && m_target != null)
        {
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();
        }

        if (m_target != null)
        {
            m_target.RemoveRocket(this);
        }

        m_reachedDestination = true;
        if (m_rocketMesh != null)
        {
            m_rocketMesh.enabled = false;
        }

        if (m_rocketParticles != null)
        {
            m_rocketParticles.Stop();
        }

        StopAllCoroutines();

        Invoke("ReturnToPool", 2f);
        return true;

    }


    private void Update()
    {
        //if delta time is zero the  game is paused
        if (m_reachedDestination || Time.deltaTime == 0 || m_locked)
        {
            return;
        }

        // Delay phase: the timer counts down, and on the frame it crosses zero the per-shot force
        // effect and DoFireVisual fire, then the method returns, so movement starts the next
        // frame. A rocket whose delay is already zero skips this branch and its launch effects.
        if (m_delay > 0)
        {
            m_delay -= Time.deltaTime;
            if (m_delay <= 0)
            {
                if (m_definition.m_fireForceEffectIndividual != null && m_target != null)
                {
                    m_source.ApplyForceEffect(m_definition.m_fireForceEffectIndividual, m_source.HitDirectionVectorFrom(m_target), 1f);
                }

                if (m_source == Car.LocalPlayerCar)
                {
                    Game.Instance.Camera.ApplyForceEffect(m_definition.m_fireForceEffectIndividual, 1f);
                }

                DoFireVisual();
            }
            return;
        }

        //make sure the pooled objects are children of nothing
        if (transform.parent != null)
        {
            transform.SetParent(null, true);
        }

        Vector3 destination = Vector3.zero;

        // A waypoint takes priority. With no target, the captured location plus the offset is
        // used. Otherwise the offset is turned into world space through the target's transform, so
        // it follows the target's rotation and scale.
        if(m_intermediatePosition)
        {
            destination = m_offset;
        }
        else if(m_target == null)
        {
            destination = m_hitLocation + m_offset;
        }
        else
        {
            destination = m_target.transform.position + m_target.transform.TransformVector(m_offset);
        }



        float speed = 0;

        // Example: with a max speed of 20, a speed-up time of 0.5 s and a curve value of 0.5 at
        // 0.25 s, the speed is 10 units per second. The sample uses the age before this frame's
        // deltaTime is added.
        if (m_timeLive < m_definition.m_projectileSpeedUpTime)
        {
            speed = m_definition.m_projectileMaxSpeed * m_definition.m_projectileSpeedCurve.Evaluate(m_timeLive / m_definition.m_projectileSpeedUpTime);
        }
        else
        {
            speed = m_definition.m_projectileMaxSpeed;
        }

        m_timeLive += Time.deltaTime;

        Vector3 newPos = transform.right;

        // Sideways push along the rocket's right axis, proportional to speed, so a stopped rocket
        // does not wobble. MoveTowards then steps toward the destination from the wobbled
        // position.
        newPos *= (Mathf.Sin(m_timeLive * m_wobbleFrequency + m_wobbleOffset) * m_wobbleAmplitude * speed);

        transform.localPosition += newPos;

        transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);

        // Arrival means being within 0.01 units. At a waypoint, the saved offset is handed back
        // and the flight continues; at the final stop, the rocket ends.
        if (Vector3.Distance(transform.position, destination) < 0.01f)
        {
            if(m_intermediatePosition)
            {
                m_intermediatePosition = false;
                m_offset = m_finalDestination;
            }
            else
            {
                bool destroyed = VisualDestroy();
                if (m_target != null)
                {
                    if (destroyed)
                    {
                        m_target.DoWeaponVisualHit(m_definition, m_hitType, m_points, m_source, destination, 0);
                    }
                }
                else
                {
                    // With no target, the miss explosion is placed at m_offset as a world
                    // position, and the hit sound plays for hits and misses alike.
                    if (m_hitType == WeaponInstance.HitType.Miss)
                    {
                        if (m_definition.m_missExplosion != null)
                        {
                            Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_missExplosion, null, m_offset, m_definition.m_missExplosion.rotation);
                        }
                        PlayGlobalMissEffect();
                    }
                    m_definition.m_hitTargetAudioLink.Play(transform, false);
                }
            }
            
        }
        else
        {
            // Turns to face the remaining path; this is skipped on arrival, where the direction
            // would be zero.
            transform.rotation = Quaternion.LookRotation((destination - transform.position).normalized);
        }
    }

    /// <summary>
    /// Camera shake for misses, scaled by the local player's GetGlobalEffectIntensity for m_offset;
    /// an intensity of zero skips it.
    /// </summary>
    private void PlayGlobalMissEffect()
    {
        if (m_definition.m_cameraMissGlobalEffect != null)
        {
            float intensity = Car.LocalPlayerCar.GetGlobalEffectIntensity(m_offset, m_definition);
            if (intensity != 0)
            {
                Game.Instance.Camera.ApplyForceEffect(m_definition.m_cameraMissGlobalEffect, intensity);
            }
        }
    }

    /// <summary>
    /// Uses the definition's projectile prefab as the pool key, so m_definition must still be set
    /// when the 2 second Invoke fires.
    /// </summary>
    private void ReturnToPool()
    {
        Game.Instance.PooledDestroy(m_definition.m_projectilePrefab.gameObject, gameObject);
    }
}
