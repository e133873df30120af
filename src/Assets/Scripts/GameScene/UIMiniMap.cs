using UnityEngine;

// The in-game map: a wrecked car leaves an explosion marker at its place on the map for a while.
public class UIMiniMap : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_explosionTemplate;
	[SerializeField]
	private float m_worldToMapScale = 1f;
	[SerializeField]
	private float m_explosionTime = 2f;

	public void FireExplosion(Car car)
	{
		RectTransform marker = Instantiate(m_explosionTemplate, transform);
		marker.gameObject.SetActive(true);
		marker.anchoredPosition = new Vector2(car.transform.position.x, car.transform.position.z) * m_worldToMapScale;
		Destroy(marker.gameObject, m_explosionTime);
	}
}
