/*
 * Turns the local player's touches into acceleration, steering, braking, boosting and
 * tap-to-target attacks or heals, and keeps the car's perk loadout, shop launch sequence, attacker
 * camera focus and per-frame physics values. ReadLocalInput runs the touch state machine:
 * TouchDown starts driving, TouchUp reads brake and boost swipes, and the steering result is left
 * in m_currentTurnRate. SetPerkSlots builds empty category slots, then SetPerks fills them and may
 * replace the steering and speed properties; the HasPerk and GetPerk*Value helpers then query the
 * stored perks. Shop travel goes EnterShop, LockToShop, StartKinematicTrack, then
 * UpdateKinematicTrack, which moves m_networkShopAction from Waiting through Launching and Moving
 * to Falling. UpdatePOI keeps at most one camera point of interest, on the most recent attacker
 * that still exists.
 */
#pragma warning disable 618
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The controller for the vehicle that the user drives around.
/// </summary>
public partial class Car : MonoBehaviour
{
    /// <summary>
    /// Returns the index of the first slot with this category and no perk, or -1 when every
    /// matching slot is full or none exist. SetPerks uses -1 to log a mismatch instead of filling a
    /// slot.
    /// </summary>
    public int FindFirstFreePerkSlot(PerkDefinition.Category category)
    {
        for (int i = 0; i < m_perkSlots.Count; i++)
        {
            if (m_perkSlots[i].m_category == category && m_perkSlots[i].m_perk == null)
            {
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Counts how many slots of a category the car definition allows, by counting the matching
    /// letter in its slot string. For example "BBAG" gives 2 for Bonus and 0 for Style. Returns 0
    /// when there is no definition or the category has no letter.
    /// </summary>
    public int PerkSlotOfType(PerkDefinition.Category category)
    {
        if (m_carDefinition == null)
            return 0;

        switch (category)
        {
            case PerkDefinition.Category.Bonus:
                return m_carDefinition.m_perkSlots.Count(x => x == 'B');
            case PerkDefinition.Category.Attack:
                return m_carDefinition.m_perkSlots.Count(x => x == 'A');
            case PerkDefinition.Category.General:
                return m_carDefinition.m_perkSlots.Count(x => x == 'G');
                case PerkDefinition.Category.Style:
                return m_carDefinition.m_perkSlots.Count(x => x == 'S');
            default:
                return 0;
        }
    }

    public List<PerkDefinition> Perks
    {
        get { return m_perks; }
    }
    public List<PerkSlot> PerkSlots
    {
        get { return m_perkSlots; }
    }

    private void ReadLocalInput()
    {
        // The virtual touch reset runs before the input-enabled check, so the anchor still snaps
        // to the finger while input is off and no stale offset turns into a sudden turn when input
        // comes back.
        if (m_resetVirtualTouch)
        {
            m_virtualTouchPos = TouchInput.TouchPosition.x;
            m_resetVirtualTouch = false;
        }

        if (!m_inputEnabled)
        {
            return;
        }

        // With no weapon and the car on the ground, a touch starts driving at once. Otherwise
        // TouchDown waits: either the release is read as a tap, or a hold longer than
        // m_attackTapTime starts driving below.
        m_lastTouchLocation = TouchInput.TouchPosition.x;
        if (TouchInput.TouchDownThisFrame)
        {
            m_virtualTouchPos = TouchInput.TouchPosition.x;
            if (!HasWeapon && m_physicsOn)
            {
                TouchDown();
            }
            else
            {
                m_touchIsMove = false;
            }
        }

        bool highLatency = Bootstrap.Instance != null ? Bootstrap.Instance.PhotonManager.IsHighLatency : false;
        // Only the change from high latency back to normal restarts acceleration. While latency is
        // high, tap attacks and steering are both turned off below.
        if (m_isHighLatency && m_isHighLatency != highLatency)
        {
            StartAccelerating();
        }

        m_isHighLatency = highLatency;

        // touchup
        if (TouchInput.TouchUpThisFrame && TouchInput.TouchTime <= m_propWeapons.m_attackTapTime)
        {
            // A tap counts only if it was released within m_attackTapTime, moved at most
            // m_attackTapMaxDistance, the car is not in a shop sequence and latency is normal.
            if (TouchInput.DistanceMoved.magnitude <= m_propWeapons.m_attackTapMaxDistance && NetworkShopState == Car.KinematicState.None && !m_isHighLatency)
            {
                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Game.Instance.Camera.Camera);

                Vector3 touch = new Vector3(
                    TouchInput.TouchPosition.x,
                    TouchInput.TouchPosition.y,
                    0
                );
                Car closestCar = null;

                // The search radius is a tenth of the longer screen side, kept squared to avoid
                // square roots. On a 1920x1080 screen it is 192 pixels, so 36864.
                float closestDistanceSqr = Mathf.Pow(Mathf.Max(UnityEngine.Screen.width, UnityEngine.Screen.height) / 10f, 2);
                for (int i = 0; i < m_allCarsList.Count; i++)
                {
                    Car targetCar = m_allCarsList[i];

                    // Skips self, dead, disabled and shop-bound cars. Opponents are skipped when
                    // no weapon is held, so any enemy that gets picked can be fired at with
                    // m_currentWeapon.
                    if (targetCar == this
                        || targetCar.IsDead
                        || targetCar.IsDisabledForROI
                        || targetCar.NetworkShopState != KinematicState.None
                        || (m_currentWeapon == null && IsOpponent(targetCar)))
                        continue;

                    // Only cars whose body bounds touch the camera frustum count, so a car behind
                    // the camera cannot be picked through its projected screen position.
                    if (targetCar.m_bodyRenderer == null || !GeometryUtility.TestPlanesAABB(planes, targetCar.m_bodyRenderer.bounds))
                        continue;

                    Vector3 screenPos = Game.Instance.Camera.Camera.WorldToScreenPoint(targetCar.transform.position);

                    float sqrDist = (screenPos.x - touch.x) * (screenPos.x - touch.x)
                        + (screenPos.y - touch.y) * (screenPos.y - touch.y);

                    if (sqrDist < closestDistanceSqr)
                    {
                        closestDistanceSqr = sqrDist;
                        closestCar = targetCar;
                    }
                }

                if (closestCar != null)
                {
                    // Friendly targets get health and others get weapon fire. Marking the touch as
                    // handled keeps the release from also counting as a drive touch.
                    if (IsFriend(closestCar))
                    {
                        m_currentHealer.SendHealthTo(closestCar);
                    }
                    else
                    {
                        m_currentWeapon.FireAt(closestCar);
                    }

                    m_touchIsMove = true;
                }
            }
        }

        if (TouchInput.TouchUpThisFrame)
        {

            // A tap that hit no target still counts as a touch, so driving starts before TouchUp
            // checks for swipe gestures.
            if (!m_touchIsMove)
            {
                TouchDown();
            }

            TouchUp();
        }
        // Holding longer than the tap window while armed gives up on targeting and starts driving,
        // and TouchDown runs only once per touch.
        if (TouchInput.TouchIsDown && !m_touchIsMove && TouchInput.TouchTime >= m_propWeapons.m_attackTapTime
            && HasWeapon)
        {
            m_touchIsMove = true;
            TouchDown();
        }

        // Swipe control
        if ((TouchInput.TouchIsDown || m_postTouchTurning) && !m_isBraking && !m_isWallTurning && !m_isHighLatency)
        {
            // Swipe steering: the turn rate follows the finger's horizontal offset from a lagging
            // virtual anchor, as a fraction of screen width. On a 1000 pixel screen a 100 pixel
            // offset gives 0.1 of m_turnRate, before sensitivity and inversion.
            if (m_inputSwipeControl)
            {
                float touch = TouchInput.TouchPosition.x;
                float touchSensitivity = Game.Instance.Camera.SwipeSensitivity * m_carInputSensitivity;

                m_currentTurnRate =
                    (touch - m_virtualTouchPos) / UnityEngine.Screen.width * PropSteering.m_turnRate * touchSensitivity * m_inputInversion;

                // Blends the rate by speed: rate*(1-f) + rate*f*(v/max). With f=0.5 at 40% speed
                // the rate becomes 0.7 of its value, and with f=0 speed has no effect.
                float turnSpeedScaleFactor = PropSteering.m_turnVsSpeedFactor.Evaluate(Velocity / MaxVelocity);
                m_currentTurnRate = m_currentTurnRate * (1f - turnSpeedScaleFactor) + m_currentTurnRate * turnSpeedScaleFactor * (Velocity / MaxVelocity);
                m_currentTurnRate = UnityEngine.Mathf.Clamp(m_currentTurnRate, -PropSteering.m_maxTurn, PropSteering.m_maxTurn);

                // If we're not on the ground poop
                if (!m_physicsOn)
                {
                    m_currentTurnRate *= PropSteering.m_inAirFactor;
                }
                // Moves the anchor toward the finger by the part of the offset that FactorDown
                // removes. Turning then dies down on its own after the finger stops.
                m_virtualTouchPos += (touch - m_virtualTouchPos) - MathExtensions.FactorDown(touch - m_virtualTouchPos, PropSteering.m_steerVMoveRate);

                // Steering keeps running after release until the anchor is within 0.05 pixels of
                // the last touch x.
                m_postTouchTurning = UnityEngine.Mathf.Abs(m_virtualTouchPos - touch) > 0.05f;

            }
            else
            {
                // Button steering: the left or right half of the screen sets the direction, and
                // m_turnTime ramps toward -1 or 1. Switching sides or using a second finger
                // restarts the ramp from 0.
                bool touchingRight = TouchInput.TouchPosition.x - UnityEngine.Screen.width / 2 > 0;
                bool isTurningRight = m_turnTime > 0;
                if (isTurningRight != touchingRight || TouchInput.NumOfTouches > 1)
                {
                    m_turnTime = 0;
                }
                // The ramp rate is m_buttonTurnScale per second. At a scale of 2 it takes half a
                // second to reach full turn.
                float dt = (touchingRight ? 1f : -1f) * UnityEngine.Time.deltaTime * PropSteering.m_buttonTurnScale;
                m_turnTime = UnityEngine.Mathf.Clamp(m_turnTime + dt, -1f, 1f);
                m_currentTurnRate = PropSteering.m_turnRate * m_turnTime;

                float turnSpeedScaleFactor = PropSteering.m_turnVsSpeedFactor.Evaluate(Velocity / MaxVelocity);
                m_currentTurnRate = m_currentTurnRate * (1f - turnSpeedScaleFactor) + m_currentTurnRate * turnSpeedScaleFactor * (Velocity / MaxVelocity);
                m_currentTurnRate = UnityEngine.Mathf.Clamp(m_currentTurnRate, -PropSteering.m_maxTurn, PropSteering.m_maxTurn);


                // If we're not on the ground poop
                if (!m_physicsOn)
                {
                    m_currentTurnRate *= PropSteering.m_inAirFactor;
                }
                m_postTouchTurning = TouchInput.TouchIsDown;
            }
        }
        else
        {
            // With no touch, braking, wall turning or high latency, steering is cleared at once
            // rather than eased out.
            m_currentTurnRate = 0;
            m_turnTime = 0;
        }

    }

    /// <summary>
    /// The rear-wheel skid for pulling away is added only when starting from a full stop.
    /// </summary>
    public void StartAccelerating()
    {
        EnableEngine();

        if (m_velocity == 0)
        {
            m_supressAccelSuspension = false;
            AddSkidReason(SkidReason.Accelerating, CarWheel.IndexFlags.Back);
        }
    }

    private void TouchDown()
    {
        StopBraking();

        if (HaveTraction())
        {
            StartAccelerating();
        }
        // The first touch calls StartAccelerating while m_velocity is still 0, so the start skid
        // plays. Then a tiny velocity marks the car as moved.
        if (!m_everMoved)
        {
            m_velocity = 0.01f;
            m_everMoved = true;
        }
    }

    private void TouchUp()
    {
        Vector2 swipeDistance = TouchInput.DistanceMoved;
        // Maps the swipe vector to degrees so that a (0,-1) vector gives 0 and (0,1) gives 180.
        // The brake window is centred on 0.
        float swipeAngle = Mathf.Atan2(swipeDistance.y, swipeDistance.x) * Mathf.Rad2Deg + 90.0f;

        if (m_inputSwipeBrake &&
           swipeAngle >= -m_propBraking.m_swipeMaxAngle
        && swipeAngle <= m_propBraking.m_swipeMaxAngle
        && m_propBraking.m_swipeDistance.Within(swipeDistance.magnitude)
        && m_propBraking.m_swipeTime.Within(TouchInput.TouchTime))
        {
            Brake();
        }

        // Turns the angle by 180 and wraps it into (-180, 180], so the boost window is centred on
        // the (0,1) swipe that gave 180 above.
        swipeAngle += 180;
        if (swipeAngle > 360)
        {
            swipeAngle -= 360;
        }
        if (swipeAngle < -360)
        {
            swipeAngle += 360;
        }
        if (swipeAngle > 180)
        {
            swipeAngle -= 360;
        }

        if (m_inputSwipeBoost &&
           swipeAngle >= -m_propWeapons.m_boostSwipeMaxAngle
        && swipeAngle <= m_propWeapons.m_boostSwipeMaxAngle
        && m_propWeapons.m_boostSwipeDistance.Within(swipeDistance.magnitude)
        && m_propWeapons.m_boostSwipeTime.Within(TouchInput.TouchTime))
        {
            // An empty boost with no boost running shakes the boost UI as feedback. The boost
            // itself depends only on LocalPlayerCar.CanBoost.
            if (!HasBoostAmmo && !IsBoosting)
                Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>().Shake();

            if (LocalPlayerCar.CanBoost)
            {
                StartBoostTest(false);
            }
        }

        // On release the anchor keeps only m_letGoFollowFactor of its offset from the finger, and
        // m_physicsOffTouch moves toward it by the same factor. This sets how much turning goes on
        // after release.
        m_virtualTouchPos =
            TouchInput.TouchPosition.x + (m_virtualTouchPos - TouchInput.TouchPosition.x) * PropSteering.m_letGoFollowFactor;

        m_physicsOffTouch = m_physicsOffTouch + (m_virtualTouchPos - m_physicsOffTouch) * PropSteering.m_letGoFollowFactor;
    }

    /// <summary>
    /// Starts the shop launch. Input is off and the rigidbody is kinematic until
    /// UpdateKinematicTrack finishes. The camera height override starts at startY and later blends
    /// to the destination's height.
    /// </summary>
    public void StartKinematicTrack(GameObject dest, PropKinematicTrack track, float startY)
    {
        InputEnabled = false;
        m_kinematicTracking = true;

        m_hackCurrentFireUp = 0;
        m_hackFireUpDest = dest;
        m_hackFireUpStart = transform.position;
        m_rigidBody.isKinematic = true;

        m_networkShopAction = KinematicState.Launching;

        if (m_propEffects.m_shopFireEffect != null)
        {
            Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_shopFireEffect, transform, transform.position, m_propEffects.m_shopFireEffect.rotation);
        }

        m_startY = startY;
        m_endY = dest.transform.position.y;
        Game.Instance.Camera.SetOverrideY(startY);
    }

    private void UpdateKinematicTrack()
    {
        // Phase one lifts the car straight up to m_fireUpDistance over m_fireUpTime, and scales it
        // along the height-to-shadow curve as it rises.
        if (m_hackCurrentFireUp < m_propVisual.m_fireUpTime)
        {
            transform.position = Vector3.Lerp(m_hackFireUpStart, new Vector3(m_hackFireUpStart.x, m_propVisual.m_fireUpDistance, m_hackFireUpStart.z),
                m_hackCurrentFireUp / m_propVisual.m_fireUpTime);

            SetScale(Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate(m_hackCurrentFireUp / m_propVisual.m_fireUpTime));

            m_hackCurrentFireUp += Time.deltaTime;

            // At the top the car turns to face the destination's yaw and its physics state is
            // reset. With a migration queued it answers the migration and stays Launching.
            // Otherwise it moves on to Moving.
            if (m_hackCurrentFireUp >= m_propVisual.m_fireUpTime)
            {
                transform.rotation = Quaternion.AngleAxis(m_hackFireUpDest.transform.rotation.eulerAngles.y, Vector3.up);
                m_hackCurrentFireMove = 0.0f;
                m_hackFireUpStart = transform.position;
                StartCoroutine(ReattachCamera());
                ResetPhysics();

                if (Game.Instance.MigrateQueued)
                {
                    PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.MIGRATE_RESPONSE, null, true, RaiseEventOptions.Default);
                }
                else
                {
                    m_networkShopAction = KinematicState.Moving;
                }
            }
        }
        else
        {
            // Phase two glides across at launch height to the destination's x and z over one
            // second, along m_fireMovementCurve. The camera height is blended from m_startY to
            // m_endY at the same time.
            transform.position = Vector3.Lerp(m_hackFireUpStart, new Vector3(m_hackFireUpDest.transform.position.x, m_propVisual.m_fireUpDistance, m_hackFireUpDest.transform.position.z),
                m_propVisual.m_fireMovementCurve.Evaluate(m_hackCurrentFireMove / 1f));
            m_hackCurrentFireMove += Time.deltaTime;

            Game.Instance.Camera.SetOverrideY(Mathf.Lerp(m_startY, m_endY, m_hackCurrentFireMove / 1f));


            // After the glide, control goes back to the rigidbody with a downward velocity push.
            // The state becomes Falling, and the land effect and rescaling are queued.
            if (m_hackCurrentFireMove >= 1f)
            {
                m_rigidBody.isKinematic = false;
                m_kinematicTracking = false;

                m_rigidBody.AddRelativeForce(Vector3.down * m_propVisual.m_shopFallForce, ForceMode.VelocityChange);
                m_networkShopAction = KinematicState.Falling;

                SetPlayEffectOnLand(m_propEffects.m_shopLandEffect);
                StartCoroutine(ScaleCarBackUp());
            }
        }
    }

