/*
 * Runs the per-frame driving model of a Car: tilt limiting, speed from acceleration and brake
 * curves, traction loss and recovery, the switch between scripted movement and free rigidbody
 * flight over jumps, kinematic movement including wall turns, skid trails, and equipped upgrades.
 * m_velocity is stored already multiplied by m_velocityOverrideFactor, so code that feeds it back
 * into ChangeVelocity divides by the factor first. Skid effects are driven by per-axle SkidReason
 * bit sets: trails appear when the first reason is added and are detached when the last one is
 * removed. Upgrades received before the body node exists and paint is applied are cached and
 * replayed by UpdateCachedUpgrades; timed upgrades can be held in m_haltedUpgrades until
 * StartUpgrades runs on the shop landing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public partial class Car : MonoBehaviour  {
    /// <summary>
    /// Euler angles come back in [0, 360), so values above 180 are negative tilts. Per axis, a tilt
    /// past m_maxAngle is snapped to the limit (flag 1), and a tilt past m_pushAngle is eased
    /// toward m_pushAngle at m_pushSpeed degrees per second (flag 2). The hard-limit tests run
    /// first, so easing only happens between the two angles. Example with maxAngleX 30 and
    /// pushAngleX 15: x = 40 snaps to 30, x = 20 eases toward 15, and x = 350 (a 10 degree tilt the
    /// other way) is left alone.
    /// </summary>
    private void ClampRotations() {
        // Reset every call, so the flags only describe corrections made during this frame.
        m_fixedAngleThisFrame = Vector3.zero;
        Vector3 v3 = transform.rotation.eulerAngles;
        
        if (v3.x > 180 && v3.x < (360 - m_propCollision.m_maxAngleX)) {
            m_fixedAngleThisFrame.x = 1;
            v3.x = 360 - m_propCollision.m_maxAngleX;
        }
        else if (v3.x < 180 && v3.x > (m_propCollision.m_maxAngleX)) {
            m_fixedAngleThisFrame.x = 1;
            v3.x = m_propCollision.m_maxAngleX;
        }
        else if (v3.x > 180 && v3.x < (360 - m_propCollision.m_pushAngleX)) {
            m_fixedAngleThisFrame.x = 2;
            // The easing works on the whole rotation through quaternions, so y and z can shift
            // slightly along with x.
            Quaternion current = Quaternion.Euler(v3);
            Vector3 angleVector = new Vector3(360 - m_propCollision.m_pushAngleX, v3.y, v3.z);
            current = Quaternion.RotateTowards(current, Quaternion.Euler(angleVector), m_propCollision.m_pushSpeed * Time.deltaTime);
            v3 = current.eulerAngles;
        }
        else if (v3.x < 180 && v3.x > (m_propCollision.m_pushAngleX)) {
            m_fixedAngleThisFrame.x = 2;
            Quaternion current = Quaternion.Euler(v3);
            Vector3 angleVector = new Vector3(m_propCollision.m_pushAngleX, v3.y, v3.z);
            current = Quaternion.RotateTowards(current, Quaternion.Euler(angleVector), m_propCollision.m_pushSpeed * Time.deltaTime);
            v3 = current.eulerAngles;
        }

        if (v3.z > 180 && v3.z < (360 - m_propCollision.m_maxAngleZ)) {
            m_fixedAngleThisFrame.z = 1;
            v3.z = 360 - m_propCollision.m_maxAngleZ;
        }
        else if (v3.z < 180 && v3.z > (m_propCollision.m_maxAngleZ)) {
            m_fixedAngleThisFrame.z = 1;
            v3.z = m_propCollision.m_maxAngleZ;
        }
        else if (v3.z > 180 && v3.z < (360 - m_propCollision.m_pushAngleZ)) {
            m_fixedAngleThisFrame.z = 2;
            Quaternion current = Quaternion.Euler(v3);
            Vector3 angleVector = new Vector3(v3.x, v3.y, 360 - m_propCollision.m_pushAngleZ);
            current = Quaternion.RotateTowards(current, Quaternion.Euler(angleVector), m_propCollision.m_pushSpeed * Time.deltaTime);
            v3 = current.eulerAngles;
        }
        else if (v3.z < 180 && v3.z > (m_propCollision.m_pushAngleZ)) {
            m_fixedAngleThisFrame.z = 2;
            Quaternion current = Quaternion.Euler(v3);
            Vector3 angleVector = new Vector3(v3.x, v3.y, m_propCollision.m_pushAngleZ);
            current = Quaternion.RotateTowards(current, Quaternion.Euler(angleVector), m_propCollision.m_pushSpeed * Time.deltaTime);
            v3 = current.eulerAngles;
        }
        
        // The rotation is written back only if an axis was corrected. The ForUI check reads the
        // local player's car, not this instance.
        if (m_fixedAngleThisFrame != Vector3.zero && !LocalPlayerCar.ForUI)
            transform.rotation = Quaternion.Euler(v3);
    }


    /// <summary>
    /// newValue is an unscaled speed. It is stored multiplied by the override factor, and
    /// m_accelerationProgress is then looked up on the speed curve from the normalized speed, so
    /// later acceleration carries on from the new speed. Example: override 0.5, MaxVelocity 20,
    /// newValue 10 gives m_velocity 5 and a normalized speed of 5 / 10 = 0.5.
    /// </summary>
    public void ChangeVelocity(float newValue) {
        m_velocity = newValue * m_velocityOverrideFactor;
        m_accelerationProgress = MathExtensions.AnimCurveBinSearch(PropSpeed.m_speedCurve, false, m_velocity / (MaxVelocity * m_velocityOverrideFactor), 0.05f);
    }

    public float MaxVelocity {
        // Base maximum speed passed through GetUpgradeMultiplied for the MaxSpeed slot, so
        // upgrades in that slot change every normalized-speed calculation in this file.
        get { return GetUpgradeMultiplied(PropSpeed.m_maxVelocity, Upgrade.UpgradeFunction.Slot.MaxSpeed); }
    }

    /// <summary>
    /// Moves m_brakeProgress toward 1 over m_brakeTime seconds and sets speed from m_brakeCurve.
    /// Brake chooses the starting progress.
    /// </summary>
    private void UpdatePhysicsBraking() {
        if (m_propBraking.m_crunched) {
            // In crunched mode progress always starts at 0, the curve output is scaled by the
            // speed at brake time, and the rate is divided by that same factor. Example:
            // m_brakeTime 1 and a start factor of 0.5 give a rate of 2 per second, so the stop
            // takes 0.5 s.
            m_brakeProgress = Mathf.MoveTowards(m_brakeProgress, 1, Time.deltaTime / m_propBraking.m_brakeTime * (1f / m_startBrakingSpeedFactor));
            ChangeVelocity(m_startBrakingSpeedFactor * MaxVelocity * m_propBraking.m_brakeCurve.Evaluate(m_brakeProgress));
        } else {
            m_brakeProgress = Mathf.MoveTowards(m_brakeProgress, 1, Time.deltaTime / m_propBraking.m_brakeTime);
            // Outside crunched mode, progress starts at the point on the brake curve that matches
            // the current speed, so the curve alone gives the speed.
            ChangeVelocity(m_propBraking.m_brakeCurve.Evaluate(m_brakeProgress) * MaxVelocity);
        }

        // When the brake is complete the car is held at zero, any lost traction is restored so
        // movement follows the body again, and the braking state ends.
        if(m_brakeProgress >= 1)
        {
            ChangeVelocity(0);

            if(!HaveTraction())
            {
                RegainFullTraction();
                m_supressAccelSuspension = false;
            }

            StopBraking();
        }
    }

    /// <summary>
    /// With traction, movement follows the body's facing. Without it, the stored move direction
    /// swings toward the facing at m_breakTractionSteerFix radians per second, scaled by
    /// m_breakTractionRecover once recovery has started. This lets the car slide sideways while
    /// turning.
    /// </summary>
    private void UpdateMoveDirection() {
        if (!m_tractionBroken && !m_recoveringFromTractionLoss) {
            m_moveDirection = transform.forward;
        }
        else {
            float factor = 1.0f;
            if (m_recoveringFromTractionLoss)
                factor *= PropSteering.m_breakTractionRecover;

            m_moveDirection = Vector3.RotateTowards(m_moveDirection, transform.forward, Time.deltaTime * PropSteering.m_breakTractionSteerFix * factor, 0.0f);

            // Recovery ends once the two directions differ by less than 0.01. It is not ended
            // during braking.
            if(m_recoveringFromTractionLoss && (m_moveDirection - transform.forward).magnitude < 0.01f && !m_isBraking)
            {
                RegainFullTraction();
                EnableEngine();
            }
        }
    }

    public void SetVelocityOverride(float value) {
        m_velocityOverrideFactor = value;
    }

    public float GetVelocityOverride() {
        return m_velocityOverrideFactor;
    }

    /// <summary>
    /// Builds up speed while accelerating, then applies any slowdowns: traction loss, a wall turn
    /// and bullbar contact. The slowdowns can stack in one frame. Each one passes the unscaled
    /// speed (m_velocity divided by the override) to ChangeVelocity.
    /// </summary>
    private void UpdateVelocity()
    {
        if(m_isAccelerating)
        {
            if (m_wallCollisions == 0) // we've hit a wall, don't build up speed!
            {
                // Progress reaches 1 after the AccelTime-upgraded m_accelerationTime in seconds,
                // and speed is the curve value times MaxVelocity and the override.
                m_accelerationProgress = Mathf.MoveTowards(
                    m_accelerationProgress,
                    1,
                    Time.deltaTime / GetUpgradeMultiplied(PropSpeed.m_accelerationTime, Upgrade.UpgradeFunction.Slot.AccelTime));

                m_velocity = PropSpeed.m_speedCurve.Evaluate(m_accelerationProgress) * MaxVelocity * m_velocityOverrideFactor;

                // Wheelspin skid from pulling away stops once the curve output reaches
                // m_skidCutoff.
                if (PropSpeed.m_speedCurve.Evaluate(m_accelerationProgress) >= PropSpeed.m_skidCutoff) {
                    RemoveSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
                }
            }
        }

        if(!HaveTraction())
        {
            // UpdateTractionBreaking shuts the engine when traction breaks, so acceleration
            // without a boost here is reported as an error.
            if(m_isAccelerating && !IsBoosting)
                Debug.LogError("We've broken traction, but the engine is still on!");

            ChangeVelocity(MathExtensions.FactorDown(m_velocity / m_velocityOverrideFactor,
                        PropSteering.m_breakTractionVelFactor));
        }

        if(m_isWallTurning && m_wallDoReduceTime)
        {
            ChangeVelocity(MathExtensions.FactorDown(m_velocity / m_velocityOverrideFactor,
                        1.0f - m_wallTurnFactor
                                        * m_propCollision.m_maxVelocityReduce));
        }
        if(m_bullbar.CollisionsActive > 0)
        {
            ChangeVelocity(MathExtensions.FactorDown(m_velocity / m_velocityOverrideFactor,
                m_propCollision.m_wallRubSlowdown));
        }
    }
    
    /// <summary>
    /// Switches between scripted movement (m_physicsOn) and free rigidbody flight. Takeoff hands
    /// the current speed to the rigidbody. Landing needs two wheels down and no pending settle or
    /// enable timer. Expiry of either the settle or the safety timer returns control to the
    /// scripted movement.
    /// </summary>
    private void UpdateJumpPhysics()
    {
        if(m_physicsOn && m_groundCollisions == 0 && m_disablePhysicsTimer == 0.0f) // we went off the ground
        {
            m_timeInAir = 0.0f;
            m_isAccelerating = false; // has to be disabled or else velocity will relax to 0
            // Carries the ground speed over into the rigidbody so the jump keeps its momentum.
            // m_leaveGroundVelocity keeps that speed for blending on landing.
            m_rigidBody.velocity = m_moveDirection * m_velocity;
            m_leaveGroundVelocity = m_velocity;
            m_velocity = 0.0f;
			m_physicsOn = false;
			m_physicsOffTouch = m_lastTouchLocation;
			
            RegainFullTraction();

            // Keeps the landing test from firing during the first 0.1 s of flight.
            m_enablePhysicsTimer = 0.1f;
        }
        else if(!m_physicsOn && m_settleLandTimer == 0.0f && WheelsOnGround >= 2 && m_enablePhysicsTimer == 0.0f) // we landed
        {
            // Only the first touchdown goes down this path. It turns physics back on immediately
            // and blocks a new takeoff for 0.5 s.
            if(m_firstGroundHit)
            {
                m_firstGroundHit = false;
                m_disablePhysicsTimer = 0.5f;
                m_physicsOn = true;

                // Landing with m_playEffectOnLand set ends the shop drop. It spawns the effect,
                // restores scale, input and camera, starts the halted upgrades and any pending
                // shield, and clears the effect so this path runs once.
                if(m_playEffectOnLand != null)
                {
                    Game.Instance.TryPooledInstantiateSelfReturn(m_playEffectOnLand, null, transform.position, m_playEffectOnLand.rotation);
                    m_playEffectOnLand = null;

                    m_networkShopAction = KinematicState.None;
                    SetScale(Vector3.one);
                    
                    InputEnabled = true;
                    Game.Instance.Camera.ApplyForceEffect(m_propVisual.m_shopLandForceEffect, 1f);
                    ApplyForceEffect(m_propVisual.m_shopLandForceEffect, 1.0f);

                    // Sets the speed directly to twice MaxVelocity, without the override factor.
                    // EnableEngine then derives acceleration progress from that speed.
                    m_velocity = MaxVelocity / 0.5f;

                    EnableEngine();
                    AddSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);

                    Game.Instance.Camera.DisableOverrideY();
                    InputEnabled = true;

                    m_lastTouchLocation = 0.0f;
                    m_virtualTouchPos = 0.0f;
                    StartUpgrades();

                    if (m_pendingShield) {
                        m_pendingShield = false;
                        DeployShield(20.0f);
                    }

                    m_propAudio.m_hardLanding.Play(transform, true);
                }
                else if(this == LocalPlayerCar)
                {
                    EnableEngine();
                    AddSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
                    if(SceneManagerHelper.ActiveSceneName == "game") {
						// Each perk whose first item is a StartWith Boost item starts its own
						// boost, so two such perks call StartBoostActual twice.
						foreach(PerkDefinition perk in m_perks) {
						    if(perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.StartWith 
						        && perk.m_perkItems[0].m_field == "Boost"){
						        StartBoostActual(Constant.BoostRunTimePerk);
						    }
						}
					}
                }
            }
            else
            {
                // Later landings wait 0.1 s to settle before handing back to scripted movement.
                // The landing effect strength is the air time divided by m_maxTimeInAir, capped at
                // 1, and AI cars skip it.
                m_settleLandTimer = 0.1f;
            
                if(m_propEffects.m_jumpLandEffect != null && !m_isAI)
                {
                    m_propEffects.m_jumpLandEffect.Apply(this, Mathf.Min(TimeInAir / m_propEffects.m_maxTimeInAir, 1.0f));
                    m_propAudio.m_softLanding.Play(transform, true);
                }
            }
        }

        // Fallback for a car that touches ground but never gets two wheels down: after 3 s control
        // is forced back to scripted movement.
        if(m_firstGroundHit == false && m_groundCollisions > 0 && !m_physicsOn && m_landingSafetyTimer == 0.0f)
        {
            m_landingSafetyTimer = 3.0f;
        }

        MathExtensions.TimerTowardsZero(ref m_disablePhysicsTimer);
        MathExtensions.TimerTowardsZero(ref m_enablePhysicsTimer);

        // Because of the short-circuit, the safety timer is only ticked when the settle call
        // returns false. Both timers are cleared whenever either call returns true.
        if(MathExtensions.TimerTowardsZeroLazy(ref m_settleLandTimer) || MathExtensions.TimerTowardsZeroLazy(ref m_landingSafetyTimer))
        {
            m_settleLandTimer = 0.0f;
            m_landingSafetyTimer = 0.0f;
            m_isAccelerating = true;
            // The resumed ground speed blends the takeoff speed with the current rigidbody speed,
            // and the rigidbody is then stopped so it no longer moves the car on its own.
            ChangeVelocity(MathExtensions.Average(m_leaveGroundVelocity, m_rigidBody.velocity.magnitude, 0.8f));
            m_rigidBody.velocity = Vector3.zero;
            // Blocks an immediate new takeoff for 0.5 s while contacts settle.
            m_disablePhysicsTimer = 0.5f;
            m_physicsOn = true;
        }
    }

    /// <summary>
    /// Moves the rigidbody kinematically by speed along m_moveDirection and by this frame's
    /// rotation, and advances the wheel spin and damage wobble counters.
    /// </summary>
    private void MovePhysics()
    {
        Vector3 transVelocity = m_moveDirection * m_velocity * Time.deltaTime;

        if(m_physicsOn)
        {
            // Wobble wraps into [0, 2). Rear wheels turn faster by m_wheelSpinMultiplier while
            // skidding.
            m_wobbleDistance = (m_wobbleDistance + transVelocity.magnitude * m_propVisual.m_damageWobbleSpeed) % 2;
            m_wheelRotationFront += transVelocity.magnitude * PropSpeed.m_wheelTurnRate;
            m_wheelRotationBack += transVelocity.magnitude * (IsSkidding ? PropSpeed.m_wheelTurnRate * PropSpeed.m_wheelSpinMultiplier : PropSpeed.m_wheelTurnRate);
        }
        else
        {
            // In flight, wheels and wobble follow the rigidbody's speed because m_velocity is 0.
            Vector3 physVelocity = m_moveDirection * m_rigidBody.velocity.magnitude * Time.deltaTime;
            m_wobbleDistance = (m_wobbleDistance + physVelocity.magnitude * m_propVisual.m_damageWobbleSpeed) % 2;
            m_wheelRotationFront += physVelocity.magnitude * PropSpeed.m_wheelTurnRate;
            m_wheelRotationBack += physVelocity.magnitude * (IsSkidding ? PropSpeed.m_wheelTurnRate * PropSpeed.m_wheelSpinMultiplier : PropSpeed.m_wheelTurnRate);
        }

        Quaternion deltaRot;

        if(!m_isWallTurning)
        {
            // m_currentTurnRate is in degrees per second about world up.
            deltaRot = Quaternion.AngleAxis(m_currentTurnRate * Time.deltaTime, Vector3.up);
        }
        else // during a wall turn
        {
            // The target heading is blended from the start to the desired rotation along
            // m_wallTurnCurve. Multiplying by the inverse of the current yaw turns it into a
            // change relative to the present heading, so applying it below lands on the blended
            // target.
            deltaRot = Quaternion.Slerp(m_wallDesiredStart, m_wallDesiredDirection, m_propCollision.m_wallTurnCurve.Evaluate(m_wallDesiredTime));
            deltaRot *= Quaternion.Inverse(Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up));

            // The turn lasts m_wallTurnTime seconds. At the end the wall-grind skid stops and, if
            // the wall slowdown was applied and the car is not braking, the engine waits
            // m_waitToTurnOnEngine scaled by m_wallTurnFactor.
            m_wallDesiredTime += Time.deltaTime / m_wallTurnTime;

            if(m_wallDesiredTime >= 1.0f)
            {
                m_wallDesiredTime = 0.0f;
                RemoveSkidReason(Car.SkidReason.WallGrind, CarWheel.IndexFlags.All);
                m_isWallTurning = false;
                if(!m_isBraking && m_wallDoReduceTime)
                    m_engineWaitAfterWall = m_propCollision.m_waitToTurnOnEngine * m_wallTurnFactor;
            }
        }

        // The position is rotated about m_rotationNode rather than the rigidbody origin, so the
        // car pivots on that node, and then it is translated by this frame's movement.
        m_rigidBody.MovePosition(deltaRot * (m_rigidBody.position - m_rotationNode.position) + m_rotationNode.position + transVelocity);
        m_rigidBody.MoveRotation(m_rigidBody.rotation * deltaRot);
    }

    /// <summary>
    /// Clears both traction flags and the traction skid on all wheels.
    /// </summary>
    private void RegainFullTraction()
    {
        RemoveSkidReason(Car.SkidReason.Traction, CarWheel.IndexFlags.All);
        m_recoveringFromTractionLoss = false;
        m_tractionBroken = false;
        m_moveDirection = transform.forward; // We have traction, so we have to match the move direction with the rotation
    }

    private bool HaveTraction()
    {
        return !m_tractionBroken && !m_recoveringFromTractionLoss;
    }

    private void UpdateTractionBreaking()
    {
        // Traction breaks when the turn rate, as a fraction of m_maxTurn, reaches the threshold
        // that m_breakTraction gives for the current normalized speed. Example: m_maxTurn 90 and a
        // turn rate of 60 give 0.67, which breaks traction if the curve gives 0.5 at this speed.
        bool breakTraction = Mathf.Abs(m_currentTurnRate) / PropSteering.m_maxTurn >= PropSteering.m_breakTraction.Evaluate(m_velocity / (MaxVelocity * m_velocityOverrideFactor));
        if(breakTraction)
        {
            // Side effects run only on the frame traction first breaks. The engine is cut and any
            // engine wait left over from a wall hit is dropped.
            if(!m_tractionBroken)
            {
                m_engineWaitAfterWall = 0.0f;
                m_tractionBroken = true;
                m_recoveringFromTractionLoss = false;
                AddSkidReason(Car.SkidReason.Traction, CarWheel.IndexFlags.All);
                m_supressAccelSuspension = true;
                ShutdownEngine();
            }
        }
        else if(m_tractionBroken)
        {
            // Once the turn eases, the move direction starts swinging back (see
            // UpdateMoveDirection). During braking neither flag stays set, so HaveTraction reports
            // true at once.
            m_tractionBroken = false;
            if(!m_isBraking)
                m_recoveringFromTractionLoss = true;
        }
    }

    private bool IsBraking { get { return m_isBraking; } }

    /// <summary>
    /// Cuts the engine and any wall turn even when the car is standing still. Braking state and the
    /// skid are set up only if the car is moving.
    /// </summary>
    public void Brake()
    {
        if(m_isBraking) return; // already been called on this frame, ignore

        // Under high latency a boost does not block braking.
        if(IsBoosting && !Bootstrap.Instance.PhotonManager.IsHighLatency) return; // can't brake while boosting

        ShutdownEngine();

        m_accelerationProgress = 0;

        if(m_isWallTurning || (m_wallDesiredTime > 0.0f))
            StopWallTurning();

        if(m_velocity > 0.0f)
        {
            m_isBraking = true;
            // Normalized speed at the moment of braking. UpdatePhysicsBraking uses it to scale
            // both the speed and the rate in crunched mode.
            m_startBrakingSpeedFactor = m_velocity / (MaxVelocity * m_velocityOverrideFactor);

            if(!m_propBraking.m_crunched)
                m_brakeProgress = MathExtensions.AnimCurveBinSearch(m_propBraking.m_brakeCurve, true, m_velocity / (MaxVelocity * m_velocityOverrideFactor), 0.05f);
            else
                m_brakeProgress = 0.0f;

            m_supressAccelSuspension = false;
            AddSkidReason(Car.SkidReason.Braking, CarWheel.IndexFlags.All);
        }
    }

    private void StopWallTurning()
    {
        m_engineWaitAfterWall = 0.0f;
        m_isWallTurning = false;
        m_wallDesiredTime = 0.0f;
        RemoveSkidReason(Car.SkidReason.WallGrind, CarWheel.IndexFlags.All);
    }

    /// <summary>
    /// m_resetVirtualTouch is set only when braking was actually active, so repeat calls have no
    /// side effect.
    /// </summary>
    private void StopBraking()
    {
        if(m_isBraking) {
            RemoveSkidReason(Car.SkidReason.Braking, CarWheel.IndexFlags.All);
            m_resetVirtualTouch = true;
        }
        m_isBraking = false;
    }

    private void ShutdownEngine()
    {
        RemoveSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
        // Progress is cleared, and EnableEngine later recomputes it from the current speed.
        m_accelerationProgress = 0; // start accelerating next time we accelerate
        m_isAccelerating = false;
    }

    /// <summary>
    /// For the local player under high latency the engine is never switched on here.
    /// </summary>
    private void EnableEngine()
    {
        if(this == LocalPlayerCar
        && Bootstrap.Instance != null
        && Bootstrap.Instance.PhotonManager.IsHighLatency)
            return;

        m_isAccelerating = true;
        // Matches acceleration progress to the current speed so the speed curve does not restart
        // from zero.
        m_accelerationProgress = MathExtensions.AnimCurveBinSearch(PropSpeed.m_speedCurve, false, m_velocity / (MaxVelocity * m_velocityOverrideFactor), 0.05f);
    }

    private int WheelsOnGround {
        get {
            int ret = 0;
            foreach (CarWheel wheel in m_wheels) {
                if (wheel.IsOnGround) {
                    ++ret;
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Only the rear wheels count as skidding.
    /// </summary>
    public bool IsSkidding {
        get {
            return GetWheel(CarWheel.Index.BackLeft).IsSkidding || GetWheel(CarWheel.Index.BackRight).IsSkidding;
        }
    }

    /// <summary>
    /// A local car with its rear wheels off the ground leaves its trails behind, and they are
    /// restarted on landing while any rear skid reason remains. Only the left wheel of each pair is
    /// tested, because skids are added and detached in pairs.
    /// </summary>
    private void UpdateSkids() {
        if(GetWheel(CarWheel.Index.FrontLeft).IsSkidding && !RearWheelsOnGround && IsLocal) {
            DisconnectFrontSkids();
        }
        if(GetWheel(CarWheel.Index.BackLeft).IsSkidding && !RearWheelsOnGround && IsLocal) {
            DisconnectRearSkids();
        }
        if(GetWheel(CarWheel.Index.FrontLeft).IsSkidding && RearWheelsOnGround && m_currentBackReasons != SkidReason.None) {
            AddFrontSkids();
        }
        if (GetWheel(CarWheel.Index.BackLeft).IsSkidding && RearWheelsOnGround && m_currentBackReasons != SkidReason.None) {
            AddRearSkids();
        }
    }

    /// <summary>
    /// The reasons are bit flags per axle. Trails are created only when an axle goes from no reason
    /// to some reason, so stacked reasons share one trail.
    /// </summary>
    public void AddSkidReason(SkidReason reason, CarWheel.IndexFlags wheels) {
        if((wheels & CarWheel.IndexFlags.Front) != 0) {
            bool hadFront = (m_currentFrontReasons != SkidReason.None);
            m_currentFrontReasons |= reason;

            if (!hadFront && m_currentFrontReasons != SkidReason.None) {
                AddFrontSkids();
            }
        }
        if((wheels & CarWheel.IndexFlags.Back) != 0) {
            bool hadRear = (m_currentBackReasons != SkidReason.None);
            m_currentBackReasons |= reason;

            if (!hadRear && m_currentBackReasons != SkidReason.None) {
                AddRearSkids();
            }
        }
    }

    /// <summary>
    /// Trails are detached only when an axle's last reason is removed. The front set is untouched
    /// when front skids are disabled. The rear trail of a local car in the air is left for
    /// UpdateSkids to handle.
    /// </summary>
    public void RemoveSkidReason(SkidReason reason, CarWheel.IndexFlags wheels) {
        if((wheels & CarWheel.IndexFlags.Front) != 0 && m_useFrontSkids) {
            bool hadFront = (m_currentFrontReasons != SkidReason.None);
            m_currentFrontReasons = (SkidReason)((int)m_currentFrontReasons & ~(int)reason);

            if (hadFront && m_currentFrontReasons == SkidReason.None) {
                DisconnectFrontSkids();
            }
        }
        if((wheels & CarWheel.IndexFlags.Back) != 0) {
            bool hadRear = (m_currentBackReasons != SkidReason.None);
            m_currentBackReasons = (SkidReason)((int)m_currentBackReasons & ~(int)reason);

            if(hadRear && m_currentBackReasons == SkidReason.None) {
                if (RearWheelsOnGround || !IsLocal) {
                    DisconnectRearSkids();
                }
            }
        }
    }

    private void AddFrontSkids() {
        // Front trails also need the rear wheels on the ground.
        if (m_useFrontSkids && RearWheelsOnGround) {
            GetWheel(CarWheel.Index.FrontLeft).EnsureSkid(m_propEffects.m_skidEffect);
            GetWheel(CarWheel.Index.FrontRight).EnsureSkid(m_propEffects.m_skidEffect);
        }
    }

    private void AddRearSkids() {
        if (RearWheelsOnGround || !IsLocal) {
            GetWheel(CarWheel.Index.BackLeft).EnsureSkid(m_propEffects.m_skidEffect);
            GetWheel(CarWheel.Index.BackRight).EnsureSkid(m_propEffects.m_skidEffect);
        }
    }

    /// <summary>
    /// Creates an unparented holder at the car that destroys itself after the same time as the skid
    /// prefab's SelfDestroy. If the prefab has none, the holder keeps its component defaults and a
    /// message is logged.
    /// </summary>
    private GameObject CreateSkidHolder() {
        GameObject skidHolder = new GameObject();
        skidHolder.transform.parent = null;
        skidHolder.transform.position = transform.position;
        SelfDestroy destructor = skidHolder.AddComponent<SelfDestroy>();
        SelfDestroy skidDestructor = m_propEffects.m_skidEffect.GetComponent<SelfDestroy>();
        if (skidDestructor == null) {
            Debug.Log("Skid needs SelfDestroy");
            return skidHolder;
        }
        destructor.m_time = skidDestructor.m_time;
        return skidHolder;
    }

    private void DisconnectFrontSkids() {
        if (GetWheel(CarWheel.Index.FrontLeft).IsSkidding) {
            // Skid has a self destroy anim to it, if it is parented to a freed component it looks like a stretching car
            GameObject skidHolder = CreateSkidHolder();
            skidHolder.name = "Front skids";
            GetWheel(CarWheel.Index.FrontLeft).ReparentSkid(skidHolder.transform);
            GetWheel(CarWheel.Index.FrontRight).ReparentSkid(skidHolder.transform);
        }
    }

    private void DisconnectRearSkids() {
        if (GetWheel(CarWheel.Index.BackLeft).IsSkidding) {
            GameObject skidHolder = CreateSkidHolder();
            skidHolder.name = "Rear skids";
            GetWheel(CarWheel.Index.BackLeft).ReparentSkid(skidHolder.transform);
            GetWheel(CarWheel.Index.BackRight).ReparentSkid(skidHolder.transform);
        }
    }
    
    /// <summary>
    /// Indexes an upgrade's particle systems under the slot of its first function, so SetPFXEnabled
    /// can toggle them by slot. Only the root and its direct children are collected, and children
    /// only when the root has a ParticleSystem. Upgrades with no functions are not indexed.
    /// </summary>
    private void AddParticleLookupUpgrade(Upgrade upgrade, Transform t) {
        if (upgrade.m_functions.Count > 0 && !m_upgradeParticlesSlot.ContainsKey(upgrade.m_functions[0].m_slot)) {
            m_upgradeParticlesSlot.Add(upgrade.m_functions[0].m_slot, new List<ParticleSystem>());
        }
        if (upgrade.m_functions.Count > 0) {
            Upgrade.UpgradeFunction.Slot slot = upgrade.m_functions[0].m_slot;
            if (t.GetComponent<ParticleSystem>() != null) {
                m_upgradeParticlesSlot[slot].Add(t.GetComponent<ParticleSystem>());

                foreach (Transform c in t) {
                    if (c.GetComponent<ParticleSystem>() != null) {
                        m_upgradeParticlesSlot[slot].Add(c.GetComponent<ParticleSystem>());
                    }
                }
            }
        }
    }

    private void SetTrailColor(Transform t) {
        TrailRenderer tr = t.GetComponent<TrailRenderer>();
        if (tr != null) {
            // Reading Renderer.material gives this renderer its own material copy, so the tint
            // affects only this trail.
            tr.material.SetColor("_TintColor", m_trailColorBDRF);
        }
    }

	/// <summary>
	/// Replays upgrades deferred by AddUpgrade once the body node exists and paint is applied. For
	/// the local player they are forced past the availability check.
	/// </summary>
	public void UpdateCachedUpgrades() {
		if (m_bodyNode == null || m_cachedUpgrades.Count == 0 || !m_appliedPaint) {
            return;
        }
        foreach (Upgrade upgrade in m_cachedUpgrades) {
            AddUpgrade(upgrade, false, this == LocalPlayerCar);
        }
        m_cachedUpgrades.Clear();
    }

    /// <summary>
    /// Applies an upgrade's slot functions, timeout, particles and equip sound, and records it as
    /// owned. For the local car, forNetwork also announces the purchase with PUN's RaiseEvent (view
    /// ID and upgrade CRC, sent reliably). That happens before the availability check and before
    /// any caching.
    /// </summary>
    public void AddUpgrade(Upgrade upgrade, bool forNetwork = false, bool force = false) {
        if(IsLocal && forNetwork) {
            int[] data = new int[] { NetworkViewID, (int)upgrade.CRC };
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.BUY_UPGRADE, data, true, RaiseEventOptions.Default); 
        }

        // Network and forced upgrades skip the availability check.
        if(!forNetwork && !IsUpgradeAvailable(upgrade) && !force) {
            return;
        }
        
        // The upgrade is deferred until the body is ready, and UpdateCachedUpgrades picks it up.
        if (m_bodyNode == null || !m_appliedPaint) {
            m_cachedUpgrades.Add(upgrade);
            return;
        }

        if (upgrade.m_prerequisite != null) {
            // The previous level is removed before this one is applied.
            RemoveUpgrade(upgrade.m_prerequisite);
        }

        foreach (Upgrade.UpgradeFunction fn in upgrade.m_functions) {
            if (!m_upgradeFunctions.ContainsKey(fn.m_slot)) {
                m_upgradeFunctions.Add(fn.m_slot, new List<Upgrade.UpgradeFunction>());
            }
            m_upgradeFunctions[fn.m_slot].Add(fn);
            // Functions accumulate per slot, while m_upgradeMap keeps only the latest upgrade for
            // each slot.
            m_upgradeMap[fn.m_slot] = upgrade;
        }
        if (!m_upgradeParticles.ContainsKey(upgrade)) {
            m_upgradeParticles.Add(upgrade, new List<Transform>());
        }
        // Timed upgrades start counting at once when forced. Otherwise they wait in
        // m_haltedUpgrades until StartUpgrades runs on the shop landing.
        if (upgrade.m_time != 0) {
            if (force) {
                m_upgradeTimeouts.Add(new UpgradeTimeout(upgrade, this.transform));
            }
            else {
                m_haltedUpgrades.Add(upgrade);
            }
        }

        if(upgrade.m_particles != null) {
            switch(upgrade.m_attachPoint) {
                case Upgrade.ParticleAttachPoint.Body: {
                        // For the body, the prefab's local offset is rotated by the body's
                        // rotation. The brake light and wheel cases below add the offset
                        // unrotated, once per side.
                        Transform upgradeObj = Instantiate(upgrade.m_particles, m_bodyNode.position + m_bodyNode.transform.rotation * upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * m_bodyNode.transform.rotation, m_bodyNode.transform);
                        m_upgradeParticles[upgrade].Add(upgradeObj);
                        SetTrailColor(upgradeObj);
                        AddParticleLookupUpgrade(upgrade, upgradeObj);
                        break;
                    }
                case Upgrade.ParticleAttachPoint.Brakelights: {
                        Transform upgradeObj = Instantiate(upgrade.m_particles, m_brakeLightNodeL.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * m_brakeLightNodeL.rotation, m_bodyNode.transform);
                        m_upgradeParticles[upgrade].Add(upgradeObj);
                        AddParticleLookupUpgrade(upgrade, upgradeObj);
                        SetTrailColor(upgradeObj);
                        upgradeObj = Instantiate(upgrade.m_particles, m_brakeLightNodeR.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * m_brakeLightNodeR.rotation, m_bodyNode.transform);
                        m_upgradeParticles[upgrade].Add(upgradeObj);
                        AddParticleLookupUpgrade(upgrade, upgradeObj);
                        SetTrailColor(upgradeObj);
                        break;
                    }
                case Upgrade.ParticleAttachPoint.Wheels: {
                        Transform upgradeObj = Instantiate(upgrade.m_particles, GetWheel(CarWheel.Index.BackLeft).SkidNode.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * GetWheel(CarWheel.Index.BackLeft).SkidNode.rotation, GetWheel(CarWheel.Index.BackLeft).SkidNode);
                        m_upgradeParticles[upgrade].Add(upgradeObj);
                        AddParticleLookupUpgrade(upgrade, upgradeObj);
                        SetTrailColor(upgradeObj);
                        upgradeObj = Instantiate(upgrade.m_particles, GetWheel(CarWheel.Index.BackRight).SkidNode.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * GetWheel(CarWheel.Index.BackRight).SkidNode.rotation, GetWheel(CarWheel.Index.BackRight).SkidNode);
                        m_upgradeParticles[upgrade].Add(upgradeObj);
                        AddParticleLookupUpgrade(upgrade, upgradeObj);
                        SetTrailColor(upgradeObj);
                        break;
                    }
            }
        }

        if (IsLocal) {
            upgrade.m_equipAudioLink.Play(transform, false);
        }

        m_upgrades.Add(upgrade);
    }

    public int UpgradeCount { get { return m_upgrades.Count; } }

    public bool HasUpgrade(Upgrade upgrade) {
        return m_upgrades.Contains(upgrade);
    }

    /// <summary>
    /// Starts the timers of upgrades held back during the shop drop.
    /// </summary>
    private void StartUpgrades() {
        foreach(Upgrade upgrade in m_haltedUpgrades) {
            m_upgradeTimeouts.Add(new UpgradeTimeout(upgrade, transform));
        }
        m_haltedUpgrades.Clear();
    }

    public void TickDownUpgrades()
    {
        // The index is not advanced after RemoveUpgrade, so the loop relies on that call taking
        // the expired entry out of m_upgradeTimeouts.
        for(int i = 0;i < m_upgradeTimeouts.Count;)
        {
            if (m_upgradeTimeouts[i].Update()) {
                ++i;
            }
            else {
                RemoveUpgrade(m_upgradeTimeouts[i].m_upgrade);
            }
        }
    }

    /// <summary>
    /// Starts or stops the slot's particle systems only when their state differs, then handles the
    /// slot's looping sound. A loop already playing can only be stopped here, and a new loop is
    /// started only when enabling. The link filled by PlayLoop is stored for the later stop.
    /// </summary>
    public void SetPFXEnabled(Upgrade.UpgradeFunction.Slot slot, bool value) {
        List<ParticleSystem> pfx;
        if (m_upgradeParticlesSlot.TryGetValue(slot, out pfx)) {
            for (int i = 0; i < pfx.Count; i++) {
                ParticleSystem p = pfx[i];
                if (p.isPlaying != value) {
                    if (value) {
                        p.Play();
                    }
                    else {
                        p.Stop();
                    }
                }
            }
        }

        Upgrade up = null;
        if (m_upgradeMap.TryGetValue(slot, out up)) {
            MasterAudioLoopLink link = default(MasterAudioLoopLink);
            if (m_upgradeAudioLoopSlot.TryGetValue(slot, out link) && link.IsPlaying) {
                if (!value) {
                    link.Stop();
                }
            }
            else {
                if (value) {
                    up.m_loopAudioLink.PlayLoop(transform, ref link);
                    m_upgradeAudioLoopSlot[slot] = link;
                }
            }
        }
    }

    public bool HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot slot) {
        return m_upgradeFunctions.ContainsKey(slot) && m_upgradeFunctions[slot].Count > 0;
    }
    
    /// <summary>
    /// An upgrade is offered only if it is registered with the game, its prerequisite is owned, its
    /// next level is not owned, and it is not owned already.
    /// </summary>
    public bool IsUpgradeAvailable(Upgrade upgrade) {
        if(!Game.Instance.m_registeredUpgrades.Contains(upgrade))
            return false;

        if(upgrade.m_prerequisite != null && !HaveUpgrade(upgrade.m_prerequisite))
            return false;

        if(upgrade.m_nextLevel != null && HaveUpgrade(upgrade.m_nextLevel))
            return false;

        return !HaveUpgrade(upgrade); // don't need to attempt upgrade if we already have it
    }
}
