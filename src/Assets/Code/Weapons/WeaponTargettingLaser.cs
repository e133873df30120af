using UnityEngine;

public class WeaponTargettingLaser : MonoBehaviour
{
    [SerializeField]
    private float m_maxDistance;
	[SerializeField]
    private float m_maxX; // Max scale
	
    //The length and width of the laser increase along their respective curves over time.
	[SerializeField]
    private AnimationCurve m_extendCurve; // Length
	[SerializeField]
    private AnimationCurve m_xCurve; // Width
    [SerializeField]
    private float m_extendTime; // The length of time the length and width take to increase to 
    private float m_xTimer;		// maximum.

    /// <summary>
    /// Z scale is the laser length, at most m_maxDistance. X scale is the width, taken from
    /// m_xCurve over m_xTimer. Length grows along a curve but shrinks straight away.
    /// </summary>
    public void UpdateLength(Car source, Car target, bool canFire)
    {
        // Use the curve to determine target distance from m_maxDistance
        float currentLength = this.transform.localScale.z; // Distance from target is scaled on Z axis
        float targetDistance = 0f;
        if (target != null && canFire)
        {
            targetDistance = Mathf.Min(this.m_maxDistance, Vector3.Distance(source.transform.position, target.transform.position));
        }
        // No target, or unable to fire, restarts the width timer, so the next lock grows again
        // from the start.
        if (targetDistance == 0f)
        {
            this.m_xTimer = 0f;
        }
        else if ((targetDistance > 0f) && (this.m_xTimer < this.m_extendTime))
        {
            this.m_xTimer += Time.deltaTime;
            this.m_xTimer = Mathf.Min(this.m_xTimer, this.m_extendTime);
        }
        if (currentLength < targetDistance)
        {
            // Inverts the length curve to find the time matching the current length, then steps
            // one frame on. Example: max 10, length 5, and the curve hits 0.5 at 0.4, so time =
            // 0.4 * m_extendTime.
            float time = MathExtensions.AnimCurveBinSearch(this.m_extendCurve, false, (currentLength / this.m_maxDistance), 0.05f) * this.m_extendTime;
            time += Time.deltaTime;
            time /= this.m_extendTime;
            time = Mathf.Min(time, 1f);
            float length = this.m_extendCurve.Evaluate(time) * this.m_maxDistance;
            if (length > targetDistance)
            {
                length = targetDistance;
            }

            this.gameObject.transform.localScale = new Vector3(this.m_xCurve.Evaluate(this.m_xTimer / this.m_extendTime) * this.m_maxX,
               1f, length);
            return;
        }

        // Target at or below the current length: snap to it with no easing.
        this.gameObject.transform.localScale = new Vector3(this.m_xCurve.Evaluate(this.m_xTimer / this.m_extendTime) * this.m_maxX,
              1f, targetDistance);
    }
}