    /// <summary>
    /// Lets the camera follow the launch for a while, then hands it to the camera's own object,
    /// using the delay from the local player's visual properties.
    /// </summary>
    IEnumerator ReattachCamera()
    {
        yield return new WaitForSeconds(LocalPlayerCar.PropVisual.m_shopFireReattachCameraTime);
        Game.Instance.Camera.SetOverrideTarget(Game.Instance.Camera.gameObject);
    }

    /// <summary>
    /// Rescales the car from its height while it falls, for at most one second, and stops early
    /// once m_playEffectOnLand is cleared.
    /// </summary>
    IEnumerator ScaleCarBackUp()
    {
        float totalTime = 0f;
        while (totalTime < 1f && m_playEffectOnLand != null)
        {
            SetScale(Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate(transform.position.y / m_propVisual.m_fireUpDistance));
            totalTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Disables input and lets the engine carry the car into the shop, releasing any brake first.
    /// </summary>
    public void KeepDrivingIntoShop()
    {
        InputEnabled = false;

        if (IsBraking)
        {
            StopBraking();
        }
        EnableEngine();
    }

    /// <summary>
    /// The car waits at the shop. Boosting stops, and after 0.4 seconds the car is snapped into
    /// place. Other players are told about shop use except in the tutorial scene.
    /// </summary>
    public void EnterShop(Vector3 position, Quaternion rotation)
    {
        m_isInShop = true;

        InputEnabled = false;
        m_postTouchTurning = false;

        m_networkShopAction = KinematicState.Waiting;

        StopBoosting();
        StartCoroutine(LockToShop(0.4f, position, rotation));
        if (SceneManagerHelper.ActiveSceneName != "tutorial")
        {
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.USE_SHOP, true, true, RaiseEventOptions.Default);
        }
    }

    /// <summary>
    /// The snap makes the rigidbody kinematic, hides the local player's chassis and shrinks its
    /// weapon to zero scale. It acts on LocalPlayerCar, not necessarily this car.
    /// </summary>
    public IEnumerator LockToShop(float time, Vector3 position, Quaternion rotation)
    {
        yield return new WaitForSeconds(time);

        m_rigidBody.isKinematic = true;
        transform.position = position;
        transform.rotation = rotation;

        LocalPlayerCar.GetChassis().gameObject.SetActive(false);
        if (LocalPlayerCar.m_currentWeapon != null)
        {
            LocalPlayerCar.m_currentWeapon.transform.localScale = Vector3.zero;
        }

        ResetPhysics();
    }

    /// <summary>
    /// Only clears the flag and tells others. The launch out is started separately through
    /// StartKinematicTrack.
    /// </summary>
    public void ExitShop()
    {
        m_isInShop = false;
        if (SceneManagerHelper.ActiveSceneName != "tutorial")
        {
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.USE_SHOP, false, true, RaiseEventOptions.Default);
        }
    }

