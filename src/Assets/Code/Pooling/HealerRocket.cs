using UnityEngine;

/// <summary>
/// A behaviour instantiated (using Game.PooledInstantiate) when someone fires the Healer on a target
///
/// There's a few extra features in here not used by the Healer, and it's also some legacy code thta isn't removed for safety reasons
/// </summary>
public class HealerRocket : MonoBehaviour
{
    /// <summary>
    /// The target it's aiming towards
    /// </summary>
    private Car m_target;
    private Car m_source;

    /// <summary>
    /// Most of the information for this behaviour is stored in this object
    /// </summary>
    private HealerProperties m_definition;

    /// <summary>
    /// The mesh of the rocket, will be turned off once it collides (is destroying)
    /// </summary>
    [SerializeField]
    private MeshRenderer m_rocketMesh;
    /// <summary>
    /// Rocket trail particles are stored here, can contain any amount of particles
    /// </summary>
    [SerializeField]
    private ParticleSystem[] m_rocketParticles;
    /// <summary>
    /// A wobble of the rocket
    /// </summary>
    [SerializeField]
    private float m_wobbleAmplitude;
    [SerializeField]
    private float m_wobbleFrequency;
    private float m_wobbleOffset;

    /// <summary>
    /// Movement variables
    /// </summary>
    private bool m_reachedDestination;
    private float m_timeLive;
    private Vector3 m_hitLocation = Vector3.zero;
    /// <summary>
    /// The rocket gets spawned slightly offset and quickly moves towards this offset
    /// </summary>
    private bool m_isHealer = true;
    private Vector3 m_offset = Vector3.zero;

    private int m_unitsPerHeal = 1;

    private float m_delay;

    /// <summary>
    /// Used in the visual/non-authorative healer 
    /// </summary>
    private bool m_intermediatePosition;
    private Vector3 m_finalDestination;

    private Transform m_launchParent;

    // Legacy from an early design, was used for first-person offset
    public void SetIntermediatePosition(Vector3 position)
    {
        m_intermediatePosition = true;
        // Keeps the current offset so Update can restore it on arrival. A second call before
        // arrival would store the first intermediate point as the final offset.
        m_finalDestination = m_offset;
        // From here on, m_offset is an absolute world position, not an offset from the target.
        m_offset = position;
    }

    /// <summary>
    /// Sets up the behaviour before it moves towards the target, called from HealButton RPC & RPCPreExposed
    /// </summary>
    /// <param name="definition">Most of the information about the healer </param>
    /// <param name="target">The car that it should move towards, can be null</param>
    /// <param name="source">The source</param>
    /// <param name="offset">The offset between the car & the healer</param>
    /// <param name="isHealer">If it should be a healer or not</param>
    /// <param name="launchParent">The transform to set the visual healer as a child of (might not be in use)</param>
    public void Setup(HealerProperties definition, Car target, Car source, Vector3 offset, bool isHealer, Transform launchParent)
    {
        m_definition = definition;
        m_target = target;
        m_timeLive = 0f;
        m_launchParent = launchParent;

        // With no target, the flight ends at world zero plus the offset.
        m_hitLocation = target != null ? target.transform.position : Vector3.zero;
        m_source = source;
        m_offset = offset;
        m_isHealer = isHealer;
        // A random phase keeps rockets fired together from wobbling in step.
        m_wobbleOffset = Random.Range(0f, 360f);
    }

    public int Units
    {
        get { return m_unitsPerHeal; }
        set { m_unitsPerHeal = value; }
    }

    /// <summary>
    /// Mostly legacy, now its just a wrapper around Reset
    /// </summary>
    private void OnFastInstantiate()
    {
        // Net Launch uses this instead of EnSetup
        Reset();
    }
    private void OnEnable()
    {
        // Local Launch
        Reset();
    }

    /// <summary>
    /// Resets most variables so that it can be used from a pool
    /// </summary>
    public void Reset()
    {
        // Reset runs on enable and does not clear the target, source or definition. Setup has to
        // be called for every new flight.
        m_reachedDestination = false;
        m_intermediatePosition = false;
        m_timeLive = 0f;
        m_delay = 0f;
        if (m_rocketMesh != null)
        {
            m_rocketMesh.enabled = true;
        }
        if (m_rocketParticles != null)
        {
            for (int i = 0; i < m_rocketParticles.Length; i++)
            {
                m_rocketParticles[i].Play();
            }
        }
    }

    public void SetDelay(float time)
    {
        m_delay = time;
    }

