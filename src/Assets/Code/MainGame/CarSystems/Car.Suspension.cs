/*
 * Drives the car body's visual suspension and wheel visuals, and packs the car's network state.
 * UpdateSuspension turns acceleration, steering, angular velocity, gutter contact, hit effects and
 * UI offsets into targets for roll, pitch and bob springs, then places and tilts the body node
 * from four corner points. It ends by recomputing the gutter offsets from the wheels, and the next
 * call reads them. Leaderboard position switches the car between normal and monster looks, which
 * also selects the suspension settings and wheel meshes. NetworkSyncPacket turns position,
 * rotation, speed, turn rate and state flags into a compact byte array and back, with both
 * directions handling fields in the same order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public partial class Car : MonoBehaviour
{
	/// <summary>
	/// Each reason is its own bit, so several can hold at once; for example Braking together with
	/// WallGrind is 2 | 8 = 10, and None (0) means no reason.
	/// </summary>
	[Flags]
	public enum SkidReason
	{
		None = 0,
		Accelerating = 1,	//!< too much acceleration
		Braking = 2,		//!< too much breaking
		Traction = 4,
		WallGrind = 8,
		Network = 16,		//!< visual driftin from network input
	}

	//MARK: Server data integration
	public void UpdateMonsterStatus()
	{
		// A car put into monster form by ForceMonster stays that way, and leader changes are
		// ignored from then on.
		if( m_forcedMonster )
			return;
			
		float currentMonsterFactor = 0.0f;
		bool isLocalAiAvatar = false;
			
		// The factor is either 0 or 1: it is 1 when the car leads the leaderboard or the debug
		// leader flag is set, and 0 otherwise.
		if( LeaderboardPosition == 1 || m_debugIsLeaderVisual )
		{
			if( !isLocalAiAvatar )
				currentMonsterFactor = 1.0f;
		}
		
		// Nothing runs unless the factor changed, so the scaling, spring kick, particles and
		// message happen once per change of lead rather than on every call.
		if( m_currentMonsterFactor == currentMonsterFactor )
			return;

		if( currentMonsterFactor == 1.0f )
		{
			// going monster
			SetWheelsMonster( true );

			m_chassisNode.transform.localScale = m_propVisual.m_monsterScale;
			// The bob spring gets PropVisual's change velocity through OverrideOnce, as it does on
			// the way back with the off value.
			m_bobSpring.OverrideOnce( 0, PropVisual.m_monsterChangeSpringVelOn );
			// The pooled particle is parented to the car at the car position plus the prefab's
			// local offset, with the prefab's rotation. Its SelfReturnToPool gets this car, and
			// its transform is passed to RegisterHitEffect.
			GameObject go = Game.Instance.TryPooledInstantiateSelfReturn( PropVisual.m_monsterUpParticles, transform, transform.position + PropVisual.m_monsterUpParticles.transform.localPosition, PropVisual.m_monsterUpParticles.rotation ).gameObject;
			go.GetComponent< SelfReturnToPool >().m_car = this;
			RegisterHitEffect( go.transform );

			// Only the locally controlled car shows the lead message.
			if( this == Car.LocalPlayerCar )
				Game.Instance.UIMessageManager.CreateMessage( UIMessageManager.MessageSprite.OLDTIMEY, PropVisual.m_monsterMessageColor, "You Are In The Lead", 0f, null );
		}
		else
		{
			// going normal
			SetWheelsMonster( false );

			m_bobSpring.OverrideOnce( 0, PropVisual.m_monsterChangeSpringVelOff );
			m_chassisNode.transform.localScale = Vector3.one;
			GameObject go =  Game.Instance.TryPooledInstantiateSelfReturn( PropVisual.m_monsterDownParticles, transform, transform.position + PropVisual.m_monsterUpParticles.transform.localPosition, PropVisual.m_monsterUpParticles.rotation ).gameObject;
			go.GetComponent< SelfReturnToPool >().m_car = this;
			RegisterHitEffect( go.transform );
			
			if( this == Car.LocalPlayerCar )
				Game.Instance.UIMessageManager.CreateMessage( UIMessageManager.MessageSprite.OLDTIMEY, PropVisual.m_monsterMessageColor, "You Lost The Lead", 0f, null );
		}

		// Stored last, so IsMonster and SuspensionSettings still report the old form during the
		// steps above.
		m_currentMonsterFactor = currentMonsterFactor;
	}
	
	/// <summary>
	/// Exact comparison holds because this code only ever assigns the factor the literals 0 or 1.
	/// </summary>
	public bool IsMonster { get { return m_currentMonsterFactor == 1.0f; } }

	/// <summary>
	/// Sets the form directly, without the particles, bounce or message of UpdateMonsterStatus. The
	/// flag makes later UpdateMonsterStatus calls return at once.
	/// </summary>
	public void ForceMonster()
	{
		m_forcedMonster = true;
		m_currentMonsterFactor = 1.0f;
		SetWheelsMonster( true );
		m_chassisNode.transform.localScale = m_propVisual.m_monsterScale;
	}
	
	// additional roll for vehicle spring
	public float UIRoll { get { return m_UIRoll; } set { m_UIRoll = value; } }

	// additional pitch for vehicle spring
	public float UIPitch { get { return m_UIPitch; } set { m_UIPitch = value; } }
	
	/// <summary>
	/// Monster settings take priority over the chosen height, and a height outside the three
	/// handled cases gives null. UpdateSuspension and the gutter code read this property many times
	/// per call.
	/// </summary>
	public PropCarSuspension SuspensionSettings
	{
		get
		{
			{
				if (m_currentMonsterFactor == 1.0f)
					return m_propSuspensionMonster;
					
				switch( m_suspensionHeight )
				{
				case PropCarSuspension.SuspensionHeight.Normal:
					return m_propSuspensionNormal;
				case PropCarSuspension.SuspensionHeight.Lowered:
					return m_propSuspensionLowered;
				case PropCarSuspension.SuspensionHeight.Raised:
					return m_propSuspensionRaised;
				}
			}
			
			return null;
		}
	}
		
	public void UpdateSuspension()
	{
		if (MathExtensions.TimerTowardsZeroLazy(ref m_hitEffectTimer))
		{
			// non-pid visual in trigger, zero out because they are only added, never set so the low might means stale visual remnants
			m_hitEffectPitch = 0;
			m_hitEffectRoll = 0;
			m_hitEffectBob = 0;

			// pid, will reset itself.
			m_hitEffectStiffnessMultiplier = 1;
			m_hitEffectDampingMultiplier = 1;
		}

		// if car is in the air.
		float dampeningFactor = m_physicsOn || m_isLocal == false ? 1 : SuspensionSettings.m_inAirDampeningFactor;
		float stiffnessFactor = m_physicsOn || m_isLocal == false ? 1 : SuspensionSettings.m_inAirStiffnessFactor;

		float desiredPitch = 0;
		float desiredRoll = 0;

		// Positive velocity changes under m_minAcceleration give no pitch, and neither does broken
		// traction or the suppression flag; otherwise any negative change pitches. Example: with
		// m_maxAcceleration 10, a change of 5 gives pitch 0.5 before the additions and clamp
		// below.
		if( m_changeInVelocity >= 0 && m_changeInVelocity < SuspensionSettings.m_minAcceleration || m_tractionBroken || m_supressAccelSuspension )
		{
			desiredPitch = 0;
		}
		else if( m_changeInVelocity > 0 )
		{
			float desiredBackward = m_changeInVelocity / SuspensionSettings.m_maxAcceleration;

			desiredPitch = desiredBackward;
		}
		else if( m_changeInVelocity < 0 )
		{
			float desiredForward = m_changeInVelocity / SuspensionSettings.m_maxDeceleration;

			desiredPitch = desiredForward;
		}

		// Suppression of acceleration pitch is lifted only when velocity exactly equals
		// MaxVelocity.
		if( m_velocity == MaxVelocity )
		{
			m_supressAccelSuspension = false;
		}


		// Turn rate is normalised by the steering's full turn rate, so full lock with
		// m_enhanceRoll 0.5 gives roll -0.5. The other offsets and the z angular-velocity term are
		// then added, and the sum is clamped to [-1, 1].
		desiredRoll = -( m_currentTurnRate / PropSteering.m_turnRate * SuspensionSettings.m_enhanceRoll );
		desiredRoll += m_gutterRoll + m_UIRoll + m_damageRoll + m_hitEffectRoll + -m_angularVelocity.z * SuspensionSettings.m_rotationRollFactor;
		desiredRoll = Mathf.Clamp( desiredRoll, -1, 1 );
		// With m_debugSuspension set, the roll and pitch springs keep whatever target they already
		// have, but they still update below.
		if( m_debugSuspension == false )
			m_rollSpring.SetDesired( desiredRoll );

		m_rollSpring.Update( SuspensionSettings.m_rollStiffness*m_hitEffectStiffnessMultiplier*stiffnessFactor, SuspensionSettings.m_rollDamping*m_hitEffectDampingMultiplier*dampeningFactor, SuspensionSettings.m_rollMass );


		desiredPitch += m_gutterPitch + m_hitEffectPitch + m_UIPitch + m_damagePitch;
		if( ForUI == false )
		{
			desiredPitch += -m_angularVelocity.x*SuspensionSettings.m_rotationPitchFactor;
		}
		desiredPitch = Mathf.Clamp( desiredPitch, -1, 1 );
		if( m_debugSuspension == false )
			m_pitchSpring.SetDesired( desiredPitch );

		m_pitchSpring.Update( SuspensionSettings.m_pitchStiffness*m_hitEffectStiffnessMultiplier*stiffnessFactor, SuspensionSettings.m_pitchDamping*m_hitEffectDampingMultiplier*dampeningFactor, SuspensionSettings.m_pitchMass );


		// Roll and pitch are applied with opposite signs on opposite sides, so one side lifts
		// while the other crunches. Each corner point is its rest position plus a vertical offset.
		Vector3 left = GetSuspensionLeft(m_rollSpring.CurrentValue);
		Vector3 right = GetSuspensionRight(-m_rollSpring.CurrentValue);
		Vector3 front = GetSuspensionFront(m_pitchSpring.CurrentValue);
		Vector3 back = GetSuspensionBack(-m_pitchSpring.CurrentValue);

		//MARK: BOB
		
		float desiredBob = m_gutterBob + m_hitEffectBob + -m_yChangeVelocity*SuspensionSettings.m_bobYChangeFactor;
		// The bob target comes from gutter bob, hit effect and vertical velocity and is clamped
		// like roll and pitch. Unlike them, it is set even in debug mode.
		desiredBob = Mathf.Clamp( desiredBob, -1, 1 );
		m_bobSpring.SetDesired( desiredBob );
		m_bobSpring.Update( SuspensionSettings.m_gutterBobStiffness*m_hitEffectStiffnessMultiplier*stiffnessFactor, SuspensionSettings.m_gutterBobDamping*m_hitEffectDampingMultiplier*dampeningFactor, SuspensionSettings.m_gutterBobMass );

		// Averaging the four corners moves the body by the mean lift; for example, corners lifted
		// 0.1, -0.1, 0.2 and 0 raise it by 0.05.
		Vector3 average = ( left + right + front + back ) / 4;

		// The bob spring value is multiplied by m_bobAmount, and UpdateWheelGutters divides the
		// gutter bob target by that same value. As the spring reaches that target, the body lifts
		// by m_gutterBobAmount, unless the clamp cuts it.
		m_bodyNode.transform.localPosition = m_initialBodyOffset + new Vector3( 0, SuspensionSettings.m_bodyOffset + m_bobSpring.CurrentValue * SuspensionSettings.m_bobAmount, 0 ) + average;

		// Roll comes from the left-to-right slope in the x-y plane, and pitch from the
		// back-to-front slope in the z-y plane. With the right point 0.1 higher than the left over
		// 1 unit of x, roll is about 5.7 degrees about the forward axis.
		float angleLeftRight = Mathf.Atan2( right.y - left.y, right.x - left.x ) * Mathf.Rad2Deg;
		float angleFrontBack = -Mathf.Atan2( front.y - back.y, front.z - back.z ) * Mathf.Rad2Deg;

		Quaternion rot = Quaternion.AngleAxis( angleLeftRight, Vector3.forward );
		rot *= Quaternion.AngleAxis( angleFrontBack, Vector3.right );

		m_bodyNode.transform.localRotation = rot;
					
		// Runs after the springs have used the gutter offsets, so a wheel mounting a gutter shows
		// up one call later.
		UpdateWheelGutters();
	}

	/// <summary>
	/// With two or fewer wheels up, each raised wheel adds its corner's pitch and roll. With three
	/// or four, the body bobs up and each wheel still down subtracts its corner's share. Example:
	/// both front wheels up gives count 2 and factor 0.5, so pitch equals m_gutterPitch and roll is
	/// 0, as the left and right roll cancel.
	/// </summary>
	private void UpdateWheelGutters()
	{
		int count = 0;

		for( CarWheel.Index wi = CarWheel.Index.First ; wi < CarWheel.Index.Max ; wi++ )
		{
			if( GetWheel( wi ).IsUpOnGutter )
				count++;
		}

		m_gutterPitch = 0;
		m_gutterRoll = 0;

		float factor = 0.5f;

		// Counts 0, 2 and 4 use half; one or three raised wheels use the configured factor.
		if( count == 1 || count == 3 )
			factor = SuspensionSettings.m_gutter13WheelFactor;

		if( count <= 2 )
		{
			m_gutterBob = 0;

			if( GetWheel( CarWheel.Index.FrontLeft ).IsUpOnGutter )
			{
				m_gutterPitch += SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll += SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.FrontRight ).IsUpOnGutter )
			{
				m_gutterPitch += SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll += -SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.BackLeft ).IsUpOnGutter )
			{
				m_gutterPitch += -SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll += SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.BackRight ).IsUpOnGutter )
			{
				m_gutterPitch += -SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll += -SuspensionSettings.m_gutterRoll * factor;
			}
		}
		else
		{
			// with proper setups, most of the time the wheels are going to rotate a little more than 1.0 beacuse the tracks are not flat
			// so we divide to get to 1.0
			m_gutterBob = SuspensionSettings.m_gutterBobAmount / SuspensionSettings.m_bobAmount;

			// Removing a down wheel's share mirrors adding it for the opposite corner. With only
			// the back-right wheel down, pitch and roll become +m_gutterPitch and +m_gutterRoll
			// times the factor, as if only the front-left were raised. With all four up, pitch and
			// roll stay 0 and only bob applies.
			if( GetWheel( CarWheel.Index.FrontLeft ).IsUpOnGutter == false )
			{
				m_gutterPitch -= SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll -= SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.FrontRight ).IsUpOnGutter == false )
			{
				m_gutterPitch -= SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll -= -SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.BackLeft ).IsUpOnGutter == false )
			{
				m_gutterPitch -= -SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll -= SuspensionSettings.m_gutterRoll * factor;
			}

			if( GetWheel( CarWheel.Index.BackRight ).IsUpOnGutter == false )
			{
				m_gutterPitch -= -SuspensionSettings.m_gutterPitch * factor;
				m_gutterRoll -= -SuspensionSettings.m_gutterRoll * factor;
			}
		}
	}

	/// <summary>
	/// The value's magnitude goes through m_rollCurve and its sign is restored, so negative values
	/// scale m_crunchRoll and positive ones scale m_liftRoll. Example: val -0.5 with a curve giving
	/// 0.4 adds m_crunchRoll × -0.4 upward to the rest point; a val of 0 returns the rest point.
	/// </summary>
	private Vector3 GetSuspensionLeft( float val )
	{
		float p = SuspensionSettings.m_rollCurve.Evaluate( Mathf.Abs( val ) );
		p = Mathf.Sign( val ) * p;

		if( val < 0 )
			return SuspensionSettings.m_crunchRoll * p * Vector3.up + m_suspensionLeft;

		if( val > 0 )
			return SuspensionSettings.m_liftRoll * p * Vector3.up + m_suspensionLeft;

		return m_suspensionLeft;
	}

	/// <summary>
	/// Same mapping as the left side, using the right rest point; UpdateSuspension passes the
	/// negated roll here.
	/// </summary>
	private Vector3 GetSuspensionRight( float val )
	{
		float p = SuspensionSettings.m_rollCurve.Evaluate( Mathf.Abs( val ) );
		p = Mathf.Sign( val ) * p;

		if( val < 0 )
			return SuspensionSettings.m_crunchRoll * p * Vector3.up + m_suspensionRight;

		if( val > 0 )
			return SuspensionSettings.m_liftRoll * p * Vector3.up + m_suspensionRight;

		return m_suspensionRight;
	}

	/// <summary>
	/// Same mapping, using m_pitchCurve and the front crunch and lift amounts.
	/// </summary>
	private Vector3 GetSuspensionFront( float val )
	{
		float p = SuspensionSettings.m_pitchCurve.Evaluate( Mathf.Abs( val ) );
		p = Mathf.Sign( val ) * p;

		if( val < 0 )
			return SuspensionSettings.m_crunchFront * p * Vector3.up + m_suspensionFront;

		if( val > 0 )
			return SuspensionSettings.m_liftFront * p * Vector3.up + m_suspensionFront;

		return m_suspensionFront;
	}

	/// <summary>
	/// Back counterpart of the front; UpdateSuspension passes the negated pitch here.
	/// </summary>
	private Vector3 GetSuspensionBack( float val )
	{
		float p = SuspensionSettings.m_pitchCurve.Evaluate( Mathf.Abs( val ) );
		p = Mathf.Sign( val ) * p;

		if( val < 0 )
			return SuspensionSettings.m_crunchBack * p * Vector3.up + m_suspensionBack;

		if( val > 0 )
			return SuspensionSettings.m_liftBack * p * Vector3.up + m_suspensionBack;

		return m_suspensionBack;
	}


	/// <summary>
	/// Fills the array once, by chassis node name, in the order front-left, front-right, back-left,
	/// back-right; later calls reuse it.
	/// </summary>
	private void EnsureWheelNodes()
	{
		if( m_wheelNodes == null )
		{
			m_wheelNodes = new Transform[4];
			m_wheelNodes[0] = FindNodeInChassis( "WheelFrontL" );
			m_wheelNodes[1] = FindNodeInChassis( "WheelFrontR" );
			m_wheelNodes[2] = FindNodeInChassis( "WheelBackL" );
			m_wheelNodes[3] = FindNodeInChassis( "WheelBackR" );
		}
	}
	/// <summary>
	/// Without a loaded chassis, only the index is stored, unchecked. With one, an out-of-range
	/// index is logged and replaced by 0 before the meshes on all four wheel nodes are swapped.
	/// </summary>
	private void SetWheels( int index )
	{
		if( m_chassisLoaded )
		{
			EnsureWheelNodes();

			if( index < 0 || index >= m_wheelParts.Length )
			{
				Debug.LogError( "Wheel is out of index: " + index );
				index = 0;
			}

			for( int i = 0; i < 4; i++ )
			{
				AddWheelMesh( m_wheelNodes[i], m_wheelParts[index] );
			}

			if( Bootstrap.Instance != null )
			{
				// Only the back wheels receive the wheel particles, and only when
				// Bootstrap.Instance exists.
				GetWheel( CarWheel.Index.BackLeft ).SetSpecialParticle( Bootstrap.Instance.InventoryManager.GetWheelParticles( index ) );
				GetWheel( CarWheel.Index.BackRight ).SetSpecialParticle( Bootstrap.Instance.InventoryManager.GetWheelParticles( index ) );
			}
		}

		m_wheelIndex = index;
	}

	/// <summary>
	/// Expects m_wheelNodes to be filled already, as SetWheelsMonster ensures by calling
	/// EnsureWheelNodes first.
	/// </summary>
	private void SetWheelsScale( Vector3 scale )
	{
		for( int i = 0; i < 4; i++ )
		{
			m_wheelNodes[i].localScale = scale;
		}
	}

	/// <summary>
	/// Uses the stored m_wheelIndex in both part arrays, so the monster and normal parts for one
	/// index pair up. Returning to normal resets the chassis lift to zero.
	/// </summary>
	private void SetWheelsMonster( bool monster )
	{
		EnsureWheelNodes();

		if( monster )
		{
			SetWheelsScale( PropVisual.m_monsterWheelScale );
			m_chassisNode.transform.localPosition = new Vector3( 0, PropVisual.m_monsterChassisLift, 0 );

			for( int i = 0; i < 4; i++ )
			{
				AddWheelMesh( m_wheelNodes[i], m_monsterWheelParts[m_wheelIndex] );
			}
		}
		else
		{
			SetWheelsScale( Vector3.one );
			m_chassisNode.transform.localPosition = Vector3.zero;

			for( int i = 0; i < 4; i++ )
			{
				AddWheelMesh( m_wheelNodes[i], m_wheelParts[m_wheelIndex] );
			}
		}
	}

	/// <summary>
	/// Maps the wobble sign pair to a corner; any pair other than the three listed, including
	/// zeros, falls to front-left.
	/// </summary>
	private CarWheel.Index GetCurrentWheelSparksNode()
	{
		if( m_wobbleRollSign == -1 && m_wobblePitchSign == -1 )
			return CarWheel.Index.BackRight;
		else if( m_wobbleRollSign == -1 && m_wobblePitchSign == 1 )
			return CarWheel.Index.FrontRight;
		else if( m_wobbleRollSign == 1 && m_wobblePitchSign == -1 )
			return CarWheel.Index.BackLeft;
		else
			return CarWheel.Index.FrontLeft;
	}
	/// <summary>
	/// The first call adds any missing mesh components and then clones the node into a child called
	/// Ghost, so the clone carries them too; later calls reuse child 0. Both get the visual's mesh;
	/// the base node takes the visual's material (or the masked one in masked UI lists), and the
	/// ghost takes m_ghostMaterial.
	/// </summary>
	private void AddWheelMesh( Transform baseNode, Transform visual )
	{
		if( baseNode.GetComponent< MeshFilter >() == null )
			baseNode.gameObject.AddComponent< MeshFilter >();
		if( baseNode.GetComponent< MeshRenderer >() == null )
			baseNode.gameObject.AddComponent< MeshRenderer >();

		GameObject ghost = null;

		if( baseNode.transform.childCount == 0 )
		{
			ghost = Instantiate( baseNode.gameObject );
			ghost.name = "Ghost";
			ghost.transform.SetParent( baseNode.transform, false );
			ghost.transform.localPosition = Vector3.zero;
			ghost.transform.localRotation = Quaternion.identity;

			if( ForMaskedUIList )
			{
				ghost.gameObject.SetActive( false );
			}
		}
		else
		{
			ghost = baseNode.GetChild( 0 ).gameObject;
		}

		baseNode.GetComponent< MeshFilter >().sharedMesh = visual.GetComponent< MeshFilter >().sharedMesh;
		baseNode.GetComponent< MeshRenderer >().sharedMaterial = visual.GetComponent< MeshRenderer >().sharedMaterial;

		if( ForMaskedUIList )
		{
			baseNode.GetComponent< MeshRenderer >().sharedMaterial = m_carTexturesMaskedMaterial;
		}

		baseNode.GetComponent< MeshRenderer >().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		ghost.GetComponent< MeshFilter >().sharedMesh = visual.GetComponent< MeshFilter >().sharedMesh;
		ghost.GetComponent< MeshRenderer >().sharedMaterial = m_ghostMaterial;
		ghost.GetComponent< MeshRenderer >().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		ghost.GetComponent< MeshRenderer >().receiveShadows = false;


		// Reading MeshFilter.mesh gives the ghost its own mesh instance, so ColoriseMesh does not
		// alter the shared wheel mesh.
		ColoriseMesh( ghost.GetComponent< MeshFilter >().mesh );
	}

	private void UpdateAxles()
	{
		// Skips cars with no axles or a zero scale.
		if( m_axles == null || transform.localScale == Vector3.zero )
			return;

		Vector3 position;
		Quaternion rotation;

		float scaleFactor = 1;

		// Multiplies the x scales of every ancestor, so dividing a world distance by the result
		// gives the local z scale. Parents scaled 2 and 0.5 give 1, so a wheel gap of 1.6 becomes
		// z scale 1.6.
		for( Transform t = m_axles[0].parent ; t != null ; t = t.parent )
		{
			scaleFactor *= t.localScale.x;
		}

		// Axle 0 spans the back wheels and axle 1 the front ones. Each is placed and turned
		// between its two wheel nodes and stretched along z to their distance.
		MathExtensions.GetOrientationBetweenTwoPoints( GetWheel( CarWheel.Index.BackLeft ).NodePosition, GetWheel( CarWheel.Index.BackRight ).NodePosition, out position, out rotation );

		m_axles[0].position = position;
		m_axles[0].rotation = rotation;
		m_axles[0].localScale = new Vector3( 1, 1, Vector3.Distance( GetWheel( CarWheel.Index.BackLeft ).NodePosition, GetWheel( CarWheel.Index.BackRight ).NodePosition ) / scaleFactor );


		MathExtensions.GetOrientationBetweenTwoPoints( GetWheel( CarWheel.Index.FrontLeft ).NodePosition, GetWheel( CarWheel.Index.FrontRight ).NodePosition, out position, out rotation );

		m_axles[1].position = position;
		m_axles[1].rotation = rotation;
		m_axles[1].localScale = new Vector3( 1, 1, Vector3.Distance( GetWheel( CarWheel.Index.FrontLeft ).NodePosition, GetWheel( CarWheel.Index.FrontRight ).NodePosition ) / scaleFactor );

		// suspension
		for( CarWheel.Index wi = CarWheel.Index.First ; wi < CarWheel.Index.Max ; wi++ )
		{
			Vector3 pos;
			Quaternion rot;

			// Each spring starts at the wheel node, shifted along its right vector by the
			// configured offset, and points at the matching m_suspensionVisual anchor. Both arrays
			// are indexed by wheel index.
			float hackOffset = m_propVisual.m_suspensionSpringOffset;

			Vector3 suspensionNodePosition = GetWheel( wi ).NodePosition + GetWheel( wi ).NodeRight * hackOffset;

			MathExtensions.GetOrientationBetweenTwoPoints( suspensionNodePosition,
				m_suspensionVisual[(int)wi].position,
				out pos, out rot );
			m_suspension[(int)wi].position = pos;
			m_suspension[(int)wi].rotation = rot;

			Vector3 localScale = m_suspension[(int)wi].localScale;
			// Only z changes, to 0.8 of the world gap divided by scaleFactor; x and y keep their
			// current values.
			localScale.z = Vector3.Distance( m_suspensionVisual[(int)wi].position, suspensionNodePosition ) * 0.8f / scaleFactor;
			m_suspension[(int)wi].localScale = localScale;
		}
	}

	private void UpdateWheelTurning()
	{
		Quaternion rot;
		Quaternion rotX;

		// The steer angle is the override plus m_wheelSteerTurn times the normalised turn rate, so
		// half the full turn rate with m_wheelSteerTurn 30 gives 15 degrees. Left wheels add 180
		// degrees about up and negate the spin angle, so the mirrored meshes roll the same way as
		// the right ones.
		rot = Quaternion.AngleAxis( m_steerOverride + PropSteering.m_wheelSteerTurn * ( m_currentTurnRate / PropSteering.m_turnRate ) + 180, Vector3.up );
		rotX = Quaternion.AngleAxis( -m_wheelRotationFront, Vector3.right );
		rot *= rotX;
		GetWheel( CarWheel.Index.FrontLeft ).SetRotation( rot );

		rot = Quaternion.AngleAxis( m_steerOverride + PropSteering.m_wheelSteerTurn * ( m_currentTurnRate / PropSteering.m_turnRate ), Vector3.up);
		rotX = Quaternion.AngleAxis( m_wheelRotationFront, Vector3.right );
		rot *= rotX;
		GetWheel( CarWheel.Index.FrontRight ).SetRotation( rot );

		rotX = Quaternion.AngleAxis( m_wheelRotationBack, Vector3.right );
		GetWheel( CarWheel.Index.BackRight ).SetRotation( rotX );

		rotX = Quaternion.AngleAxis( 180f, Vector3.up );
		rotX *= Quaternion.AngleAxis( -m_wheelRotationBack, Vector3.right );

		GetWheel( CarWheel.Index.BackLeft ).SetRotation( rotX );
	}

	private static bool IsCharB( char c )
	{
		return c == 'B';
	}

	private static bool IsCharA( char c )
	{
		return c == 'A';
	}

	private static bool IsCharG( char c )
	{
		return c == 'G';
	}

	private static bool IsCharS( char c )
	{
		return c == 'S';
	}

	private class ROIPulseTrack
	{
		public int m_scoreFromSmashables;
		public int m_ROIID;
	}

	private class POIItem
	{
		public int viewID;
		public float timeLastShot;
	}

	public class PerkSlot
	{
		public PerkDefinition.Category m_category;	// useful for UI
		public PerkDefinition m_perk;
	}

//MARK: SHOP ENTRANCE
	public enum ShopHoldState
	{
		None,
		Shown,
		Hidden

	}
	/// <summary>
	/// Running is an alias of None (0), so the members that follow take the values 1 to 6, from
	/// Waiting to Falling.
	/// </summary>
	public enum KinematicState
	{
		None,

		Running = None,	//!< driving in the world, out of every shop sequence

		Waiting,

		MoveToLaunch,

		Rotate,

		Launching,

		Moving,

		Falling,
	}

	// the shop state that the HUD and the healer ask for: a car in the world, as NetworkShopState has it
	public static class ShopState
	{
		/// <summary>
		/// Both constants equal KinematicState.None, so comparing against either matches a car that
		/// is Running.
		/// </summary>
		public const KinematicState NotInShop = KinematicState.None;
		public const KinematicState InWorld = KinematicState.None;
	}

	/// <summary>
	/// Compares slots with == and hashes a slot as its int cast, so equal slots share a hash.
	/// </summary>
	public struct UpgradeSlotComparer : IEqualityComparer<Upgrade.UpgradeFunction.Slot>
	{
		#region Implementation of IEqualityComparer<in Slot>

		public bool Equals( Upgrade.UpgradeFunction.Slot x, Upgrade.UpgradeFunction.Slot y )
		{
			return x == y;
		}

		public int GetHashCode( Upgrade.UpgradeFunction.Slot obj )
		{
			return (int) obj;
		}

		#endregion
	}

	private class UpgradeTimeout
	{
		public Upgrade m_upgrade;
		public float m_timer;
		public MasterAudioLoopLink m_audio;

		/// <summary>
		/// The countdown starts at the upgrade's m_time, and its loop audio starts on transform t
		/// as soon as the object is built.
		/// </summary>
		public UpgradeTimeout( Upgrade upgrade, Transform t )
		{
			m_upgrade = upgrade;
			m_timer = upgrade.m_time;

			m_audio = new MasterAudioLoopLink();
			m_upgrade.m_loopAudioLink.PlayLoop( t, ref m_audio );
		}

		/// <summary>
		/// Counts m_timer down through TimerTowardsZero and returns the inverse of that call's
		/// result.
		/// </summary>
		public bool Update()
		{
			return MathExtensions.TimerTowardsZero( ref m_timer ) == false;
		}
	}

	/// <summary>
	/// m_baseTime and m_wasPacketLoss are not part of the byte format, so a deserialized packet
	/// leaves them at their defaults.
	/// </summary>
	public class NetworkSyncPacket
	{
		public Vector3 m_position;
		public Quaternion m_rotation;
		public float m_time;
		public float m_visualTime;
		public float m_baseTime;
		public bool m_skids;
		public bool m_healing;
		public bool m_boosting;
		public bool m_shield;
		public byte m_health;
		public float m_turnRate;

		public float m_velocity;

		public byte m_shopLaunchState;

		public bool m_wasPacketLoss;

		public bool m_honking;

		public uint m_AI_ID;

		public byte m_lbPosition;

		public NetworkSyncPacket()
		{
		}

		/// <summary>
		/// 16-bit fixed point: bit 15 holds the sign, the low 6 bits hold the fraction in steps of
		/// 1/64, and the bits between hold the whole part, so magnitudes below 512 fit. Example:
		/// -2.5 gives 2 × 64 + 32 = 160, plus the sign bit, for 0x80A0.
		/// </summary>
		private static ushort CompressFloat( float f )
		{
			ushort compressedValue = (ushort) ( ( (int) Mathf.Abs( f ) ) * 64 );
			compressedValue += (ushort) ( ( Mathf.Abs( f ) % 1 ) / ( 1f / 64 ) );

			if( f < 0 )
				compressedValue |= 0x8000;

			return compressedValue;
		}

		/// <summary>
		/// Integer division by 64 recovers the whole part, and the low 6 bits give the fraction.
		/// For 0x80A0 the sign is stripped to leave 160, which gives 2 + 32/64, negated to -2.5.
		/// </summary>
		private static float DecompressFloat( ushort s )
		{
			bool sign = ( s & ( 0x8000 ) ) != 0;

			s &= 0x7FFF;

			float f = s / 64;
			f += ( System.Math.Abs( s ) & 63 ) * ( 1f / 64 );

			return sign ? -f : f;
		}

		public static byte[] Serialize( object o )
		{
			NetworkSyncPacket p = o as NetworkSyncPacket;

			using( MemoryStream outStream = new MemoryStream() )
			{
				using( BinaryWriter bw = new BinaryWriter( outStream ) )
				{
					bw.Write( CompressFloat( p.m_position.x ) );
					bw.Write( CompressFloat( p.m_position.y ) );
					bw.Write( CompressFloat( p.m_position.z ) );

					// Bit 0 is the skid flag and health sits above it, so health up to 127 keeps
					// all its bits; this byte travels with the compressed rotation.
					byte flags = 0;

					if( p.m_skids )
						flags |= 1;
					flags |= (byte) ( p.m_health << 1 );


					MathExtensions.WriteCompressedRotation( bw, p.m_rotation, flags );

					// Speed is stored as its value times 255, so it covers 0 to 1; 0.5 becomes 127
					// and reads back as about 0.498.
					bw.Write( (byte) ( p.m_velocity / 0.003921569f ) );	//x / 255
					bw.Write( p.m_time );
					bw.Write( p.m_visualTime );

					// 1 bit - sign of the value (set when negative), 7 bits - the value itself [0..127], 
					// transformed to fit in the range [0..1 / CAR_MIN_ROTATION_SPEED] (here 1 / 0.007874016f = 127).
					byte turnRate = (byte)( Mathf.Abs( p.m_turnRate ) / 0.007874016f );

					// Clamp it to 127, it's the borderline case.
					if( ( turnRate & 0x80 ) != 0 )
						turnRate = 127;

					// Compress the float by keeping the sign in the first bit and fitting it in 0..1 / CAR_MIN_ROTATION_SPEED
					// So instead of 4 bytes (float) we fit it in 1 byte.
					if( p.m_turnRate < 0 )
						turnRate |= 0x80;

					// Example: a turn rate of -0.5 becomes 63 with the sign bit, 0xBF, and reads
					// back as about -0.496.
					bw.Write( turnRate );
					//1 byte contains launch state and flags

					byte b = (byte) ( p.m_shopLaunchState & 7 );
					// The low 3 bits carry the launch state (0 to 7), bit 3 stays clear, and bits
					// 4 to 7 carry healing, AI ID present, boosting and shield.
					if( p.m_healing ) 
						b |= 16;
					if( p.m_AI_ID != 0 )
						b |= 32;
					if( p.m_boosting )
						b |= 64;
					if( p.m_shield )
						b |= 128;

					bw.Write( b );

					// The 4-byte AI ID is written only when it is nonzero, and bit 32 tells the
					// reader to expect it, so a zero ID costs no bytes.
					if( p.m_AI_ID != 0 )
						bw.Write( p.m_AI_ID );

					// Leaderboard position takes the low 7 bits (0 to 127), and honking takes the
					// top bit.
					b = p.m_lbPosition;
					if( p.m_honking  )
						b |= 0x80;
					bw.Write( b );
				}

				return outStream.ToArray();
			}
		}

		public static object Deserialize( byte[] bytes )
		{
			// Fields are read in exactly the order Serialize wrote them, so changing one side
			// without the other misaligns every later field. Boosting and shield are set only when
			// their bits are on and otherwise stay false.
			NetworkSyncPacket p = new NetworkSyncPacket();

			using( MemoryStream inStream = new MemoryStream( bytes ) )
			{
				using( BinaryReader br = new BinaryReader( inStream ) )
				{
					p.m_position.x = DecompressFloat( br.ReadUInt16() );
					p.m_position.y = DecompressFloat( br.ReadUInt16() );
					p.m_position.z = DecompressFloat( br.ReadUInt16() );

					byte flags;
 
					p.m_rotation = MathExtensions.ReadCompressedRotation( br, out flags );

					p.m_skids = ( flags & 1 ) != 0;
					p.m_health = (byte) ( flags >> 1 );

					byte velocity = br.ReadByte();
					p.m_velocity = velocity * 0.003921569f;	// 1/255

					p.m_time = br.ReadSingle();
					p.m_visualTime = br.ReadSingle();

					// Reverse the compression
					byte byteTurnRate = br.ReadByte();
					float sign = ( ( byteTurnRate ) & ( 0x80 ) ) != 0 ? -1f : 1f;
					p.m_turnRate = ( ( byteTurnRate ) & ( 0x7F ) ) * 0.007874016f * sign;	// The reverse of compression

					byte b = br.ReadByte ();
					p.m_shopLaunchState = (byte) (b & 7);
					p.m_healing = ( b & 16 ) != 0;

					if( ( b & 32 ) != 0 )
						p.m_AI_ID = br.ReadUInt32();

					if( ( b & 64 ) != 0 )
						p.m_boosting = true;

					if( ( b & 128 ) != 0 )
						p.m_shield = true;

					b = br.ReadByte();
					p.m_lbPosition = (byte)(b & 0x7f );
					p.m_honking = ( b >> 7 ) != 0;

				}
			}

			return p;
		}
	}

	private class ComponentWrapper
	{
		public Transform m_resource;
		public Transform m_node;
		public int m_index = -1;
		public ResourceRequest m_request;
		public string m_name = null;
	}
}
