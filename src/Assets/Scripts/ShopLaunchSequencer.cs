/*
 * Runs the shop launch: StartMovePlayerToSpring slides the local car onto the spring, a chained
 * coroutine turns it to face the chosen destination, and a timed FirePlayer exits the shop and
 * starts the car's kinematic track. While springing, Update raises the platform and stretches the
 * spring to follow the car's height, and ReturnSpring resets both after three seconds.
 * SetNetworkSpin and SetNetworkHeight drive the same platform from network data, with a one-second
 * countdown in Update putting it back. Each stage also reports the car's kinematic state through
 * SetNetworkShopAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopLaunchSequencer : MonoBehaviour 
{
	/// <summary>
	/// Filled by RegisterDestination; GetRandomDest picks from it.
	/// </summary>
	private List<CannonDestination> m_destinations = new List<CannonDestination>();

	private GameObject m_firingDest;
	private Vector3 m_springPos;

	[SerializeField]
	public GameObject m_launchPlatform;
	[SerializeField]
	public GameObject m_launchSpring;
	[SerializeField]
	public PropKinematicTrack m_debugKino;

	[SerializeField]
	public float m_maxSpringHeight = 3f;

	[SerializeField]
	public Animator m_sideDoor;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Shop" })]
	public MasterAudioLink m_slideCarAudioLink;
	[SerializeField]	
	[MasterAudioBusGroup(new string[] { "Shop" })]
	public MasterAudioLink m_spinCarAudioLink;
	[SerializeField]	
	[MasterAudioBusGroup(new string[] { "Shop" })]
	public MasterAudioLink m_launchCarAudioLink;

	/// <summary>
	/// Passed by reference to MathExtensions.TimerTowardsZero every Update and set from outside
	/// through LastNetworkLaunch.
	/// </summary>
	private float m_lastNetworkLaunch = 0f;

    [SerializeField]
    private Transform m_allDestinationsList;

	void OnEnable()
	{
		// The platform's resting position, captured when enabled; every reset and spring height is
		// measured from it.
		m_originalPos = m_launchPlatform.transform.position;
	}

	public void RegisterDestination(CannonDestination destination)
	{
		m_destinations.Add(destination);
	}

    private bool m_springing;
	private Vector3 m_originalPos;

	/// <summary>
	/// The car's height at the moment of firing; Update measures the platform's rise from it.
	/// </summary>
	private float m_carStartingY;

	/// <summary>
	/// Seconds left before a platform raised by SetNetworkHeight snaps back to rest; Update counts
	/// it down.
	/// </summary>
	public float m_networkWaitReturn = 0f;
	
	public void StartMovePlayerToSpring(Vector3 springPos, GameObject firingDest)
	{		
		Car.LocalPlayerCar.SetNetworkShopAction(Car.KinematicState.MoveToLaunch);
		
		Car.LocalPlayerCar.GetChassis().gameObject.SetActive(true);
		if (Car.LocalPlayerCar.m_currentWeapon)
		{
			Car.LocalPlayerCar.m_currentWeapon.transform.localScale = Vector3.one;
		}
		m_firingDest = firingDest;
		m_springPos = springPos;

		StartCoroutine(AnimateCarToSpring(springPos));
		// Fire time is move plus rotate plus post-rotate wait, so FirePlayer runs after both
		// coroutines: e.g. 0.5 + 0.8 + 0.2 gives 1.5 s.
		Invoke("FirePlayer", Car.LocalPlayerCar.PropVisual.m_shopSpringRotateTime + Car.LocalPlayerCar.PropVisual.m_shopSpringMoveToTime + Car.LocalPlayerCar.PropVisual.m_shopPostRotateWait);

		if (m_sideDoor)
		{
			m_sideDoor.SetTrigger( "Open" );
		}
	}

	private IEnumerator AnimateCarToSpring( Vector3 destination )
	{
		float timer = 0f;
		
		Vector3 start = Car.LocalPlayerCar.transform.position;
		
		m_slideCarAudioLink.Play( this.transform, false );
		while (timer < Car.LocalPlayerCar.PropVisual.m_shopSpringMoveToTime )
		{
			// LerpUnclamped lets the curve go outside 0 to 1, so the car may overshoot the spring
			// and come back.
			Car.LocalPlayerCar.transform.position = Vector3.LerpUnclamped( start, destination, Car.LocalPlayerCar.PropVisual.m_shopSpringMoveToCurve.Evaluate( timer / Car.LocalPlayerCar.PropVisual.m_shopSpringMoveToTime));
			
			timer += Time.deltaTime;
			yield return null;
		}

		// Rotation starts only once the slide's time has run out, chaining the two coroutines.
		Car.LocalPlayerCar.SetNetworkShopAction(Car.KinematicState.Rotate);
		StartCoroutine(RotateCarToSpring());
	}

	public GameObject GetRandomDest()
	{
		if(m_destinations.Count == 0)
		{
			Debug.LogError("This shop has no destinations!");
			return null;
		}

		// Integer Range excludes the upper bound, so any index from 0 to Count-1 can be chosen.
		return m_destinations[UnityEngine.Random.Range(0, m_destinations.Count)].gameObject;
	}

    public GameObject GetNearestLeaderDest()
    {
        Vector3 leaderPos = Game.Instance.LeaderPosition;
        float nearestDist = float.MaxValue;
        GameObject nearestObj = null;

        // Scans the children of Game's shop destination list, not m_destinations; strict less-than
        // keeps the first of equally near children, and null returns when there are none.
        for (int i = 0; i < Game.Instance.m_shopDestinationList.childCount; ++i)
        {
            float dist = Vector3.Distance(Game.Instance.m_shopDestinationList.GetChild(i).transform.position, leaderPos);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearestObj = Game.Instance.m_shopDestinationList.GetChild(i).gameObject;
            }
        }

        return nearestObj; 
    }

    public void OpenSideDoor()
    {
        if( m_sideDoor )
        {
            m_sideDoor.SetTrigger( "Open" );
        }
    }

    public void CloseSideDoor()
    {
        if (m_sideDoor)
        {
            m_sideDoor.SetTrigger( "Close" );
        }
    }

	private IEnumerator RotateCarToSpring()
	{		
		float timer = 0f;

		if (m_sideDoor)
		{
			m_sideDoor.SetTrigger( "Close" );
		}

		Quaternion startRotation = Car.LocalPlayerCar.transform.rotation;
		// Yaw is the signed angle from world forward to the direction of the firing destination,
		// so the car ends facing it about the up axis.
		Quaternion endRotation = Quaternion.AngleAxis(MathExtensions.AngleSigned( Vector3.forward, (m_firingDest.transform.position - Car.LocalPlayerCar.transform.position).normalized , Vector3.up), Vector3.up );
		// Turning the halfway rotation a further 180 degrees makes the car spin through a wider
		// arc instead of the shortest turn.
		Quaternion midRotation = Quaternion.Slerp(startRotation, endRotation, 0.5f) * Quaternion.AngleAxis(180, Vector3.up);

		m_spinCarAudioLink.Play( this.transform, false );
        
        while (timer < Car.LocalPlayerCar.PropVisual.m_shopSpringRotateTime)
		{
			float lerpTime = timer / Car.LocalPlayerCar.PropVisual.m_shopSpringRotateTime;

			// First half of the time goes start to middle, second half middle to end: at 0.25 the
			// car is halfway to the middle, at 0.75 halfway from middle to end.
			if (0.5f >= lerpTime)
			{
				Car.LocalPlayerCar.transform.rotation = Quaternion.Lerp(startRotation, midRotation, lerpTime * 2f);
			}
			else
			{
				Car.LocalPlayerCar.transform.rotation = Quaternion.Lerp(midRotation, endRotation, (lerpTime - 0.5f) * 2f );
			}

			// The platform copies only the car's yaw so it turns with the car.
			m_launchPlatform.transform.rotation = Quaternion.Euler( new Vector3( 0f, Car.LocalPlayerCar.transform.rotation.eulerAngles.y, 0f));
			timer += Time.deltaTime;
			yield return null;
		}
	}

	// Networking funcs
	public void SetNetworkSpin( float angle )
	{
		m_launchPlatform.transform.rotation = Quaternion.Euler( new Vector3( 0f, angle, 0f ) );
	}

	public float LastNetworkLaunch
	{
		set
		{
			m_lastNetworkLaunch = value;
		}
		get {
			return m_lastNetworkLaunch;
		}
	}

	public void FirePlayer()
	{
		// Makes Update track the car's rise until ReturnSpring clears it.
		m_springing = true;
		m_carStartingY = Car.LocalPlayerCar.transform.position.y;

        Game.Instance.Camera.ApplyForceEffect(Car.LocalPlayerCar.PropVisual.m_shopLaunchForceEffect, 1f );
        Car.LocalPlayerCar.ApplyForceEffect(Car.LocalPlayerCar.PropVisual.m_shopLaunchForceEffect, 1f );

        Car.LocalPlayerCar.ExitShop();
		Game.Instance.SetShootButtonVisible(true);
		Car.LocalPlayerCar.StartKinematicTrack(m_firingDest, Car.LocalPlayerCar.m_debugCannonTest, m_springPos.y);

		m_launchCarAudioLink.Play( this.transform, false );

		StartCoroutine(ReturnSpring());
	}

    public void Update()
    {
        if (m_springing)
        {
            // The rise is capped at m_maxSpringHeight and the spring's y scale is the rise times
            // 23.65, e.g. a 2-unit rise gives 47.3.
            float yDelta = Mathf.Min( m_maxSpringHeight, Car.LocalPlayerCar.transform.position.y - m_carStartingY );
      
    		m_launchPlatform.transform.position = new Vector3(m_originalPos.x, m_originalPos.y + yDelta, m_originalPos.z);
            m_launchSpring.transform.localScale = new Vector3(1f, yDelta * 23.65f , 1f);
        }
		else
		{
            // The network countdown runs only when not springing locally; reaching zero returns
            // platform and spring to rest once.
            if (m_networkWaitReturn > 0f)
            {
                m_networkWaitReturn = Mathf.Max(m_networkWaitReturn - Time.deltaTime, 0f);
                if (m_networkWaitReturn == 0f)
                {
                    m_launchPlatform.transform.position = new Vector3(m_originalPos.x, m_originalPos.y, m_originalPos.z);
                    m_launchSpring.transform.localScale = new Vector3(1f, 1f, 1f);
                }
            }
        }

		MathExtensions.TimerTowardsZero(ref m_lastNetworkLaunch);
    }

	public void SetNetworkHeight( Vector3 position )
	{
		if (!m_springing)
		{
            // Only a higher position raises the platform, and each raise restarts the one-second
            // countdown: original y 0, position y 5 and cap 3 give a 3-unit rise and scale 70.95.
            if (position.y > m_launchPlatform.transform.position.y)
            {
                float yDelta = Mathf.Min(m_maxSpringHeight, position.y - m_originalPos.y);
                m_launchPlatform.transform.position = new Vector3(m_originalPos.x, m_originalPos.y + yDelta, m_originalPos.z);
                m_launchSpring.transform.localScale = new Vector3(1f, yDelta * 23.65f, 1f);
                m_networkWaitReturn = 1f;
            }
        }
	}

    private IEnumerator ReturnSpring()
    {
        // This wait sets how long the platform follows the car before snapping back.
        yield return new WaitForSeconds(3f);

        m_springing = false;
        m_launchPlatform.transform.position = new Vector3( m_originalPos.x, m_originalPos.y, m_originalPos.z );
		m_launchSpring.transform.localScale = new Vector3(1f, 1f, 1f);
    }
}
