/*
 * Healing weapon placed under a Car. SendHealthTo picks a target and calls Fire, which queues the
 * tap while the car is busy or starts a heal. For the local car healing a networked target, it
 * raises a network event carrying the server time when the heal lands. Otherwise the HealLocal
 * coroutine waits the warm-up, starts the reload, heals a non-networked target and spawns
 * projectile visuals. HealNetworkRemote runs the same coroutine for heals received over the
 * network. Update drives target rings, fires queued taps once the car is free, and runs down the
 * reload and queue timers.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HealerInstance : MonoBehaviour
{
	public HealerProperties	m_definition;

	private Car				m_car;
	private Car				m_target;

	private float			m_reloadTime;
	
	private bool			m_firing;

	private float			m_tapQueued;
	
	private bool			m_firedThisTarget;
	private float			m_timeWithoutTap;

	private bool			m_gotLock;

	public void Start()
	{
		// The owning Car is the parent's component, so Start must have run before SendHealthTo or
		// Fire.
		m_car = transform.parent.GetComponent< Car >();	
	}

	public bool Reloading
	{
		get
		{
			return (m_reloadTime > 0f);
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
	/// Ignored while the car is in a shop or the connection is high latency. With a null target,
	/// Fire returns without healing and an error is logged.
	/// </summary>
	public void SendHealthTo( Car target )
	{
		if ( m_car.NetworkShopState != Car.ShopState.NotInShop )
		{
			return;
		}

		if ( Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency )
		{
			return;
		}

		m_target = target;
		m_gotLock = true;

		Fire();

		if ( target == null )
		{
			Debug.LogError( "Target is null, wtf..." );
			return;
		}
		
		target.FlashWhite( m_car.PropVisual.m_whiteFlashTime );

		if(m_car.PropWeapons.m_tapHealEffect != null)
		{
			target.ApplyForceEffect(m_car.PropWeapons.m_tapHealEffect, 1.0f);
		}
	}

	public void Fire()
	{
		// While the car is busy the tap is remembered for m_maxTimeQueueHeal seconds (0.25 by
		// default), and Update fires it once the car is free.
		if (m_car.IsReloading || m_car.IsFiring)
		{
			m_tapQueued = m_car.PropWeapons.m_maxTimeQueueHeal;
			return;
		}

		if ( m_target == null || m_target.IsDead )
		{
			return;
		}

		TargetRingNewAnimations ta = m_target.TargetRing.GetComponent<TargetRingNewAnimations>();
		ta.StartShootingNew(true);

		m_firedThisTarget = true;
		m_timeWithoutTap = 0f;

		m_firing = true;
		
		m_definition.m_deployAudioLink.Play( transform, false );

		// Event payload is the shooter's view ID, the target's view ID, and a server timestamp
		// pushed ahead by the warm-up. For example, a 0.5 s warm-up adds 500 ms.
		if ( Bootstrap.Instance != null && m_car.IsLocal && m_target.IsNetworked )
		{
			int[] data = new int[]
			{
				m_car.NetworkViewID,
				m_target.NetworkViewID,
				PhotonNetwork.ServerTimestamp + (int)( m_definition.m_warmUpTime * 1000f )
			};

			PhotonNetwork.RaiseEvent( PhotonManager.EvtCode.Player.SEND_HEAL, data, true, RaiseEventOptions.Default );
		}
		else
		{
			// The local path always heals 1 with no points and zero units.
			int healAmount = 1;
			int pointsGained = 0;
			int unitsPerHeal = 0;
			
			StartCoroutine( HealLocal( m_target, m_definition.m_warmUpTime, healAmount, pointsGained, unitsPerHeal ) );
		}
	}

	public IEnumerator HealLocal( Car target, float waitTime, int health, int points, int unitsPerHeal )
	{
		StartLocalHeal( waitTime );
		
		// Reload begins only after the warm-up, and Firing stays true until then.
		yield return new WaitForSeconds( waitTime );
		
		m_reloadTime = m_definition.m_reloadTime;

		// Networked targets are not healed here; they still get the projectile visuals below.
		if ( target != null && !target.IsNetworked )
		{
			target.DoLocalHeal( health, m_car );
			m_car.AddScore( points, false );
		}

		m_firing = false;

		// Spawns health plus points projectiles, and the first health of them are marked as heals.
		// For example, health 1 and points 2 give three projectiles, where index 0 heals and
		// indices 1 and 2 are points.
		for ( int i = 0; i < health + points; ++i )
		{
			FireProjectileVisual( target, i, ( i < health ), unitsPerHeal );
		}
	}

	public void HealNetworkRemote( int target, int serverTime, int health, int points, int unitsPerHeal )
	{
		Car targetCar = Car.GetByViewID( target );

		if ( targetCar != null )
		{
			// Milliseconds until the scheduled server time, converted to seconds. For example, 300
			// ms ahead gives a 0.3 s wait.
			float waitTime = (serverTime - PhotonNetwork.ServerTimestamp) / 1000f;
			
			StartCoroutine( HealLocal( targetCar, waitTime, health, points, unitsPerHeal ) );
		}
	}

	public void StartLocalHeal( float waitTime )
	{
	}

	public void FireProjectileVisual( Car target, int index, bool isHealer, int unitsPerHeal )
	{
		Vector3 worldPosition = transform.position;
		Quaternion worldRotation = transform.rotation;
		Vector3 explosionOffset = target.RandomExplosionOffset();

		if (m_car == Car.LocalPlayerCar && m_target != null)
		{
			TargetRingNewAnimations ta = m_target.TargetRing.GetComponent<TargetRingNewAnimations>();
			ta.AddArrowObject(true);
		}

		// Pooled projectile, reset before setup. Each one is delayed by its index times
		// m_delayBetweenHeals, so they fly out staggered, and only the first plays the heal
		// visual.
		HealerRocket temp = Game.Instance.PooledInstantiate(m_definition.m_projectilePrefab.gameObject, transform, worldPosition, worldRotation).GetComponent< HealerRocket >();
		temp.enabled = true;
		temp.Reset();
		temp.Setup( m_definition, target, m_car, explosionOffset, isHealer, m_car.transform );
		temp.Units = unitsPerHeal;
		temp.SetDelay( index * m_definition.m_delayBetweenHeals );
		if ( index == 0 )
		{
			temp.DoHealVisual();
		}
	}

	void Update()
	{
		// Target rings are managed only for the local player's car. While firing, only the current
		// target's ring shows.
		if(m_car == Car.LocalPlayerCar)
		{
			if ( Firing )
			{
				for(int i = 0; i < Car.m_allCarsList.Count; ++i)
				{
					if(Car.m_allCarsList[i] == m_target)
					{
						Car.m_allCarsList[i].TargetRing.Show(true);
					}
					else
					{
						Car.m_allCarsList[i].TargetRing.Hide();
					}
				}
			}
			else if(m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(false);
			}
			else if(!m_car.IsFiring && !m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(true);
			}
		}


		if ( m_target != null )
		{
			// A queued tap fires as soon as the car is neither firing nor reloading.
			if ( m_tapQueued > 0f && !m_car.IsFiring && !m_car.IsReloading )
			{
				m_tapQueued = 0f;
				Fire();
			}

			// Counts time since the lock while nothing has been fired at this target, stopping at
			// m_timeToTapToFireUI.
			if ( m_car == Car.LocalPlayerCar && m_gotLock && !m_firedThisTarget && m_timeWithoutTap < m_car.PropWeapons.m_timeToTapToFireUI )
			{
				m_timeWithoutTap += Time.deltaTime;
			}
		}

		// A queued tap is also fired when the reload timer helper returns true.
		if ( MathExtensions.TimerTowardsZeroLazy( ref m_reloadTime ) )
		{
			if ( m_tapQueued > 0f )
			{
				m_tapQueued = 0f;
				Fire();
			}
		}
		
	
		// The queue window runs down to zero, after which the tap is dropped.
		if ( m_tapQueued > 0f )
		{
			m_tapQueued = Mathf.Max( 0f, m_tapQueued - Time.deltaTime );
		}
	}
}
