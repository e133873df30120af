/*
 * On start, gives the Image one sprite picked at random from the array; integer Random.Range
 * excludes its upper bound, so every index is valid.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomizeImage : MonoBehaviour
{
	[SerializeField]
	private Image m_image;
	[SerializeField]
	private Sprite[] m_images;

	void Start ()
	{
		if (m_image == null || m_images == null || m_images.Length == 0)
		{
			Debug.LogError("Something is wrong with RandomizeImage on component " + gameObject.name);
			return;
		}
		m_image.sprite = m_images[Random.Range(0, m_images.Length)];
	}
}
