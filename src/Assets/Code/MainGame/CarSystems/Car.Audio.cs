/*
 * Drives a car's per-frame audio (engine, gears, skids, fire, crown sounds), its horn, and its
 * boost lifecycle. It also handles collision and trigger callbacks, score and token bookkeeping,
 * debug garage cycling, and ally and healer lists. Audio loops are held in link fields passed by
 * ref to PlayLoop, and m_audioPlaying records that something may be sounding so StopAudio can
 * silence every loop at once. Boosting runs StartBoostTest, then StartBoostActual, then
 * DoBoostVisual; UpdateBoostTimer or StopBoosting tears it down. OnCollisionEnter only records a
 * qualifying wall contact into m_collisionEnter* fields; DoWallKickInternal later turns that
 * record into a WallKick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class Car : MonoBehaviour
{   

    /// <summary>
    /// Runs in three stages: engine and fire loops, then skid loops, then crown sounds for the
    /// local car. Any stage that may start a sound sets m_audioPlaying, so a later StopAudio knows
    /// there is something to stop.
    /// </summary>
    public void UpdateAudio()
    {
        // StopAudio returns at once when m_audioPlaying is already false, so calling it every
        // frame for a silent car does no extra work.
        if (IsDead || ForUI || m_disabledForROI)
        {
            StopAudio();
            return;
        }

        bool carEngineAudio = true;

        // m_wasInShop latches on while in the shop. While it is set and m_firstGroundHit is true,
        // the engine loop is stopped and skipped. The first call that sees m_firstGroundHit false
        // clears the latch and lets the engine play.
        if (m_isInShop)
        {
            m_wasInShop = true;
        }

        if (m_wasInShop)
        {
            if (m_firstGroundHit)
            {
                m_engineAudioLoopLink.Stop();
                carEngineAudio = false;
            }
            else
            {
                m_wasInShop = false;
            }
        }

        if (carEngineAudio)
        {
            m_audioPlaying = true;

            // Later assignments win, so the first-place key overrides the damaged key, which
            // overrides the car's own make-and-model key.
            string engineKey = m_carDefinition.m_carMakeAndModel.m_audioKey;

            if (m_networkCurrentHealth <= m_propAudio.m_damagedIndex)
                engineKey = "damaged";

            if (LeaderboardPosition == 1)
                engineKey = "firstPlace";

            if (SpeedFactor > 0)
            {
                m_gearSwitchTimer += Time.deltaTime;

                // Each gear lasts longer than the one before it. With m_timeInFirstGear 2,
                // amplifier 1.5 and m_currentGear 1, the shift comes after 2 × 1.5 = 3; in gear 2
                // it comes after 4.5. Gear 1 is already multiplied by the amplifier once.
                float gearShiftTime = m_propAudio.m_timeInFirstGear * Mathf.Pow(m_propAudio.m_gearTimeAmplifier, m_currentGear);

                // No upshift happens while skidding or at m_maxGears. Resetting the timer restarts
                // the pitch curve from 0 in the new gear.
                if (m_gearSwitchTimer >= gearShiftTime && !IsSkidding && m_currentGear < m_propAudio.m_maxGears)
                {
                    m_currentGear++;
                    m_gearSwitchTimer = 0;
                    m_propAudio.m_gearChange.Play(transform, false);
                }

                // The same link field tracks whichever engine loop is current, so SetPitch below
                // acts on the accelerate loop.
                m_propAudio.m_engineAccelerate.PlayLoop(engineKey, transform, ref m_engineAudioLoopLink);

                // The pitch follows progress through the current gear, for example timer 2.25 of
                // 4.5 gives Evaluate(0.5). At the top gear the timer is no longer reset, so the
                // argument keeps rising past 1.
                m_engineAudioLoopLink.SetPitch(m_propAudio.m_engineVelocityPitch.Evaluate(m_gearSwitchTimer / gearShiftTime));
            }
            else
            {
                // When stopped, the idle loop plays and the gearbox resets to gear 1.
                // Traction-regain is armed so the next skid plays the regain sound first.
                m_propAudio.m_engineIdle.PlayLoop(engineKey, transform, ref m_engineAudioLoopLink);
                m_playTractionRegain = true;
                m_currentGear = 1;
                m_gearSwitchTimer = 0;
            }

            // The fire loop plays only at exactly zero health and is stopped otherwise.
            if (m_networkCurrentHealth == 0)
            {
                m_propAudio.m_onFire.PlayLoop(transform, ref m_fireAudioLoopLink);
            }
            else
            {
                m_fireAudioLoopLink.Stop();
            }
        }

        // Skid sounds play only for the local car. Remote cars fall to the else branch and get
        // their skid loop stopped.
        if (IsSkidding && IsLocal)
        {
            m_audioPlaying = true;

            // The back-right wheel's ground type is used unless the back-left differs and is not
            // Tags.Ground. For example, right on Ground and left on another tag gives the left's
            // tag.
            string groundtype = GetWheel(CarWheel.Index.BackRight).OnGroundType;
            if (groundtype != GetWheel(CarWheel.Index.BackLeft).OnGroundType && GetWheel(CarWheel.Index.BackLeft).OnGroundType != Tags.Ground)
            {
                groundtype = GetWheel(CarWheel.Index.BackLeft).OnGroundType;
            }

            // Priority is brake sound, then traction regain, then traction broken. Every branch
            // uses the same skid link, so only one of them sounds at a time.
            if (m_isBraking)
            {
                m_propAudio.m_brake.PlayLoop(groundtype, transform, ref m_skidAudioLoopLink);
            }
            else if (m_playTractionRegain)
            {
                m_propAudio.m_tractionRegain.PlayLoop(groundtype, transform, ref m_skidAudioLoopLink);
            }
            else
            {
                m_propAudio.m_tractionBroken.PlayLoop(groundtype, transform, ref m_skidAudioLoopLink);

                // While traction is broken, the gear follows speed, truncated and at least 1. For
                // example, SpeedFactor 0.6 with m_maxGears 5 gives gear 3, and the timer restarts.
                m_currentGear = (int)Mathf.Max(1, SpeedFactor * m_propAudio.m_maxGears);
                m_gearSwitchTimer = 0;
            }
        }
        else
        {
            // Outside a skid, traction-regain is armed only when SpeedFactor is exactly 0.
            m_playTractionRegain = SpeedFactor == 0;
            m_skidAudioLoopLink.Stop();
        }

        // A stored position of 0 or less suppresses the crown sounds. The stored value is
        // refreshed on every call, so each change triggers once.
        if (this == LocalPlayerCar)
        {
            if (m_lastLeaderboardPos > 0 && m_lastLeaderboardPos != LeaderboardPosition)
            {
                m_audioPlaying = true;

                // Reaching first place plays the equip sound and leaving it plays the unequip
                // sound. Other position changes set m_audioPlaying but play nothing.
                if (LeaderboardPosition == 1)
                {
                    m_propAudio.m_crownEquip.Play(null, false);
                }
                else if (m_lastLeaderboardPos == 1)
                {
                    m_propAudio.m_crownUnequip.Play(null, false);
                }
            }
            m_lastLeaderboardPos = LeaderboardPosition;
        }
    }

    #region Honk

    public bool IsHonking
    {
        get { return m_isHonking; }
    }

    /// <summary>
    /// For the local car, a pending delayed end from EndHonk is cancelled, so pressing again during
    /// the minimum-time wait keeps the horn going. Calls made while already honking change nothing
    /// else.
    /// </summary>
    public void StartHonk()
    {
        if (!m_allowHorns)
            return;

        if (IsLocal)
            CancelInvoke("InternalEndHonk");

        if (!m_isHonking)
        {
            m_isHonking = true;
            // realtimeSinceStartup ignores Time.timeScale, so the minimum horn time is measured in
            // unscaled time.
            m_startHonk = Time.realtimeSinceStartup;

			// The horn item comes from the car definition's horn index. If the lookup gives null,
			// m_isHonking stays true but no loop or emoji starts.
			EquipItemProperties horn = Bootstrap.Instance.InventoryManager.ItemAtIndex(InventoryManager.ItemGroup.Horns, m_carDefinition.m_horn);
			if (horn != null)
            {
                horn.m_audio.PlayLoop(transform, ref m_hornAudioLoopLink);

                if (Game.Instance != null)
                {
                    Game.Instance.m_emojiPopups.ShowEmoji(horn.m_sprite, transform);
                }
            }
        }
    }

    /// <summary>
    /// A local horn is held for at least m_minHornTime. For example, with a minimum of 0.5 and a
    /// release after 0.2, InternalEndHonk is invoked 0.3 later. Remote cars end at once.
    /// </summary>
    public void EndHonk()
    {
        if (!m_isHonking)
            return;

        if (IsLocal && Time.realtimeSinceStartup - m_startHonk < m_propAudio.m_minHornTime)
        {
            // Invoke and CancelInvoke find the method by its name string, so renaming
            // InternalEndHonk breaks both without a compile error.
            Invoke("InternalEndHonk", m_propAudio.m_minHornTime - (Time.realtimeSinceStartup - m_startHonk));
            return;
        }

        InternalEndHonk();
    }

    void InternalEndHonk()
    {
        m_isHonking = false;
        m_hornAudioLoopLink.Stop();
        if (Game.Instance != null)
        {
            Game.Instance.m_emojiPopups.HideEmoji(transform);
        }
    }

#endregion

#region Stop Audio

/// <summary>
/// Stops all five loop links and hides the emoji. Unlike InternalEndHonk, it also checks
/// m_emojiPopups for null.
/// </summary>
public void StopAudio()
    {
        if (!m_audioPlaying)
            return;

        m_audioPlaying = false;
        m_engineAudioLoopLink.Stop();
        m_fireAudioLoopLink.Stop();
        m_skidAudioLoopLink.Stop();
        m_boostAudioLoopLink.Stop();
        m_hornAudioLoopLink.Stop();
        if (Game.Instance != null && Game.Instance.m_emojiPopups != null)
        {
            Game.Instance.m_emojiPopups.HideEmoji(transform);
        }
    }

#endregion

#region Boost

/// <summary>
/// When the boost button's root object is active, the boost is refused if the button itself is
/// inactive in the hierarchy or the car is in the shop. A local call starts the full boost,
/// broadcasts START_BOOST only for LocalPlayerCar, and spends one ammo. A network call only sets
/// the timer and shows the visuals.
/// </summary>
public void StartBoostTest(bool fromNetwork = false)
    {
        if (Game.Instance.BoostButton.transform.root.gameObject.activeSelf)
        {
            if (!Game.Instance.BoostButton.gameObject.activeInHierarchy || InShop)
            {
                return;
            }
        }

        if (!fromNetwork)
        {
            // Passing 0 selects the upgrade-multiplied boost duration inside StartBoostActual.
            StartBoostActual(0);
            if (this == LocalPlayerCar)
            {
                PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.START_BOOST, null, true, new RaiseEventOptions());
            }
            m_boostAmmo--;
            Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>().TakeBoostAmmoVisual();
        }
        else
        {
            // Remote boosts use a fixed timer of 1 instead of the sender's upgraded duration.
            m_boostTimer = 1;
            DoBoostVisual();
        }
    }

    public void StartBoostActual(float overrideTime = 0)
    {
        StopBraking();
        StartAccelerating();
        var speed = Velocity;
        // Any nonzero overrideTime replaces the upgrade-multiplied m_boostTime.
        if (overrideTime == 0)
            m_boostTimer = GetUpgradeMultiplied(PropWeapons.m_boostTime, Upgrade.UpgradeFunction.Slot.BoostTime);
        else
            m_boostTimer = overrideTime;
        ChangeVelocity(speed);

        if (PropWeapons.m_boostForceEffect != null)
        {
            Game.Instance.Camera.ApplyForceEffect(PropWeapons.m_boostForceEffect, 1f);
            Game.Instance.Camera.AddForceEffectTime(GetUpgradeMultiplied(0, Upgrade.UpgradeFunction.Slot.BoostTime));
        }

        DoBoostVisual();
        UIBoost.SetButtonDown(true);
    }

    /// <summary>
    /// Spawns one particle instance under each back wheel's SkidNode. The prefab's own position is
    /// added to the node's world position as an offset, and its rotation is combined with the
    /// node's. The two instances are kept in fields so RemoveBoostParticles can remove them later.
    /// </summary>
    public void DoBoostVisual()
    {
        if (PropWeapons.m_boostParticles != null)
        {
            m_leftBoostParticles = Instantiate(PropWeapons.m_boostParticles, GetWheel(CarWheel.Index.BackLeft).SkidNode.position + PropWeapons.m_boostParticles.transform.position, PropWeapons.m_boostParticles.transform.rotation * GetWheel(CarWheel.Index.BackLeft).SkidNode.rotation, GetWheel(CarWheel.Index.BackLeft).SkidNode);
            SetTrailColor(m_leftBoostParticles);
            m_rightBoostParticles = Instantiate(PropWeapons.m_boostParticles, GetWheel(CarWheel.Index.BackRight).SkidNode.position + PropWeapons.m_boostParticles.transform.position, PropWeapons.m_boostParticles.transform.rotation * GetWheel(CarWheel.Index.BackRight).SkidNode.rotation, GetWheel(CarWheel.Index.BackRight).SkidNode);
            SetTrailColor(m_rightBoostParticles);
        }
        m_propAudio.m_boostLoop.PlayLoop(transform, ref m_boostAudioLoopLink);
    }

    /// <summary>
    /// When TimerTowardsZeroLazy returns true, this runs the same teardown as StopBoosting and
    /// starts a 0.5 reload. Otherwise it counts the reload down. The two teardown blocks must be
    /// changed together.
    /// </summary>
    public void UpdateBoostTimer()
    {
        if (MathExtensions.TimerTowardsZeroLazy(ref m_boostTimer))
        {
            RemoveBoostParticles(m_leftBoostParticles);
            RemoveBoostParticles(m_rightBoostParticles);
            UIBoost.SetButtonDown(false);
            m_boostReload = 0.5f;
            m_boostAudioLoopLink.Stop();
            m_propAudio.m_boostEnd.Play(transform, true);
        }
        else
        {
            MathExtensions.TimerTowardsZero(ref m_boostReload);
        }
    }

    /// <summary>
    /// Acts only while a boost is active, so calling it when not boosting does not restart the
    /// reload or replay the end sound.
    /// </summary>
    public void StopBoosting()
    {
        if (m_boostTimer > 0)
        {
            m_boostTimer = 0;
            RemoveBoostParticles(m_leftBoostParticles);
            RemoveBoostParticles(m_rightBoostParticles);
            UIBoost.SetButtonDown(false);
            m_boostReload = 0.5f;
            m_boostAudioLoopLink.Stop();
            m_propAudio.m_boostEnd.Play(transform, true);
        }
    }

    public bool IsBoosting
    {
        get
        {
            return m_boostTimer > 0;
        }
    }

    public bool IsBoostReloading
    {
        get
        {
            return m_boostReload > 0;
        }
    }

    /// <summary>
    /// The timer is divided by the base m_boostTime, not the upgraded one, so the result can exceed
    /// 1 when upgrades lengthen the boost.
    /// </summary>
    public float BoostTime
    {
        get
        {
            return m_boostTimer / PropWeapons.m_boostTime;
        }
    }

    public int BoostAmmo
    {
        get
        {
            return m_boostAmmo;
        }
    }

    /// <summary>
    /// Ammo is always read from LocalPlayerCar's ammo perk, even when called on another car. With
    /// network true, REFILL_BOOST is broadcast before refilling, and the UI is refilled with the
    /// same perk value.
    /// </summary>
    public void RefillBoostAmmo(bool network = true)
    {
        if (network)
        {
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.REFILL_BOOST, null, true, new RaiseEventOptions());
        }
        m_boostAmmo = LocalPlayerCar.GetPerkIntValue((int)PerkDefinition.PerkItem.PerkType.Ammo, PerkDefinition.PerkItem.ApplyTo.BoostAmmo, "m_startingAmmo", string.Empty);

        if (Game.Instance != null && Game.Instance.BoostButton != null)
        {
            Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>().RefillAmmo(LocalPlayerCar.GetPerkIntValue((int)PerkDefinition.PerkItem.PerkType.Ammo, PerkDefinition.PerkItem.ApplyTo.BoostAmmo, "m_startingAmmo", string.Empty));
        }
    }

    public bool HasBoostAmmo
    {
        get
        {
            return m_boostAmmo > 0;
        }
    }

    /// <summary>
    /// Under high latency reported by PhotonManager, boosting is refused regardless of ammo.
    /// </summary>
    public bool CanBoost
    {
        get
        {
            if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
            {
                return false;
            }
            return !IsBoosting && !IsBoostReloading && m_boostAmmo > 0;
        }
    }

    /// <summary>
    /// Instances carrying SelfDestroy have their root and direct-child particle systems stopped;
    /// foreach over a Transform visits direct children only. SelfDestroy is then enabled instead of
    /// destroying the object at once, which lets emitted particles finish. Others are destroyed
    /// immediately.
    /// </summary>
    void RemoveBoostParticles(Transform t)
    {
        if (t.gameObject.GetComponent<SelfDestroy>() != null)
        {
            t.GetComponent<ParticleSystem>().Stop();
            foreach (Transform v in t)
            {
                if (v.GetComponent<ParticleSystem>() != null)
                {
                    v.GetComponent<ParticleSystem>().Stop();
                }
            }
            t.gameObject.GetComponent<SelfDestroy>().enabled = true;
        }
        else
        {
            Destroy(t.gameObject);
        }
    }

    #endregion

#region Collide With Cars

    /// <summary>
    /// Only the local car counts ground contacts. StartsWith matches any tag beginning with
    /// Tags.Ground, and this decrement must stay paired with the increment in OnCollisionEnter.
    /// </summary>
    public void OnCollisionExit(Collision collision)
    {
        if (!m_isLocal)
            return;

        if (collision.gameObject.tag.StartsWith(Tags.Ground))
        {
            m_groundCollisions--;
        }
    }

    /// <summary>
    /// Counts every physics step of wall contact, with no local-car check, unlike OnCollisionEnter.
    /// </summary>
    public void OnCollisionStay(Collision collision)
    {
        if (collision.gameObject.CompareTag(Tags.Walls) || collision.gameObject.CompareTag(Tags.AIWalls))
        {
            m_wallCollisions++;
        }
    }

    /// <summary>
    /// The effect is placed at the body collider plus half the vector to the other car, plus the
    /// prefab's position offset. Only the local player car is kicked, at full strength (factor 1)
    /// and without reduced turn time.
    /// </summary>
    public void CollidedOtherCar(Car other, float angle)
    {
        if (BodyMeshColliderHome == null)
            return;

        Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_otherCarCollisionEffect, null, BodyMeshColliderHome.position + ((other.transform.position - transform.position) / 2) + m_propEffects.m_otherCarCollisionEffect.position, m_propEffects.m_otherCarCollisionEffect.rotation);

        if (this == LocalPlayerCar)
        {
            m_wallTurnFactor = 1;
            m_wallDoReduceTime = false;
            WallKick(other.gameObject, angle);
        }

    }

#endregion

#region Smashing and Road Generation

    /// <summary>
    /// AI cars react to road helpers only after m_timeAlive exceeds 5. m_AIHelpersActive is paired
    /// with the decrement in OnTriggerExit. Smashing requires both the Smashable tag and component.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (m_isAI && m_timeAlive > 5 && other.gameObject.GetComponent<AIRoadHelper>() != null)
        {
            MakeRoadHelperDecision(other.gameObject.GetComponent<AIRoadHelper>());

            m_AIHelpersActive += 1;
        }

        if (other.gameObject.tag == Tags.Smashable && other.gameObject.GetComponent<Smashable>() != null)
        {
            other.gameObject.GetComponent<Smashable>().ThrowObjects(transform.forward, SpeedFactor, this);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (m_isAI && m_timeAlive > 5 && other.gameObject.GetComponent<AIRoadHelper>() != null)
        {
            // Leaving a helper sets m_roadCorrection to float.MaxValue.
            m_roadCorrection = float.MaxValue;
            m_AIHelpersActive -= 1;
        }
    }

#endregion

#region Wall Kick

    /// <summary>
    /// The turn runs from the current yaw to the current yaw plus angle. Its length is taken from
    /// the m_wallTurnTime range at m_wallTurnFactor, so callers must set that factor first. The
    /// engine shuts down and full traction returns. Walls play this car's collide sound and Player
    /// tags play the other car's; AIWalls play nothing.
    /// </summary>
    public void WallKick(GameObject wallObject, float angle)
    {
        m_wallDesiredDirection = Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up) * Quaternion.AngleAxis(angle, Vector3.up);
        AddSkidReason(SkidReason.WallGrind, CarWheel.IndexFlags.All);
        m_wallDesiredStart = Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up);
        m_isWallTurning = true;
        m_wallDesiredTime = 0;
        m_wallTurnTime = m_propCollision.m_wallTurnTime.Range(m_wallTurnFactor);
        m_wallObjectTurningFrom = wallObject;
        m_resetVirtualTouch = true;

        if (m_propEffects.m_wallHitEffect != null && !m_isAI && !m_isInShop)
        {
            m_propEffects.m_wallHitEffect.Apply(this, m_wallTurnFactor);
        }

        ShutdownEngine();
        RegainFullTraction();

        if (wallObject.tag == Tags.Walls)
        {
            m_propAudio.m_wallCollide.Play(m_carDefinition.m_carMakeAndModel.m_audioKey, transform);
        }
        else if (wallObject.tag == Tags.Player)
        {
            Car otherCar = wallObject.GetComponent<Car>();
            if (otherCar != null)
            {
                m_propAudio.m_carCollide.Play(otherCar.m_carDefinition.m_carMakeAndModel.m_audioKey, transform);
            }
        }
    }

    /// <summary>
    /// Ground and wall counts and wall-kick detection run only for the local car.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        if (!m_isLocal)
            return;

        if (collision.gameObject.tag.StartsWith(Tags.Ground))
        {
            m_groundCollisions++;
        }

        // Euler angles lie in 0..360, so a small tilt either way reads as near 0 or near 360. With
        // a limit of 30, x = 350 passes (above 330) while x = 45 fails.
        bool upright = (transform.rotation.eulerAngles.x < m_propCollision.m_maxXZAngleForKick || transform.rotation.eulerAngles.x > 360 - m_propCollision.m_maxXZAngleForKick) && (transform.rotation.eulerAngles.z < m_propCollision.m_maxXZAngleForKick || transform.rotation.eulerAngles.z > 360 - m_propCollision.m_maxXZAngleForKick);

        if (collision.gameObject.CompareTag(Tags.Walls) || collision.gameObject.CompareTag(Tags.AIWalls))
        {
            m_wallCollisions++;
        }

        // During a wall turn, touching a different wall cancels the turn and resumes accelerating
        // unless braking. It returns before the kick check, so no new kick starts from that
        // contact.
        if ((collision.gameObject.tag == Tags.Walls || collision.gameObject.tag == Tags.AIWalls))
        {
            if (m_isWallTurning)
            {
                if (m_wallObjectTurningFrom != collision.gameObject)
                {
                    StopWallTurning();
                    if (!IsBraking)
                    {
                        StartAccelerating();
                    }
                    return;
                }
            }
        }

        if ((collision.gameObject.tag == Tags.Walls || collision.gameObject.tag == Tags.AIWalls))
        {
            // A kick needs no turn in progress, m_wallDesiredTime at 0, enough speed, and an
            // upright car. In the shop the car simply stops. Otherwise the first contact's normal
            // and object are stored for DoWallKickInternal.
            if (!m_isWallTurning && m_wallDesiredTime == 0 && m_velocity >= m_propCollision.m_minVelocityForWallKick && upright)
            {
                if (m_isInShop)
                {
                    m_isAccelerating = false;
                    m_velocity = 0;
                    m_accelerationProgress = 0;
                }
                else
                {
                    m_collisionEnterThisFrame = true;
                    m_collisionEnterNormal = collision.contacts[0].normal;
                    m_collisionEnterObject = collision.collider.gameObject;
                }
            }
        }
    }


    /// <summary>
    /// Measures the signed angle from the car's flat facing direction to the stored contact normal.
    /// Only normals more than 90 degrees from facing cause a kick.
    /// </summary>
    void DoWallKickInternal()
    {
        Vector3 dir = m_collisionEnterNormal;

        Vector3 us = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward;

        float angle = MathExtensions.AngleSigned(us, dir, Vector3.up);

        if (angle < -90 || angle > 90)
        {
            // Want to return a value for the amplifier between 0 and 1. Subtract 90 from it and then normalise it.
            float angleFactor = Mathf.Abs(angle);
            angleFactor -= 90;
            m_wallTurnFactor = Mathf.Abs(Mathf.Clamp(angleFactor, 0, 90)) / 90;
            // For example, an angle of 150 gives a factor of (150 − 90) / 90 ≈ 0.67 and a turn of
            // 60 before overshoot. A head-on 180 gives factor 1 and a turn of 90.
            angle -= 90 * Mathf.Sign(angle);

            // The overshoot random value scales the turn. For example, 0.2 turns 60 into 72.
            angle = angle * (1 + m_propCollision.m_grindOvershoot.Random());

            m_wallDoReduceTime = true;

            WallKick(m_collisionEnterObject, angle);
        }
    }
#endregion

#region ROI
    /// <summary>
    /// Snapshots the current smashable score under the current ID and then increments it. IDs
    /// therefore rise, and m_roiPulseTrack stays sorted by ID, which ValidateROIPulseScore relies
    /// on.
    /// </summary>
    public int GetAndSaveROIPulseTracking()
    {
        ROIPulseTrack newPulse = new ROIPulseTrack();
        newPulse.m_scoreFromSmashables = m_scoreFromSmashables;
        newPulse.m_ROIID = m_currentROIPulseIndex;
        m_roiPulseTrack.Add(newPulse);

        return m_currentROIPulseIndex++;
    }

    /// <summary>
    /// The search stops early once it passes ID, and it returns without changes if the ID is not
    /// present.
    /// </summary>
    public void ValidateROIPulseScore(int ID, int score)
    {
        int index = 0;
        for (; index < m_roiPulseTrack.Count; index++)
        {
            if (m_roiPulseTrack[index].m_ROIID > ID)
                return;

            if (m_roiPulseTrack[index].m_ROIID == ID)
                break;
        }

        if (index == m_roiPulseTrack.Count)
            return;

        // A mismatch subtracts the difference from the score, from the smashable score, and from
        // every later snapshot. For example, with snapshots [3:100, 4:130] and a call validating 3
        // as 90, the difference is 10, and entry 4 becomes 120.
        if (m_roiPulseTrack[index].m_scoreFromSmashables != score)
        {
            int amount = m_roiPulseTrack[index].m_scoreFromSmashables - score;

            Debug.Log("Reducing by " + amount + " points");
            m_score -= amount;
            m_scoreFromSmashables -= amount;
            for (int i = index; i < m_roiPulseTrack.Count; i++)
            {
                m_roiPulseTrack[i].m_scoreFromSmashables -= amount;
            }
        }
        // Drops the matched entry and every earlier one, so each ID is validated at most once.
        for (int i = 0; i < index + 1; i++)
        {
            m_roiPulseTrack.RemoveAt(0);
        }
    }
#endregion

#region Score
    /// <summary>
    /// Only the player's own car rebuilds the leaderboard list.
    /// </summary>
    public void AddScore(int amount, bool fromSmashable = false)
    {
        m_score += amount;
        if (fromSmashable)
        {
            m_scoreFromSmashables += amount;
        }

        if (IsMyCar)
        {
            Game.Instance.UILeaderboardManager.RebuildScoreList();
        }
    }

    public void SetScoreRemote(int amount)
    {
    }

#endregion

#region Tokens
    public bool NextTokenReady
    {
        get { return m_tokenOnNextSmashable; }
        set { m_tokenOnNextSmashable = value; }
    }

    /// <summary>
    /// TOKEN_COLLECT is broadcast for local collection outside the scene named "tutorial". The
    /// event carries m_networkViewID, not the amount.
    /// </summary>
    public void AddTokens(int amount, bool isRemote = false)
    {
        if (!isRemote && !(SceneManagerHelper.ActiveSceneName == "tutorial"))
        {
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.TOKEN_COLLECT, m_networkViewID, true, RaiseEventOptions.Default);
        }

        m_tokens += amount;
    }

    /// <summary>
    /// A token spawns with chance multiplier / m_tokenChanceIn. Each success raises m_tokenChanceIn
    /// to start + spawned × perCollected. For example, with start 10 and per-collected 5, the
    /// chance after the first spawn is 1/15. Random.Range includes 1, so a multiplier at or above
    /// m_tokenChanceIn always succeeds.
    /// </summary>
    public bool TokenChance(int collectibles, float multiplier = 1)
    {
        bool itemSpawned = UnityEngine.Random.Range(0.0f, 1.0f) <= multiplier / m_tokenChanceIn;

        if (itemSpawned)
        {
            m_totalTokensSpawned++;

            m_tokenChanceIn = m_propCurrency.m_startTokenChance + (m_totalTokensSpawned * m_propCurrency.m_tokenChanceMultiplierPerCollected);
        }

        return itemSpawned;
    }

    public int Tokens
    {
        get { return m_tokens; }
    }

    public void UseTokens(int amount)
    {
        // Spending more tokens than held clamps the count at 0.
        m_tokens = Mathf.Max(0, m_tokens - amount);
    }

    public int Score
    {
        get { return m_score; }
    }

    public void TriggerGemCollect(int index)
    {
        Bootstrap.Instance.PlayfabManager.AddDailyGemCollected();
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.GEM_COLLECT, index, true, RaiseEventOptions.Default);
    }

    /// <summary>
    /// The debug cyclers edit InventoryManager.CurrentCar in place, then rebuild through
    /// UpdateFromGarageInfo, and only once the body is loaded. The headlight wraps back to 0 by
    /// modulo.
    /// </summary>
    public void DebugNextHeadlight()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.FrontLight]++;
            Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.FrontLight] = Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.FrontLight] % m_currentMakeAndModel.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.FrontLight].m_components.Count;

            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextSpoiler()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Spoiler]++;

            // Optional parts wrap past their last index to -1, which is the value DebugRandomCar
            // assigns to a non-required component it leaves out. For example, with a count of 3
            // the cycle is 0, 1, 2, -1, 0.
            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Spoiler] == m_currentMakeAndModel.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Spoiler].m_components.Count)
            {
                Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Spoiler] = -1;
            }


            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextBodyKit()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Chassis]++;

            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Chassis] == m_currentMakeAndModel.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Chassis].m_components.Count)
            {
                Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Chassis] = -1;
            }


            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextExhaust()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Exhaust]++;

            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Exhaust] == m_currentMakeAndModel.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Exhaust].m_components.Count)
            {
                Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)CarMakeAndModel.CarComponent.ComponentType.Exhaust] = -1;
            }


            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextDecal()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_decal++;

            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_decal == Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals).Count)
            {
                Bootstrap.Instance.InventoryManager.CurrentCar.m_decal = -1;
            }

            SetDecal(Bootstrap.Instance.InventoryManager.CurrentCar.m_decal);
        }
    }

    public void DebugNextSuspension()
    {
        if (m_bodyLoaded)
        {
            // Suspension cycles through 0, 1 and 2.
            Bootstrap.Instance.InventoryManager.CurrentCar.m_suspension = (Bootstrap.Instance.InventoryManager.CurrentCar.m_suspension + 1) % 3;
            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextBody()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_body = (Bootstrap.Instance.InventoryManager.CurrentCar.m_body + 1) % m_currentMakeAndModel.m_bodyData.Count;
            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextWheel()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_wheels = (Bootstrap.Instance.InventoryManager.CurrentCar.m_wheels + 1) % m_wheelParts.Length;
            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextWindshield()
    {
        if (m_bodyLoaded)
        {
            Bootstrap.Instance.InventoryManager.CurrentCar.m_windshield = (Bootstrap.Instance.InventoryManager.CurrentCar.m_windshield + 1) % Bootstrap.Instance.InventoryManager.m_windshieldColors.Count;
            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextDirtiness()
    {
        if (m_bodyLoaded)
        {
            // m_owners cycles through the indices of m_ownerDirtinessMap, wrapping to 0.
            Bootstrap.Instance.InventoryManager.CurrentCar.m_owners += 1;

            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_owners == Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap.Length)
            {
                Bootstrap.Instance.InventoryManager.CurrentCar.m_owners = 0;
            }

            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void DebugNextSliders()
    {
    }

    public void DebugRandomCar()
    {
        if (m_bodyLoaded)
        {
            // Required components always get a random index. Optional ones get one with
            // probability 0.5 and -1 otherwise. m_appliedPaint is cleared before
            // UpdateFromGarageInfo runs.
            Bootstrap.Instance.InventoryManager.CurrentCar.m_windshield = UnityEngine.Random.Range(0, Bootstrap.Instance.InventoryManager.m_windshieldColors.Count);
            Bootstrap.Instance.InventoryManager.CurrentCar.m_owners = UnityEngine.Random.Range(0, Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap.Length);
            Bootstrap.Instance.InventoryManager.CurrentCar.m_suspension = UnityEngine.Random.Range(0, 3);
            Bootstrap.Instance.InventoryManager.CurrentCar.m_body = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_bodyData.Count);
            Bootstrap.Instance.InventoryManager.CurrentCar.m_color = UnityEngine.Random.Range(0, LocalPlayerCar.PropVisual.m_BRDFCount);

            for (int i = 0; i < Bootstrap.Instance.InventoryManager.CurrentCar.m_components.Length; i++)
            {
                if (m_currentMakeAndModel.m_components[i].m_required)
                {
                    Bootstrap.Instance.InventoryManager.CurrentCar.m_components[i] = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_components[i].m_components.Count);
                }
                else
                {
                    if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f)
                    {
                        Bootstrap.Instance.InventoryManager.CurrentCar.m_components[i] = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_components[i].m_components.Count);
                    }
                    else
                    {
                        Bootstrap.Instance.InventoryManager.CurrentCar.m_components[i] = -1;
                    }
                }
            }
            m_appliedPaint = false;
            UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

#endregion

#region Health
    /// <summary>
    /// Adding an ally already in the list is ignored, so a single Remove clears it.
    /// </summary>
    public void AddAllyBound(Car car)
    {
        if (!m_alliesInBounds.Contains(car))
        {
            m_alliesInBounds.Add(car);
        }
    }

    public void RemoveAllyBound(Car car)
    {
        m_alliesInBounds.Remove(car);
    }

#endregion

#region Healer

    /// <summary>
    /// Healer rocket registration allows duplicates, and List.Remove deletes only the first
    /// matching entry.
    /// </summary>
    public void RegisterHealerRocket(HealerRocket rocket)
    {
        m_healersHitting.Add(rocket);
    }

    public void RemoveHealerRocket(HealerRocket rocket)
    {
        m_healersHitting.Remove(rocket);
    }

    public void DoHealerVisualHit(HealerProperties definition, bool isHealer, int unitsPerHeal, Car source, Vector3 worldDestination, float delay = 0)
    {
        // Unity cannot start a coroutine on an inactive GameObject, so inactive cars skip the hit
        // entirely.
        if (!this.gameObject.activeSelf)
            return;

        StartCoroutine(DoHealerVisualHitInternal(definition, isHealer, unitsPerHeal, source, worldDestination, delay));
    }

    /// <summary>
    /// After the delay, it flashes white, shows the hit message for the local car when isHealer is
    /// false, and refreshes the damage visual. It spawns a pooled explosion parented to this car,
    /// then plays the hit sound.
    /// </summary>
    IEnumerator DoHealerVisualHitInternal(HealerProperties definition, bool isHealer, int unitsPreHeal, Car source, Vector3 worldDestination, float delay)
    {
        yield return new WaitForSeconds(delay);

        FlashWhite(PropVisual.m_whiteFlashTime);

        if (this == LocalPlayerCar && !isHealer)
        {
            Game.Instance.UIHitDamageHandler.CreateMessage(unitsPreHeal, WeaponInstance.HitType.Hit, transform, Vector3.zero, false);
            SetScoreRemote(Score + unitsPreHeal);
        }

        UpdateDamageVisual();

        if (definition.m_hitExplosion != null)
        {
            GameObject go = Game.Instance.TryPooledInstantiateSelfReturn(definition.m_hitExplosion, transform, worldDestination, definition.m_hitExplosion.rotation).gameObject;
            // Tagging the pooled effect with this car, then registering it, ties the effect to
            // this car.
            go.GetComponent<SelfReturnToPool>().m_car = this;
            RegisterHitEffect(go.transform);
        }

        definition.m_hitTargetAudioLink.Play(transform, false);
    }

#endregion

    /// <summary>
    /// Disabling input zeroes the turn rate and flags the virtual touch for reset, so the car stops
    /// turning at once.
    /// </summary>
    public bool InputEnabled
    {
        get { return m_inputEnabled; }
        set 
        {
            m_inputEnabled = value;
            if (!m_inputEnabled)
            {
                m_resetVirtualTouch = true;
                m_currentTurnRate = 0;
            }
        }
    }
}
