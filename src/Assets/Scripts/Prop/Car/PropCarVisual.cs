/*
 * Data asset of car visual tuning: suspension offset, explosion placement ranges, paint presets,
 * damage wobble, shop-launch curves and force effects, flash durations and monster-truck scaling.
 * Bake fills the backing colours of the first m_BRDFCount paint entries by sampling the
 * m_BRDFGradient texture.
 */
using UnityEngine;


public class PropCarVisual : ScriptableObject
{
	[Header( "Visual settings" )]
	public float				m_suspensionSpringOffset = 0.2f;

	public AnimationCurve		m_reloadRedCurve;


	public float				m_onCarExplosionRangeX = 0.5f;
	public float				m_onCarExplosionRangeZ = 1f;
	public float 				m_onCarExplosionHeight = 0.8f;
	public Transform 			m_carExplosion;

	public Transform 			m_carSplash;
	public Transform 			m_carSink;

	/// <summary>
	/// Both default to 35. Bake indexes this array and the texture columns up to m_BRDFCount, so
	/// the count must not exceed the array length or the gradient width.
	/// </summary>
	public PaintInfo[]          m_paintInfo			   = new PaintInfo[35];
	public int                  m_BRDFCount            = 35;
	
	[Header( "Textures" )]
	public Texture2D            m_BRDFBase;
	public Texture2D            m_BRDFGradient;
	
	[Header( "Visual lists" )]
	public CarMakeAndModel[]	m_carMakeAndModels;
	
	[Header("Damage")]
	public float				m_damageWobbleSpeed = 0.6f;
	public float				m_damageWobbleAmount = 0.34f;


	public Transform			m_wheelDamageEffect;
	
	
	public float 				m_fireUpTime = 0.5f;
	public float 				m_fireUpDistance = 20f;
	
	[Header( "Shop fire" )]
	public AnimationCurve		m_fireMovementCurve;
	
	public AnimationCurve		m_heightToShadowCurve;
	
	public AnimationCurve		m_shopSpringMoveToCurve;
	public float				m_shopSpringMoveToTime = 1.5f;
	public float				m_shopSpringRotateTime = 1f;
	public float				m_shopPostRotateWait = 0.3f;
	public float				m_shopFallForce = 25f;

	public float				m_shopFireReattachCameraTime;
	public AnimationCurve		m_shopCarMoveCameraCurve;
	public float				m_shopCarMoveCameraLerpTime = 2.5f;

	public ForceEffect			m_shopLaunchForceEffect;
	public ForceEffect			m_shopLandForceEffect;

	/// <summary>
	/// HealerInstance flashes a healed target white for this long.
	/// </summary>
	public float				m_whiteFlashTime = 0.048f;
	public float				m_redFlashTime = 0.048f;
	
	[Header( "Monster truck" )]
	public Vector3				m_monsterWheelScale = new Vector3(2f, 2f, 2f);
	/// <summary>
	/// CarWheel.SkidNodePosition subtracts this lift so wheel probes on monster cars start from the
	/// unlifted height.
	/// </summary>
	public float				m_monsterChassisLift = 0.4f;
	public float				m_monsterChangeSpringVelOn = 150;
	public float				m_monsterChangeSpringVelOff = 150;
	public Color				m_monsterMessageColor = Color.yellow;
	public Vector3				m_monsterScale = new Vector3(1.2f, 1.2f, 1.2f);

	public Transform			m_monsterUpParticles;
	public Transform			m_monsterDownParticles;

	
	/// <summary>
	/// For each column i below m_BRDFCount, reads two rows at 50% and 94% of the height.
	/// GetPixels32 counts rows from the bottom and needs a readable texture. For a gradient 64
	/// pixels high, the rows are 32 and 60 (64 × 0.94 = 60.16, truncated), read at indices 32 ×
	/// width + i and 60 × width + i.
	/// </summary>
	public void Bake()
	{
		Color32[] colours = m_BRDFGradient.GetPixels32();
		
		for( int i = 0; i < m_BRDFCount; ++i )
		{
			m_paintInfo[i].m_backingColor = colours[(int)( m_BRDFGradient.height * 0.5f ) * m_BRDFGradient.width + i];
			m_paintInfo[i].m_backingColor2 = colours[(int)( m_BRDFGradient.height * 0.94f ) * m_BRDFGradient.width + i];
		}
	}
	
	/// <summary>
	/// One paint preset. Bake overwrites its two backing colours, and the other fields are set by
	/// hand.
	/// </summary>
	[System.Serializable]
	public class PaintInfo
	{
		public Color				m_backingColor;
		public Color				m_backingColor2;
		public Color				m_textColor = Color.white;
		public bool					m_useGradient;
		public float				m_animateSpeed;
		public Texture2D			m_paintTexture;
		public PaintType			m_paintType;

		public enum PaintType
		{
			Normal,
			Matte,
			SuperGloss,
			Pearlescent1,
			Pearlescent2,
		}
	}
}
