/*
 * Animates one pooled hitscan tracer streak from a weapon spawn point to its destination. The
 * firing code fills the public fields. Update waits out m_delay, snaps to the spawn transform and
 * plays the shot's effects, then advances a head distance each frame and stretches the Z scale to
 * the streak's length. Halfway through the travel distance it reports the hit to the target once;
 * at the end it hides itself and returns to the pool through the ReturnToPool coroutine. OnEnable
 * clears the run state for reuse but leaves m_locked as it is.
 */
using UnityEngine;
using System.Collections;

public class WeaponTracer : MonoBehaviour
{
    /// <summary>
    /// World start of the streak, set from the spawn transform when the delay ends; a tracer with
    /// no delay needs it set before its first Update.
    /// </summary>
    public Vector3 m_start;

    public Vector3 m_destination;

    public WeaponProperties m_definition;

    public Transform m_startNode;

    public float m_delay;

    /// <summary>
    /// Added to the target's position every frame to form the destination, so the streak follows a
    /// moving target.
    /// </summary>
    public Vector3 m_offset;

    public Car m_target;

    public WeaponInstance.HitType m_hitType;

    public int m_points;

    public Car m_source;

    public WeaponVisual m_weaponVisualDef;

    /// <summary>
    /// Picks which of the visual's spawn transforms this tracer leaves from.
    /// </summary>
    public int m_index;

    private bool m_playedVHit;

    private bool m_locked;

    public ParticleSystem m_particleSystem;


    private float m_rayDistance;
    private bool m_finished;

    private void OnEnable()
    {
        this.m_rayDistance = 0f;
        this.m_finished = false;
        this.m_playedVHit = false;
    }

    /// <summary>
    /// Freezes the tracer: Update returns early and child particles pause.
    /// </summary>
    public void Lock()
    {
        this.m_locked = true;
        foreach (var particleSystem in gameObject.transform.GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Pause();
        }
    }

    private void Update()
    {
        //If delta time is zero the game is paused.
        if (this.m_finished || Time.deltaTime == 0 || this.m_locked)
        {
            return;
        }

        if (this.m_delay > 0f)
        {
            this.m_delay -= Time.deltaTime;
            // The delay branch ends with a return, so travel starts on the next frame. Without a
            // weapon visual definition, the delay expires with no effects and the tracer keeps the
            // m_start it was given.
            if (this.m_delay <= 0f && m_weaponVisualDef != null)
            {
                if (this.m_target != null)
                {
                    m_destination = this.m_target.transform.position + this.m_offset;
                    transform.position = this.m_destination;
                }
                m_start = this.m_weaponVisualDef.m_spawnTransforms[m_index].position;
                transform.rotation = Quaternion.LookRotation((this.m_destination - this.m_weaponVisualDef.m_spawnTransforms[m_index].transform.position).normalized);

                if (m_definition.m_playShootEffectEveryTracer)
                {
                    Game.Instance.TryPooledInstantiateSelfReturn(this.m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent,
                        this.m_weaponVisualDef.m_spawnTransforms[m_index].position, this.m_definition.m_fireVisual.rotation * this.m_weaponVisualDef.m_spawnTransforms[m_index].rotation);
                }


                if (this.m_definition.m_fireForceEffectIndividual != null && m_target != null)
                {
                    this.m_source.ApplyForceEffect(this.m_definition.m_fireForceEffectIndividual, m_source.HitDirectionVectorFrom(m_target), 1f);

                    if (this.m_source == Car.LocalPlayerCar)
                    {
                        Game.Instance.Camera.ApplyForceEffect(this.m_definition.m_fireForceEffectIndividual, 1f);
                    }
                }
                m_definition.m_fireAudioLink.Play(m_weaponVisualDef.m_spawnTransforms[m_index], false);
            }
            return;
        }
        if (m_target != null)
        {
            m_destination = this.m_target.transform.position + this.m_offset;
            transform.position = m_destination;
            if (m_weaponVisualDef != null)
            {
                transform.rotation = Quaternion.LookRotation((this.m_destination - this.m_weaponVisualDef.m_spawnTransforms[m_index].transform.position).normalized);
            }
        }
        float travelDistance = 0f;
        float distance = (this.m_destination - this.m_start).magnitude;


        // With a max length of 1.5, a 10 unit shot travels 11.5 so the tail can catch up with the
        // head, while a 1 unit shot travels 2.
        if (distance < this.m_definition.m_maxTracerLength)
        {
            travelDistance = distance * 2f;
        }
        else
        {
            travelDistance = distance + this.m_definition.m_maxTracerLength;
        }

        // The head position stops at the destination once the ray has passed it.
        if (this.m_rayDistance >= distance)
        {
            this.transform.position = this.m_start + distance * (this.m_destination - this.m_start).normalized;
        }
        else
        {
            this.transform.position = this.m_start + this.m_rayDistance * (this.m_destination - this.m_start).normalized;
        }

        // Before the head arrives, the length is the distance travelled, capped at the max length.
        // After that, a short shot shrinks from 1 to 0 (ray 1 gives 1 and ray 2 gives 0 for a 1
        // unit shot), and a long one shrinks as travelDistance minus the ray, for example from
        // 11.5 - 10 = 1.5 down to 0.
        float length = this.m_rayDistance;
        if (distance < this.m_definition.m_maxTracerLength && length >= distance)
        {
            float progress = this.m_rayDistance / travelDistance;
            length = 1f - (progress - 0.5f) * 2f;
        }
        else if (distance >= this.m_definition.m_maxTracerLength && length >= distance)
        {
            length = travelDistance - this.m_rayDistance;
        }
        if (length > this.m_definition.m_maxTracerLength)
        {
            length = this.m_definition.m_maxTracerLength;
        }
        this.transform.localScale = new Vector3(1f, 1f, length);

        this.m_rayDistance += Time.deltaTime * m_definition.m_tracerSpeed;
        // The hit is reported once, when the ray passes half the travel distance, for example at
        // 5.75 for the 10 unit shot, before the head reaches the target.
        if (!this.m_playedVHit && this.m_rayDistance >= travelDistance / 2f)
        {
            this.m_playedVHit = true;
            if (this.m_target != null)
            {
                this.m_target.DoWeaponVisualHit(this.m_definition, this.m_hitType, this.m_points, this.m_source, this.m_destination, 0f);
            }
        }

        if (this.m_rayDistance >= travelDistance)
        {
            this.m_finished = true;
            this.transform.localScale = new Vector3(1f, 1f, 0f);
            if (this.m_particleSystem != null)
            {
                this.m_particleSystem.Stop();
            }
            StartCoroutine(ReturnToPool());
        }
    }

    /// <summary>
    /// Removes the target ring arrow straight away for the local player's shots, then waits 2
    /// seconds before returning the object under m_visualTracer's pool key. Update has already set
    /// m_finished, so the tracer stays idle meanwhile.
    /// </summary>
    public IEnumerator ReturnToPool()
    {
        if (m_source == Car.LocalPlayerCar && m_target != null)
        {
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();
        }

        yield return new WaitForSeconds(2f);
        Game.Instance.PooledDestroy(this.m_definition.m_visualTracer.gameObject, gameObject);
    }
}