    /// <summary>
    /// Records when this attacker last shot, adding it once per view ID. The list is re-sorted
    /// newest first, so index 0 is the latest attacker and the end is the oldest.
    /// </summary>
    public void AddAttackerForPOI(Car c)
    {
        if (m_POIItemsHash.ContainsKey(c.NetworkViewID))
        {
            m_POIItemsHash[c.NetworkViewID].timeLastShot = Time.realtimeSinceStartup;
        }
        else
        {
            POIItem i = new POIItem(); i.timeLastShot = Time.realtimeSinceStartup; i.viewID = c.NetworkViewID;
            m_POIItems.Add(i);
            m_POIItemsHash.Add(c.NetworkViewID, i);
        }

        m_POIItems = m_POIItems.OrderByDescending(x => x.timeLastShot).ToList();
    }

    private void UpdatePOI()
    {
        if (Game.Instance == null || Game.Instance.Camera == null)
            return;

        // Drops entries from the front whose car no longer exists. An entry further down is
        // dropped only once it reaches the front.
        while (m_POIItems.Count > 0 && GetByViewID(m_POIItems[0].viewID) == null)
        {
            m_POIItemsHash.Remove(m_POIItems[0].viewID);
            m_POIItems.RemoveAt(0);
        }

        // Since the list is sorted, stale attackers sit at the end. Entries not shot within 4
        // seconds are removed from there.
        while (m_POIItems.Count > 0 && Mathf.Abs(Time.realtimeSinceStartup - m_POIItems[m_POIItems.Count - 1].timeLastShot) > 4f)
        {
            m_POIItemsHash.Remove(m_POIItems[m_POIItems.Count - 1].viewID);
            m_POIItems.RemoveAt(m_POIItems.Count - 1);
        }

        // When the watched attacker has aged out, its CameraPOI is taken off the camera and
        // destroyed, if the car still exists.
        if (m_livePOIItem != null && !m_POIItemsHash.ContainsKey(m_livePOIItem.viewID))
        {
            if (GetByViewID(m_livePOIItem.viewID) != null)
            {
                Game.Instance.Camera.RemovePOI(GetByViewID(m_livePOIItem.viewID).GetComponent<CameraPOI>());
                Destroy(GetByViewID(m_livePOIItem.viewID).GetComponent<CameraPOI>());
            }
            m_livePOIItem = null;
        }

        // A new point of interest is picked only when none is live and the camera has none
        // enabled. It always goes on the newest attacker.
        if (m_livePOIItem == null && m_POIItems.Count > 0 && Game.Instance.Camera.POIEnabled == false)
        {
            CameraPOI POI = GetByViewID(m_POIItems[0].viewID).gameObject.AddComponent<CameraPOI>();
            Game.Instance.Camera.AddPOI(POI);
            m_livePOIItem = m_POIItems[0];
        }
    }

