/*
 * Spins a mesh around its up axis from horizontal drags and tilts it with a damped spring from
 * vertical drags. ClickDown and ClickUp frame a drag. After release, RestartIdle is invoked by
 * name after a delay; until then speed decays by friction, and afterwards it eases back to the
 * default idle spin. GoToRotation overrides all of this, slerping toward a fixed angle until
 * CancelFocus or SkipIntoIdle.
 */
using UnityEngine;

public class UIDrag3DObject : MonoBehaviour
{
	[SerializeField]
	private  Transform m_mesh;
	
 	[SerializeField]
	private  float m_defaultSpeed;

 	[SerializeField]
	private  float m_smoothing;
 
	private float rotationAngle;
 
	private float desiredSpeed;
	private float rotationSpeed;

 	[SerializeField]
	private  float m_dragSensitivity;

 	[SerializeField]
	private  float m_maxSpeed;

 	[SerializeField]
	private  float m_returnToIdleTime;

	[SerializeField]
	private  float m_slowDownFriction;

 	[SerializeField]
	private  float m_focusSpeed;

    [Header("Up and down settings")]
 	[SerializeField]
	private  float m_maxYDrag;

 	[SerializeField]
	private  float m_YDragSensitivity;

 	[SerializeField]
	private  float m_spring;

 	[SerializeField]
	private  float m_dampen;



    private bool idling = true;
	private bool focus;
	private float m_desiredFocusAngle;

	private float m_actualY;
	private float m_yVel;

	private bool clicked;
	private float originalInputPos;

	private float originalInputYPos;

	public bool isAddingOwnSpin;
 
	void Start()
    {
		rotationAngle = m_mesh.localRotation.eulerAngles.y;
	}
 
	void Update()
	{
		if(focus)
		{
			rotationAngle = m_mesh.localRotation.eulerAngles.y;
			// Each frame moves a fixed fraction m_focusSpeed of the remaining way. rotationAngle
			// tracks the mesh so that spinning resumes from here.
			m_mesh.localRotation = Quaternion.Slerp(m_mesh.localRotation,Quaternion.AngleAxis( m_desiredFocusAngle, Vector3.up),m_focusSpeed);
			return;
		}

		float desiredYChange = 0.0f;

		if(clicked)
		{
			// Speed follows the gap between a lagging anchor and the cursor. The anchor moves up
			// to |rotationSpeed| per frame toward the cursor, so the spin fades once the cursor
			// stops. The deltaTime * 60 factor makes m_smoothing the per-frame blend at 60 fps.
			desiredSpeed = originalInputPos - Input.mousePosition.x;
			rotationSpeed = Mathf.Lerp (rotationSpeed,desiredSpeed,m_smoothing * Time.deltaTime * 60.0f);
			rotationSpeed = Mathf.Clamp(rotationSpeed , -m_maxSpeed, m_maxSpeed);
			originalInputPos = Mathf.MoveTowards(originalInputPos, Input.mousePosition.x, Mathf.Abs(rotationSpeed));

			desiredYChange = Input.mousePosition.y - originalInputYPos;
		}
		else if (!isAddingOwnSpin)
		{
			if(idling)
			{
				desiredSpeed = Mathf.Lerp (desiredSpeed,m_defaultSpeed,m_smoothing * Time.deltaTime * 60.0f);
			}
			else
			{
				// E.g. friction 0.9 with speed 10 aims for 9, so the spin decays each frame until
				// idle resumes.
				desiredSpeed = rotationSpeed * m_slowDownFriction;	
			}
			rotationSpeed = Mathf.Lerp (rotationSpeed,desiredSpeed,m_smoothing * Time.deltaTime * 60.0f);
			rotationSpeed = Mathf.Clamp(rotationSpeed , -m_maxSpeed, m_maxSpeed);
		}

		// Do spring 
		float springDiff =  desiredYChange - m_actualY ;
		// The spring pulls m_actualY toward the drag offset, which is zero when not dragging, so
		// the tilt springs back. Velocity under 0.0001 snaps to zero so the motion ends.
		m_yVel += springDiff * m_spring;
		m_yVel *= m_dampen;
		if(Mathf.Abs(m_yVel) < 0.0001)
		{
			m_yVel = 0.0f;
		}
		m_actualY += m_yVel;


		if(isAddingOwnSpin)
		{
			// Own spin adds 50 to the speed per second, on top of the clamped value.
			rotationSpeed += (50.0f * Time.deltaTime);
		}
		rotationAngle += rotationSpeed * Time.deltaTime * m_dragSensitivity;
		Quaternion dir = Quaternion.AngleAxis(rotationAngle, Vector3.up);
		dir = Quaternion.AngleAxis(m_actualY * m_YDragSensitivity, Vector3.Cross(dir.eulerAngles, Vector3.forward)) * dir;
		m_mesh.localRotation = dir;
	}

	public void ClickDown()
	{
		
		focus = false;
		// Cancels a pending return to idle left over from an earlier release.
		CancelInvoke("RestartIdle");
		clicked = true;
		originalInputPos = Input.mousePosition.x;
		originalInputYPos = Input.mousePosition.y;
		idling = false;
	}

	public void ClickUp()
	{
		clicked = false;
		Invoke("RestartIdle", m_returnToIdleTime);
	}

	void RestartIdle()
	{
		idling = true;
	}

	public void GoToRotation(float angle)
	{
		focus = true;
		idling = false;
		m_desiredFocusAngle = angle;
	}

	public void CancelFocus()
	{
		focus = false;
		idling = true;
	}

	public  void SkipIntoIdle()
	{
		focus = false;
		idling = true;
		rotationSpeed = m_defaultSpeed;
	}


	public void SetOwnSpin(bool b)
	{
			isAddingOwnSpin = b;
	}

	public void SnapToRotation(float yRotation)
	{
		m_mesh.localRotation = Quaternion.AngleAxis(yRotation, Vector3.up);
	}

	public void SetSpeed(float s)
	{
		rotationSpeed = s;
		idling = false;
		Invoke("RestartIdle", m_returnToIdleTime);
	}


}
