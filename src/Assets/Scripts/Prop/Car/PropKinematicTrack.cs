/*
 * Data asset of tuning values for a kinematic track motion. It has a start phase and an end phase,
 * each with a world distance, two Vector2 points, height and speed curves and a time. The end
 * phase also has two mid points, and the asset holds an overall track height and horizontal speed.
 */
using UnityEngine;

public class PropKinematicTrack : ScriptableObject 
{

	public float				m_startDistanceWorld = 7f;
	public Vector2				m_startP1 = new Vector2( -1f, 7f );
	public Vector2				m_startP2 = new Vector2( 1f, 14f );
	public AnimationCurve		m_startHeightCurve;
	public AnimationCurve		m_startSpeedCurve;
	public float				m_startTime;

	public float				m_endDistanceWorld = 3.9f;
	public Vector2				m_midP1 = new Vector2( 0.25f, 28.15f );
	public Vector2				m_midP2 = new Vector2( 0.75f, 27.79f );
	public Vector2				m_endP1 = new Vector2( -1f, 7f );
	public Vector2				m_endP2 = new Vector2( -0.7f, 15.74f );
	public AnimationCurve		m_endHeightCurve;
	public AnimationCurve		m_endSpeedCurve;
	public float				m_endTime;

	public float				m_trackHeight;
	public float				m_trackXZSpeed;
}
