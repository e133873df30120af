/*
 * Handles a car's network presence. One side samples its transform and state into movement packets
 * and reports its region-of-interest cell. Copies driven by received packets consume a queue in
 * UpdateNetworkVisual, interpolating between the last dequeued packet and the one at the queue
 * head. Static dictionaries map actor numbers and view IDs to cars, alongside synced car
 * definitions and nicknames, and are pruned when a player leaves. Region-of-interest
 * deregistration hides a car only once its queued packets have played out. The rest applies paint,
 * decals, vertex colours and timed white or red material flashes that restore backed-up body
 * materials.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class Car : MonoBehaviour
{
    /// <summary>
    /// Advances one frame of packet interpolation for this car. It also turns the queued
    /// shop-launch states into visibility, door, spin and effect changes, and tracks how far
    /// playback lags server time so it can speed up.
    /// </summary>
    public void UpdateNetworkVisual()
    {
        // Death-scene copies are forced to full scale with no shop state, then skip all
        // interpolation through the early return below.
        if( ForDeathScene )
        {
            SetScale( Vector3.one );
            m_networkShopAction = KinematicState.None;
        }

        // At least two transforms must have arrived before there is both a start packet and a
        // target to interpolate between.
        if( m_transformsReceived < 2 || ForDeathScene )
        {
            return;
        }

        // if client-driven, send visual deactivation request
        if( !IsDisabledForROI && m_timeWithoutInterpolation > 1.5f )
        {
            // Once the queue has been empty for more than 1.5 seconds, the server is polled for
            // this car's region every 1.5 seconds until it is marked disabled.
            m_timeTillROIPoll -= Time.deltaTime;
            if( m_timeTillROIPoll <= 0 )
            {
                m_timeTillROIPoll = 1.5f;
                PhotonNetwork.RaiseEvent( PhotonManager.EvtCode.Player.POLL_ROI, m_networkViewID, true, RaiseEventOptions.Default );
            }
        }

        m_wheelRotationFront = m_wheelRotationFront + m_velocity * Time.deltaTime * PropSpeed.m_wheelTurnRate;
        m_wheelRotationBack = m_wheelRotationBack + m_velocity * Time.deltaTime * PropSpeed.m_wheelTurnRate;

        // Kept so the per-frame velocity change can be derived after interpolation has changed
        // m_velocity.
        float previousVelocity = m_velocity;

        if( m_networkPacketQueue.Count > 0 )
        {
            // The head packet is only peeked: it is the interpolation target and is dequeued only
            // once its visual time has fully elapsed.
            var syncState = m_networkPacketQueue.Peek();
            m_lastNetworkWeaponFirePos = syncState.m_position;

            m_networkDesiredHealth = syncState.m_health;
            m_healing = syncState.m_healing;

            // Damage visuals are refreshed only when the desired health exceeds the current value.
            if( m_networkCurrentHealth < m_networkDesiredHealth )
            {
                UpdateDamageVisual();
            }

            KinematicState nextNetworkState = (KinematicState)syncState.m_shopLaunchState;

            if( !IsLocal )
            {
                // update boosting
                {
                    if( syncState.m_boosting && !IsBoosting )
                    {
                        StartBoostTest( true );
                    }
                    else if( !syncState.m_boosting && IsBoosting )
                    {
                        StopBoosting();
                    }
                }

                // update shield
                {
                    // arrived
                    if( syncState.m_shield && syncState.m_shopLaunchState == 0 && m_shieldInstance == null )
                    {
                        // A shield is deployed only while the car is outside any shop-launch
                        // sequence (state 0) and has no shield yet.
                        DeployShield( 20f );
                    }

                    // left
                    else if( !syncState.m_shield || syncState.m_shopLaunchState != 0 )
                    {
                        if( m_shieldInstance != null )
                        {
                            DestroyShield();
                        }
                    }
                }
            }

            // Transitions below compare the previous state in m_networkShopAction with the
            // incoming one, so they must run before it is overwritten.
            if( m_networkShopAction == KinematicState.None )
            {
                if( nextNetworkState == KinematicState.Waiting || nextNetworkState == KinematicState.MoveToLaunch )
                {
                    // if coming back into shop needs a hidden reset
                    m_shopHoldState = ShopHoldState.None;
                }
            }

            // landed?
            if( m_networkShopAction == KinematicState.Falling && nextNetworkState == KinematicState.None )
            {
                // The landing effect is deferred until this packet finishes interpolating, where
                // it is spawned and the flag cleared.
                m_playShopLandEffect = true;
            }

            // from waiting to start sliding
            if( m_networkShopAction == KinematicState.Waiting && nextNetworkState == KinematicState.MoveToLaunch )
            {
                if( !LocalPlayerCar.InShop && m_nearestShop != null )
                {
                    m_nearestShop.OpenSideDoor();
                }
            }

            // rotate immediately forward a lot to match car spin
            if( m_networkShopAction == KinematicState.Rotate && m_nearestShop != null && m_shopHoldState == ShopHoldState.Shown )
            {
                m_nearestShop.SetNetworkSpin( transform.rotation.eulerAngles.y );
            }

            // start the spin
            if (m_networkShopAction == KinematicState.MoveToLaunch && nextNetworkState == KinematicState.Rotate && m_shopHoldState == ShopHoldState.Shown )
            {
                Game.Instance.TryPooledInstantiateSelfReturn( m_propEffects.m_shopFireEffect, null, transform.position, m_propEffects.m_shopFireEffect.rotation );

                if (m_nearestShop != null)
                {
                    m_nearestShop.CloseSideDoor();
                }
            }

            // From here on, m_networkShopAction holds the state of the packet being interpolated
            // toward.
            m_networkShopAction = nextNetworkState;

            // update position
            float i = Mathf.Min(1, m_networkCurrentLerpTime / syncState.m_visualTime);
            // Example: visual time 0.1 and lerp time 0.05 give i = 0.5, placing the car halfway
            // between the start and target positions; i is capped at 1 while waiting for the next
            // packet.
            transform.position = Vector3.Lerp(m_currentInterpolatorStart.m_position, syncState.m_position, i);
            Game.Instance.UINearbyPlayers.RefreshCarPosition(this, transform.position);

            if ( m_networkShopAction == KinematicState.Launching && m_nearestShop != null && m_shopHoldState == ShopHoldState.Shown )
            {
                m_nearestShop.SetNetworkHeight( transform.position );
            }

            // The shop reference is dropped when outside any shop state and looked up again by
            // position on the next shop state.
            if( m_networkShopAction == KinematicState.None )
            {
                m_nearestShop = null;
            }
            else if (m_nearestShop == null)
            {
                m_nearestShop = Game.Instance.FindNearestShop( transform.position );
            }

            switch( m_networkShopAction )
            {
                case KinematicState.None:
                {
                    SetScale( Vector3.one );
                }
                break;

                case KinematicState.MoveToLaunch:
                case KinematicState.Rotate:
                {
                    // The first car seen launching from a shop claims it and is shown, setting the
                    // shop's LastNetworkLaunch to 3. A car arriving while that is non-zero, or
                    // while the local player is in a shop, is hidden instead.
                    if( m_shopHoldState == ShopHoldState.None )
                    {
                        bool givingBack = LocalPlayerCar.InShop || m_nearestShop.LastNetworkLaunch != 0;

                        if( givingBack )
                        {
                            m_shopHoldState = ShopHoldState.Hidden;
                        }
                        else
                        {
                            m_shopHoldState = ShopHoldState.Shown;
                            m_nearestShop.LastNetworkLaunch = 3;
                        }
                    }

                    if( m_shopHoldState == ShopHoldState.Hidden )
                    {
                        SetScale( Vector3.zero );
                    }
                    else
                    {
                        SetScale( Vector3.one );
                    }
                }
                break;

                case KinematicState.Launching:
                {
                    if( m_shopHoldState == ShopHoldState.Hidden )
                    {
                        SetScale( Vector3.zero );
                    }
                    else
                    {
                        SetScale( Vector3.one );
                    }
                }
                break;

                case KinematicState.Waiting:
                case KinematicState.Moving:
                {
                    SetScale( Vector3.zero );
                }
                break;

                case KinematicState.Falling:
                {
                    // Scale follows the height curve sampled at height over fire-up distance; for
                    // example y = 5 with a distance of 10 samples the curve at 0.5.
                    SetScale( Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate( transform.position.y / m_propVisual.m_fireUpDistance ) );
                }
                break;
            }

            // update rotation
            if( !syncState.m_wasPacketLoss )
            {
                transform.rotation = Quaternion.Slerp( m_currentInterpolatorStart.m_rotation, syncState.m_rotation, i );
            }
            else
            {
                // After packet loss the rotation turns toward the target at a capped angular
                // speed, packet-loss turn speed times frame time, instead of slerping from the
                // start packet.
                transform.rotation = Quaternion.RotateTowards( m_packetLossStartRotation, syncState.m_rotation,  m_propNetworking.m_packetLossTurnSpeed * Time.deltaTime );
            }

            // apply
            m_currentTurnRate = Mathf.Lerp( m_currentInterpolatorStart.m_turnRate, syncState.m_turnRate, i );
            ChangeVelocity( Mathf.Lerp( m_currentInterpolatorStart.m_velocity, syncState.m_velocity, i ) );

            m_networkCurrentLerpTime += Time.deltaTime;

            // update close is catchup
            m_networkBehind = PhotonNetwork.ServerTimestamp / 1000.0f - Mathf.Lerp( m_currentInterpolatorStart.m_time, syncState.m_time, i );
            // How much received data is buffered beyond the current playback point; catch-up only
            // happens when this exceeds the catch-up buffer.
            m_networkTimeAheadWeHave = m_lastTransformReceivedTime - Mathf.Lerp( m_currentInterpolatorStart.m_baseTime, syncState.m_baseTime, i );

            if( syncState.m_honking )
            {
                StartHonk();
            }
            else
            {
                EndHonk();
            }

            if( m_networkTimeAheadWeHave > m_propNetworking.m_catchupBuffer )
            {
                if( m_networkBehind > 0 )
                {
                    // Adds extra lerp time on top of the normal frame step, so with a catch-up
                    // speed of 1 playback runs at double rate until the buffer drains.
                    m_networkCurrentLerpTime += Time.deltaTime * m_propNetworking.m_catchupSpeed;
                }
            }

            // NEXT!
            if( m_networkCurrentLerpTime >= syncState.m_visualTime )
            {
                if( m_playShopLandEffect )
                {
                    Game.Instance.TryPooledInstantiateSelfReturn( m_propEffects.m_shopLandEffect, null, transform.position, m_propEffects.m_shopLandEffect.rotation );
                    m_playShopLandEffect = false;
                }

                // The remainder carries into the next segment: lerp time 0.12 against visual time
                // 0.1 leaves 0.02.
                m_networkCurrentLerpTime -= syncState.m_visualTime;
                m_currentInterpolatorStart = m_networkPacketQueue.Dequeue();

                // A pending deregistration takes effect only when playback reaches the marked time
                // and no further packets remain.
                if( m_currentInterpolatorStart.m_visualTime <= m_unregisterVisualTime )
                {
                    if( m_networkPacketQueue.Count == 0 )
                    {
                        VisualDeactivateROI();
                    }
                }

                if( m_currentInterpolatorStart.m_skids )
                {
                    // Network skidding marks only the back wheels but is cleared from all wheels.
                    AddSkidReason( SkidReason.Network, CarWheel.IndexFlags.Back );
                }
                else
                {
                    RemoveSkidReason( SkidReason.Network, CarWheel.IndexFlags.All );
                }
            }
        }
        else
        {
            m_timeWithoutInterpolation += Time.deltaTime;
        }

        if( Time.deltaTime == 0 )
        {
            // damn divide-by-zero
            m_changeInVelocity = (m_velocity - previousVelocity) / 0.016666668f;
        }
        else
        {
            m_changeInVelocity = (m_velocity - previousVelocity) / Time.deltaTime;
        }

        UpdateAngularVelocity();
    }

    /// <summary>
    /// Builds one movement packet from the current transform and state and raises it on sequence
    /// channel 1 without reliable delivery.
    /// </summary>
    public void SendTransform()
    {
        // send body
        {
            NetworkSyncPacket packet = new NetworkSyncPacket();
            packet.m_position.x = transform.position.x;
            packet.m_position.y = transform.position.y;
            packet.m_position.z = transform.position.z;
            packet.m_rotation.x = transform.rotation.x;
            packet.m_rotation.y = transform.rotation.y;
            packet.m_rotation.z = transform.rotation.z;
            packet.m_rotation.w = transform.rotation.w;
            packet.m_visualTime = Time.realtimeSinceStartup;
            packet.m_time = PhotonNetwork.ServerTimestamp / 1000.0f;
            packet.m_skids = IsSkidding;
            // Velocity and turn rate are sent as fractions of their maxima.
            packet.m_velocity = m_velocity / PropSpeed.m_maxVelocity; // 0-1
            packet.m_turnRate = m_currentTurnRate / PropSteering.m_maxTurn; // 0-1
            packet.m_honking = IsHonking;
            packet.m_shopLaunchState = (byte)m_networkShopAction;

            RaiseEventOptions options = new RaiseEventOptions();
            options.SequenceChannel = 1;

            if ( m_isAI == true )
            {
                // Only AI cars carry their view ID in the packet.
                packet.m_AI_ID = (uint)m_networkViewID;
            }

            PhotonNetwork.RaiseEvent( PhotonManager.EvtCode.Player.MOVEMENT, packet, false /*use no reliance mode*/, options );

            // With debug info on, each send also appends a line to a dump file: an asterisk, then
            // position, Euler angles and server timestamp, each to four decimals.
            if( m_debugNetworkInfo)
            {
                EnsureNetworkTR();

                m_networkDebugTR.WriteLine( string.Format( "*{0},{1},{2},{3},{4},{5},{6}", transform.position.x.ToString("F4"), transform.position.y.ToString("F4"), transform.position.z.ToString("F4"), transform.rotation.eulerAngles.x.ToString("F4"), transform.rotation.eulerAngles.y.ToString("F4"), transform.rotation.eulerAngles.z.ToString("F4"), ((float)PhotonNetwork.ServerTimestamp).ToString("F4") ) );
                m_networkDebugTR.Flush();
            }
        }
    }

    public bool IsNetworked
    {
        get
        {
            return m_isNetworked;
        }
    }

    public void QueueUpgrades( int val )
    {
        m_upgradesToCreate = val;
        // The count is stored with a wait flag set to 1; nothing is created here.
        m_upgradeWaitInstatiateNetwork = 1;
    }

    public int NetworkHealth
    {
        get
        {
            return m_networkCurrentHealth;
        }
    }

    public static void ClearActorSync()
    {
        m_networkActorDefinitions.Clear();
    }

    public static void ClearAllCars()
    {
        m_localCars.Clear();
        m_networkActorCars.Clear();
        m_networkViewCars.Clear();
    }

    /// <summary>
    /// Adds this car to the view-ID map and, when requested, to the actor map; Dictionary.Add
    /// throws if the same key is registered twice. Removing collision makes the rigidbody kinematic
    /// so network positions drive it.
    /// </summary>
    public void RegisterAsNetworkCar( int actorNr, int viewID, bool removeCollision, bool registerActor )
    {
        if( removeCollision )
        {
            GetComponent< Rigidbody > ().isKinematic = true;
        }

        if( registerActor )
        {
            m_networkActorCars.Add( actorNr, this );
        }

        m_networkViewCars.Add( viewID, this );

        m_isNetworked = true;
        m_networkActorID = actorNr;
        m_networkViewID = viewID;
    }

    /// <summary>
    /// Inserts or overwrites the nickname. If a car is registered for the actor, its label and
    /// leaderboard entry are updated immediately.
    /// </summary>
    public static void AddNickname( int actorID, string nickname )
    {
        if( m_registeredNicknames.ContainsKey( actorID ) )
        {
            m_registeredNicknames[actorID] = nickname;
        }
        else
        {
            m_registeredNicknames.Add( actorID, nickname );
        }

        if (Car.GetByActorNr(actorID) != null)
        {
            Game.Instance.UICarLabels.UpdateNickname(Car.GetByActorNr(actorID), nickname);
            Game.Instance.UILeaderboardManager.UpdateCar(Car.GetByActorNr(actorID));
        }
    }

    /// <summary>
    /// Tables without a "MakeModel" key are ignored. Otherwise the actor's definition is replaced,
    /// so GetDefinitionSync returns it even before a car or body exists. Paint is reapplied at once
    /// only when the car's body is already loaded.
    /// </summary>
    public static void ReceivePropsSync( int actorID, Hashtable hashTable )
    {
        if( !hashTable.ContainsKey( "MakeModel" ) )
        {
            return;
        }

        if( !m_networkActorDefinitions.ContainsKey( actorID ) )
        {
            m_networkActorDefinitions.Add( actorID, new CarInstanceDefinition( hashTable ) );
        }
        else
        {
            m_networkActorDefinitions[actorID] = new CarInstanceDefinition( hashTable );
        }

        Car car = Car.GetByActorNr( actorID );

        if( hashTable.ContainsKey( "Live" ) && Game.Instance != null && Game.Instance.UILeaderboardManager != null && car != null )
        {
            Game.Instance.UILeaderboardManager.UpdateCar( car );
        }

        if( car != null )
        {
            if( car.m_bodyLoaded )
            {
                car.UpdateFromGarageInfo( m_networkActorDefinitions[actorID] );
                car.ApplyPaintAndDecal();
            }
        }
    }

    public static bool HaveDefinitionSync( int actorID )
    {
        return m_networkActorDefinitions.ContainsKey( actorID );
    }

    public static CarInstanceDefinition GetDefinitionSync( int actorID )
    {
        if( !m_networkActorDefinitions.ContainsKey( actorID ) )
        {
            return null;
        }

        return m_networkActorDefinitions[actorID];
    }

    /// <summary>
    /// Same health rule as the packet path: only a rise above current health refreshes the damage
    /// visual.
    /// </summary>
    public void SetDesiredHealth( byte health )
    {
        m_networkDesiredHealth = health;

        if( m_networkCurrentHealth < m_networkDesiredHealth )
        {
            UpdateDamageVisual();
        }
    }

    /// <summary>
    /// Sends transforms on the sync timer and a region-of-interest pulse when the car changes cell
    /// or the pulse timer fires. It only does so for networked, active, fully loaded, living cars.
    /// </summary>
    public void TrySendNetwork()
    {
        if( m_isNetworked && gameObject.activeSelf && m_meshesLoaded && !m_dead )
        {
            if( MathExtensions.TimerTowardsZeroLazyRepeat( ref m_nextSyncSend ) )
            {
                SendTransform();

                // Re-adds the period until the timer is non-negative to keep a steady cadence:
                // with period 0.1 and a timer at -0.25 it ends at 0.05.
                while( m_nextSyncSend < 0 )
                {
                    m_nextSyncSend += m_propNetworking.m_syncFrequency;
                }
            }

            // Cell index is the offset position divided by cell size, clamped to the grid; for
            // example x = 250 with offset 0 and size 100 gives column 2.
            int roiX = Mathf.Clamp((int)((transform.position.x - Game.Instance.m_ROIOffset.x) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.x - 1));
            int roiZ = Mathf.Clamp((int)((transform.position.z - Game.Instance.m_ROIOffset.z) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.y - 1));
            // Packs column into the high byte and row into the low byte: column 3, row 5 gives
            // 0x0305 (773). Columns of 128 or more wrap to a negative short.
            short roi = (short)( ( roiX & 0xFF ) << 8 | ( roiZ & 0xFF ) );

            // did we move PVS regions?
            if( roi != m_lastSentROI || MathExtensions.TimerTowardsZeroLazyRepeat( ref m_nextROIPulseSend ) )
            {
                // The pulse carries the smashables recorded since the last pulse, so that list is
                // cleared only after sending.
                PhotonNetwork.RaiseEvent( PhotonManager.EvtCode.Player.ROI_PULSE, new object[] { m_networkViewID, roi, m_smashablesSmashed.ToArray(), GetAndSaveROIPulseTracking() }, true, RaiseEventOptions.Default );

                m_lastSentROI = roi;
                m_smashablesSmashed.Clear();
                m_nextROIPulseSend = m_propNetworking.m_ROIPulseSendFrequency;
            }
        }
    }

    /// <summary>
    /// Falls back in order: GameObject name with no bootstrap, the account nickname for the local
    /// player, a registered nickname for non-AI cars, then the stored nickname.
    /// </summary>
    public string Nickname
    {
        get
        {
            if( Bootstrap.Instance == null )
            {
                return name;
            }

            if( this == LocalPlayerCar )
            {
                return Bootstrap.Instance.PlayfabManager.Nickname;
            }
            else if( !m_isAI && m_registeredNicknames.ContainsKey( m_networkActorID ) )
            {
                return m_registeredNicknames[m_networkActorID];
            }

            if( m_nickname != string.Empty )
            {
                return m_nickname;
            }

            return m_nickname;
        }
    }

    public static int NetworkCarCount
    {
        get
        {
            return m_networkViewCars.Count;
        }
    }

    public Vector2 GetROISquare()
    {
        return Game.Instance.PositionToROI( transform.position );
    }

    /// <summary>
    /// A server time of -1 requests immediate deactivation. It is deferred to the last received
    /// transform if packets are still queued; UpdateNetworkVisual completes it once playback
    /// reaches that time.
    /// </summary>
    public void DeregisterForROI( float serverTime )
    {
        m_timeTillROIPoll = 0;

        // no timing, visually deactivate NOW
        if( serverTime == -1 )
        {
            // dont deregister if still updating?
            if( m_networkPacketQueue.Count == 0 )
            {
                VisualDeactivateROI();
            }
            else
            {
                m_unregisterVisualTime = m_lastTransformReceivedTime;
            }

            return;
        }

        // still haven't received data or ROI?
        if( m_lastTransformReceivedTime > serverTime || m_unregisterVisualTime > serverTime )
        {
            return;
        }

        // dont deregister if still updating?
        if( m_networkPacketQueue.Count == 0 )
        {
            VisualDeactivateROI();
        }

        // Recorded even when deactivation already happened, so older requests are rejected by the
        // check above.
        m_unregisterVisualTime = serverTime;
    }

    public bool IsDisabledForROI
    {
        get
        {
            return m_disabledForROI;
        }
    }

    /// <summary>
    /// Hides the chassis, shield, bullbar, target ring, label and nearby-player entry, and stops
    /// boosting. It only flags the car disabled rather than destroying it.
    /// </summary>
    public void VisualDeactivateROI()
    {
        if( m_chassisNode != null )
        {
            m_chassisNode.gameObject.SetActive( false );
        }

        DestroyShield();
        m_bullbar.gameObject.SetActive( false );

        TargetRing.Hide();

        Game.Instance.UICarLabels.RemoveLabel( this );
        m_disabledForROI = true;
        Game.Instance.UINearbyPlayers.RemoveCar( this );

        if( IsBoosting )
        {
            StopBoosting();
        }
    }

    /// <summary>
    /// Returns whichever non-local car the view dictionary enumerates first, or null if there is
    /// none.
    /// </summary>
    public static Car FirstOtherNetworkCar
    {
        get
        {
            foreach( KeyValuePair<int, Car> carPair in m_networkViewCars )
            {
                if( carPair.Value == m_localPlayerCar )
                {
                    continue;
                }

                return carPair.Value;
            }

            return null;
        }
    }

    public static Car GetByActorNr( int actorNr )
    {
        if( !m_networkActorCars.ContainsKey( actorNr ) )
        {
            return null;
        }

        return m_networkActorCars[actorNr];
    }

    public static Car GetByViewID(int viewID)
    {
        Car car = null;

        if (!m_networkViewCars.TryGetValue(viewID, out car))
        {
            return null;
        }

        return car;
    }

    /// <summary>
    /// Removes the player from both maps. It drops view-to-actor mappings for cars the actor owned
    /// and destroys AI cars owned by that actor. Those cars are collected first and destroyed after
    /// the scan. The player's own object is destroyed only when asked.
    /// </summary>
    public static void RemoveNetworkPlayer( int actorNr, bool destroyObject = true )
    {
        Car player;

        if (!m_networkActorCars.TryGetValue(actorNr, out player))
        {
            return;
        }

        m_networkActorCars.Remove( actorNr );

        if (m_networkViewCars.ContainsKey(player.NetworkViewID))
        {
            m_networkViewCars.Remove(player.NetworkViewID);
        }

        List<Car> carsToDestroy = new List<Car>();

        foreach (var car in m_networkViewCars)
        {
            if (car.Value.IsAI && car.Value.NetworkActorID == actorNr)
            {
                carsToDestroy.Add(car.Value);
            }

            if (car.Value.NetworkActorID == actorNr && m_carViewToActorMapping.ContainsKey(car.Value.NetworkViewID))
            {
                m_carViewToActorMapping.Remove(car.Value.NetworkViewID);
            }
        }

        foreach (var car in carsToDestroy)
        {
            GameObject.Destroy(car.gameObject);
        }

        if( destroyObject )
        {
            GameObject.Destroy( player.gameObject );
        }
    }

    public int NetworkActorID
    {
        get
        {
            return m_networkActorID;
        }
    }

    public int NetworkViewID
    {
        get
        {
            return m_networkViewID;
        }
    }

    /// <summary>
    /// Queued indices are sent with the next region pulse in TrySendNetwork.
    /// </summary>
    public void SmashedSmashableNetwork( short index )
    {
        m_smashablesSmashed.Add( index );
    }

    /// <summary>
    /// Lazily opens the debug dump on the desktop, with a file name prefixed by whether this car is
    /// local, and keeps it open for later writes.
    /// </summary>
    private void EnsureNetworkTR()
    {
        if (m_networkDebugTR == null)
        {
            string name = "My";

            if (!m_isLocal)
            {                
                name = "Other";
            }

            m_networkDebugTR = File.CreateText(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/" + name + "NetworkDump-" + DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + ".txt");
        }
    }

	public void FlashWhite( float time )
	{
		// A flash is ignored while another is still running, so it neither restarts nor extends
		// the current one.
		if( m_bodyLoaded == false || m_returnToDefaultMaterialTimer > 0 )
		{
			return;
		}

		SetOverrideMaterial( m_whiteMaterial );

		m_returnToDefaultMaterialTimer = time;
	}

	public void FlashRed( float time )
	{
		if( m_bodyLoaded == false || m_returnToDefaultMaterialTimer > 0 )
		{
			return;
		}

		SetOverrideMaterial( m_redMaterial );

		m_returnToDefaultMaterialTimer = time;
	}

	public void UpdateMaterials()
	{
		// Once the flash timer runs down, the backed-up materials are restored.
		if( MathExtensions.TimerTowardsZeroLazy( ref m_returnToDefaultMaterialTimer ) )
		{
			SetOverrideMaterial( null );
		}
	}

	/// <summary>
	/// Passing a material paints every body slot and the axles and wheels with it. Passing null
	/// restores the body's backed-up materials and the texture material on axles and wheels.
	/// </summary>
	public void SetOverrideMaterial( Material material )
	{
		Material paintMat = m_carTexturesMaterial;

		// The backup is taken on first use from the body's shared materials and kept for every
		// later restore.
		if( m_backupMaterials == null )
		{
			m_backupMaterials = this.GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;
		}

		if (material != null)
		{
			paintMat = material;

			Material[] flashMaterials = new Material[m_backupMaterials.Length];
			for (int i = 0; i < flashMaterials.Length; ++i)
			{
				flashMaterials[i] = material;
			}

			this.GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = flashMaterials;
		}
		else
		{
			this.GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = m_backupMaterials;
		}


		m_axles[0].GetComponent<MeshRenderer>().sharedMaterial = paintMat;
		m_axles[1].GetComponent<MeshRenderer>().sharedMaterial = paintMat;

		for (CarWheel.Index i = CarWheel.Index.First; i < CarWheel.Index.Max; ++i)
        {
            GetWheel(i).Node.transform.GetComponent<MeshRenderer>().sharedMaterial = paintMat;
        }
    }

	public void ApplyPaintAndDecal()
	{
		// ApplyBRDF sets the decal again when the body is loaded; calling it here also stores the
		// index if it is not.
		SetDecal( m_carDefinition.m_decal );
		ApplyBRDF();
		m_appliedPaint = true;
	}

	/// <summary>
	/// Gradient paints use their second backing colour; otherwise this falls back to the bottom
	/// colour. A missing car definition is taken from the synced actor definitions.
	/// </summary>
	public Color GetTopLBColor()
	{
		var definition = m_carDefinition;
		if( definition == null )
		{
			definition = GetDefinitionSync( NetworkActorID );
		}

		if( definition.m_color != -1 && m_propVisual.m_paintInfo[definition.m_color].m_useGradient )
		{
			return m_propVisual.m_paintInfo[definition.m_color].m_backingColor2;
		}
		else
		{
			return GetBottomBRDFColor();
		}
	}

	/// <summary>
	/// Colour index -1 means unpainted and maps to gray.
	/// </summary>
	public Color GetBottomBRDFColor( int color )
	{
		if( color == -1 )
		{
			return Color.gray;
		}

		return m_propVisual.m_paintInfo[color].m_backingColor;
	}

	public Color GetTextColor( int color )
	{
		if( color == -1 )
		{
			return Color.white;
		}

		return m_propVisual.m_paintInfo[color].m_textColor;
	}

	public Color GetBottomBRDFColor()
	{
		var definition = m_carDefinition;
		if( definition == null )
		{
			definition = GetDefinitionSync( NetworkActorID );
		}

		if( definition.m_color == -1 )
		{
			return Color.gray;
		}

		return m_propVisual.m_paintInfo[definition.m_color].m_backingColor;
	}

	public Color GetTextColor()
	{
		var definition = m_carDefinition;
		if( definition == null )
		{
			definition = GetDefinitionSync( NetworkActorID );
		}

		if( definition.m_color == -1 )
		{
			return Color.white;
		}

		return m_propVisual.m_paintInfo[definition.m_color].m_textColor;
	}

	public bool HasAppliedPaint
	{
		get
		{
			return m_appliedPaint;
		}
	}

	private void ColoriseMesh( Mesh mesh )
	{
		// Writes one uniform vertex colour, the bottom paint colour, into every vertex. The false
		// argument keeps the mesh data readable after upload.
		Color32[] colors = new Color32[mesh.vertexCount];

		Color32 backingColor = this.GetBottomBRDFColor();

		for( int i = 0; i < mesh.vertexCount; ++i )
		{
			colors[i] = backingColor;
		}

		mesh.colors32 = colors;
		mesh.UploadMeshData( false );
	}

	private void ApplyMaskingToMaterial( Material m )
	{
		// Only cars shown in a masked UI list get the depth-offset and comparison overrides.
		if( ForMaskedUIList )
		{
			m.SetFloat( "_Offset", -50000 );
			m.SetFloat( "_Comp", 4 );
		}
	}

	/// <summary>
	/// Applies paint, ghost materials, vertex colours and decal to the loaded body. It is skipped
	/// when the meshes were already colourised with the current bottom colour.
	/// </summary>
	private void ApplyBRDF()
	{
		if( m_bodyLoaded && Bootstrap.Instance != null )
		{
			int team = this.Team;

			if( m_meshesColorised && m_meshesColor == this.GetBottomBRDFColor() )
			{
				return;
			}

			m_meshesColorised = true;

			m_meshesColor = this.GetBottomBRDFColor();

			// During the tutorial the local car uses the tutorial's joining team, or team 3 when
			// none is set.
			if ( !Bootstrap.Instance.PlayfabManager.DoneTutorial && this == LocalPlayerCar)
            {
                // in tutorial, reorg ATLAS
                if(Bootstrap.Instance.m_tutorialJoinTeam == -1)
                {
                    team = 3;
                }
                else
                {
                    team = Bootstrap.Instance.m_tutorialJoinTeam;
                }
            }

			Color teamColor = Bootstrap.Instance.InventoryManager.m_teams[team].m_teamColor;
			teamColor.a = 0.4f;

			ApplyMaskingToMaterial( m_carPaintMaterial );

			if( m_carDefinition.m_color != -1 )
			{
				// Selects the centre of the colour's 1/64 band: colour 5 gives 5/64 + 1/128 =
				// 0.0859375.
				m_carPaintMaterial.SetFloat( "_BRDFIndex", m_carDefinition.m_color / 64.0f + ( 1.0f/128.0f ) );
				if( PropVisual.m_paintInfo[m_carDefinition.m_color].m_paintTexture != null )
				{
					m_carPaintMaterial.SetTexture( "_PaintTex", PropVisual.m_paintInfo[m_carDefinition.m_color].m_paintTexture );
				}
				else
				{
					m_carPaintMaterial.SetTexture( "_PaintTex", m_paintTex );
				}

				m_carPaintMaterial.SetFloat( "_AnimateSpeed", PropVisual.m_paintInfo[m_carDefinition.m_color].m_animateSpeed );
			}
			else
			{
				// Unpainted cars use the centre of the last band and paint-type preset 1.
				m_carPaintMaterial.SetFloat( "_BRDFIndex", (63.0f / 64.0f ) + ( 1.0f/128.0f ) );
				SetMaterialSliders( 1 );
			}

			if( m_ghostObject != null )
			{
				Material[] mats = this.GetBodyMeshMeshObject().GetChild( 0 ).GetComponent< MeshRenderer > ().sharedMaterials;
				for( int i = 0; i < mats.Length; ++i )
				{
					mats[i] = m_ghostMaterial;
				}
				this.GetBodyMeshMeshObject().GetChild( 0 ).GetComponent< MeshRenderer > ().sharedMaterials = mats;
			}

			for( CarWheel.Index i = CarWheel.Index.First; i < CarWheel.Index.Max; ++i )
			{
				GetWheel( i ).Node.transform.GetChild( 0 ).GetComponent< MeshRenderer > ().sharedMaterial = m_ghostMaterial;

				this.ColoriseMesh( GetWheel( i ).Node.transform.GetChild( 0 ).GetComponent< MeshFilter >().mesh );
			}

			// Must run before the axle array is indexed below.
			EnsureAxlesAndSuspension();

			m_axles[0].GetChild( 0 ).GetComponent< MeshRenderer >().sharedMaterial = m_ghostMaterial;
			this.ColoriseMesh( m_axles[0].GetChild( 0 ).GetComponent< MeshFilter >().mesh );

			m_axles[1].GetChild( 0 ).GetComponent< MeshRenderer >().sharedMaterial = m_ghostMaterial;
			this.ColoriseMesh( m_axles[1].GetChild( 0 ).GetComponent< MeshFilter >().mesh );

			SetDecal( m_carDefinition.m_decal );

			// The renderer is taken from the component itself when it has no children, else from
			// its first child. Only slots whose material name starts with "CarPaint" are swapped
			// for this car's paint material.
			for( int i = 0; i < ComponentCountActive; ++i )
			{
				Transform c = null;

				if( ComponentActive(i).childCount == 0 && ComponentActive(i).GetComponent< MeshRenderer >() != null)
				{
					c = ComponentActive(i);
				}
				else if( ComponentActive(i).childCount != 0 && ComponentActive(i).GetChild( 0 ).GetComponent< MeshRenderer >() != null)
				{
					c = ComponentActive(i).GetChild( 0 );
				}

				if( c != null )
				{
					Material[] mats = null;

					mats = c.GetComponent< MeshRenderer >().sharedMaterials;

					for (int j = 0; j < mats.Length; ++j)
					{
						if (mats[j].name.StartsWith("CarPaint"))
						{
							mats[j] = m_carPaintMaterial;
						}
					}

					// sharedMaterials returns a copy of the array, so the edited array must be
					// assigned back.
					c.GetComponent< MeshRenderer >().sharedMaterials = mats;
				}
			}
		}
	}

	public void SetDecal( int decal )
	{
		// The index is stored even when the body or bootstrap is missing, so it is remembered for
		// later application.
		m_decalIndex = decal;

		if( m_bodyNode == null )
		{
			return;
		}

		if( Bootstrap.Instance == null )
		{
			return;
		}

		// An index of -1 or past the end of the decal list clears the texture and disables the
		// DECALS keyword.
		if( decal == -1 || decal >= Bootstrap.Instance.InventoryManager.GetItemList( InventoryManager.ItemGroup.Decals ).Count )
		{
			m_carPaintMaterial.SetTexture( "_MainTex", null );
			m_carPaintMaterial.DisableKeyword ( "DECALS" );

		}
		else
		{
			m_carPaintMaterial.SetTexture( "_MainTex", Bootstrap.Instance.InventoryManager.GetItemList( InventoryManager.ItemGroup.Decals )[decal].m_texture );
			m_carPaintMaterial.SetColor("_MainTint", Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals)[decal].m_decalColor );
			m_carPaintMaterial.EnableKeyword ( "DECALS" );
		}
	}

	public void SetMaterialSliders( int sliders )
	{
		if( Bootstrap.Instance == null )
		{
			return;
		}

		// Looks up a paint-type preset by index and forwards its six shading values to the
		// overload.
		var paint = Bootstrap.Instance.InventoryManager.m_paintTypes[sliders];

		SetMaterialSliders( paint.m_specColor, paint.m_specPower, paint.m_glossiness, paint.m_falloffSpread, paint.m_reflectionAmount, paint.m_reflectionPower );
	}
}
