/*
 * Keeps its object across scene loads unless m_markerOnly is set.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    public bool m_markerOnly;

    void Awake()
    {
		if (!m_markerOnly)
	        DontDestroyOnLoad(gameObject);
    }
}
