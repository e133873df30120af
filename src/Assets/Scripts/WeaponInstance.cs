/*
 * Runs one car's mounted weapon. It builds the gun model, tracks ammo and reload, finds and drops
 * targets for AI cars, and turns each shot into rolled misses, hits and crits that play out as
 * rockets or tracers. Fire either rolls the result locally and starts the FireLocal coroutine, or,
 * for a networked target, raises a fire request; FireNetworkRemote later runs the same coroutine
 * with a received result. Setup, or SetupPreload followed by SetupPostLoad, must run before
 * Update, which reads m_car and m_definition every frame. Fire, FireLocal and Update share
 * m_firing, m_reloadTime and m_tapQueued: a tap that arrives while the car is busy is queued, and
 * Update replays it once reload ends.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Object = System.Object;

/// <summary>
/// Lives on the weapon's own GameObject. DestroyMe destroys that object and then tells the car
/// through RemoveWeapon.
/// </summary>
public class WeaponInstance : MonoBehaviour
{
	/// <summary>
	/// Outcome of one attack within a shot. ShuffledHitType pairs each outcome with the damage
	/// points it carries, which is 0 for Miss.
	/// </summary>
	public enum HitType
	{
		Miss,
		Hit,
		Critical
	}

	WeaponProperties m_definition;
	Car m_car;
	/// <summary>
	/// Current target. The AI path in Update and FireAt both set it, and LoseTarget is what clears
	/// it.
	/// </summary>
	Car m_target;
	/// <summary>
	/// Seconds of reload left. FireLocal sets it only after the warm-up wait ends, and Update
	/// counts it down; Reloading is true while it is above 0.
	/// </summary>
	float m_reloadTime;
	bool m_gotLock;
	/// <summary>
	/// Running total of attacks fired, raised by m_attacksPerShot after each shot, so that spawn
	/// points and ammo meshes rotate between shots. With 4 spawn points and 2 attacks per shot, the
	/// first shot uses points 0 and 1 and the second uses 2 and 3.
	/// </summary>
	int m_currentAmmoFiring;
	/// <summary>
	/// True from Fire until FireLocal's warm-up wait is over.
	/// </summary>
	bool m_firing;
	/// <summary>
	/// Set when the perk-adjusted starting ammo is 0. That weapon then never spends ammo and is
	/// never removed for running out.
	/// </summary>
	bool m_infiniteAmmo;
	/// <summary>
	/// Seconds a blocked fire request stays pending. Update decays it and fires once the car is
	/// free or reload ends.
	/// </summary>
	float m_tapQueued;
	WeaponVisual m_weaponVisualDef;
	Transform m_weaponVisual;
	WeaponTargettingLaser m_weaponAiming;
	MasterAudioLoopLink m_weaponDeployAudioLink;
	/// <summary>
	/// One material shared by every mesh of the local player's gun, tinted each frame from reload
	/// progress.
	/// </summary>
	Material m_localMaterialCopy;
	/// <summary>
	/// Ammo in raw units. Each attack removes m_ammoConsumedPerAttack, so the onscreen count is
	/// m_ammo divided by that amount.
	/// </summary>
	int m_ammo;
	bool m_setup;
	public bool IsSetup { get { return m_setup; } }

	/// <summary>
	/// Seconds locked on without firing, capped at m_timeToTapToFireUI and reset on firing or on
	/// target loss.
	/// </summary>
	float m_timeWithoutTap;
	bool m_firedThisTarget;
	/// <summary>
	/// Object that the rotator turns toward. It is cleared when reload ends.
	/// </summary>
	GameObject m_turretTrack;

	/// <summary>
	/// When true, this weapon holds a camera depth texture user, which is released at the end of
	/// reload or in DestroyMe.
	/// </summary>
	bool m_isUsingDepth;

	/// <summary>
	/// Points every MeshRenderer under visualBase at a single material. The first renderer's
	/// sharedMaterial is copied into newMaterial, and every later renderer reuses that copy. If
	/// newMaterial is already non-null on entry, no copy is made. Passing it by ref keeps the one
	/// copy through the recursion. GetComponentsInChildren already returns nested renderers, so the
	/// recursion visits them again and assigns the same material.
	/// </summary>
	public void CloneMaterials(Transform visualBase,ref Material newMaterial)
	{
		var meshes = visualBase.transform.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer m in meshes)
		{
			if(newMaterial == null)
			{
				newMaterial = new Material(m.sharedMaterial);
			}
			m.sharedMaterial = newMaterial;
		}

		foreach(Transform t in visualBase)
		{
			CloneMaterials(t,ref newMaterial);
		}
	}

	/// <summary>
	/// Does both setup steps at once.
	/// </summary>
	public void Setup(Car car, WeaponProperties definition)
	{
		SetupPreload(car, definition);
		SetupPostLoad();
	}
	
	/// <summary>
	/// Only stores the car and the definition; the weapon does nothing useful until SetupPostLoad
	/// runs.
	/// </summary>
	public void SetupPreload(Car car, WeaponProperties definition)
	{
		m_car = car;
		m_definition = definition;
	}

	public void ShowGetTitle()
	{
	}

	/// <summary>
	/// Resets ammo to the perk-adjusted starting value. Expects m_weaponVisualDef to be set, which
	/// SetupPostLoad does only when the gun prefab carries a WeaponVisual. Refill gets a count of
	/// shots: 12 ammo at 3 per attack refills 4.
	/// </summary>
	public void FullAmmo()
	{
		m_ammo = m_car.GetPerkIntValue(m_definition.m_startingAmmo, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_startingAmmo", Definition.name);
		if (m_weaponVisualDef.m_ammoUI!=null && m_car == Car.LocalPlayerCar)
		{
			Game.Instance.m_onscreenAmmo.Refill(m_ammo / m_definition.m_ammoConsumedPerAttack);
		}
	}

	/// <summary>
	/// Builds the gun model, reads the starting ammo and sets up the local player's ammo UI. The
	/// order matters: m_ammo must be known before SetUpAmmo, and the visual must exist before
	/// CloneMaterials.
	/// </summary>
	public void SetupPostLoad()
	{
		m_setup=true;
		ShowGetTitle();
		if(m_definition.m_equipForceEffect != null)
		{
			m_car.ApplyForceEffect(m_definition.m_equipForceEffect, 1f);
		}

		// A perk-adjusted starting ammo of 0 marks the weapon as having infinite ammo.
		m_ammo = m_car.GetPerkIntValue(m_definition.m_startingAmmo, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_startingAmmo", Definition.name);
		if (m_ammo == 0)
			m_infiniteAmmo=true;

		if(m_definition.m_visualGun != null)
		{
			// Spawned at the origin, then parented with worldPositionStays false, so the prefab's
			// own local pose is kept relative to the weapon.
			m_weaponVisual = Instantiate(m_definition.m_visualGun, Vector3.zero,Quaternion.identity);
			m_weaponVisual.SetParent(transform,false);

			// dirty hax for not adding to shared material :/
			if(m_car == Car.LocalPlayerCar && m_definition.m_useReloadCurve)
			{
				CloneMaterials(m_weaponVisual,ref m_localMaterialCopy);
			}

			MoveToLayer(m_weaponVisual.transform, Layers.Car);
			if(m_weaponVisual.GetComponent<WeaponVisual>() != null)
			{
				m_weaponVisualDef = m_weaponVisual.GetComponent<WeaponVisual>();
				if(m_definition.m_aimingObject != null && m_car == Car.LocalPlayerCar)
				{
					if (m_weaponVisualDef.m_instaniateTapParent != null)
					{
						// Only the local player's car gets the aiming object, and only when the
						// visual provides a parent for it.
						m_weaponAiming = Instantiate(m_definition.m_aimingObject, m_weaponVisualDef.m_instaniateTapParent, false);
						// A Z scale of 0 flattens the aiming object along its local forward axis.
						m_weaponAiming.transform.localScale = new Vector3(1, 1, 0);
					}
				}

				// right - very specific section. This needs to be done to enable/disable mesh corresponding
				// to ammo value.
				if(m_weaponVisualDef.m_ammoUI != null)
				{
					if(m_car == Car.LocalPlayerCar) // is this the local player?
					{
						if (!m_infiniteAmmo)
						{
							// Integer division gives whole shots: 10 ammo at 3 per attack shows 3.
							Game.Instance.m_onscreenAmmo.SetUpAmmo(m_ammo / m_definition.m_ammoConsumedPerAttack);
						}
					}
				}
			}
		}


	}

	public WeaponProperties Definition
	{
		get
		{
			return m_definition;
		}
	}
	
	/// <summary>
	/// Sets the layer on root and every descendant, depth first.
	/// </summary>
	void MoveToLayer(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		foreach(Transform child in root)
		{
			MoveToLayer(child, layer);
		}
	}

	/// <summary>
	/// Runs in this order each frame: AI target upkeep, the local player's target rings, lock and
	/// queued-tap handling, turret rotation, speed override, reload tint, end-of-reload work, and
	/// finally decay of the queued tap.
	/// </summary>
	void Update()
	{
		
		if (m_car.IsAI)
		{
			if (m_target == null)
			{
				// AI cars look for a new target only while not in the shop state.
				if (m_car.NetworkShopState == Car.KinematicState.None)
				{
					m_target = m_car.FindClosestOtherTeam(m_definition.m_lockOnRange);
				}
			}
			else
			{
				// The target is dropped when it goes out of lock range, dies, is disabled, or when
				// either car enters the shop state.
				if (Vector3.Distance(m_car.transform.position, m_target.transform.position) > m_definition.m_lockOnRange ||
				    m_target.IsDead || m_target.IsDisabledForROI || m_target.NetworkShopState != Car.KinematicState.None || m_car.NetworkShopState != Car.KinematicState.None)
				{
					LoseTarget();
				}
			}
		}
		// important: game UI stuff
		if(m_car == Car.LocalPlayerCar) // set up the UI
		{
			if(Firing)
			{
				// While firing, only the current target's ring stays shown and every other car's
				// ring is hidden.
				for (int i = 0; i < Car.m_allCarsList.Count; i++)
				{
					Car carInList = Car.m_allCarsList[i];
					if (carInList == m_target)
					{
						carInList.TargetRing.Show(false);
					}
					else
					{
						carInList.TargetRing.Hide();
					}
				}
			}
			else if (m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(false);
			}
			else if (!m_car.IsFiring && !m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(true);
			}
		}
		if(m_target != null) // this occurs regardless, targetting works on AI too
		{
			if (m_car.IsAI)
			{
				// AI cars count as locked as soon as they have a target; players get their lock
				// through FireAt.
				m_gotLock = true;
			}

			// A queued tap is retried every frame while there is ammo, but fires only once the car
			// is neither firing nor reloading.
			if(m_tapQueued > 0f)
			{
				if(m_ammo > 0 || m_infiniteAmmo)
				{
					if (!m_car.IsFiring && !m_car.IsReloading)
					{
						m_tapQueued = 0f;
						Fire();
					}
				}
			}

			if(m_car == Car.LocalPlayerCar)
			{
				if(m_gotLock && !m_firedThisTarget)
				{
					// Counts up only after a lock and before the first shot at this target,
					// stopping at the UI threshold.
					if(m_timeWithoutTap < m_car.PropWeapons.m_timeToTapToFireUI)
					{
						m_timeWithoutTap += Time.deltaTime;
					}
				}
			}
		}
		
		// rotator
		if(m_weaponVisualDef != null && m_weaponVisualDef.m_rotatorTransform != null)
		{
			Quaternion q;

			// When nothing is tracked, or the tracked object sits exactly on the car so the look
			// direction would be zero, the rotator returns to its parent's rotation.
			if(m_turretTrack!=null && m_turretTrack.transform.position != m_car.transform.position)
				q = Quaternion.AngleAxis(m_car.transform.rotation.y,Vector3.up) * Quaternion.LookRotation((m_turretTrack.transform.position - m_car.transform.position).normalized,Vector3.up);
			else
				q = m_weaponVisualDef.m_rotatorTransform.parent.rotation;

			// Turning is capped per frame: a track rate of 180 degrees per second at 60 fps allows
			// 3 degrees per frame.
			m_weaponVisualDef.m_rotatorTransform.rotation = Quaternion.RotateTowards(m_weaponVisualDef.m_rotatorTransform.rotation
			                                                                         , q
	                                                                         , m_definition.m_trackRate * Time.deltaTime);
		}
		
		if(m_car == Car.LocalPlayerCar)
		{
			// car speed
			if(Firing && m_definition.m_minCarSlowdown != 1f)
			{
				// While firing, speed falls linearly toward m_minCarSlowdown. With a minimum of
				// 0.4 and a slowdown time of 2, it drops 0.3 per second, so after 0.5 s from 1 it
				// is 0.85, and it never goes below 0.4.
				float speed = m_car.GetVelocityOverride();
				
				float difference = 1f - m_definition.m_minCarSlowdown;
				float differencePerSecond = difference / m_definition.m_carSlowdownTime;
				
				speed = Mathf.Max(m_definition.m_minCarSlowdown, speed - (differencePerSecond * Time.deltaTime));
				
				m_car.SetVelocityOverride(speed);
			}
			else
			{
				// When not firing, speed is set straight back to the perk-adjusted carrying speed,
				// with no ramp.
				m_car.SetVelocityOverride(m_car.GetPerkFloatValue(m_definition.m_carSpeedWhenCarrying, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_carSpeedWhenCarrying", m_definition.name));
			}
		}
		
		// update local hax material
		if(m_localMaterialCopy != null)
		{
			// Progress runs from 0 when reload starts to 1 when it is done. The curve value lowers
			// the green and blue channels, so a lower amount shows a redder gun.
			float amount = 1f - m_car.PropVisual.m_reloadRedCurve.Evaluate(1f - (m_reloadTime / m_definition.m_reloadTime));
			// An empty magazine forces the untinted (1,1,1) colour.
			if(m_ammo == 0 && !m_infiniteAmmo)
				amount = 1f;
			
			m_localMaterialCopy.SetColor("_MainTint", new Color(1f,amount,amount));
		}

		// reload... no tap
		if(MathExtensions.TimerTowardsZeroLazy(ref m_reloadTime))
		{
			// car is done attacking, remove tracking
			if(m_isUsingDepth)
			{
				m_isUsingDepth = false;
				Game.Instance.Camera.RemoveDepthTextureUser();
			}
			
			m_turretTrack = null;
			if(m_weaponVisualDef != null && m_weaponVisualDef.m_cooldownSystem != null)
				m_weaponVisualDef.m_cooldownSystem.Stop();
			
			// Shows again every ammo mesh that FireProjectileVisual hid shot by shot.
			if(m_weaponVisualDef != null && m_weaponVisualDef.m_ammoVisualTransforms != null && m_weaponVisualDef.m_ammoVisualTransforms.Length > 0)
			{
				for(int i = 0; i < m_weaponVisualDef.m_ammoVisualTransforms.Length; i++)
				{
					MeshRenderer ammoPartRenderer = m_weaponVisualDef.m_ammoVisualTransforms[i].GetComponent<MeshRenderer>();
					if(ammoPartRenderer != null)
					{
						ammoPartRenderer.enabled = true;
					}
				}
			}
			
			if(m_ammo == 0 && !m_infiniteAmmo) // zero ammo - destroy
			{
				if(m_car == Car.LocalPlayerCar && m_definition.m_showOutOfAmmo)
				{
			
					Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.AMMO,m_definition.m_uiColour,m_definition.m_bottomOutOfAmmoString);
					m_definition.m_outOfAmmoAudioLink.Play();
				}

				// The decouple animation plays only when a state name is set.
				if(m_definition.m_decoupleStateName != string.Empty)
				{
					m_weaponVisualDef.m_animator.Play(m_definition.m_decoupleStateName,0,0f);
				}				
				// Network removal at 1.5 s comes before the local destroy at 2.5 s, which leaves
				// the decouple animation time to play. Invoke looks methods up by name, so
				// renaming either method breaks this.
				Invoke("DestroyMe",2.5f);
				Invoke("NetworkDestroy",1.5f);
			}
			else if(m_tapQueued > 0f)
			{
				m_tapQueued = 0f;
				Fire();
			}

		}
		
		// Example: with m_maxTimeQueueFire at 0.3, a tap that is not replayed within 0.3 s is
		// dropped.
		if(m_tapQueued > 0f)
			m_tapQueued = Mathf.Max(0f,m_tapQueued-Time.deltaTime);
	}
	
	/// <summary>
	/// Only the local player's car raises the remove event; for other cars this does nothing.
	/// </summary>
	public void NetworkDestroy()
	{
		if(Bootstrap.Instance != null && m_car == Car.LocalPlayerCar) // borrow this
		{
			PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.REMOVE_WEAPON, m_car.NetworkViewID, true, RaiseEventOptions.Default);
		}
	}
	
	/// <summary>
	/// Tears down in this order: hides the rings, releases the depth user, destroys the visual,
	/// restores local speed to 1, stops the deploy loop, and destroys this object. Destroy takes
	/// effect at the end of the frame, so the RemoveWeapon call after it still runs.
	/// </summary>
	public void DestroyMe()
	{
		m_car.SetClosestTargetRings(false);
		
		if(m_isUsingDepth)
		{
			m_isUsingDepth = false;
			Game.Instance.Camera.RemoveDepthTextureUser();
		}

		if(m_weaponVisual != null)
		{
			Destroy(m_weaponVisual.gameObject);
		}

		if(m_car == Car.LocalPlayerCar)
		{
			m_car.SetVelocityOverride(1f);
		}


		m_weaponDeployAudioLink.Stop();
		Destroy(gameObject);
		m_car.RemoveWeapon();
    }
	
	/// <summary>
	/// Looks up the perk-adjusted starting ammo again on every call and compares it with the
	/// current ammo.
	/// </summary>
	public bool HasFullAmmo
	{
		get
		{
			return (m_ammo == m_car.GetPerkIntValue(m_definition.m_startingAmmo, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_startingAmmo", Definition.name));
		}
	}
	
	/// <summary>
	/// Builds one entry per attack, in the order misses, hits, crits, then shuffles them so the
	/// visuals play in random order. Counts of 1 miss, 2 hits and 1 crit give [Miss 0, Hit p, Hit
	/// p, Crit c] before shuffling.
	/// </summary>
	Tuple<HitType,int>[] ShuffledHitType(WeaponFireResult wfr)
	{
		Tuple<HitType,int>[] hitTypes = new Tuple<HitType, int>[wfr.m_misses + wfr.m_hits + wfr.m_crits];
		for(int i = 0 ; i < wfr.m_misses;i++)
		{
			hitTypes[i] = new Tuple<HitType, int>(HitType.Miss,0);
		}
		
		for(int i = 0 ; i < wfr.m_hits;i++)
		{
			hitTypes[i + wfr.m_misses] = new Tuple<HitType, int>(HitType.Hit,wfr.m_hitPnts);
		}
		
		for(int i = 0 ; i < wfr.m_crits;i++)
		{
			hitTypes[i + wfr.m_misses + wfr.m_hits ] = new Tuple<HitType, int>(HitType.Critical,wfr.m_critPnts);
		}
		
		RandomExtensions.Shuffle<Tuple<HitType,int>>(new System.Random(),hitTypes);
		return hitTypes;
	}

	public bool HasAmmo
	{
		get
		{
			return (m_ammo != 0 || m_infiniteAmmo);
		}
	}

	public bool InifiniteAmmo
	{
		get
		{
			return m_infiniteAmmo;
		}
	}

	/// <summary>
	/// Player entry point. It does nothing in the shop state or on high latency. The target flash
	/// and the force effect apply even when Fire only queues the tap or refuses to fire.
	/// </summary>
	public void FireAt(Car target)
	{
		if (m_car.NetworkShopState != Car.KinematicState.None)
		{
			return;
		}

		if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
		{
			return;
		}

		m_target = target;
		m_gotLock = true;
		Fire();
		if (target == null) Debug.LogError("Target is null, wtf...");
		target.FlashRed(m_car.PropVisual.m_redFlashTime);
		if (m_car.PropWeapons.m_tapFireEffect != null)
			target.ApplyForceEffect(m_car.PropWeapons.m_tapFireEffect, 1.0f);
	}

	/// <summary>
	/// Starts one shot. A busy car queues it; otherwise ammo is spent and the outcome is either
	/// sent over the network or rolled here and played by FireLocal.
	/// </summary>
	public void Fire()
	{
		// While reloading or firing, the tap is queued for m_maxTimeQueueFire seconds instead of
		// firing.
		if (m_car.IsReloading || m_car.IsFiring )
		{
			m_tapQueued = m_car.PropWeapons.m_maxTimeQueueFire;
			return;
		}

		// No shot with an empty magazine or at a dead target; nothing is queued in that case.
		if ((m_ammo == 0 && !m_infiniteAmmo) || (m_target != null && m_target.IsDead))
			return;
		
		// tracking
		if(m_target != null)
		{
			if(!m_car.IsAI)
			{
				m_target.TargetRing.GetComponent<TargetRingNewAnimations>().StartShootingNew();
			}
			m_turretTrack = m_target.gameObject;
		}

		if(m_definition.m_instantiateTap != null && m_weaponVisualDef.m_instaniateTapParent != null)
		{
            Instantiate(m_definition.m_instantiateTap, m_weaponVisualDef.m_instaniateTapParent.position,
                m_definition.m_instantiateTap.rotation * m_weaponVisualDef.m_instaniateTapParent.rotation,
                m_weaponVisualDef.m_instaniateTapParent);
		}

		bool github72 = false;
		// Ammo is not spent in the tutorial scene or with infinite ammo, and it floors at 0: 2
		// ammo at 3 per attack leaves 0.
		if(!github72 && SceneManagerHelper.ActiveSceneName != "tutorial" && !m_infiniteAmmo)
			m_ammo =  Mathf.Max(0,m_ammo - m_definition.m_ammoConsumedPerAttack);
		
		// fire!
		m_firedThisTarget = true;
		m_timeWithoutTap = 0f;

		m_firing = true;
		
		// Networked targets are resolved remotely from a request; every other case is rolled
		// locally.
		if (Bootstrap.Instance != null && m_car.IsLocal && m_target != null && m_target.IsNetworked)
		{
			var wfr = new WeaponFireRequest();
			wfr.m_senderViewID = m_car.NetworkViewID;
			wfr.m_weaponID = m_definition.CRC;
			// The fire time is the server time plus warm-up in milliseconds (0.5 s adds 500), so
			// receivers can wait for the rest of the warm-up.
			wfr.m_time = PhotonNetwork.ServerTimestamp + (int) (m_definition.m_warmUpTime*1000);
					
			if (m_target != null)
			{
				wfr.m_targetViewID = m_target.NetworkViewID; 
				// Distance is sent as a fraction of m_projectileAccuracyMaxDist.
				wfr.m_distance = Vector3.Distance(m_target.transform.position, m_car.transform.position) / m_definition.m_projectileAccuracyMaxDist;
			}
			else
			{
				wfr.m_targetViewID = -1;
			}

			if (m_definition.m_weaponType == WeaponProperties.WeaponType.HitScan)
			{
				float minAngle, maxAngle;
				// Hitscan requests carry the target's angular span instead of a result.
				GetAnglesHitScan(m_target, out minAngle, out maxAngle);
				wfr.m_minAngle = minAngle;
				wfr.m_maxAngle = maxAngle;
			}

			PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.FIRE_WEAPON,wfr, true, new RaiseEventOptions());
		}
		else // local
		{
			var wfr = new WeaponFireResult();
			
			// Points are a third of the damage and are cast to byte: 90 damage gives 30, and
			// damage of 768 or more wraps around.
			wfr.m_hitPnts = (byte) (m_definition.m_damagePerImpact/3);
			wfr.m_critPnts = (byte) (m_definition.m_critDamage/3);
			
			if (m_definition.m_weaponType == WeaponProperties.WeaponType.Projectile)
			{
				// Projectiles use the perk-adjusted attack count, while hitscan uses the raw
				// m_attacksPerShot.
				GetHMCProjectiles(m_car.GetPerkIntValue(m_definition.m_attacksPerShot,PerkDefinition.PerkItem.ApplyTo.Weapon, "m_attacksPerShot", m_definition.name), out wfr.m_misses,out wfr.m_hits,out wfr.m_crits);
			}
			else
			{
				GetHCMHitscan(m_target, m_definition.m_attacksPerShot, out wfr.m_misses,out wfr.m_hits,out wfr.m_crits);
			}
			
			StartCoroutine(FireLocal(m_target, m_definition.m_warmUpTime, wfr));
		}
	}
	
	/// <summary>
	/// Plays a shot whose result came from the network. An inactive object cannot run coroutines,
	/// so it returns early. An unknown view ID gives a null target, which FireLocal treats as
	/// firing at nothing.
	/// </summary>
	public void FireNetworkRemote(int target, WeaponFireResult fireResult)
	{
		if (!gameObject.activeSelf)
		{
			Debug.LogWarning("Remote weapon failed - object disabled");
			return;
		}

		if(Car.GetByViewID(target) != null)
		{
			m_turretTrack = Car.GetByViewID(target).gameObject;
		}

		// Remaining warm-up in seconds: fire time 10500 at server time 10200 gives 0.3 s. A late
		// event gives a negative wait.
		float waitTime = (fireResult.m_time - PhotonNetwork.ServerTimestamp )/1000.0f;
		StartCoroutine(FireLocal(Car.GetByViewID(target), waitTime, fireResult));
	}

	/// <summary>
	/// Triggers the warm-up animation and stretches it across waitTime: a 1 s animation with a 0.5
	/// s wait plays at speed 2. A negative wait leaves the speed unchanged, and a wait of exactly 0
	/// gives infinite speed from the float division.
	/// </summary>
	void StartLocalFire(float waitTime)
	{
		if(m_weaponVisualDef == null || m_weaponVisualDef.m_animator == null)
			return;

		m_weaponVisualDef.m_animator.SetTrigger(m_definition.m_warmupTrigger);
		float lengthOfDeployAnimation = m_definition.m_warmupAnimation.length;
		if (waitTime >= 0)
		{
			m_weaponVisualDef.m_animator.speed = lengthOfDeployAnimation/waitTime;
		}

		// The loop link is kept in m_weaponDeployAudioLink so DestroyMe can stop it.
		m_definition.m_deployAudioLink.PlayLoop(m_weaponVisualDef.transform, ref m_weaponDeployAudioLink);
	}

	/// <summary>
	/// Shared by local and remote shots. It records the fire positions, runs the warm-up, then
	/// starts reload, applies damage and effects, and spawns one visual per attack.
	/// </summary>
	IEnumerator FireLocal(Car target, float waitTime, WeaponFireResult fireResult)
	{
		if (target == Car.LocalPlayerCar)
		{
			Car.LocalPlayerCar.AddAttackerForPOI(m_car);
		}
		
		m_car.m_lastNetworkWeaponFirePos = new Vector3(fireResult.m_sourceX, fireResult.m_sourceY, fireResult.m_sourceZ);
		if (target!=null)
			target.m_lastNetworkWeaponFirePos = new Vector3(fireResult.m_destX, fireResult.m_destY, fireResult.m_destZ);
		
		StartLocalFire(waitTime);
		yield return new WaitForSeconds(waitTime);
		
		// Reload starts only after warm-up, so Reloading is false during warm-up; m_firing covers
		// that span instead.
		m_reloadTime = m_definition.m_reloadTime;
		if(m_weaponVisualDef != null && m_weaponVisualDef.m_cooldownSystem != null)
			m_weaponVisualDef.m_cooldownSystem.Play();
		
		if(m_weaponVisualDef != null)
		{
			m_weaponVisualDef.m_animator.speed = 1f;
			m_weaponVisualDef.m_animator.SetTrigger(m_definition.m_fireTrigger);
		}

		// Networked targets and locally invincible targets take no damage here.
		if (target != null && !target.IsNetworked && !target.IsLocalInvincible)
		{
			// Damage uses the full per-impact values, not the divided points: 2 hits at 90 deal
			// 180.
			target.DoLocalDamage(fireResult.m_hits*m_definition.m_damagePerImpact, m_car);
			target.DoLocalDamage(fireResult.m_crits*m_definition.m_critDamage, m_car);			
		}

		bool debugInfinite = false;

		if (m_car == Car.LocalPlayerCar)
		{
			if(m_weaponVisualDef.m_ammoUI != null &&
			   !debugInfinite && SceneManagerHelper.ActiveSceneName != "tutorial" && !m_infiniteAmmo)
				Game.Instance.m_onscreenAmmo.SpendAmmo();
		}


		if (m_definition.m_fireForceEffect != null)
		{
			if (target == null) 
			{
				m_car.ApplyForceEffect(m_definition.m_fireForceEffect, 1.0f);
			}
			else
			{
				// With a target, the recoil is pushed along the direction from it.
				m_car.ApplyForceEffect(m_definition.m_fireForceEffect, m_car.HitDirectionVectorFrom(target), 1.0f);
			}

			if (m_car == Car.LocalPlayerCar)
				Game.Instance.Camera.ApplyForceEffect(m_definition.m_fireForceEffect,1.0f);
		}
		
		m_firing = false;
		var hitTypes = ShuffledHitType(fireResult);
		switch (m_definition.m_weaponType)
		{
		case WeaponProperties.WeaponType.Projectile:
			for (int i = 0; i < hitTypes.Length; i++)
			{
				// The index staggers each rocket and picks its spawn point.
				FireProjectileVisual(target, i, hitTypes[i].first, hitTypes[i].second);
			}
			break;
		
		case WeaponProperties.WeaponType.HitScan:
			for (int i = 0; i < hitTypes.Length; i++)
			{
				// With no target, shots aim 10 units ahead of the car.
				FireShotgunVisual(target, m_car, hitTypes[i].first, hitTypes[i].second, i, m_car.transform.position + m_car.transform.forward*10);
			}

			// One muzzle effect per shot, unless the definition asks for one per tracer.
			if(m_definition.m_fireVisual != null && !m_definition.m_playShootEffectEveryTracer)
			{
				Game.Instance.TryPooledInstantiateSelfReturn<Transform>(m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent,m_weaponVisualDef.m_spawnTransforms[0].position,m_definition.m_fireVisual.rotation * m_weaponVisualDef.m_spawnTransforms[0].rotation);
			}
			break;
		}
		m_currentAmmoFiring += m_definition.m_attacksPerShot;
	}
	
	/// <summary>
	/// Makes two rolls: one against the accuracy curve at this distance, then one against the crit
	/// chance. Accuracy 0.8 with crit 0.25 gives 20% crit, 60% hit and 20% miss.
	/// </summary>
	HitType RollHitType(float distance)
	{
		if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_definition.m_projectileAccuracy.Evaluate(distance))
		{
			if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_definition.m_critChance)
			{
				return HitType.Critical;
			}
			return HitType.Hit;
		}
		return HitType.Miss;
	}

	/// <summary>
	/// Clears the target together with all lock and tap-timing state tied to it.
	/// </summary>
	void LoseTarget()
	{	
		m_target = null;
		m_gotLock = false;
		m_firedThisTarget = false;
		m_timeWithoutTap = 0f;
	}
	
	public string WeaponName
	{
		get
		{
			return Definition.name;
		}
	}
	
	public bool HasTarget
	{
		get
		{
			return m_target != null;
		}
	}
	
	public Color WeaponColour
	{
		get
		{
			return m_definition.m_uiColour;
		}
	}
	
	public Car Target
	{
		get
		{
			return m_target;
		}
	}
	
	public bool Reloading
	{
		get
		{
			return (m_reloadTime > 0f);
		}
	}
	
	/// <summary>
	/// Goes from 0 at reload start to 1 when done: a reload time of 2 with 0.5 s left gives 0.75.
	/// </summary>
	public float ReloadAmount
	{
		get
		{
			return 1f - (m_reloadTime/m_definition.m_reloadTime);
		}
	}
	
	public bool Firing
	{
		get
		{
			return m_firing;
		}
	}

	/// <summary>
	/// An infinite-ammo weapon starts at 0 and never spends, so it reports false here.
	/// </summary>
	public bool ShowTargetUI
	{
		get
		{
			return (Locked && m_ammo > 0);
		}
	}
	
	public bool Locked
	{
		get
		{
			return m_gotLock;
		}
	}
	
	
	/// <summary>
	/// Rolls hitscan outcomes. A null target makes every attack a miss. With m_setAccuracy, the
	/// clamped distance fraction drives an accuracy curve. Otherwise a random angle within plus or
	/// minus the spread must fall strictly inside the target's angular span: a span of -5 to 5 with
	/// a spread of 15 hits about a third of the time. The counts are bytes, so more than 255
	/// attacks wrap.
	/// </summary>
	void GetHCMHitscan(Car target, int amountToFire, out byte misses, out byte hits, out byte crits)
	{
		misses = hits = crits = 0;
		
		if (target == null)
		{
			misses = (byte) (amountToFire);
			return;
		}

		if (m_definition.m_setAccuracy)
		{
			float distance = Mathf.Clamp01(Vector3.Distance(target.transform.position, m_car.transform.position)/m_definition.m_setAccuracyToRangeMaxDist);
			for (int i = 0; i < amountToFire; i++)
			{
				if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_definition.m_setAccuracyToRange.Evaluate(distance))
				{
					if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_definition.m_critChance)
					{
						crits += 1;
					}
					else
					{
						hits += 1;
					}
				}
				else
				{
					misses += 1;
				}
			}
		}
		else
		{
			// Signed angles about the up axis between the direction to the target's centre and
			// each of the box's 8 corners, measured from the first spawn point.
			Vector3[] vertices = target.transform.GetComponent<BoxCollider>().GetVertsFromBoxCollider();
			float smallestAngle = float.MaxValue, biggestAngle = float.MinValue;
			for (int i = 0; i < 8; i++)
			{
				float angle = MathExtensions.AngleSigned((m_weaponVisualDef.m_spawnTransforms[0].position - target.transform.position).normalized, (m_weaponVisualDef.m_spawnTransforms[0].position - vertices[i]).normalized, Vector3.up);

				smallestAngle = Mathf.Min(smallestAngle, angle);
				biggestAngle = Mathf.Max(biggestAngle, angle);
			}

			for (int i = 0; i < amountToFire; i++)
			{
				float angle = UnityEngine.Random.Range(-m_definition.m_attackSpreadMaxAngle, m_definition.m_attackSpreadMaxAngle);
				if (angle > smallestAngle && angle < biggestAngle)
				{
					if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_definition.m_critChance)
					{
						crits += 1;
					}
					else
					{
						hits += 1;
					}
				}
				else
				{
					misses += 1;
				}
			}
		}
	}

	/// <summary>
	/// Computes the same angular span as GetHCMHitscan for a network request. The target must be
	/// non-null.
	/// </summary>
	void GetAnglesHitScan(Car target, out float minAngle, out float maxAngle)
	{
		Vector3[] vertices = target.transform.GetComponent<BoxCollider>().GetVertsFromBoxCollider();
		minAngle = float.MaxValue;
		maxAngle = float.MinValue;
		for (int i = 0; i < 8; i++)
		{
			float angle = MathExtensions.AngleSigned((m_weaponVisualDef.m_spawnTransforms[0].position - target.transform.position).normalized, (m_weaponVisualDef.m_spawnTransforms[0].position - vertices[i]).normalized, Vector3.up);
			minAngle = Mathf.Min(minAngle, angle);
			maxAngle = Mathf.Max(maxAngle, angle);
		}
	}

	/// <summary>
	/// Picks a visual angle that matches the outcome, casts rays to find where the shot lands, and
	/// spawns a tracer there.
	/// </summary>
	void FireShotgunVisual(Car target, Car source, HitType hitType, int points, int index, Vector3 nullTargetPosition)
	{
		Vector3 targetPosition;
		if (m_car == Car.LocalPlayerCar && m_target != null)
		{
			m_target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject();
		}
		
		float minAngle = float.MaxValue;
		float maxAngle = float.MinValue ;
		if (target == null)
		{
			targetPosition = nullTargetPosition;
			// With no target the span collapses to 0, so every miss branch below sees the two
			// sides as equal.
			minAngle = maxAngle = 0;
		}
		else
		{
			targetPosition = target.transform.position;
			Vector3[] vertices = target.transform.GetComponent<BoxCollider>().GetVertsFromBoxCollider();
			
			for (int i = 0; i < 8; i++)
			{
				float angle = MathExtensions.AngleSigned((m_weaponVisualDef.m_spawnTransforms[0].position - target.transform.position).normalized, (m_weaponVisualDef.m_spawnTransforms[0].position - vertices[i]).normalized, Vector3.up);
				minAngle = Mathf.Min(minAngle, angle);
				maxAngle = Mathf.Max(maxAngle, angle);
			}
		}

		float attackAngle = 0;

		//hax - something is amiss!
		if(hitType == HitType.Critical || hitType== HitType.Hit)
		{
			attackAngle = UnityEngine.Random.Range(minAngle, maxAngle);
		}
		else
		{
			// A miss lands outside the span but within plus or minus the perk-adjusted spread.
			// With a spread of 20 and a span of -5 to 5, both sides have 15 degrees, so each side
			// is chosen half the time. With a span of 25 to 30, both margins are negative and the
			// angle is drawn from -20 to 25. When a margin is exactly 0, no branch matches and the
			// angle stays 0.
			float clampMaxAngle = m_car.GetPerkFloatValue(m_definition.m_attackSpreadMaxAngle, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_hitscanAngle", m_definition.name) ;
			float distanceMin = -clampMaxAngle - minAngle;
			float distanceMax = clampMaxAngle - maxAngle;
			if (distanceMin > 0 && distanceMax > 0)
			{
				attackAngle = UnityEngine.Random.Range(maxAngle, clampMaxAngle);
			}
			else if(distanceMin < 0 && distanceMax < 0)
			{
				attackAngle = UnityEngine.Random.Range(-clampMaxAngle, minAngle);
			}
			else if(distanceMin < 0 && distanceMax > 0)
			{
				float leftSide = -distanceMin / (-distanceMin + distanceMax);
				if (UnityEngine.Random.Range(0, 1.0f) <= leftSide)
				{
					attackAngle = UnityEngine.Random.Range(-clampMaxAngle, minAngle);
				}
				else
				{
					attackAngle = UnityEngine.Random.Range(maxAngle, clampMaxAngle);
				}
			}
		}

		Vector3 hitLocation = Vector3.zero;
			
		if (target != null)
		{
			Vector3 aimPoint = target.BodyMeshColliderHome != null ? target.BodyMeshColliderHome.position : target.transform.position;
			// This can be split into two rays
			// Ray for mesh collider (for hit registration) - this is to keep consistent with stuff
			// But this will not accurately reflect the scale -- so we need to primary ray for aiming
			RaycastHit hit;
			Ray ray = new Ray();
			ray.origin = m_weaponVisualDef.m_spawnTransforms[0].position;
			// The aim direction is turned about the up axis by the chosen angle.
			ray.direction = Quaternion.AngleAxis(attackAngle, Vector3.up) * (aimPoint - ray.origin).normalized;

			if (target.BodyMeshCollider != null && target.BodyMeshCollider.Raycast(ray, out hit, float.MaxValue))
			{
				hitLocation = ray.origin + ray.direction*hit.distance;
			}
			else
			{
				// If the body collider is not hit, the ray also gets a random tilt about the world
				// X axis and is tested against ground, higher ground and walls. If that also hits
				// nothing, the hit location stays at the origin.
				ray.direction = Quaternion.AngleAxis(attackAngle, Vector3.up) * Quaternion.AngleAxis(m_definition.m_totalMissAngles.Random(), Vector3.right) * (aimPoint - ray.origin).normalized;
				if (Physics.Raycast(ray, out hit, float.MaxValue, (1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls)))
				{
					hitLocation = ray.origin + ray.direction*hit.distance;
				}
			}
		}
		else
		{
			Ray ray = new Ray();
			ray.origin = m_weaponVisualDef.m_spawnTransforms[0].position;
			ray.direction = Quaternion.AngleAxis(attackAngle, Vector3.up) * Quaternion.AngleAxis(m_definition.m_totalMissAngles.Random(), Vector3.right) * (nullTargetPosition - ray.origin).normalized;
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, float.MaxValue, (1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls)))
			{
				hitLocation = ray.origin + ray.direction*hit.distance;
			}
		}
		
		// Instantiate tracer object
		if (m_definition.m_visualTracer != null && m_weaponVisualDef != null && m_weaponVisualDef.m_spawnTransforms != null)
		{
			// The pooled tracer is placed at the hit point, facing away from the first spawn
			// point.
			Transform tracer = Game.Instance.PooledInstantiate (m_definition.m_visualTracer.gameObject, null, hitLocation, Quaternion.LookRotation ((hitLocation - m_weaponVisualDef.m_spawnTransforms [0]. transform.position).normalized, Vector3.up)).transform; 
			WeaponTracer wt = tracer.GetComponent<WeaponTracer>();
			if(wt != null)
			{
				wt.m_start = m_weaponVisualDef.m_spawnTransforms[0].transform.position;
				wt.m_startNode = m_weaponVisualDef.m_spawnTransforms[0].transform;
				wt.m_destination = hitLocation;
				wt.m_definition = m_definition;
				wt.m_target = target;
				wt.m_hitType = hitType;
				wt.m_points = points;
				wt.m_source = source;
				
				// Delay is random plus a per-attack stagger: 0.1 + 3 × 0.05 gives 0.25 s for index
				// 3.
				wt.m_delay = m_definition.m_tracerDelay.Random() + index * m_definition.m_delayBetweenAttacks;
				wt.m_weaponVisualDef = m_weaponVisualDef;
				
				wt.m_index = index % m_weaponVisualDef.m_spawnTransforms.Length;
				
				// The offset is stored relative to the target, so the tracer can follow the
				// target's movement.
				wt.m_offset = hitLocation - targetPosition;
				
				if(m_definition.m_playShootEffectEveryTracer)
				{
					if(index == 0)
						Game.Instance.TryPooledInstantiateSelfReturn<Transform>(m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent,m_weaponVisualDef.m_spawnTransforms[0].position,m_definition.m_fireVisual.rotation * m_weaponVisualDef.m_spawnTransforms[0].rotation);
				}
				// note - all transforms point consistently, therefore no rotations needed. Only the arm sweeps
			}
			else
			{
				WeaponTracerHeld wth = tracer.GetComponent<WeaponTracerHeld>();
				
				if(wth != null)
				{
					wth.m_startNode = m_weaponVisualDef.m_spawnTransforms[0].transform;
					// The held tracer's destination is half a unit up, relative to the target
					// object, or relative to a point 10 units ahead when there is no target.
					wth.m_destination = new Vector3(0, 0.5f, 0);

					wth.m_definition = m_definition;

					wth.m_source = m_car;
					wth.m_target = m_target;


					if (target != null)
					{
						wth.m_destinationObject = target.transform;						
					}
                    else
                    {
                        wth.m_destination += m_car.transform.position + m_car.transform.forward * 10;
                    }

					// The light shows only when the local player fires or is the target.
					wth.m_doLight = m_car==Car.LocalPlayerCar || m_target==Car.LocalPlayerCar;

					if (target != null && target.BodyMeshColliderHome != null)
					{
						hitLocation = target.BodyMeshColliderHome.position + wth.m_destination;
					}
				}

				if (target != null)
				{
					// Held tracers report the hit at once here; WeaponTracer is handed the hit
					// type and points to report on its own.
					target.DoWeaponVisualHit(m_definition, hitType, points, source, hitLocation);
				}
			}

		}
	}
	
	/// <summary>
	/// Rolls projectile outcomes against m_target rather than a passed target. The distance
	/// fraction is not clamped here, so the accuracy curve can be read beyond 1: at 25 units with a
	/// 50-unit max it reads 0.5.
	/// </summary>
	void GetHMCProjectiles(int amountToFire, out byte misses, out byte hits, out byte crits)
	{
		misses = hits = crits = 0;
		
		if (m_target == null)
		{
			misses = (byte) (amountToFire);
			return;
		}
		
		float distance = Vector3.Distance(m_target.transform.position, m_car.transform.position)/m_definition.m_projectileAccuracyMaxDist;
		for (int i = 0; i < amountToFire; i++)
		{
			var type = RollHitType(distance);
			if (type == HitType.Miss)
			{
				misses += 1;
			}
			else if (type== HitType.Hit)
			{
				hits += 1;
			}
			else
			{
				crits += 1;
			}
		}
	}
	
	void FireProjectileVisual(Car target, int index, HitType hitType, int points)
	{
		Vector3 spawnPos = transform.position;
		
		
		Vector3 destinationPos;
		// Misses aim at a random offset near the target, or 10 units ahead of the car when there
		// is none. Hits aim at a random explosion point on the target.
		if (hitType == HitType.Miss)
		{
			if (target != null)
			{
				destinationPos = target.RandomMissOffset(m_definition.m_projectileMissDist);
			}
			else
			{
				destinationPos = m_car.transform.position + m_car.RandomMissOffset(m_definition.m_projectileMissDist) + m_car.transform.forward*10;
			}
		}
		else
		{
			destinationPos = target.RandomExplosionOffset();
		}
		
		if (m_car == Car.LocalPlayerCar && m_target != null)
		{
			m_target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject();
		}

		Quaternion spawnRotation = transform.rotation;
		Transform spawnTransform = transform;
		
		if(m_weaponVisualDef != null && m_weaponVisualDef.m_spawnTransforms != null)
		{
			// Adding m_currentAmmoFiring keeps rotating the spawn point across shots rather than
			// restarting at 0.
			spawnTransform = m_weaponVisualDef.m_spawnTransforms[((index+m_currentAmmoFiring) % m_weaponVisualDef.m_spawnTransforms.Length)];
			spawnPos = spawnTransform.position;
			spawnRotation = spawnTransform.rotation;

			if(m_weaponVisualDef.m_ammoVisualTransforms != null && m_weaponVisualDef.m_ammoVisualTransforms.Length > 0)
			{
				// Hides the ammo mesh of the round being fired; Update shows all of them again
				// when reload ends.
				MeshRenderer ammoPartRenderer = m_weaponVisualDef.m_ammoVisualTransforms[(index+m_currentAmmoFiring) % m_weaponVisualDef.m_ammoVisualTransforms.Length].GetComponent<MeshRenderer>();
				if(ammoPartRenderer != null)
				{
					ammoPartRenderer.enabled = false;
				}
			}
		}
		
		var rocketObject = Game.Instance.PooledInstantiate(m_definition.m_projectilePrefab.gameObject, spawnTransform, spawnPos, spawnRotation);
		
		var rocket = rocketObject.GetComponent<WeaponRocket>();
		// The object comes from a pool, so it is re-enabled and reset before Setup.
		rocket.enabled = true; // dirty fix for ignore broken things
		rocket.Reset();
		if (hitType == HitType.Miss)
		{
			rocket.Setup(m_definition, target, m_car, destinationPos, hitType, points, m_weaponVisualDef.m_instantiateFireVisualParent);
		}
		else
		{
			rocket.Setup(m_definition, target, m_car, destinationPos, hitType, points, m_weaponVisualDef.m_instantiateFireVisualParent);
		}
		// Each rocket waits its turn by index, which staggers the volley.
		rocket.SetDelay(index * m_definition.m_delayBetweenAttacks);
		
		// Only the first rocket plays the fire visual, so there is one per shot.
		if (index == 0)
		{
			rocket.DoFireVisual();
		}
	}
}
