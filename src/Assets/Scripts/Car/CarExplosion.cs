using UnityEngine;

// The wreck left where a car blew up: its effects play, its debris flies on with the car's speed, and the
// collectibles the kill is worth spill out and go to the killer.
public class CarExplosion : MonoBehaviour
{
	[SerializeField]
	private CollectibleProperties m_collectibleProperties;

	[SerializeField]
	private float m_debrisSpeed = 6f;

	[SerializeField]
	private float m_lifeTime = 5f;

	public void Explode(Vector3 velocity, int collectibles, Car source, Car victim)
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.Play(false);
		}

		foreach (Rigidbody debris in GetComponentsInChildren<Rigidbody>())
		{
			Vector3 outward = debris.transform.position - transform.position;
			outward.y = 0f;
			debris.isKinematic = false;
			debris.velocity = velocity + (outward.normalized + Vector3.up) * m_debrisSpeed;
		}

		if (m_collectibleProperties != null && m_collectibleProperties.m_collectiblePrefab != null)
		{
			Vector3 heading = velocity;
			heading.y = 0f;
			if (heading == Vector3.zero)
			{
				heading = victim != null ? victim.transform.forward : transform.forward;
			}

			// spread them evenly round the heading
			for (int i = 0; i < collectibles; i++)
			{
				Vector3 direction = Quaternion.AngleAxis(360f * i / collectibles, Vector3.up) * heading;
				Collectible collectible = Instantiate(m_collectibleProperties.m_collectiblePrefab, transform.position, Quaternion.identity);
				collectible.Launch(m_collectibleProperties, direction, source);
			}
		}

		Destroy(gameObject, m_lifeTime);
	}
}