    /// <summary>
    /// Rebuilds the perk list from inventory IDs, skipping unknown ones. Slot assignments are not
    /// cleared here, so fresh slots must come from SetPerkSlots first, or the slots fill up and
    /// mismatches are logged.
    /// </summary>
    private void SetPerks(List<string> perks)
    {
        m_perks = new List<PerkDefinition>();

        if (Bootstrap.Instance != null)
        {
            if (this == LocalPlayerCar && Game.Instance != null && SceneManagerHelper.ActiveSceneName == "game")
            {
                Game.Instance.BoostButtonEnabled = true;
            }
            foreach (string p in perks)
            {
                PerkDefinition perk = Bootstrap.Instance.InventoryManager.GetPerk(p);
                if (perk != null)
                {
                    m_perks.Add(perk);
                    int i = FindFirstFreePerkSlot(perk.m_category);
                    if (i == -1)
                    {
                        Debug.LogError("You somehow have a perk mismatch - probably old data.  Tell Velnerix.");
                    }
                    else
                    {
                        m_perkSlots[i].m_perk = perk;
                    }
                    // A driving-style perk replaces the steering properties. Across all perk
                    // items, the last one with speed properties sets m_propSpeed, so perk order
                    // matters.
                    if (perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.DrivingStyle)
                        m_propSteering = perk.m_perkItems[0].m_propSteering;

                    for (int j = 0; j < perk.m_perkItems.Count; j++)
                    {
                        if (perk.m_perkItems[j].m_propSpeed != null)
                        {
                            m_propSpeed = perk.m_perkItems[j].m_propSpeed;
                        }
                    }

                    // The shop compass, boost refill and auto-deploy shield apply only to the
                    // local player's car. The shield waits until the spawn message has arrived.
                    if (this == LocalPlayerCar && perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.StartWith && perk.m_perkItems[0].m_field == "ShopCompass")
                    {
                        if(Game.Instance != null)
                        {
                            Game.Instance.EnableShopCompass();
                        }
                    }
                    if (this == LocalPlayerCar && perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.BoostAmmo)
                    {
                        RefillBoostAmmo(false);
                    }
                    if (this == LocalPlayerCar && perk.m_perkItems.Count > 0
                       && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.Shield
                       && perk.m_perkItems[0].m_field == "AutoDeploy")
                    {
                        if (Game.Instance != null && Game.Instance.GotSpawnMessage)
                        {
                            LocalPlayerCar.DeployShield(20);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True if any perk that is not server-side has an item with this apply-to and field. Server
    /// perks are ignored in all of these lookups.
    /// </summary>
    public bool HasPerk(PerkDefinition.PerkItem.ApplyTo applyTo, string field)
    {
        foreach (PerkDefinition p in m_perks)
        {
            if (p.m_serverClient == PerkDefinition.ServerClient.Server)
                continue;

            foreach (PerkDefinition.PerkItem i in p.m_perkItems)
            {
                if (i.m_field == field && i.m_applyTo == applyTo)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same as above, but the item's m_weaponCheck must also equal weaponCheck exactly.
    /// </summary>
    public bool HasPerk(PerkDefinition.PerkItem.ApplyTo applyTo, string field, string weaponCheck)
    {
        foreach (PerkDefinition p in m_perks)
        {
            if (p.m_serverClient == PerkDefinition.ServerClient.Server)
                continue;

            foreach (PerkDefinition.PerkItem i in p.m_perkItems)
            {
                if (i.m_field == field && i.m_applyTo == applyTo && i.m_weaponCheck == weaponCheck)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Applies each matching item in order, adding first and then multiplying. With val 10, an item
    /// (+2, x1.5) gives 18, and a second item (+0, x2) makes it 36.
    /// </summary>
    public float GetPerkFloatValue(float val, PerkDefinition.PerkItem.ApplyTo applyTo, string field, string weaponID = "")
    {
        foreach (PerkDefinition p in m_perks)
        {
            if (p.m_serverClient == PerkDefinition.ServerClient.Server)
                continue;

            foreach (PerkDefinition.PerkItem i in p.m_perkItems)
            {
                if (i.m_field == field && weaponID == i.m_weaponCheck && i.m_applyTo == applyTo)
                {
                    val += i.m_addValue;
                    val *= i.m_multiplyValue;
                }
            }
        }

        return val;
    }

    /// <summary>
    /// Integer form of the above, truncating at each step. With val 10, an item (+2.7, x1.5) adds 2
    /// to make 12 and then gives 18. With 5 and x1.5 the result is 7.
    /// </summary>
    public int GetPerkIntValue(int val, PerkDefinition.PerkItem.ApplyTo applyTo, string field, string weaponID = "")
    {
        foreach (PerkDefinition p in m_perks)
        {
            if (p.m_serverClient == PerkDefinition.ServerClient.Server)
                continue;

            foreach (PerkDefinition.PerkItem i in p.m_perkItems)
            {
                if (i.m_field == field && weaponID == i.m_weaponCheck && i.m_applyTo == applyTo)
                {
                    val += (int)i.m_addValue;
                    val = (int)(val * i.m_multiplyValue);
                }
            }
        }
        return val;
    }

    /// <summary>
    /// Builds one empty slot per character: B, A, G or S. Any other character still adds a slot but
    /// leaves its category at the default value.
    /// </summary>
    public void SetPerkSlots(string perkSlots)
    {
        m_perkSlots = new List<PerkSlot>();

        int i = 0;
        foreach (char c in perkSlots)
        {
            m_perkSlots.Add(new PerkSlot());
            switch (c)
            {
                case 'B':
                    m_perkSlots[i].m_category = PerkDefinition.Category.Bonus;
                    break;
                case 'A':
                    m_perkSlots[i].m_category = PerkDefinition.Category.Attack;
                    break;
                case 'G':
                    m_perkSlots[i].m_category = PerkDefinition.Category.General;
                    break;
                case 'S':
                    m_perkSlots[i].m_category = PerkDefinition.Category.Style;
                    break;
            }
            i++;
        }
    }

    // The whole local physics code is really yucky and needs replacing - I did it too fast to spend time on 
    // doing them right, so I used hacks (suspension for car VFX!) to give things a polished feel. It needs a big rewrite and so that the VFX
    // code doesn't interplay with the physics code.

    public bool RearWheelsOnGround
    {
        // True if either rear wheel touches the ground.
        get
        { return GetWheel(CarWheel.Index.BackLeft).IsOnGround || GetWheel(CarWheel.Index.BackRight).IsOnGround; }
    }

    public float TimeInAir
    {
        get { return m_timeInAir; }
    }

    /// <summary>
    /// Per-frame physics order: velocity, braking, traction loss, move direction, engine restart
    /// after a wall, road correction, movement and rotation clamps, then the derived rates.
    /// Cinematic mode skips all of it.
    /// </summary>
    private void UpdatePhysics()
    {
        if (m_cinematic)
            return;
        // velocity
        float previousVelocity = m_velocity;
        UpdateVelocity();

        if (m_isBraking)
        {
            UpdatePhysicsBraking();
        }

        if (!m_isBraking && !m_isWallTurning && m_physicsOn)
            UpdateTractionBreaking();

        UpdateMoveDirection();

        // Re-enable the engine

        if (MathExtensions.TimerTowardsZeroLazy(ref m_engineWaitAfterWall))
            EnableEngine();

        // correction
        if (m_roadCorrection != float.MaxValue && m_physicsOn && !TouchInput.TouchIsDownFixed && !m_isBraking && m_velocity != 0 && !m_isWallTurning)
        {
            // Road correction runs only when the car is on the ground, moving, not braking or wall
            // turning, and no finger is down. m_roadCorrection at float.MaxValue means there is no
            // target heading. The AI turns at 100 degrees per second.
            float corrRate = PropSteering.m_correctionRate;
            // AI deserves special correction :D
            if (m_isAI)
                corrRate = 100f;

            Quaternion corrRotation =
                Quaternion.RotateTowards(m_rigidBody.rotation, Quaternion.AngleAxis(m_roadCorrection, Vector3.up),
                    corrRate * Time.deltaTime);

            // Keeps only the turn for this frame, then rotates the body's offset around
            // m_rotationNode, so the car pivots about that node rather than its own origin.
            corrRotation = corrRotation * Quaternion.Inverse(m_rigidBody.rotation);

            m_rigidBody.MovePosition(corrRotation * (m_rigidBody.position - m_rotationNode.position) + m_rotationNode.position);
            m_rigidBody.MoveRotation(m_rigidBody.rotation * corrRotation);
        }

        // move
        MovePhysics();

        // And clamp again
        ClampRotations();

        // change in velocity
        if (Time.deltaTime == 0)
            m_changeInVelocity = (m_velocity - previousVelocity) / 0.016666668f;
        else
            m_changeInVelocity = (m_velocity - previousVelocity) / Time.deltaTime;

        // angular update
        UpdateAngularVelocity();

        // Time in the air only grows while the car is off the ground. It is not reset here.
        UpdateYChangeVelocity();

        if (!m_physicsOn)
        {
            m_timeInAir += Time.deltaTime;
        }
    }

    public void ApplyForceEffect(ForceEffect effect, float intensity)
    {
        ApplyForceEffect(effect, effect.m_direction, intensity);
    }

    /// <summary>
    /// Has an effect only for suspension effects. The normalized direction's x, z and y drive roll,
    /// pitch and bob, scaled by distance and intensity. For example (3,0,4), distance 0.5 and
    /// intensity 2 give roll 0.6 and pitch 0.8.
    /// </summary>
    public void ApplyForceEffect(ForceEffect effect, Vector3 direction, float intensity)
    {
        if (effect.m_hasSuspension)
        {
            m_hitEffectTimer = effect.m_time;
            direction = direction.normalized;
            m_hitEffectRoll = direction.x * effect.m_suspensionDistance * intensity;
            m_hitEffectPitch = direction.z * effect.m_suspensionDistance * intensity;
            m_hitEffectBob = direction.y * effect.m_suspensionDistance * intensity;
            m_hitEffectStiffnessMultiplier = effect.m_stiffnessFactor;
            m_hitEffectDampingMultiplier = effect.m_dampingFactor;
        }
    }

    private void UpdateAngularVelocity()
    {
        // Euler deltas are wrapped into [-180, 180], so going from 350 to 10 degrees counts as
        // +20, not -340.
        Vector3 deltaRot = m_rigidBody.rotation.eulerAngles - m_previousAngles;
        for (int i = 0; i < 3; i++)
        {
            if (deltaRot[i] > 180)
            {
                deltaRot[i] = deltaRot[i] - 360;
            }
            else if (deltaRot[i] < -180)
            {
                deltaRot[i] = 360 + deltaRot[i];
            }
        }
        // A zero frame time falls back to 1/60 second to avoid dividing by zero. Each sample is
        // divided by 5 so the running sum is an average.
        if (Time.deltaTime == 0)
            deltaRot = deltaRot / 0.016666668f / 5f;
        else
            deltaRot = deltaRot / Time.deltaTime / 5f;

        // m_angularVelocity is a running sum over a ring of 5 samples: the oldest sample is
        // removed, then the newest is added and stored in its place.
        m_angularVelocity -= m_angularSamples[m_currentAngularSample];
        m_angularVelocity += deltaRot;

        m_angularSamples[m_currentAngularSample] = deltaRot;
        m_currentAngularSample = (m_currentAngularSample + 1) % 5;

        m_previousAngles = m_rigidBody.rotation.eulerAngles;
    }

    /// <summary>
    /// Returns 0..1 with 0 being stopped and 1 being full-speed
    /// </summary>
    public float SpeedFactor
    {
        // On the ground, speed comes from the scalar m_velocity. In the air, it comes from the
        // rigidbody's speed. Both are clamped, so Velocity never goes above MaxVelocity.
        get
        {
            if (m_physicsOn)
            {
                return Mathf.Clamp01(m_velocity / MaxVelocity);
            }
            else
            {
                if (m_rigidBody == null)
                {
                    return 0;
                }
                return Mathf.Clamp01(m_rigidBody.velocity.magnitude / MaxVelocity);
            }
        }
    }

    public float Velocity
    {
        get
        {
            return SpeedFactor * MaxVelocity;
        }
    }

    public Vector3 VelocityVector
    {
        get { return Velocity * m_moveDirection; }
    }

    public Vector3 AngularVelocity
    {
        get { return m_angularVelocity; }
    }

    public bool Jumping
    {
        get { return !m_physicsOn; }
    }

    public bool JumpingVisual
    {
        // Airborne for display only when not on the ground, not within the landing safety timer
        // and not on the scripted shop track.
        get
        {
            if (m_physicsOn)
            {
                return false;
            }
            else if (m_landingSafetyTimer != 0)
            {
                return false;
            }
            else if (m_kinematicTracking)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Stops the car and zeroes the collision counts, timers and springs. m_physicsOn becomes
    /// false, so the car counts as airborne until it hits the ground, and m_firstGroundHit marks
    /// that next landing as the first.
    /// </summary>
    public void ResetPhysics()
    {
        ChangeVelocity(0);
        m_isAccelerating = false;
        m_physicsOn = false;
        m_firstGroundHit = true;
        m_wallCollisions = 0;
        m_groundCollisions = 0;
        m_currentTurnRate = 0;

        m_rigidBody.velocity = new Vector3(0, 0, 0);

        m_settleLandTimer = 0;
        m_enablePhysicsTimer = 0;
        m_rigidBody.angularVelocity = new Vector3(0, 0, 0);

        m_bobSpring.Reset();
        m_rollSpring.Reset();
        m_pitchSpring.Reset();

        RegainFullTraction();

        m_velocityOverrideFactor = 1f;
    }

    public void ResetSprings()
    {
        m_bobSpring.Reset();
        m_rollSpring.Reset();
        m_pitchSpring.Reset();
    }

    private void UpdateYChangeVelocity()
    {
        // The vertical speed for this frame uses the same 1/60 second fallback as above when the
        // frame time is zero.
        float deltaY = m_rigidBody.position.y - m_previousY;
        if (Time.deltaTime == 0)
            deltaY /= 0.016666668f;
        else
            deltaY /= Time.deltaTime;

        m_yChangeSamples[m_currentYChangeSample] = deltaY;

        m_yChangeVelocity = 0;

        // The four differences telescope to (newest - oldest)/4 across the 5-sample ring: how much
        // the vertical speed changes per step over the last four frames.
        for (int i = 0; i < 4; i++)
        {
            int firstYSampleIndex = (m_currentYChangeSample + i + 2) % 5;
            int secondYSampleIndex = (m_currentYChangeSample + i + 1) % 5;
            float yDifference = m_yChangeSamples[firstYSampleIndex] - m_yChangeSamples[secondYSampleIndex];
            m_yChangeVelocity += yDifference / 4f;
        }
        m_currentYChangeSample = (m_currentYChangeSample + 1) % 5;

        m_previousY = m_rigidBody.position.y;
    }
}