    /// <summary>
    /// Aims a bit of the healer if it's about to hit something
    /// </summary>
    public void DoHealVisual()
    {
        // Update the ray cast, to avoid it appearing to suddenly choose a new path
        if (m_target != null)
        {
            RaycastHit hit;
            // This needs m_source whenever a target is set.
            Ray ray = new Ray(m_source.BodyMeshColliderHome.transform.position, (m_target.transform.position - transform.position).normalized);
            if (Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), (1 << Layers.Walls)))
            {
                for (int i = 0; i < 5; i++)
                {
                    // Sweeps 0, 10, 20, 30 and 40 degrees around the vertical axis. If every ray
                    // hits a wall, no intermediate point is set and the rocket flies straight.
                    ray.direction = Quaternion.AngleAxis((i) * 10f, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                    if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), (1 << Layers.Walls)))
                    {
                        ray.direction = Quaternion.AngleAxis((i + 1) * 10f, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                        // The point is placed half the distance to the target along the chosen
                        // ray. For a distance of 8, it lands 4 units from the source, kept at the
                        // ray origin's height.
                        Vector3 result = ray.origin + Vector3.Distance(m_target.transform.position, transform.position) * 0.5f * ray.direction;
                        SetIntermediatePosition(new Vector3(result.x, ray.origin.y, result.z));
                        break;
                    }
                    else
                    {
                        // Tries the mirrored side, -10 to -50 degrees.
                        ray.direction = Quaternion.AngleAxis((i + 1) * -10f, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                        if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), (1 << Layers.Walls)))
                        {
                            Vector3 result = ray.origin + Vector3.Distance(m_target.transform.position, transform.position) * 0.5f * ray.direction;
                            SetIntermediatePosition(new Vector3(result.x, ray.origin.y, result.z));
                            break;
                        }
                    }
                }
            }
        }

        if (m_definition.m_healerVisual != null)
        {
            //Instantiate the second healer only here
            Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_healerVisual, m_launchParent, transform.position, m_definition.m_healerVisual.rotation * transform.rotation);
        }
        m_definition.m_launchAudioLink.Play(transform);
    }

    private void OnTriggerEnter(Collider other)
    {
        // VisualDestroy returns false once the rocket has already arrived, so the hit is applied
        // only once, whether it comes from the trigger or from Update.
        if (m_target != null && other.tag == Tags.Player && other.transform.root == m_target.transform.root && VisualDestroy())
        {
            m_target.DoHealerVisualHit(m_definition, m_isHealer, m_unitsPerHeal, m_source, this.transform.position, 0);
        }
    }

    /// <summary>
    /// Stops it from moving and turns it off visually, but it needs to wait for a while before it's fully destroys to not "steal" the particle effect aways
    /// </summary>
    /// <returns></returns>
    public bool VisualDestroy()
    {
        // This guard makes repeated calls harmless. The return value tells the caller whether this
        // call was the one that ended the flight.
        if (m_reachedDestination)
        {
            return false;
        }
        if (m_source == Car.LocalPlayerCar && m_target != null)
        {
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();
        }
        if (m_target != null)
        {
            m_target.RemoveHealerRocket(this);
        }
        m_reachedDestination = true;
        if (m_rocketMesh != null)
        {
            //Disable the rendering for the mesh & particles...
            m_rocketMesh.enabled = false;
        }
        if (m_rocketParticles != null)
        {
            for (int i = 0; i < m_rocketParticles.Length; i++)
            {
                m_rocketParticles[i].Stop();
            }
        }
        // ReturnToPool is invoked by name, so renaming that method would break the return to the
        // pool without an error. The 2 second wait lets the stopped particle trails fade out.
        StopAllCoroutines(); //This needs to be called before we invoke ReturnToPool it seems.
        Invoke("ReturnToPool", 2.0f);
        return true;
    }

    private void Update()
    {
        if (m_reachedDestination)
        {
            return;
        }

        // If it should stay in one place for a while before starting to move
        //  used better to not have the visual interfere with the server-authorative
        if (m_delay > 0)
        {
            m_delay -= Time.deltaTime;
            if (m_delay <= 0)
            {
                DoHealVisual();
            }
            return;
        }

        // The rocket can't have a parent, but the car does
        if (transform.parent != null)
        {
            // Keeps the world position while detaching, so the rocket does not jump.
            transform.SetParent(null, true);
        }

        // Destination is below the floor, or the target
        Vector3 destination = Vector3.zero;
        if (m_intermediatePosition)
        {
            destination = m_offset;
        }
        else if (m_target == null)
        {
            destination = m_hitLocation + m_offset;
        }
        else
        {
            // The offset rotates and scales with the target car.
            destination = m_target.transform.position + m_target.transform.TransformVector(m_offset);
        }

        // Railgun velocity, between 0 and their fixed speed
        float speed = 0f;
        // For example, with a speed-up time of 0.5 and 0.25 s alive, speed is the curve at 0.5
        // times the max speed. A speed-up time of 0 skips the curve and uses the max speed at
        // once.
        if (m_timeLive < m_definition.m_projectileSpeedUpTime)
        {
            speed = m_definition.m_projectileMaxSpeed * m_definition.m_projectileSpeedCurve.Evaluate(m_timeLive / m_definition.m_projectileSpeedUpTime);
        }
        else
        {
            speed = m_definition.m_projectileMaxSpeed;
        }

        // Add wobble to the movement
        m_timeLive += Time.deltaTime;
        if (m_wobbleAmplitude > 0f)
        {
            Vector3 wobble = transform.right;
            wobble *= Mathf.Sin(m_timeLive * m_wobbleFrequency + m_wobbleOffset) * m_wobbleAmplitude * speed;
            // The parent is already null here, so local and world position are the same.
            transform.localPosition += wobble;
        }

        // Move towards the target
        transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);

        // Hit target?
        if (Vector3.Distance(transform.position, destination) < 0.01f)
        {
            if (m_intermediatePosition)
            {
                m_intermediatePosition = false;
                m_offset = m_finalDestination;
            }
            else
            {
                bool exploded = VisualDestroy();

                if (m_target != null)
                {
                    if (exploded)
                    {
                        m_target.DoHealerVisualHit(m_definition, m_isHealer, m_unitsPerHeal, m_source, destination, 0);
                    }
                }
                else
                {
                    // With no target, only the hit sound plays and no heal is applied.
                    m_definition.m_hitTargetAudioLink.Play(transform);
                }
            }
        }
        // Or, look towards the target
        else
        {
            // This is never reached at zero distance, so the direction is never the zero vector.
            transform.rotation = Quaternion.LookRotation((destination - transform.position).normalized);
        }
    }

    private void ReturnToPool()
    {
        // Returns the rocket to the pool keyed by the projectile prefab in the definition.
        Game.Instance.PooledDestroy(m_definition.m_projectilePrefab.gameObject, this.gameObject);
    }
}
