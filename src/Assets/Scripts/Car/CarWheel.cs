/*
 * Per-wheel state for a Car. SetNodes records the wheel, skid and shadow transforms and their rest
 * positions. UpdateCollisionVisual then raycasts down from the skid point to decide whether the
 * wheel is on higher ground, raises or restores the wheel and skid nodes by the gutter height, and
 * reads a ground tag from skid-collision hits. UpdateCollision separately sets the on-ground flag.
 * A skid effect is created once by EnsureSkid, receives the ground tag each visual update and is
 * handed off by ReparentSkid.
 */
using UnityEngine;

public class CarWheel
{
	/// <summary>
	/// First has the implicit value 0, the same as FrontLeft, so loops can run from First up to Max
	/// (4).
	/// </summary>
	public enum Index
	{
		First,
		FrontLeft = 0,
		FrontRight = 1,
		BackLeft = 2,
		BackRight = 3,
		Max = 4,
	}

	/// <summary>
	/// Each flag is one bit at its wheel's index. For example, BackLeft is 1 &lt;&lt; 2 = 4, Back
	/// is 4 | 8 = 12 and All is 15.
	/// </summary>
	[System.Flags]
	public enum IndexFlags
	{
		None		= 0,
		FrontLeft	= 1 << (int)Index.FrontLeft,
		FrontRight	= 1 << (int)Index.FrontRight,
		Front		= ( 1 << (int)Index.FrontLeft ) | ( 1 << (int)Index.FrontRight ),
		BackLeft	= 1 << (int)Index.BackLeft,
		BackRight	= 1 << (int)Index.BackRight,
		Back		= ( 1 << (int)Index.BackLeft ) | ( 1 << (int)Index.BackRight ),
		All			= ( 1 << (int)Index.FrontLeft ) | ( 1 << (int)Index.FrontRight ) | ( 1 << (int)Index.BackLeft ) | ( 1 << (int)Index.BackRight ),
	}

	/// <summary>
	/// Small margin added to the ray start height so the downward ray begins just above the surface
	/// it should hit.
	/// </summary>
	const float gutterRayHeight = 0.05f;

	Index m_index;
	Car m_parent;

	Transform m_node;
	Transform m_skidNode;
	Transform m_shadowNode;
	Vector3 m_nodeStartPosition;
	Vector3 m_skidNodeStartPosition;

	bool m_isUpOnGutter;
	bool m_isOnGround;

	Transform m_currentSkidEffect;

	string m_groundType = Tags.Ground;

	Transform m_specialParticleNode;

	/// <summary>
	/// Buffer for RaycastNonAlloc. It holds two hits, so further hits along the ray are not
	/// reported.
	/// </summary>
	RaycastHit[] m_groundHits = new RaycastHit[] { new RaycastHit(), new RaycastHit() };

	public CarWheel( Index index, Car parent )
	{
		m_index = index;
		m_parent = parent;
	}

	/// <summary>
	/// Must run before any update method, because the rest positions captured here are what
	/// UpdateCollisionVisual raises from and restores to. Cars built for the masked UI list get no
	/// shadow.
	/// </summary>
	public void SetNodes( Transform node, Transform skid, Transform shadow )
	{
		m_node = node;
		m_skidNode = skid;
		m_shadowNode = shadow;
		if ( m_parent.ForMaskedUIList )
		{
			m_shadowNode.gameObject.SetActive( false );
		}
		m_nodeStartPosition = m_node.localPosition;
		m_skidNodeStartPosition = m_skidNode.localPosition;
	}

	public bool IsUpOnGutter
	{
		get
		{
			return m_isUpOnGutter;
		}
	}

	public bool IsOnGround
	{
		get
		{
			return m_isOnGround;
		}
	}

	public Transform Node
	{
		get
		{
			return m_node;
		}
	}

	public string OnGroundType
	{
		get
		{
			return m_groundType;
		}
	}

	public void UpdateCollision( float gutterHeight )
	{
		// The ray starts the suspension gutter height above the skid point and is twice that long,
		// so it reaches the same distance below. It tests the Ground and HigherGround layers.
		Ray ray = new Ray( SkidNodePosition + new Vector3( 0f, m_parent.SuspensionSettings.m_gutterHeight ), Vector3.down );
		m_isOnGround = Physics.Raycast( ray, m_parent.SuspensionSettings.m_gutterHeight * 2f, 1 << Layers.Ground | 1 << Layers.HigherGround );
	}

	/// <summary>
	/// Any previous particle is destroyed first, so passing null only removes it. The new one is
	/// parented to the wheel node, placed at the wheel position plus the prefab's own position, and
	/// rotated by the wheel rotation times the prefab rotation.
	/// </summary>
	public void SetSpecialParticle( Transform particle )
	{
		if ( m_specialParticleNode != null )
		{
			GameObject.Destroy( m_specialParticleNode.gameObject );
			m_specialParticleNode = null;
		}

		if ( particle != null )
		{
			m_specialParticleNode = GameObject.Instantiate( particle, m_node.transform.position + particle.transform.position, m_node.rotation * particle.rotation, m_node );
		}
	}

