using UnityEngine;

// Sits on a weapon's visual prefab and points WeaponInstance and the tracers at its parts.
public class WeaponVisual : MonoBehaviour
{
	// where the shots leave the gun, used in turn
	public Transform[] m_spawnTransforms;

	// the parent of the fire visuals and the rockets' launch effects
	public Transform m_instantiateFireVisualParent;

	// the parent of the tap effect and the aiming laser
	public Transform m_instaniateTapParent;

	// turns towards the target
	public Transform m_rotatorTransform;

	// one mesh per round, hidden as it is fired and shown again on reload
	public Transform[] m_ammoVisualTransforms;

	// set on guns whose ammo the HUD counts
	public GameObject m_ammoUI;

	public Animator m_animator;

	public ParticleSystem m_cooldownSystem;
}
