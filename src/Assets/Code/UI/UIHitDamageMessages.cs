/*
 * Spawns floating damage numbers over a canvas. Each CreateMessage clones the hidden template,
 * sets its text (the localised miss string for misses) and starts a ShowDamage coroutine. That
 * coroutine picks the scale, timing, movement, alpha curves and colour for a regular, critical or
 * miss hit, and projects the world position into canvas space. Each frame it then animates the
 * number and pushes it away from the nearest other live number. m_hitPositions holds every number
 * still animating: each coroutine adds its own at the start, then removes and destroys it when its
 * time runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIHitDamageMessages : MonoBehaviour
{
	[Header("Template Set Up")]
	[SerializeField]
	private UIHitNumber m_template;
	[SerializeField]
	private RectTransform m_canvas;
	[SerializeField]
	private bool m_isKilledMessage;

	[Header("Spread Settings")]
	[SerializeField]
	private float m_startPositionJitter;
	[SerializeField]
	private float m_minDistForSpread;
	[SerializeField]
	private float m_moveAwayFactor;
	[SerializeField]
	private float m_moveAwayFriction;
	[SerializeField]
	private float m_minDistanceFromEdge;
	[SerializeField]
	private GameObject m_crownHitObject;
	[SerializeField]
	private UIClampHitOverlap m_uiElementsToAvoid;

	[Header("Debug Transforms")]
	[SerializeField]
	private Transform[] _debugTransforms;

	[Header("Common")]
	[SerializeField]
	private AnimationCurve m_damageToScaleCurve;

	[Header("Regular Hit")]
	[SerializeField]
	private float m_regularScale;
	[SerializeField]
	private AnimationCurve m_regularCurve;
	[SerializeField]
	private Vector3 m_regularMoveDistance;
	[SerializeField]
	private AnimationCurve m_regularMoveCurve;
	[SerializeField]
	private AnimationCurve m_regularAlpha;
	[SerializeField]
	private MinMax m_regularTime;

	[Header("Critical Hit")]
	[SerializeField]
	private float m_critScale;
	[SerializeField]
	private AnimationCurve m_critCurve;
	[SerializeField]
	private Vector3 m_critMoveDistance;
	[SerializeField]
	private AnimationCurve m_critMoveCurve;
	[SerializeField]
	private AnimationCurve m_critAlpha;
	[SerializeField]
	private MinMax m_critTime;
	[SerializeField]
	private Color m_critColour;

	[Header("Miss")]
	[SerializeField]
	private float m_missScale;
	[SerializeField]
	private AnimationCurve m_missCurve;
	[SerializeField]
	private Vector3 m_missMoveDistance;
	[SerializeField]
	private AnimationCurve m_missMoveCurve;
	[SerializeField]
	private AnimationCurve m_missAlpha;
	[SerializeField]
	private MinMax m_missTime;
	[SerializeField]
	private Color m_missColour;
	[SerializeField]
	private string m_missLocalisation;

	private List<UIHitNumber> m_hitPositions = new List<UIHitNumber>();

	private void OnEnable()
	{
		// The template stays hidden; clones are switched on inside ShowDamage.
		m_template.gameObject.SetActive(false);
	}

	public void CreateMessage(int damage, WeaponInstance.HitType hitType)
	{
		// Passing true keeps the template's world placement when the clone is parented here.
		UIHitNumber hitNumber = Instantiate(m_template,transform,true);
		hitNumber.m_damage.text = damage.ToString();
		if(hitType == WeaponInstance.HitType.Miss)
		{
			hitNumber.m_damage.text = I2.Loc.ScriptLocalization.Get(m_missLocalisation);
		}

		// This overload tracks the first debug transform, so _debugTransforms needs at least one
		// entry.
		StartCoroutine(ShowDamage(hitNumber,hitType,_debugTransforms[0],Vector3.zero,damage,false));
	}
	public void CreateMessage(int damage, WeaponInstance.HitType hitType, Transform target, Vector3 targetPosition = default(Vector3), bool isWeaponHit = false)
	{
		UIHitNumber hitNumber = Instantiate(m_template,transform,true);
		if(!m_isKilledMessage)
		{
			hitNumber.m_damage.text = damage.ToString();
		}
		else
		{
			// Kill messages show the value with a leading plus sign.
			hitNumber.m_damage.text = "+" + damage.ToString();
		}
		if(hitType == WeaponInstance.HitType.Miss)
		{
			hitNumber.m_damage.text = I2.Loc.ScriptLocalization.Get(m_missLocalisation);
		}

		StartCoroutine(ShowDamage(hitNumber,hitType,target,targetPosition, damage, isWeaponHit));
	}

	private IEnumerator ShowDamage(UIHitNumber hitNumber, WeaponInstance.HitType hitType, Transform transformToTrack, Vector3 targetPosition, int damage, bool isWeaponHit)
	{
		float messageTimer = 0f;
		float messageTime = m_regularTime.Random();
		float scale = m_regularScale;
		AnimationCurve scaleCurve = m_regularCurve;
		AnimationCurve moveCurve = m_regularMoveCurve;
		AnimationCurve alphaCurve = m_regularAlpha;
		Vector3 movement = m_regularMoveDistance;
		Color col = Color.white;

		if(hitType == WeaponInstance.HitType.Critical)
		{
			scale = m_critScale;
			messageTime = m_critTime.Random();
			scaleCurve = m_critCurve;
			moveCurve = m_critMoveCurve;
			alphaCurve = m_critAlpha;
			movement = m_critMoveDistance;
			col = m_critColour;
		}
		else if(hitType == WeaponInstance.HitType.Miss)
		{
			scale = m_missScale;
			messageTime = m_missTime.Random();
			scaleCurve = m_missCurve;
			moveCurve = m_missMoveCurve;
			alphaCurve = m_missAlpha;
			movement = m_missMoveDistance;
			col = m_missColour;
		}

		// Weapon hits take the critical size, timing and motion but keep the colour chosen above,
		// so a weapon miss still uses the miss colour.
		if(isWeaponHit)
		{
			scale = m_critScale;
			messageTime = m_critTime.Random();
			scaleCurve = m_critCurve;
			moveCurve = m_critMoveCurve;
			alphaCurve = m_critAlpha;
			movement = m_critMoveDistance;
		}
		else if(Car.LocalPlayerCar.LeaderboardPosition == 1)
		{
			col = new Color(1f,1f,0.45f,1f);
			m_crownHitObject.SetActive(true);
		}

		Vector3 position = transformToTrack != null ? transformToTrack.position : targetPosition;

		hitNumber.gameObject.SetActive(true);
		// Viewport coordinates run from 0 to 1, so scaling by the canvas size gives canvas units;
		// for example, viewport (0.5, 0.25) on an 800x600 canvas becomes (400, 150).
		hitNumber.m_desiredPos = new Vector3(Camera.main.WorldToViewportPoint(position).x * m_canvas.rect.width, Camera.main.WorldToViewportPoint(position).y * m_canvas.rect.height);

		hitNumber.m_offset.x += UnityEngine.Random.Range(-m_startPositionJitter, m_startPositionJitter);
		hitNumber.m_offset.y += UnityEngine.Random.Range(-m_startPositionJitter, m_startPositionJitter);
		// Numbers on the local player's own car start 80 units higher.
		if(transformToTrack == Car.LocalPlayerCar.transform){hitNumber.m_offset.y += 80f;}
		m_hitPositions.Add(hitNumber);
		hitNumber.m_transformPos = transformToTrack;

		hitNumber.m_finalPosition = hitNumber.MyDesiredClampedPosition();
		Vector2 spreadVel = Vector2.zero;

		while(messageTimer < messageTime){

			float t = messageTimer/messageTime;
			// The final size multiplies the curve value, the hit type's scale and a factor read
			// from the damage value.
			hitNumber.gameObject.transform.localScale = Vector3.one * scaleCurve.Evaluate(t) * scale * m_damageToScaleCurve.Evaluate(damage);
			col.a = alphaCurve.Evaluate(t);
			hitNumber.m_damage.color = col;

			hitNumber.m_movePos = movement * moveCurve.Evaluate(t);

			UIHitNumber closestHit = hitNumber;

			// Starting closestDist at m_minDistForSpread means only neighbours inside that radius
			// count, and the nearest of them wins.
			float closestDist = m_minDistForSpread;
			bool isTooClose = false;

			for(int i = 0; i < m_hitPositions.Count; i++)
			{
				if(Vector2.Distance(m_hitPositions[i].MyDesiredClampedPosition(),hitNumber.MyDesiredClampedPosition()) < closestDist  && m_hitPositions[i] != hitNumber)
				{
					closestDist = Vector2.Distance(m_hitPositions[i].MyDesiredClampedPosition(),hitNumber.MyDesiredClampedPosition());
					closestHit = m_hitPositions[i];
					isTooClose = true;
				}
			}

			if(isTooClose)
			{
				Vector2 diff = hitNumber.MyDesiredClampedPosition() - closestHit.MyDesiredClampedPosition();
				// The push grows as the gap shrinks below 1.1 times the spread distance; for
				// example, a distance of 100, a gap of 40 and a factor of 0.1 add 0.1*(110-40) = 7
				// units per frame along the separating direction.
				spreadVel.x += diff.normalized.x * m_moveAwayFactor * (m_minDistForSpread*1.1f - diff.magnitude);
				spreadVel.y += diff.normalized.y * m_moveAwayFactor * (m_minDistForSpread*1.1f - diff.magnitude);
			}
			else
			{
				// With no close neighbour the velocity is scaled by the friction each frame; a
				// friction below 1 lets it settle.
				spreadVel *= m_moveAwayFriction;
			}

			hitNumber.m_offset += spreadVel;

			// Runs after the spread step, so it sees this frame's updated offset.
			m_uiElementsToAvoid.CheckForOverlap(hitNumber);

			messageTimer += Time.deltaTime;

			yield return null;
		}

		m_hitPositions.Remove(hitNumber);
		Destroy(hitNumber.gameObject);
	}
}