	public void UpdateCollisionVisual( float gutterHeight )
	{
		// When the wheel is already raised, the skid node has been lifted by the gutter height, so
		// only the small margin is added. When not raised, the gutter height plus the margin is
		// added. With an upright, unscaled parent both rays start at about the same height.
		Ray ray = new Ray( SkidNodePosition + (IsUpOnGutter ? new Vector3( 0f, gutterRayHeight, 0f ) : new Vector3( 0f, gutterHeight + gutterRayHeight, 0f )), Vector3.down );
		// Both results are reset on every call. Any HigherGround hit sets the gutter flag, and the
		// last SkidCollision hit in the buffer sets the tag. With no skid hit the tag stays
		// Tags.Ground.
		m_isUpOnGutter = false;
		m_groundType = Tags.Ground;
		int candidateCount = Physics.RaycastNonAlloc( ray, m_groundHits, float.MaxValue, 1 << Layers.HigherGround | 1 << Layers.SkidCollision );
		for ( int i = 0; i < candidateCount; ++i )
		{
			// seek for the higher ground
			if ( m_groundHits[i].collider.gameObject.layer == Layers.HigherGround )
			{
				m_isUpOnGutter = true;
			}
			else if ( m_groundHits[i].collider.gameObject.layer == Layers.SkidCollision )
			{
				m_groundType = m_groundHits[i].collider.tag;
			}
		}


		if ( m_isUpOnGutter )
		{
			// raise
			m_node.localPosition = new Vector3( m_node.localPosition.x, m_nodeStartPosition.y + gutterHeight, m_node.localPosition.z );
			m_skidNode.localPosition = new Vector3( m_skidNode.localPosition.x, m_skidNodeStartPosition.y + gutterHeight, m_skidNode.localPosition.z );
		}
		else
		{
			// unraise
			m_node.localPosition = m_nodeStartPosition;
			m_skidNode.localPosition = m_skidNodeStartPosition;
		}

		// The shadow copies the wheel's local height so it lifts with the wheel.
		m_shadowNode.localPosition = new Vector3( m_shadowNode.localPosition.x, m_node.localPosition.y, m_shadowNode.localPosition.z );

		if ( m_currentSkidEffect != null )
		{
			// The active skid effect must carry a ParticleSwapKey; it is told the current ground
			// tag.
			m_currentSkidEffect.GetComponent<ParticleSwapKey>().SetKey( m_groundType );
		}
	}

	public void SetRotation( Quaternion rotation )
	{
		m_node.localRotation = rotation;
	}

	public Transform SkidNode
	{
		get
		{
			return m_skidNode;
		}
	}

	public Vector3 SkidNodePosition
	{
		get
		{
			// For monster cars the chassis lift is subtracted, so probes start from the skid
			// point's height without that lift.
			return m_parent.IsMonster ? ( m_skidNode.position - new Vector3( 0f, m_parent.PropVisual.m_monsterChassisLift, 0f ) ) : m_skidNode.position;
		}
	}

	public Vector3 NodePosition
	{
		get
		{
			return m_node.position;
		}
	}

	/// <summary>
	/// Unit vector from this wheel toward the other wheel on the same axle. It points right for
	/// left wheels and left for right wheels. Max yields zero.
	/// </summary>
	public Vector3 NodeRight
	{
		get
		{
			switch ( m_index )
			{
				case Index.FrontLeft:
				{
					return ( m_parent.GetWheel( Index.FrontRight ).NodePosition - NodePosition ).normalized;
				}
				case Index.FrontRight:
				{
					return ( m_parent.GetWheel( Index.FrontLeft ).NodePosition - NodePosition ).normalized;
				}
				case Index.BackLeft:
				{
					return ( m_parent.GetWheel( Index.BackRight ).NodePosition - NodePosition ).normalized;
				}
				case Index.BackRight:
				{
					return ( m_parent.GetWheel( Index.BackLeft ).NodePosition - NodePosition ).normalized;
				}
				default:
				{
					return Vector3.zero;
				}
			}
		}
	}


	public bool IsSkidding
	{
		get
		{
			return m_currentSkidEffect != null;
		}
	}

	/// <summary>
	/// Creates an effect only if none is active, so calling this every frame keeps a single
	/// instance. Removing SelfDestroy lets it live while attached.
	/// </summary>
	public void EnsureSkid( Transform effect )
	{
		if ( m_currentSkidEffect == null )
		{
			m_currentSkidEffect = GameObject.Instantiate( effect );
			m_currentSkidEffect.gameObject.name = "Skid";
			m_currentSkidEffect.SetParent( m_skidNode, false );
			GameObject.Destroy( m_currentSkidEffect.GetComponent<SelfDestroy>() );
		}
	}

	/// <summary>
	/// Requires an active effect. It stops emission and moves the effect to the new parent, keeping
	/// its world position so the trail stays behind. Clearing the reference lets the next
	/// EnsureSkid create a fresh effect.
	/// </summary>
	public void ReparentSkid( Transform parent )
	{
		m_currentSkidEffect.GetComponent<ParticleSwapKey>().Stop();
		m_currentSkidEffect.SetParent( parent, true );
		m_currentSkidEffect = null;
	}
}
