/*
 * Drives a chase camera that follows a target car. Each frame `Update` advances the timers of the
 * active force effect and samples its rumble. `LateUpdate` then either blends toward an override
 * target or follows the car, and `ApplyEffects` layers push and rumble on top of that pose. In
 * follow mode the camera's height angle and distance come from the car's smoothed speed, blended
 * toward idle and jump poses. Its yaw is smoothed and rate-limited, and its anchor is pulled
 * toward the highest-priority point of interest. Tuning comes from portrait or landscape
 * properties, chosen by the screen aspect ratio.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Camera))]
public class GameCamera : MonoBehaviour
{	
	/// <summary>
	/// Car being followed. While it is null and no override target is set, `LateUpdate` leaves the
	/// camera where it is.
	/// </summary>
	private Car m_target;
	
	/// <summary>
	/// One of the portrait and landscape sets is picked each time `CameraProperties` is read. Any
	/// sets passed to `OverrideProps` take precedence over them.
	/// </summary>
	[SerializeField]
	private GameCameraProperties m_propertiesLandscape = null;
	[SerializeField]
	private GameCameraProperties m_propertiesPortrait = null;
	[SerializeField]
	private GameCameraCommonProperties m_propertiesCommon = null;
	
	/// <summary>
	/// Weapon range bounds, one per orientation. `UpdateFOV` activates only the one matching the
	/// FOV mode, and `LateUpdate` moves their parent onto the car.
	/// </summary>
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_weaponRangeCollider")]
	private CarWeaponBounds m_weaponRangeColliderPortrait = null;
	[SerializeField]
	private CarWeaponBounds m_weaponRangeColliderLandscape = null;
	
	[SerializeField]
	private Shader m_debugOverdrawShader;

	/// <summary>
	/// Yaw-only rotations: desired is the car heading plus any idle orbit angle, and current slerps
	/// toward it each frame.
	/// </summary>
	private Quaternion m_desiredRotation;
	private Quaternion m_currentRotation;
	
	/// <summary>
	/// Smoothed copy of the target's `SpeedFactor`, used as the lerp parameter between the stopped
	/// pose and the full-speed pose. The field below is its SmoothDamp velocity.
	/// </summary>
	private float m_currentSpeedFactorTracking;
	private float m_currentSpeedTweenSpeed;

	/// <summary>
	/// Blend in 0..1 between the straight and turning slerp rates. It moves linearly toward 1 while
	/// the car turns fast.
	/// </summary>
	private float m_slerpRateTween;

	private Camera m_camera;

	/// <summary>
	/// Kept sorted by descending priority, so `ResolvePOI` only ever reads index 0.
	/// </summary>
	private List<CameraPOI> m_pointsOfInterest = new List<CameraPOI>();
	
	/// <summary>
	/// The tracked distance eases toward the destination distance along the `m_POINorm` direction,
	/// giving the POI offset added to the camera anchor.
	/// </summary>
	private float m_POIDistTrack = 0.0f;
	private float m_POIDistDest = 0.0f;
	private Vector3 m_POINorm = Vector3.zero;
	
	/// <summary>
	/// When set, the camera tracks this car instead of the target and uses the dead tracking
	/// distance.
	/// </summary>
	private Car m_killerCar;

	/// <summary>
	/// Starts true, so no POI offset is applied until a point of interest has been seen.
	/// </summary>
	private bool m_POITTrackingDisabled = true;
	
	private float m_currentCarIdleTime;
	private bool m_isIdling;
	private float m_idleFactor;
	private float m_idleFactorTarget;
	private float m_idleFactorVelocity;
	private float m_idleCurrentRotateAngle;
	private bool m_disableIdling;

	/// <summary>
	/// Jump blend in 0..1, driven by the target's `JumpingVisual` flag. The bag averages the car's
	/// recent roll for the jump tilt.
	/// </summary>
	private float m_jumpFactor;
	private float m_jumpFactorTarget;
	private float m_jumpFactorVelocity;
	private SmoothingBagFloat m_jumpRollSmoothingBag = new SmoothingBagFloat(5);
	
	private ForceEffect m_currentForceEffect;
	/// <summary>
	/// Extra seconds added to both the push and the rumble duration of the current effect. It is
	/// reset by `ApplyForceEffect`.
	/// </summary>
	private float m_extraForceTime = 0;
	private float m_currentEffectIntensity = 0.0f;
	private float m_currentForceRumbleTime = 0.0f;
	private float m_currentForcePushTime = 0.0f;
	private Vector2 m_currentScreenRumble = Vector2.zero;
	private float m_globalEffectIntensity = 1f; //global for how intense effects on camera are, can be controlled from menu

	private GameObject m_overrideTarget = null;
	private Vector3 m_overrideStartPosition;
	private Quaternion m_overrideStartRotation;
	private float m_overrideLerpTime = 0.0f;
	/// <summary>
	/// `float.MaxValue` is the sentinel for "no height override".
	/// </summary>
	private float m_overrideY = float.MaxValue;

	public bool m_firstPerson = false;

	private bool m_debugOverdraw;
	private Material m_skyboxBackup;

	private Vector3 m_deathSpeed = Vector3.zero;

	/// <summary>
	/// Reference count of callers that need the depth texture.
	/// </summary>
	private int m_depthTextureUsers = 0;

	/// <summary>
	/// Both weapon bounds start inactive until `UpdateFOV` picks one. Effect intensity falls back
	/// to 1 when no preference is stored.
	/// </summary>
	void Start() {
		m_camera = GetComponent<Camera>();
		m_weaponRangeColliderPortrait.transform.gameObject.SetActive(false);
		m_weaponRangeColliderLandscape.transform.gameObject.SetActive(false);

		m_globalEffectIntensity = PlayerPrefs.GetFloat("GlobalEffectIntensity", 1f);
	}

	public void ToggleOverdraw()
	{
		m_debugOverdraw = !m_debugOverdraw;
		if (m_debugOverdraw)
		{
			// An empty replacement tag replaces every shader in the scene with the overdraw
			// shader. The skybox is saved here so the else branch can restore it.
			Camera.SetReplacementShader(m_debugOverdrawShader, string.Empty);
			m_skyboxBackup = RenderSettings.skybox;
			RenderSettings.skybox = null; //so all overdraw is visible
		}
		else
		{
			Camera.SetReplacementShader(null, string.Empty);
			RenderSettings.skybox = m_skyboxBackup;
		}
	}

	/// <summary>
	/// Depth rendering turns on only when the count goes from 0 to 1, and off only when it returns
	/// to 0. With two users added and one removed, it stays on.
	/// </summary>
	public void AddDepthTextureUser()
	{
		m_depthTextureUsers++;
		if(m_depthTextureUsers == 1)
		{
			SetDepthTexture(true);
		}
	}

	public void RemoveDepthTextureUser()
	{
		m_depthTextureUsers--;
		if(m_depthTextureUsers == 0)
		{
			SetDepthTexture(false);
		}
	}

	/// <summary>
	/// Sets the mode directly, bypassing the user count.
	/// </summary>
	public void SetDepthTexture(bool enabled)
	{
		if(enabled)
		{
			Debug.Log("Enable depth texture");
			m_camera.depthTextureMode = DepthTextureMode.Depth;
		}
		else
		{
			Debug.Log("Disable depth texture");
			m_camera.depthTextureMode = DepthTextureMode.None;
		}
	}

	public void DisableIdling()
	{
		m_disableIdling = true;
	}
	
	/// <summary>
	/// Dropping the effect makes the next `ApplyEffects` restore the normal projection matrix
	/// through `requiresReset`.
	/// </summary>
	public void CancelEffects()
	{
		m_currentForceEffect = null;
	}

	/// <summary>
	/// Both rotations snap to the car's yaw so the camera does not swing around on the first
	/// followed frame. A null target leaves the rotations untouched.
	/// </summary>
	public void SetTarget(Car car)
	{
		m_target = car;
		if (m_target != null)
		{
			m_currentRotation = Quaternion.AngleAxis(m_target.transform.rotation.eulerAngles.y, Vector3.up);
			m_desiredRotation = Quaternion.AngleAxis(m_target.transform.rotation.eulerAngles.y, Vector3.up);
		
			m_weaponRangeColliderPortrait.SetCar(car);
			m_weaponRangeColliderLandscape.SetCar(car);
		}
	}
	
	public Camera Camera
	{
		get
		{
			return m_camera;
		}
	}
	
	/// <summary>
	/// A new effect is rejected only if the running one has strictly higher priority. Equal
	/// priority replaces it and restarts all timers. Intensity is scaled by the global setting: 0.8
	/// with a global value of 0.5 gives 0.4.
	/// </summary>
	public void ApplyForceEffect(ForceEffect effect, float intensity)
	{
		if (m_currentForceEffect != null)
		{
			if (m_currentForceEffect.m_priority > effect.m_priority)
			{
				return;
			}
		}
		
		m_currentEffectIntensity = intensity * m_globalEffectIntensity;
		m_currentForceEffect = effect;
		
		m_currentForceRumbleTime = 0.0f;
		m_currentForcePushTime = 0.0f;
		m_extraForceTime = 0.0f;
	}

	/// <summary>
	/// Lengthens the current effect only. The next `ApplyForceEffect` clears the extra time.
	/// </summary>
	public void AddForceEffectTime(float time)
	{
		m_extraForceTime += time;
	}

	/// <summary>
	/// Pins the follow anchor's height. While it is set, `UpdateAngleDistance` also forces the
	/// stopped pose by zeroing the speed tracking.
	/// </summary>
	public void SetOverrideY(float val)
	{
		m_overrideY = val;
	}

	public void DisableOverrideY()
	{
		m_overrideY = float.MaxValue;
	}

	/// <summary>
	/// An aspect ratio below 1 means portrait: 1080x1920 gives 0.5625. A square screen (1.0) counts
	/// as landscape. Override sets win over the serialized ones.
	/// </summary>
	private GameCameraProperties CameraProperties
	{
		get
		{
			float aspectRatio = Screen.width/(float)Screen.height;
			if (aspectRatio < 1f)
			{
				if(m_overridenPropsPort != null)
				{
					return m_overridenPropsPort;
				}
				return m_propertiesPortrait;
			}
			
			if(m_overridenPropsLand != null)
			{
				return m_overridenPropsLand;
			}
			return m_propertiesLandscape;
		}
	}

	public float SwipeSensitivity
	{
		get
		{
			return CameraProperties.m_swipeSensitivity;
		}
	}


	/// <summary>
	/// Duplicates are ignored. The list is re-sorted after every add, and because
	/// `OrderByDescending` is stable, equal priorities keep their insertion order.
	/// </summary>
	public void AddPOI(CameraPOI obj)
	{
		if(!m_pointsOfInterest.Contains(obj))
		{
			m_pointsOfInterest.Add(obj);
			m_pointsOfInterest = m_pointsOfInterest.OrderByDescending(x => x.Priority).ToList<CameraPOI>();
		}
	}
	
	/// <summary>
	/// The camera offset does not vanish at once; `ResolvePOI` eases it back to zero.
	/// </summary>
	public void RemovePOI(CameraPOI obj)
	{
		m_pointsOfInterest.Remove(obj);
	}
	
	public void RemoveAllPOI()
	{
		m_pointsOfInterest.Clear();
	}

	public bool POIEnabled
	{
		get
		{
			return !m_POITTrackingDisabled;
		}
	}

	/// <summary>
	/// Places the camera at the pose implied by the current speed, idle and jump blends, with no
	/// smoothing. It needs a non-null target, and it also advances those blends one step through
	/// `UpdateAngleDistance`.
	/// </summary>
	public void SnapCameraImmediate()
	{
		if ( m_camera == null )
		{
			m_camera = GetComponent<Camera>();
		}

		float heightAngle, distance;
		UpdateAngleDistance(out heightAngle, out distance);
		
		// Offset behind and above the car in its yaw frame: y = sin(angle)·d and z =
		// -cos(angle)·d. With 30° and 10 units this is (0, 5, -8.66).
		Vector3 delta = new Vector3(0, Mathf.Sin ( heightAngle * Mathf.Deg2Rad ) * distance, -Mathf.Cos ( heightAngle * Mathf.Deg2Rad ) * distance);
		
		m_desiredRotation = m_currentRotation = Quaternion.AngleAxis(m_target.transform.rotation.eulerAngles.y, Vector3.up);
		// `m_offset` is subtracted from both the position and the look point, so the camera shifts
		// sideways or vertically together with its aim.
		transform.position = m_target.transform.position + m_currentRotation * (delta - CameraProperties.m_offset);
		transform.LookAt(m_target.transform.position - m_currentRotation * CameraProperties.m_offset, Vector3.up);
	}

	private void UpdateFOV()
	{
		// The base FOV is scaled by the local player's FOV upgrade, not by the followed target's.
		float targetFOV = Car.LocalPlayerCar.GetUpgradeMultiplied(CameraProperties.m_FOV, Upgrade.UpgradeFunction.Slot.FOV);

		if (CameraProperties.m_useHorzFOV)
		{
			// The configured value is treated as horizontal and converted to vertical with
			// 2·atan(tan(h/2)/aspect). For 90° at 16:9: tan 45° = 1, divided by 1.778 gives
			// 0.5625, atan gives 29.4°, so the vertical FOV is 58.7°.
			m_camera.fieldOfView = 2f * Mathf.Atan(Mathf.Tan(targetFOV * Mathf.Deg2Rad / 2f) / m_camera.aspect) * Mathf.Rad2Deg;
			if (m_target != null)
			{
				m_weaponRangeColliderPortrait.transform.gameObject.SetActive(false);
				m_weaponRangeColliderLandscape.transform.gameObject.SetActive(true);
			}
		}
		else
		{
			m_camera.fieldOfView = targetFOV;
			if (m_target != null)
			{
				m_weaponRangeColliderPortrait.transform.gameObject.SetActive(true);
				m_weaponRangeColliderLandscape.transform.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// The current transform becomes the lerp start. Passing null returns to following on the next
	/// `LateUpdate` with no blend back.
	/// </summary>
	public void SetOverrideTarget(GameObject overrideTarget)
	{
		m_overrideTarget = overrideTarget;
		
		if (m_overrideTarget != null)
		{
			m_overrideStartPosition = transform.position;
			m_overrideStartRotation = transform.rotation;
			m_overrideLerpTime = 0.0f;
		}
	}
	
	public bool FinishedLerpingOverride
	{
		get
		{
			// Exact comparison works because the lerp time is clamped with `Mathf.Min` to exactly
			// 1.
			return m_overrideLerpTime == 1.0f;
		}
	}
	
	/// <summary>
	/// Runs after all `Update` calls, so the camera sees the car's position for this frame.
	/// </summary>
	void LateUpdate()
	{
		if (m_overrideTarget != null)
		{
			Vector3 targetPosition;
			Quaternion targetRotation;

			if(m_overrideTarget == gameObject)
			{
				//game is lerping to an invalid delta position if it is set to custom and override target is this game object
				//this avoid to lerp to the old custom position
				UpdateToTarget();
				targetPosition = transform.position;
				targetRotation = transform.rotation;

				// `UpdateToTarget` has just written the follow pose into the transform, which was
				// read back as the goal. These lines overwrite it with the blend from the start
				// pose. `LerpUnclamped` allows the curve to overshoot.
				m_camera.transform.position = Vector3.LerpUnclamped(m_overrideStartPosition, targetPosition, Car.LocalPlayerCar.PropVisual.m_shopCarMoveCameraCurve.Evaluate(m_overrideLerpTime));
				m_camera.transform.rotation = Quaternion.Slerp(m_overrideStartRotation, targetRotation, Car.LocalPlayerCar.PropVisual.m_shopCarMoveCameraCurve.Evaluate(m_overrideLerpTime));

				m_overrideLerpTime = Mathf.Min(1.0f, m_overrideLerpTime + Time.deltaTime / Car.LocalPlayerCar.PropVisual.m_shopCarMoveCameraLerpTime);

				// Once the blend completes, the override clears itself, and later frames follow
				// the car directly.
				if(m_overrideLerpTime == 1f)
				{
					m_overrideTarget = null;
				}
			}
			else
			{
				//default behaviour, no hacks
				targetPosition = m_overrideTarget.transform.position;
				targetRotation = m_overrideTarget.transform.rotation;
				// Unlike the self-target case, the goal is re-read every frame and the override
				// stays active after reaching 1. The camera holds on the target until
				// `SetOverrideTarget(null)` is called.
				m_camera.transform.position = Vector3.Lerp(m_overrideStartPosition, targetPosition, m_propertiesCommon.m_overrideLerpCurve.Evaluate(m_overrideLerpTime));
				m_camera.transform.rotation = Quaternion.Slerp(m_overrideStartRotation, targetRotation, m_propertiesCommon.m_overrideLerpCurve.Evaluate(m_overrideLerpTime));
				m_overrideLerpTime = Mathf.Min(1.0f, m_overrideLerpTime + Time.deltaTime / m_propertiesCommon.m_overrideLerpTime);
			}

			UpdateFOV();
			// Effects are applied after the pose is set, so push and rumble add to this frame's
			// fresh position, FOV and projection.
			ApplyEffects();
		}
		else if (m_target != null)
		{
			UpdateToTarget();
			ApplyEffects();
		}

		if (m_target != null)
		{
			// The bounds follow the car even while an override target is active.
			m_weaponRangeColliderPortrait.transform.parent.position = m_target.transform.position;
			m_weaponRangeColliderLandscape.transform.parent.position = m_target.transform.position;
		}
	}
	
	public void SetKillerCar(Car killer)
	{
		// Only a different car is reported to the reward manager. Passing null clears the killer
		// and restores normal following.
		m_killerCar = killer;
		if (killer != null && killer != Car.LocalPlayerCar)
		{
			Bootstrap.Instance.RewardManager.Killer = killer.m_carDefinition;
			if(killer.IsMonster)
			{
				Bootstrap.Instance.RewardManager.Killer.m_isMonster = true;
			}
		}
	}

	/// <summary>
	/// Places the camera in the stopped pose around an arbitrary point with the given yaw. Both
	/// rotations are reset so that later following starts from that yaw.
	/// </summary>
	public void UpdateToPosition(Vector3 position, float rotation)
	{
		if ( m_camera == null )
		{
			m_camera = GetComponent<Camera>();
		}
		
		Quaternion fixedRotation = Quaternion.AngleAxis(rotation, Vector3.up);

		float heightAngle = CameraProperties.m_stoppedHeightAngle;
		float distance = CameraProperties.m_stoppedDistance;
		
		Vector3 delta = new Vector3(0, Mathf.Sin ( heightAngle * Mathf.Deg2Rad ) * distance, -Mathf.Cos ( heightAngle * Mathf.Deg2Rad ) * distance);

		m_desiredRotation = fixedRotation;
		m_currentRotation = fixedRotation;

		transform.position = position + m_currentRotation * (delta - CameraProperties.m_offset);
		transform.LookAt(position - m_currentRotation * CameraProperties.m_offset, Vector3.up);

		m_camera.ResetProjectionMatrix();
		UpdateFOV();
	}

	private void UpdateToTarget()
	{
		// First person returns early: idling, yaw smoothing, POI offset, jump roll and `UpdateFOV`
		// are all skipped.
		if (m_firstPerson)
		{
			m_camera.transform.position = m_target.transform.position + new Vector3(0f, 1.5f, 0f);
			m_camera.transform.forward = m_target.transform.forward;
			return;
		}
		
		UpdateIdling();

		// Clears the off-centre matrix from the last frame's rumble. Without this, FOV changes
		// would not take effect, because a manually set projection matrix ignores `fieldOfView`
		// until it is reset.
		m_camera.ResetProjectionMatrix();

		// The target is 1 while the yaw rate reaches the turning threshold. The blend moves
		// linearly at 1/RateUp per second, so a RateUp of 0.5 reaches 1 in half a second.
		float sliderTarget = Mathf.Abs(m_target.AngularVelocity.y) >= CameraProperties.m_angularYTurning ? 1f : 0f;
		if(m_slerpRateTween < sliderTarget)
		{
			m_slerpRateTween = Mathf.MoveTowards(m_slerpRateTween, sliderTarget, Time.deltaTime / CameraProperties.m_slerpRateTweenRateUp);
		}
		else if(m_slerpRateTween > sliderTarget)
		{
			m_slerpRateTween = Mathf.MoveTowards(m_slerpRateTween, sliderTarget, Time.deltaTime / CameraProperties.m_slerpRateTweenRateDown);
		}

		float heightAngle, distance;
		UpdateAngleDistance(out heightAngle, out distance);
		
		Vector3 delta = new Vector3(0, Mathf.Sin ( heightAngle * Mathf.Deg2Rad ) * distance, -Mathf.Cos ( heightAngle * Mathf.Deg2Rad ) * distance);
		
		// Adding the idle angle makes the camera orbit the parked car.
		m_desiredRotation = Quaternion.AngleAxis(m_target.transform.rotation.eulerAngles.y + m_idleCurrentRotateAngle, Vector3.up);

		float prevAngle = m_currentRotation.eulerAngles.y;
		
		// The slerp fraction is deltaTime × rate. A rate of 5 at 60 fps covers about 8% of the
		// remaining angle each frame.
		m_currentRotation = Quaternion.Slerp(m_currentRotation, m_desiredRotation, Time.deltaTime * Mathf.Lerp(CameraProperties.m_slerpRateStraight, CameraProperties.m_slerpRateTurning, m_slerpRateTween));

		// `DeltaAngle(current, prev)` is the previous minus the new yaw, hence `Sign(-angleDiff)`
		// below for the direction of travel.
		float angleDiff = Mathf.DeltaAngle(m_currentRotation.eulerAngles.y, prevAngle);
		if(Time.deltaTime == 0.0f)
		{
			//HACK: avoid division by zero
			angleDiff /= 0.0166666675f;
		}
		else
		{
			angleDiff /= Time.deltaTime;
		}
		// Caps the yaw speed. With a maximum of 180°/s and a 0.02 s frame, the yaw moves at most
		// 3.6° from `prevAngle`.
		if(Mathf.Abs(angleDiff) > CameraProperties.m_maxDegreesPerSecond)
		{
			m_currentRotation = Quaternion.AngleAxis(prevAngle + (CameraProperties.m_maxDegreesPerSecond * Time.deltaTime) * Mathf.Sign(-angleDiff), Vector3.up);
		}
		
		Vector3 poiPosition = ResolvePOI();
		Vector3 adjustedPos = m_target.transform.position;
		if (m_overrideY != float.MaxValue)
		{
			adjustedPos.y = m_overrideY;
		}

		// While a killer is set, the camera damps toward the killer's position plus the rotated
		// offset, ignoring `m_offset`, the POI and any height override.
		if (m_killerCar != null)
		{
			Vector3 TargetPOS = m_killerCar.transform.position + m_currentRotation*delta;
			transform.position = MathExtensions.SmoothDamp(transform.position, TargetPOS, ref m_deathSpeed, m_propertiesCommon.m_poiDeathSmooth);
		} 
		else
		{
			transform.position = adjustedPos + poiPosition + m_currentRotation * (delta - CameraProperties.m_offset);
		}

		// `DeltaAngle(0, z)` maps 350° to -10°, so samples of 350° and 10° average to 0 instead of
		// 180.
		m_jumpRollSmoothingBag.Add(Mathf.DeltaAngle(0, m_target.transform.rotation.eulerAngles.z));

		//compute jump roll
		float jumpRoll = 0.0f;
		// Below this threshold the jump blend is treated as finished and adds no roll.
		if(m_jumpFactor > 0.01f)
		{
			jumpRoll = m_jumpRollSmoothingBag.Average * m_jumpFactor * m_propertiesCommon.m_jumpRollFactor;
		}

		//add jump roll to world Up of the look at
		Vector3 worldUp = Quaternion.AngleAxis(jumpRoll, Vector3.forward) * Vector3.up;

		if (m_killerCar != null)
		{
			// Looks back along the offset, at the point the camera is damping toward near the
			// killer.
			transform.LookAt(transform.position - m_currentRotation * delta, worldUp);
		} 
		else
		{
			transform.LookAt(adjustedPos + poiPosition - m_currentRotation * CameraProperties.m_offset, worldUp);
		}

		UpdateFOV();
	}
	
	/// <summary>
	/// Push moves the camera in its yaw frame and widens the FOV, but only while no killer is set.
	/// Rumble shifts the frustum every frame the effect lives. `requiresReset` restores the
	/// projection matrix once after the effect ends.
	/// </summary>
	private void ApplyEffects()
	{
		if (m_currentForceEffect != null)
		{
			requiresReset = true;
			
			if (m_currentForceEffect.m_hasPushCamera)
			{
				if (m_killerCar == null)
				{
					if (m_currentForceEffect.m_hasPushLocation)
					{
						transform.position += m_currentRotation * (
						                                           m_currentForceEffect.m_pushDirection.normalized * 
						                                           m_currentForceEffect.m_pushIntensity *
						                                           m_currentForceEffect.m_pushCurve.Evaluate(m_currentForcePushTime / (m_currentForceEffect.m_pushTime + m_extraForceTime)) *
						                                           m_currentEffectIntensity
						                                           );
					}

					if (m_currentForceEffect.m_hasPushFOV)
					{
						float fovAddition = m_currentForceEffect.m_pushFOVOffset * 
							                m_currentForceEffect.m_pushCurve.Evaluate(m_currentForcePushTime / (m_currentForceEffect.m_pushTime + m_extraForceTime)) *
							                m_currentEffectIntensity;

						if (CameraProperties.m_useHorzFOV)
						{
							// The FOV addition alone is converted from horizontal to vertical, the
							// same way `UpdateFOV` converts the base FOV.
							m_camera.fieldOfView += 2f * Mathf.Atan(Mathf.Tan((fovAddition * Mathf.Deg2Rad) / 2f) / m_camera.aspect) * Mathf.Rad2Deg;
						}
						else
						{
							m_camera.fieldOfView += fovAddition;
						}
					}
				}
			}
			
			if (m_currentForceEffect.m_hasRumbleCamera)
			{
				Vector2 rumbleProj = Vector2.zero;
				// Rumble becomes a near-plane shift. A sample of 0.5 with a maximum of 20 and
				// intensity 1 gives 0.5·0.001·20 = 0.01 units.
				rumbleProj.x = m_currentScreenRumble.x * 0.001f * m_currentForceEffect.m_maxRumbleIntensity.x * m_currentEffectIntensity;
				rumbleProj.y = m_currentScreenRumble.y * 0.001f * m_currentForceEffect.m_maxRumbleIntensity.y * m_currentEffectIntensity;
				
				SetVanishingPoint(m_camera, rumbleProj);
			}
		}
		else if (requiresReset)
		{
			requiresReset = false;
			m_camera.ResetProjectionMatrix();
		}
	}
	
	/// <summary>
	/// Recovers the near-plane size from the current matrix (m00 = 2n/w), slides that window by the
	/// offset, and rebuilds the matrix. With near 0.3 and m00 1.5: w = 0.4 and left = -0.2 - x.
	/// </summary>
	void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset)
	{
		Matrix4x4 m = cam.projectionMatrix;
		float w = (2f * cam.nearClipPlane) / m.m00;
		float h = (2f * cam.nearClipPlane) / m.m11;
		float left = -w / 2 - perspectiveOffset.x;
		float right = left + w;
		float bottom = -h / 2 - perspectiveOffset.y;
		float top = bottom + h;
		cam.projectionMatrix = PerspectiveOffCenter(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane);
	}
	
	/// <summary>
	/// Builds the standard OpenGL-style off-centre frustum matrix. Symmetric bounds (left = -right)
	/// give a = 0 and no skew.
	/// </summary>
	static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
	{
		float x = (2f * near) / (right - left);
		float y = (2f * near) / (top - bottom);
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2f * far * near) / (far - near);
		float e = -1f;
		Matrix4x4 m = Matrix4x4.identity;
		m[0, 0] = x;
		m[0, 1] = 0;
		m[0, 2] = a;
		m[0, 3] = 0;
		m[1, 0] = 0;
		m[1, 1] = y;
		m[1, 2] = b;
		m[1, 3] = 0;
		m[2, 0] = 0;
		m[2, 1] = 0;
		m[2, 2] = c;
		m[2, 3] = d;
		m[3, 0] = 0;
		m[3, 1] = 0;
		m[3, 2] = e;
		m[3, 3] = 0;
		return m;
	}
	
	void OffsetCameraObliqueness(float xOffset, float yOffset)
	{
		// `wLimit` is 2·near·tan(fov/2), the near-plane extent for the vertical FOV, and `hLimit`
		// is that times the aspect. The two offsets are divided by them to become the skew terms
		// in column 2.
		float wLimit = 2 * m_camera.nearClipPlane * Mathf.Tan(m_camera.fieldOfView * .5f * Mathf.Deg2Rad);
		float hLimit = wLimit * m_camera.aspect;
		Matrix4x4 m = m_camera.projectionMatrix;
		m[0, 2] = 2*xOffset / hLimit;
		m[1, 2] = 2*yOffset / wLimit;
		m_camera.projectionMatrix = m;
	}

	/// <summary>
	/// Set on every frame an effect is active, so the reset in `ApplyEffects` happens once after
	/// the effect ends, whether it completed or was cancelled.
	/// </summary>
	private bool requiresReset = false;
	
	/// <summary>
	/// An effect completes only when every part it enables has run its full duration. Each check
	/// happens before the timer advances, so completion lands one frame after the timer reaches its
	/// end. An effect with neither push nor rumble ends on its first `Update`.
	/// </summary>
	void Update()
	{
		if (m_currentForceEffect != null)
		{
			bool completedEffect = true;
			if (m_currentForceEffect.m_hasPushCamera)
			{
				if (m_currentForcePushTime < m_currentForceEffect.m_pushTime + m_extraForceTime)
				{
					completedEffect = false;
				}
				
				m_currentForcePushTime += Time.deltaTime;
				m_currentForcePushTime = Mathf.Min(m_currentForcePushTime, m_currentForceEffect.m_pushTime + m_extraForceTime);
			}
			
			if (m_currentForceEffect.m_hasRumbleCamera)
			{
				switch(m_currentForceEffect.m_rumbleType)
				{
				case GameCameraRumble.RumbleType.Perlin:
					m_currentScreenRumble = GameCameraRumble.GetRumblePerlin(m_currentForceEffect.m_perlinFrequency);
					break;
				case GameCameraRumble.RumbleType.PerlinSin:
					m_currentScreenRumble = GameCameraRumble.GetRumblePerlinSin(m_currentForceEffect.m_perlinFrequency);
					break;
				case GameCameraRumble.RumbleType.BellCurve:
					m_currentScreenRumble = GameCameraRumble.GetRumbleBellCurve();
					break;
				}
					
				// The curve parameter divides by `m_rumbleTime` alone, so during added extra time
				// it runs past 1.
				m_currentScreenRumble.x *= m_currentForceEffect.m_intensityCurve.Evaluate(m_currentForceRumbleTime / (m_currentForceEffect.m_rumbleTime));
				m_currentScreenRumble.y *= m_currentForceEffect.m_intensityCurve.Evaluate(m_currentForceRumbleTime / (m_currentForceEffect.m_rumbleTime));

				if (m_currentForceRumbleTime < m_currentForceEffect.m_rumbleTime + m_extraForceTime)
				{
					completedEffect = false;
				}
				else
				{
					// Once rumble time is used up, the sample is zeroed so no shake remains while
					// a longer push finishes.
					m_currentScreenRumble = Vector2.zero;
				}
				
				m_currentForceRumbleTime += Time.deltaTime;
				m_currentForceRumbleTime = Mathf.Min(m_currentForceRumbleTime, m_currentForceEffect.m_rumbleTime + m_extraForceTime);
			}
			
			if (completedEffect)
			{
				m_currentForceEffect = null;
			}
		}
	}

	private GameCameraProperties m_overridenPropsPort;
	private GameCameraProperties m_overridenPropsLand;
	
	/// <summary>
	/// Null arguments fall back to the serialized portrait and landscape sets.
	/// </summary>
	public void OverrideProps(GameCameraProperties propsPort, GameCameraProperties propsLand)
	{
		m_overridenPropsPort = propsPort;
		m_overridenPropsLand = propsLand;
	}

	/// <summary>
	/// The idle orbit starts once the car has reported idling for `m_idleTime` seconds in a row.
	/// Any interruption resets the counter and sends the blend back to 0. The blend is SmoothDamped
	/// with separate smooth times for going in and coming out.
	/// </summary>
	private void UpdateIdling()
	{
		if (
			!m_target.IsIdling || 
			m_target.m_debugDisableIdle ||
			m_target.IsDead || 
			m_disableIdling ||
			(m_target != null && m_target.IsFiring)
		)
		{
			m_currentCarIdleTime = 0.0f;
			
			if (m_isIdling)
			{
				//slide back in
				m_idleFactorTarget = 0.0f;
				// The orbit angle resets at once, so the desired yaw jumps back to the car heading
				// and the yaw slerp smooths the return.
				m_idleCurrentRotateAngle = 0.0f;
				m_isIdling = false;
			}
		}
		else
		{
			if (m_isIdling == false)
			{
				m_currentCarIdleTime += Time.deltaTime;
				
				if (m_currentCarIdleTime >= m_propertiesCommon.m_idleTime)
				{
					m_currentCarIdleTime = 0.0f;
					m_idleCurrentRotateAngle = 0.0f;
					
					m_isIdling = true;
					
					m_idleFactorTarget = 1.0f;
				}
			}
			else
			{
				m_idleCurrentRotateAngle += m_propertiesCommon.m_idleRotateSpeed * Time.deltaTime;
			}
		}
		
		if (m_idleFactor < m_idleFactorTarget)
		{
			m_idleFactor = MathExtensions.SmoothDamp(m_idleFactor, m_idleFactorTarget, ref m_idleFactorVelocity, m_propertiesCommon.m_idleSmooth);
		}
		else if (m_idleFactor > m_idleFactorTarget)
		{
			m_idleFactor = MathExtensions.SmoothDamp(m_idleFactor, m_idleFactorTarget, ref m_idleFactorVelocity, m_propertiesCommon.m_idleSmoothReturn);
		}
	}

	/// <summary>
	/// Forces the full-speed pose and drops the idle blend at once.
	/// </summary>
	public void SnapCameraDebug()
	{
		m_currentSpeedFactorTracking = 1.0f;
		m_idleFactor = 0.0f;
	}
	
	/// <summary>
	/// The blends apply in a fixed order: speed, then killer distance, then idle, then jump, so
	/// jump wins over idle. Stopped (20°, 8) and full speed (10°, 12) at factor 0.5 give (15°, 10).
	/// An idle blend of 0.5 toward (40°, 6) then gives (27.5°, 8).
	/// </summary>
	private void UpdateAngleDistance(out float heightAngle, out float distance)
	{
		if (m_overrideY != float.MaxValue || m_overrideTarget != null)
		{
			// Zeroing the tracking locks the stopped pose and restarts the smoothing from rest
			// when the overrides end.
			m_currentSpeedFactorTracking = 0;
			m_currentSpeedTweenSpeed = 0;
		}
		else
		{
			m_currentSpeedFactorTracking = Mathf.SmoothDamp(m_currentSpeedFactorTracking, m_target.SpeedFactor, ref m_currentSpeedTweenSpeed, CameraProperties.m_speedTween.SmoothTime, CameraProperties.m_speedTween.MaxSpeed);
		}
		
		heightAngle = Mathf.Lerp(CameraProperties.m_stoppedHeightAngle, CameraProperties.m_fullSpeedHeightAngle, m_currentSpeedFactorTracking);
		distance = Mathf.Lerp(CameraProperties.m_stoppedDistance, CameraProperties.m_fullSpeedDistance, m_currentSpeedFactorTracking);
		
		if (m_killerCar)
		{
			// Only the distance is replaced. The idle and jump blends below still apply to it.
			distance = CameraProperties.m_deadTrackingDistance;
		}

		if (m_target.JumpingVisual)
		{
			m_jumpFactorTarget = 1.0f;
		}
		else
		{
			m_jumpFactorTarget = 0.0f;
		}
		
		if (m_jumpFactor < m_jumpFactorTarget)
		{
			m_jumpFactor = MathExtensions.SmoothDamp(m_jumpFactor, m_jumpFactorTarget, ref m_jumpFactorVelocity, m_propertiesCommon.m_jumpSmooth);
		}
		else if (m_jumpFactor > m_jumpFactorTarget)
		{
			m_jumpFactor = MathExtensions.SmoothDamp(m_jumpFactor, m_jumpFactorTarget, ref m_jumpFactorVelocity, m_propertiesCommon.m_jumpSmoothReturn);
		}

		if (m_idleFactor != 0.0f)
		{
			heightAngle = Mathf.Lerp(heightAngle, m_propertiesCommon.m_idleHeightAngle, m_idleFactor);
			distance = Mathf.Lerp(distance, m_propertiesCommon.m_idleDistance, m_idleFactor);
		}
		
		if (m_jumpFactor != 0.0f)
		{
			heightAngle = Mathf.Lerp(heightAngle, m_propertiesCommon.m_jumpHeightAngle, m_jumpFactor);
			distance = Mathf.Lerp(distance, m_propertiesCommon.m_jumpDistance, m_jumpFactor);
		}
	}

	public GameCameraCommonProperties CommonProperties
	{
		get
		{
			return m_propertiesCommon;
		}
	}

	private float m_POIDistVelocity;
	/// <summary>
	/// Returns the anchor offset toward the highest-priority POI. The offset length is distance ×
	/// `CameraFactor`, capped: 20 units × 0.25 gives 5, capped at 3 gives 3. The offset is
	/// SmoothDamped so it eases in and out.
	/// </summary>
	private Vector3 ResolvePOI()
	{
		bool foundNull = false;

		for (int i = 0; i < m_pointsOfInterest.Count; i++)
		{
			if (m_pointsOfInterest[i] == null)
			{
				foundNull = true;
				break;
			}
		}

		// Destroyed POIs compare equal to null in Unity. The list is rebuilt only when one is
		// found, and filtering keeps the priority order.
		if (foundNull)
		{
			List<CameraPOI> tempList = new List<CameraPOI>();
			for (int i = 0; i < m_pointsOfInterest.Count; i++)
			{
				if (m_pointsOfInterest[i] != null)
				{
					tempList.Add(m_pointsOfInterest[i]);
				}
			}
			m_pointsOfInterest = tempList;
		}
		

		if (m_pointsOfInterest.Count > 0)
		{
			m_POITTrackingDisabled = false;
			Vector3 pointTransform = m_pointsOfInterest[0].transform.position;
			m_POINorm = (pointTransform - m_target.transform.position).normalized;
			float POIdist = (m_pointsOfInterest[0].transform.position - m_target.transform.position).magnitude;
			float POIuncapped = POIdist * m_pointsOfInterest[0].CameraFactor;
			if(POIuncapped > m_propertiesCommon.m_maxPOIMovementWorldUnits)
			{
				m_POIDistDest = m_propertiesCommon.m_maxPOIMovementWorldUnits;
			}
			else
			{
				m_POIDistDest = POIuncapped;
			}
		}
		else
		{
			m_POIDistDest = 0;
			// The destination was just set to 0, so tracking switches off only after the eased
			// distance has returned within 0.01 of zero.
			if(!m_POITTrackingDisabled && Mathf.Abs(m_POIDistDest - m_POIDistTrack) < 0.01f)
			{
				m_POITTrackingDisabled = true;
				m_POINorm = Vector3.zero;
			}
		}
		
		if(m_POITTrackingDisabled)
		{
			m_POIDistTrack = 0.0f;
			m_POIDistDest = 0.0f;
			return Vector3.zero;
		}

		m_POIDistTrack = MathExtensions.SmoothDamp(m_POIDistTrack, m_POIDistDest, ref m_POIDistVelocity, m_propertiesCommon.m_poiSmooth);
		
		return m_POINorm * m_POIDistTrack;
	}

	/// <summary>
	/// A culling mask of 0 excludes every layer; nothing in this class restores it.
	/// </summary>
	public void StopRendering()
	{
		m_camera.cullingMask = 0;
	}
	

	/// <summary>
	/// Renders one frame at screen size into a temporary render texture with a 24-bit depth buffer,
	/// and copies it into a new RGB24 texture handed back through `texture`.
	/// </summary>
	public void RenderToTexture(ref Texture2D texture)
	{
		int resolutionWidth = Screen.width;
		int resolutionHeight = Screen.height;
		
		RenderTexture renderTexture = new RenderTexture(resolutionWidth, resolutionHeight, 24);
		m_camera.targetTexture = renderTexture;
		texture = new Texture2D(resolutionWidth, resolutionHeight, TextureFormat.RGB24, false);
		m_camera.Render();
		// `ReadPixels` reads from the active render texture, so this must be set after `Render`
		// and before the read.
		RenderTexture.active = renderTexture;
		texture.ReadPixels(new Rect(0, 0, resolutionWidth, resolutionHeight), 0, 0);
		texture.Apply(); 
		
		// Restores on-screen rendering and destroys the temporary texture.
		m_camera.targetTexture = null;
		RenderTexture.active = null;
		Destroy(renderTexture);
	}

	[SerializeField]
	private bool m_showCircles = false;
	[SerializeField]
	private Material lineMaterial;
	[SerializeField]
	private float m_circleScreenDivisor = 10.0f;


	private void OnPostRender()
	{
		if(!m_showCircles)
		{
			return;
		}
		//could use OnDrawGizmos, but gizmos draws the last camera only

		float maxSide = Mathf.Max(Screen.width, Screen.height);

		// Radius in pixels from the larger screen side: 1920x1080 with a divisor of 10 gives 192.
		float circleRadius = maxSide / m_circleScreenDivisor;

		GL.Begin(GL.LINES);
		lineMaterial.SetPass(0);

		GL.Color(new Color(1.0f,0,0, 0.50f));
		for(int i = 0; i < Car.m_allCarsList.Count; i++)
		{
			Vector3 pos = Camera.WorldToScreenPoint(Car.m_allCarsList[i].transform.position);

			// 360 spokes from the car's screen point to a circle, one per degree, which draws a
			// filled-looking disc. The z slightly past the near plane keeps the lines from being
			// clipped.
			for(int k = 0; k < 360; k++)
			{
				float angle = k * Mathf.Deg2Rad;
				GL.Vertex(Camera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, Camera.nearClipPlane + 0.01f)));
				GL.Vertex(Camera.ScreenToWorldPoint(new Vector3(pos.x + circleRadius * Mathf.Cos(angle), pos.y + circleRadius * Mathf.Sin(angle), Camera.nearClipPlane + 0.01001f)));
			}
		}

		GL.End();
	}
}
