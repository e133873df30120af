/*
 * Drives a car through its lifetime: Start builds wheels, resets springs, caches input preferences
 * and adds the car to m_allCarsList, and OnDestroy removes it from the car lists and maps it
 * belongs to. Each frame, Update runs timers and visuals, waits for definition sync and mesh
 * loading, applies paint once, and creates upgrades from a packed bitfield. It then runs input or
 * AI and physics, but only for a local car outside the shop. FixedUpdate runs wheel collision,
 * jump or network visuals, the damage wobble and suspension. Death goes from KillWhenHit (marking)
 * through SafetyKill or DelayedKill to Kill, which hides the car and spawns the explosion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Car : MonoBehaviour
{
	/// <summary>
	/// Returns the nearest car within maxDistance (inclusive) that is not this car, not a friend,
	/// active and alive, or null if none qualifies. Cars from m_networkViewCars and m_localCars
	/// compete for the same minimum, so a local AI car can beat a networked one.
	/// </summary>
	public Car FindClosestOtherTeam(float maxDistance)
	{
		// Starting at float.MaxValue lets the first qualifying car always pass the strict
		// less-than test.
		float minDistance = float.MaxValue;
		Car closestCar = null;

		foreach (KeyValuePair<int,Car> kvp in m_networkViewCars)
		{
			if ( kvp.Value == null )
			{
				continue;
			}

			if (kvp.Value == this)
			{
				continue;
			}

			if (!kvp.Value.gameObject.activeSelf)
			{
				continue;
			}

			if (IsFriend(kvp.Value))
			{
				continue;
			}

			// A networked car in any shop kinematic state cannot be targeted.
			if (kvp.Value.NetworkShopState != KinematicState.None)
			{
				continue;
			}

			if (kvp.Value.IsDead)
			{
				continue;
			}

			if (kvp.Value.IsDisabledForROI)
			{
				continue;
			}

			float distanceTo = Vector3.Distance(kvp.Value.transform.position, transform.position);
			// Ties keep the earlier car because the second test is strict. With maxDistance 20,
			// cars at 12 and 8 give 8; a car at 25 is rejected.
			if (distanceTo <= maxDistance && distanceTo < minDistance)
			{
				minDistance = distanceTo;
				closestCar = kvp.Value;
			}
		}

		// Be sure to check for non authority AI too.
		foreach (Car candidateCar in m_localCars)
		{
			// Local cars are filtered only by null, friendship, identity, active state and death;
			// shop state and ROI are not checked in this loop.
			if( candidateCar == null)
			{
				continue;
			}

			if(IsFriend(candidateCar))
			{
				continue;
			}

			if (candidateCar == this)
			{
				continue;
			}

			if (!candidateCar.gameObject.activeSelf)
			{
				continue;
			}

			if (candidateCar.IsDead)
			{
				continue;
			}

			float distanceTo = Vector3.Distance(candidateCar.transform.position, transform.position);
			if (distanceTo <= maxDistance && distanceTo < minDistance)
			{
				minDistance = distanceTo;
				closestCar = candidateCar;
			}
		}

		return closestCar;
	}
	public void SetHealing(bool val)
	{
		m_healing = val;
	}
	/// <summary>
	/// True only when angular speed is at most 5, physics is on and m_velocity is below 0.1. An
	/// angular velocity magnitude of 6 gives false whatever the speed.
	/// </summary>
	public bool IsIdling
	{
		get
		{
			if (AngularVelocity.magnitude > 5.0f)
			{
				return false;
			}

			if (!m_physicsOn)
			{
				return false;
			}

			if (m_velocity >= 0.1f)
			{
				return false;
			}

			return true;
		}
	}
	void Start()
	{
		// The design helper child is removed at runtime so it never shows in play.
		if (transform.FindChild("(design helper)") != null)
		{
			Destroy(transform.FindChild("(design helper)").gameObject);
		}
		// Only load the standard car parts if they are neither loaded nor being loaded.
		if ((m_carStandardParts == null) && (m_carStandardPartsRequest == null))
		{
			LoadStandardParts();
		}

		m_allCarsList.Add(this);

		// Current and desired health both start at 3, and the damage visual is refreshed to match.
		m_networkCurrentHealth = 3;
		m_networkDesiredHealth = 3;
		UpdateDamageVisual();

		m_tokenChanceIn = m_propCurrency.m_startTokenChance;

		// Mathf.Sign gives 1 for zero or positive input and -1 for negative, so each wobble
		// direction is independently ±1.
		m_wobbleRollSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
		m_wobblePitchSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));

		// Builds one CarWheel per index from First up to, but not including, Max, so m_wheels must
		// hold at least Max entries.
		for (CarWheel.Index index = CarWheel.Index.First; index < CarWheel.Index.Max; ++index)
		{
			m_wheels[(int)index] = new CarWheel(index, this);
		}

		// This only logs and Start carries on, so a missing property shows up later as a null
		// reference.
		if (m_propBraking == null || m_propSteering == null || m_propSpeed == null || m_propSuspensionLowered == null || m_propSuspensionNormal == null || m_propSuspensionRaised == null || m_propCollision == null ||
			m_propEffects == null || m_propVisual == null || m_propAI == null || m_propCurrency == null || m_propWeapons == null || m_bullbar == null)
		{
			Debug.LogError("Car has a missing property! Something's gone wrong with the prefab!");
		}

		m_boostAmmo = PropWeapons.m_boostStartingAmmo;

		m_rigidBody = GetComponent<Rigidbody>();
		if (m_rigidBody == null)
		{
			Debug.LogError("Cannot find RigidBody on this car!");
		}

		m_rollSpring.Reset();
		m_pitchSpring.Reset();
		m_bobSpring.Reset();

		// Cache some settings and prefs
		m_inputSwipeControl = PlayerPrefs.GetInt("InputControlType", 1) == 1;

		// Stored as a multiplier: pref 0 (the default) gives 1.0, any other value gives -1.0.
		m_inputInversion = PlayerPrefs.GetInt("InputInversion", 0) == 0 ? 1.0f : -1.0f;

		m_carInputSensitivity = PlayerPrefs.GetFloat("InputSensitivity", 1.0f);

		m_inputSwipeBrake = PlayerPrefs.GetInt("InputSwipeBrake", 1) == 1 && m_inputSwipeControl; // Swipe brake is only valid on swipe controls

		m_inputSwipeBoost = PlayerPrefs.GetInt("InputSwipeBoost", 1) == 1 && m_inputSwipeControl; // Swipe boost is only valid on swipe controls

		m_allowHorns = PlayerPrefs.GetInt("AllowHorns", 1) == 1;
	}
	public void ResetHealth()
	{
		// -1 in m_explodeSource means no recorded killer; KillWhenHit and SafetyKill test for it.
		// UpdateDamageVisual is not called here.
		m_networkDesiredHealth = m_networkCurrentHealth = 3;
		m_explodeSource = -1;
		Debug.Log ("Reset health");
		if (m_wheelSparks != null)
		{
			Destroy(m_wheelSparks.gameObject);
			m_wheelSparks = null;
		}
	}

	void OnDisable ()
	{
		StopAudio();
	}

	void OnDestroy()
	{
		// Unregisters the car from each list and map it was added to, so lookups by view or actor
		// ID stop returning a destroyed car.
		m_allCarsList.Remove (this);

		if (Game.Instance != null && Game.Instance.UINearbyPlayers != null)
		{
			Game.Instance.UINearbyPlayers.RemoveCar(this);  
		}

		// For AI cars the actor-ID entries are left untouched.
		if( m_isAI == false )
		{
			// Cleanup here
			if( m_networkActorID!=-1 && m_networkActorCars.ContainsKey(m_networkActorID) )
			{
				m_networkActorCars.Remove(m_networkActorID);
			}

			if( m_networkActorDefinitions.ContainsKey(m_networkActorID) )
			{
				m_networkActorDefinitions.Remove(m_networkActorID);
			}
			// Do not destroy in this case just remove from the lists. 
		}

		if( IsNetworked && m_carViewToActorMapping.ContainsKey(this.NetworkViewID) )
        {
            m_carViewToActorMapping.Remove(this.NetworkViewID);
        }

		if( m_networkViewID!=-1 && m_networkViewCars.ContainsKey(m_networkViewID) )
		{
			m_networkViewCars.Remove(m_networkViewID);
		}

		if( LocalPlayerCar != null )
		{
			LocalPlayerCar.RemoveEnemyBound(this);
		}

		DestroyShield();

		if( Game.Instance != null && Game.Instance.m_miniMap != null )
		{
			Game.Instance.m_miniMap.FireExplosion(this);
		}

		// Clean up critical stuff.

		if (m_currentWeapon != null)
		{
			Destroy (m_currentWeapon.gameObject);
		}

		if( m_networkDebugTR != null )
		{
			m_networkDebugTR.Close();
			m_networkDebugTR.Dispose();
		}

		if(m_localCars.Contains(this) )
		{
			m_localCars.Remove(this);

		}

		// Runs after RemoveEnemyBound, so LocalPlayerCar is still usable above even when this car
		// is the local player.
		if( this == m_localPlayerCar )
		{
			m_localPlayerCar = null;
		}

		// Hit effects are detached while keeping their world position, so they outlive the car
		// instead of being destroyed with its hierarchy.
		foreach( Transform hitEffect in m_registeredHitEffects )
		{
			if( hitEffect!=null )
			{
				// Don't destroy outstanding hit effects.
				hitEffect.SetParent(null, true);
			}
		}

		if (m_meshColliderConcave != null)
		{
			Destroy(m_meshColliderConcave);
		}
		StopAudio();
	}

	/// <summary>
	/// Read by Update, where a remote car updates its vertical velocity, and by FixedUpdate, where
	/// it keeps suspension running even when the car is disabled for ROI.
	/// </summary>
	bool m_forDeathScene = false;

	public bool ForDeathScene
	{
		get
		{
			return m_forDeathScene;
		}

		set
		{
			m_forDeathScene = value;
		}
	}

	public List<Car> AllCars
	{
		get
		{
			return m_allCarsList;
		}
	}

	/// <summary>
	/// UI cars are excluded from sinking in Update.
	/// </summary>
	bool m_forUI = false;
	public bool ForUI
	{
		get
		{
			return m_forUI;
		}
		set
		{
			m_forUI = value;
		}
	}

	bool m_forMaskedUIList = false;

	// For list class renders.
	public bool ForMaskedUIList
	{
		get
		{
			return m_forMaskedUIList;
		}
		set
		{
			m_forMaskedUIList = value;
		}
	}

	public Transform GetChassis()
	{
		return m_chassisNode;
	}

	public CarWheel GetWheel(CarWheel.Index index)
	{
		return m_wheels[(int)index];
	}
	public bool IsLocal
	{
		get
		{
			return m_isLocal;
		}
	}

	public bool HaveLineOfSight(Car other)
	{
		return true;
	}

	/// <summary>
	/// Gives the unit direction from this car toward source in this car's local space, with x
	/// negated. A source straight to the local right (+x) gives (-1,0,0); matching positions give a
	/// zero vector.
	/// </summary>
	public Vector3 HitDirectionVectorFrom(Car source)
	{
		Vector3 dir = transform.InverseTransformDirection( (source.transform.position - transform.position).normalized );
		dir.x = -dir.x;

		return dir;
	}

	/// <summary>
	/// The To variants use the opposite direction, from the target toward this car, with the same x
	/// flip.
	/// </summary>
	public Vector3 HitDirectionVectorTo(Car target)
	{
		Vector3 dir = transform.InverseTransformDirection( (transform.position - target.transform.position).normalized );
		dir.x = -dir.x;

		return dir;
	}

	public Vector3 HitDirectionVectorFrom(Vector3 source)
	{
		Vector3 dir = transform.InverseTransformDirection( (source - transform.position).normalized );
		dir.x = -dir.x;

		return dir;
	}

	public Vector3 HitDirectionVectorTo(Vector3 target)
	{
		Vector3 dir = transform.InverseTransformDirection( (transform.position - target).normalized );
		dir.x = -dir.x;

		return dir;
	}

	/// <summary>
	/// Unlike OnDestroy, this returns every registered effect to its pool after clearing its car
	/// link, then empties the list. Each entry must be non-null and carry SelfReturnToPool.
	/// </summary>
	public void ResetHitEffects()
	{
		foreach( Transform hitEffect in m_registeredHitEffects )
		{
			hitEffect.GetComponent<SelfReturnToPool>().m_car = null;
			hitEffect.GetComponent<SelfReturnToPool>().ReturnToPool();
		}
		m_registeredHitEffects.Clear();
	}

	/// <summary>
	/// Update copies only position and rotation onto the weapon, so its scale is set here
	/// separately.
	/// </summary>
	public void SetScale(Vector3 scale)
	{
		transform.localScale = scale;
		if (m_currentWeapon != null)
		{
			m_currentWeapon.transform.localScale = scale;
		}
	}
	/// <summary>
	/// Freezes the car for a cinematic: input off, particles paused, animators disabled, rigidbody
	/// kinematic, networking stopped, and boost, speed and turning zeroed.
	/// </summary>
	public void PauseForCinematic()
	{
		m_inputEnabled = false;
		foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>())
		{
			ps.Pause();
		}
		foreach (Animator a in transform.GetComponentsInChildren<Animator>())
		{
			a.enabled = false;
		}
		foreach (TrailRenderer t in transform.GetComponentsInChildren<TrailRenderer>())
		{
			// A trail lifetime of 1,000,000 seconds keeps existing trail segments from fading
			// while paused.
			t.time = 1000000f;
		}

		m_rigidBody.isKinematic = true;

		m_isNetworked = false;

		if (IsBoosting)
		{
			m_boostTimer = 0.0f;
		}

		m_isAccelerating = false;
		m_velocity = 0.0f;
		m_currentTurnRate = 0.0f;
		m_velocityOverrideFactor = 0.0f;

		m_cinematic = true;
	}

	/// <summary>
	/// Timers, weapon and shield placement, sinking and tokens always run. A remote non-AI
	/// networked car returns early until its definition sync exists, and again on the frame its
	/// body load starts. The rest waits for meshes, a dead car stops after audio, and input, AI and
	/// physics run only for a local car outside the shop.
	/// </summary>
	void Update()
	{
		m_timeAlive += Time.deltaTime;

		if( this == LocalPlayerCar)
		{
			UpdatePOI();
		}
			
		// update weapon (maybe do this in weapon update with a parent reference without the .transform)
		if (m_currentWeapon != null)
		{
			if (IsDisabledForROI)
			{
				// A car disabled for ROI parks its weapon far away instead of deactivating it.
				m_currentWeapon.transform.position = new Vector3(10000.0f, 10000.0f, 10000.0f);
			}
			else if (m_weaponNode != null)
			{
				m_currentWeapon.transform.position = m_weaponNode.transform.position;
				m_currentWeapon.transform.rotation = m_weaponNode.transform.rotation;
			}
		}
		if ( m_bodyLoaded )
		{
			if (m_crownInstance == null)
			{
				// The crown is created once, under the weapon node, and shown only while the
				// leaderboard position is 1.
				m_crownInstance = Instantiate (m_crown, m_weaponNode, false);
			}
			m_crownInstance.gameObject.SetActive (LeaderboardPosition == 1);

			UpdateMaterials();

			UpdateMonsterStatus();
		}
		if( m_bodyLoaded && m_shieldInstance != null)
		{
			m_shieldInstance.transform.position = m_weaponNode.transform.position + m_shieldPrefab.transform.position;
			m_shieldInstance.transform.rotation = m_weaponNode.transform.rotation;
			if (IsMyCar)
			{
				// For the player's own car, the shield is hidden by zero scale while in any shop
				// state.
				m_shieldInstance.transform.localScale = NetworkShopState == KinematicState.None ? Vector3.one : Vector3.zero;
			}
		}
		if(MathExtensions.TimerTowardsZeroLazy(ref m_shieldTimer))
		{
			DestroyShield();
		}

		// The sink effect fires once per car, guarded by m_hasSunk, when the car drops below y =
		// -2.8.
		if (transform.position.y < -2.8f && m_hasSunk == false && ForUI == false)
		{
			m_hasSunk = true;
			CreateSinkObject();
		}

		// tokens
		if (m_isInShop == false && Tokens < m_propCurrency.m_maxTokens)
		{
			// The token chance falls linearly and is floored at m_tokenMinChance. Chance 0.5,
			// m_tokenTimeDown 0.1 per second and a 0.5 s frame give 0.45.
			m_tokenChanceIn = Mathf.Max (m_propCurrency.m_tokenMinChance, m_tokenChanceIn - m_propCurrency.m_tokenTimeDown * Time.deltaTime);
		}

		// Update from the metadata if we can.
		if (false == IsLocal && m_isNetworked && m_isAI == false )
		{
			if ( HaveDefinitionSync(m_networkActorID) == false )
			{
				return;
			}

			// Body loading starts once from the synced garage info; later frames go on to
			// CheckMeshesLoading.
			if (m_bodyLoadRequest == null && m_bodyLoaded == false)
			{
				UpdateFromGarageInfo(GetDefinitionSync(m_networkActorID));
				return;
			}
		}
		if (CheckMeshesLoading() == false)
		{
			return;
		}
		UpdateCachedUpgrades ();
		
		if (Weapon != null && Weapon.IsSetup == false)
		{
			Weapon.SetupPostLoad();
		}
		CheckComponentLoading ();

		if (m_appliedPaint == false)
		{
			// Definition priority is the AI instance definition, then the inventory car for a
			// local car with none, then the synced network definition. Paint is applied only once
			// one is found.
			if (m_AIInstanceDefinition != null)
			{
				m_carDefinition = m_AIInstanceDefinition;
			}
			else if( m_isLocal && m_carDefinition == null)
			{
				m_carDefinition = Bootstrap.Instance.InventoryManager.CurrentCar;
			}
			else if( HaveDefinitionSync(m_networkActorID) )
			{	
				m_carDefinition = GetDefinitionSync(m_networkActorID);
			}

			if( m_carDefinition != null )
			{
				ApplyPaintAndDecal();
			}
		}

		if (IsDisabledForROI == false)
		{
			foreach (CarWheel wheel in m_wheels)
			{
				wheel.UpdateCollisionVisual(SuspensionSettings.m_gutterHeight);
			}
		}

		// After all we can start to instantiate the upgrades.
		if (m_upgradeWaitInstatiateNetwork > 0)
		{
			// Delays upgrade creation by one frame per count.
			m_upgradeWaitInstatiateNetwork--;
		}
		else if (m_upgradesToCreate != 0)
		{
			// m_upgradesToCreate packs 2-bit levels: bits 0–15 hold 8 slots, and bits 16–29 hold 7
			// more. Level 0 means skip. A mask of 9 (binary 1001) gives slot 0 level 1 and slot 1
			// level 2.
			for (int i = 0; i < 8; ++i)
			{
				if ((m_upgradesToCreate & (3 << i * 2)) != 0)
				{
					int level = (m_upgradesToCreate >> i * 2) & 3;
					AddNetworkUpgrade(i, level, false); // new
				}
			}
			for (int i = 0; i < 7; ++i)
			{
				// A mask of 0x10000 gives i = 0 with level 1 in this group.
				if ((m_upgradesToCreate & (3 << (i * 2 + 16))) != 0)
				{
					int level = (m_upgradesToCreate >> (i * 2 + 16)) & 3; // Gets the 2 bits we want, shift right by 16, then by index.
					AddNetworkUpgrade(i, level, true); // old
				}
			}
			// Cleared so each upgrade is created only once.
			m_upgradesToCreate = 0;
		}

		UpdateAudio();

		if (IsDead) // Do to here, because we still need to do the upgrade stuff to make sure that the 0 upgrade are gone
		{
			return;
		}

		UpdateUpgradePFX();

		TickDownUpgrades ();

		if (m_isLocal && !m_isInShop)
		{
			UpdateBoostTimer();

			if (m_kinematicTracking)
			{
				UpdateKinematicTrack();
			}
			else
			{
				if (!m_isAI)
				{
					if (m_inputEnabled)
					{
						ReadLocalInput();

						// A high-latency connection forces a brake every frame after input is
						// read.
						if( Bootstrap.Instance!=null && Bootstrap.Instance.PhotonManager.IsHighLatency )
						{
							Brake ();
						}
					}
				}
				else
				{
					DoAI ();
				}

				if (Game.Instance != null)
				{
					// Road correction is computed for players and for AI with no helpers active;
					// otherwise m_roadCorrection keeps its previous value.
					if (m_isAI == false || m_AIHelpersActive == 0)
					{
						m_roadCorrection = Game.Instance.RoadManager.GetCorrectionAngle(transform.position, transform.rotation.eulerAngles.y, PropSteering.m_correctionMaxDistance, PropSteering.m_correctionMaxAngle);
					}
				}

				UpdatePhysics();
			}
		}

		if (m_isLocal == false && ForDeathScene == true)
		{
			UpdateYChangeVelocity();
		}
		// In the shop, a local car still runs physics even though input and AI are skipped.
		if (m_isLocal && m_isInShop)
		{
			UpdatePhysics();
		}

		if (m_debugNetworkInfo)
		{
			// Appends one CSV line per frame with position, Euler angles and Time.time to four
			// decimals, and flushes it at once.
			EnsureNetworkTR();
			Vector3 position = transform.position;
			Vector3 angles = transform.rotation.eulerAngles;
			m_networkDebugTR.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6}",
				position.x.ToString("F4"), position.y.ToString("F4"), position.z.ToString("F4"),
				angles.x.ToString("F4"), angles.y.ToString("F4"), angles.z.ToString("F4"),
				Time.time.ToString("F4")));
			m_networkDebugTR.Flush();
		}

		if (IsDisabledForROI == false)
		{
			UpdateSkids();
			UpdateBrakeLights();
			UpdateAxles();
		}
	}
	/// <summary>
	/// Does nothing until chassis and body are loaded and the car is alive. Local cars run wheel
	/// collision (unless disabled for ROI) and jump physics; remote cars update their network
	/// visual.
	/// </summary>
	void FixedUpdate()
	{
		if (m_chassisLoaded == false || m_bodyLoaded == false || m_dead)
		{
			return;
		}
			
		if (IsDisabledForROI == false && IsLocal)
		{
			foreach (CarWheel wheel in m_wheels)
			{
				wheel.UpdateCollision(SuspensionSettings.m_gutterHeight);
			}
		}
			
		if (m_isLocal)
		{
			UpdateJumpPhysics();
		}
		else
		{
			UpdateNetworkVisual();
		}

		if (IsDisabledForROI == false || ForDeathScene == true )
		{
			if (m_networkCurrentHealth == 0)
			{
				// At zero health the wobble amplitude is sqrt(1 - d²) with d = m_wobbleDistance -
				// 1, a half circle peaking at m_wobbleDistance 1. A value of 0.4 gives d = -0.6
				// and 0.8 × m_damageWobbleAmount.
				float distFromCenter = m_wobbleDistance - 1.0f;
				m_damageRoll = m_wobbleRollSign * Mathf.Sqrt(1.0f - distFromCenter * distFromCenter) * m_propVisual.m_damageWobbleAmount;
				m_damagePitch = m_wobblePitchSign * Mathf.Sqrt(1.0f - distFromCenter * distFromCenter) * m_propVisual.m_damageWobbleAmount;
			}
			else
			{
				m_damageRoll = 0.0f;
				m_damagePitch = 0.0f;
			}
			UpdateSuspension();

			// Only update the wheel turning when the car is loaded
			UpdateWheelTurning();
		}

		if (m_collisionEnterThisFrame && m_wallCollisions == 1) // Only if we're hitting a wall for the first time
		{
			DoWallKickInternal();
		}

		// Reset every physics step, so the first-wall test above looks at one step at a time.
		m_collisionEnterThisFrame = false;
		m_wallCollisions = 0;
	}
	public int Health
	{
		get
		{
			return m_networkCurrentHealth;
		}
	}

	public void RepickWobbleSign()
	{
		m_wobbleRollSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
		m_wobblePitchSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
	}

	/// <summary>
	/// Marks the car dead and hides it at once. The score term is multiplied by 0, so the
	/// collectible count is m_deathCollectibleLimit.Clamp of 0. Non-AI cars go to the death camera
	/// and menu.
	/// </summary>
	public void JustExplodeLocal(bool withExplosion = true)
	{
		m_dead = true;
		gameObject.SetActive(false);

		if( m_currentWeapon!=null )
		{
			m_currentWeapon.DestroyMe();
		}

		if( withExplosion )
		{
			Transform explosion = Instantiate (m_propVisual.m_carExplosion, transform.position, transform.rotation, null);
			explosion.GetComponent<CarExplosion>().Explode(VelocityVector, (int)m_propWeapons.m_deathCollectibleLimit.Clamp(m_propWeapons.m_scoreToCollectibleDeath*0), null, this);
		}

		if( m_isAI == false )
		{
			m_carDefinition.m_playerName = Bootstrap.Instance.PlayfabManager.Nickname;
			Game.Instance.GoToMenuAfterDeath();
			Game.Instance.GoToDeathCam();
		}
	}

	public void CreateSinkObject()
	{
		Vector3 newPos = transform.position;
		// The splash sits at a fixed height of -2.54 and uses the prefab's own rotation; the sink
		// object copies the car's pose and takes the ghost mesh.
		newPos.y = -2.54f;
		Instantiate(m_propVisual.m_carSplash,
			newPos, m_propVisual.m_carSplash.rotation, null);

		Transform sink = Instantiate (m_propVisual.m_carSink, transform.position, transform.rotation, null);
		sink.GetComponent<MeshFilter>().sharedMesh = m_ghostMesh;
		m_propAudio.m_splashDeath.Play(transform, false);
	}

	/// <summary>
	/// Marks the car dead and deactivates it, which SafetyKill checks. The collectible count is the
	/// clamp of m_scoreToCollectibleDeath × score. The local player loses all tokens.
	/// </summary>
	public void Kill(int score, Car source)
	{
		m_dead = true;
		gameObject.SetActive(false);

		// -2 is set by DelayedKill when the killer is the tutorial-style local source.
		if(m_explodeSource == -2 )
		{
			Game.Instance.UICarLabels.RemoveLabel(this);
		}

		if (Game.Instance.m_miniMap != null)
		{
			Game.Instance.m_miniMap.FireExplosion(this);
		}

		Transform explosion = Instantiate (m_propVisual.m_carExplosion, transform.position, transform.rotation, null);
        explosion.GetComponent<CarExplosion>().Explode(VelocityVector, (int)m_propWeapons.m_deathCollectibleLimit.Clamp(m_propWeapons.m_scoreToCollectibleDeath * score), source, this);

		if (m_currentWeapon != null)
		{
			m_currentWeapon.DestroyMe();
		}

		foreach (GameObject obj in m_damageVisualEffects)
		{
			obj.SetActive(false);
		}

		if (this == LocalPlayerCar)
		{
			m_tokens = 0;
			Game.Instance.UILeaderboardManager.ClearTokens();
		}
	}

	/// <summary>
	/// Only marks the car; the kill itself comes later through SafetyKill or DelayedKill. The first
	/// killer is taken when none is set, but the local player's view ID always wins: killers {5, 7}
	/// give 7 if the local ID is 7, and stay 5 if it is 9.
	/// </summary>
	public void KillWhenHit(int[] killer, int score, int lbPosition)
	{
		m_markedForDeath = true;

		for (int i = 0; i < killer.Length; i++)
		{
			if (killer[i] == LocalPlayerCar.NetworkViewID || m_explodeSource == -1)
			{
				m_explodeSource = killer[i];
			}
		}
		m_explodeScore = score;
		m_explodeFirstPlace = (lbPosition == 1);

		if (this == LocalPlayerCar)
		{
			// The local player schedules SafetyKill four seconds later.
			Invoke("SafetyKill", 4f);
		}
	}

	public void SafetyKill()
	{
		// Skipped once Kill has deactivated the car.
		if( gameObject.activeSelf == false )
		{
			return;
		}

		if (m_explodeSource != -1)
		{
			StartCoroutine(DelayedKill(0f, m_explodeSource, m_explodeScore));
			// The source moves into m_explodedSource for GetKillerCar, and m_explodeSource is
			// reset so a later call cannot repeat the kill.
			m_explodedSource = m_explodeSource;
			m_explodeSource = -1;

			if (this == LocalPlayerCar)
			{
				Game.Instance.GoToDeathCam();
				Game.Instance.GoToMenuAfterDeath();
			}
		}

	}

	public void SetAssistKill(int killer)
	{
		m_assistSource = killer;
	}

	public Car GetKillerCar()
	{
		// Only a non-negative view ID that still resolves to a car is returned, so -1 and -2 give
		// null.
		if (m_explodedSource >= 0 && GetByViewID(m_explodedSource) != null )
		{
			return GetByViewID(m_explodedSource);
		}

		return null;
	}

	/// <summary>
	/// Waits, removes the weapon, resolves the killer (-2 means the local player) and calls Kill.
	/// It then credits the local player as killer or assist and records the killer's definition
	/// when the dead car is the local player's.
	/// </summary>
	public IEnumerator DelayedKill(float waitTime, int killer, int score)
	{
		yield return new WaitForSeconds(waitTime);

		RemoveWeaponNetwork();

		Car sourceCar = null;
		if (killer == -2)
		{
			sourceCar = LocalPlayerCar;
			m_explodeSource = -2;
		}
		else
		{
			sourceCar = GetByViewID(killer);
		}

		Kill(score, sourceCar);

		// Score 100 with first-place multiplier F gives (int)(100 × F), truncated toward zero.
		int killerScore = (int)(score * (m_explodeFirstPlace ? Constant.FirstPlacePointsMultiplier : Constant.WreckedPointsMultiplier));

		if (killer == -2)
		{
			Game.Instance.CheckTutorialAIDead();
		}

		// The local player gets kill credit here or, failing that, assist credit below, never
		// both.
		if (killer == -2 || killer == LocalPlayerCar.NetworkViewID)
		{
			Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "You Killed", Nickname);

			m_carDefinition.m_playerName = Nickname;

  			if (m_explodeFirstPlace)
  			{
  				m_carDefinition.m_isMonster = true;
  			}

            Bootstrap.Instance.RewardManager.AddCarKilled(m_carDefinition);

			m_propAudio.m_youWrecked.Play(null, false);
            Bootstrap.Instance.ComboManager.AddCombo("kill", gameObject.GetInstanceID(), 1);


			if(SceneManagerHelper.ActiveSceneName != "tutorial") // Don't give score for killing the tutorial car.
			{

				LocalPlayerCar.AddScore(killerScore);
				Game.Instance.UIWreckedPointHandler.CreateMessage(killerScore, WeaponInstance.HitType.Hit, transform);
			}

		}
		else if (m_assistSource == LocalPlayerCar.NetworkViewID)
		{
			Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "Assist", Nickname);

			// Assist points are the already multiplied killerScore scaled again.
			killerScore = (int)(killerScore * Constant.AssistPointsMultiplier);

			LocalPlayerCar.AddScore(killerScore);
			Game.Instance.UIWreckedPointHandler.CreateMessage(killerScore, WeaponInstance.HitType.Hit, transform);
		}

		if (this == LocalPlayerCar && GetByViewID(killer) != null ) //Killer got to us
		{
			GetByViewID(killer).m_carDefinition.m_playerName = GetByViewID(killer).Nickname;
			if (this != GetByViewID(killer) ) //This way we can respawn mopeds
			{
				Bootstrap.Instance.m_killerDefinition = GetByViewID(killer).m_carDefinition;
				if (GetByViewID(killer).IsMonster)
				{
					Bootstrap.Instance.m_killerDefinition.m_isMonster = true;
				}
			}
            Game.Instance.StartHUDFade(1.5f, .5f);
            Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "Killed By", GetByViewID(killer).Nickname);
		}
	}

	public bool IsDead
	{
		get
		{
			return m_dead;
		}
		set
		{
			m_dead = value;
		}
	}

	public bool IsMarkedForDeath
	{
		get
		{
			return m_markedForDeath;
		}
	}

	public int LeaderboardPosition
	{
		get
		{
			return m_lbPosition;
		}
		set
		{
			m_lbPosition = value;
		}
	}

	public bool InShop
	{
		get
		{
			return m_isInShop;
		}
	}
}
