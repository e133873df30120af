/*
 * On start, destroys every root object of the active scene except its own, those in m_keep and
 * those with a DontDestroyOnLoad component, then destroys each child of the listed parents unless
 * it is kept.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeleteSceneObjects : MonoBehaviour 
{
	[SerializeField]
	List<GameObject> m_keep = new List<GameObject>();

	[SerializeField]
	List<GameObject> m_childrenDelete = new List<GameObject>();

	void Start ()
	{
		GameObject[] objs = SceneManager.GetActiveScene().GetRootGameObjects();
		foreach(GameObject g in objs)
		{
			if(g != gameObject && !m_keep.Contains(g) && g.GetComponent<DontDestroyOnLoad>() == null)
			{
				Destroy(g);
			}
		}
		foreach(GameObject g in m_childrenDelete)
		{
			// Destroy takes effect after the current frame, so childCount and the child indices
			// stay stable during this loop.
			for(int i = 0; i < g.transform.childCount; i++)
			{
				if(!m_keep.Contains(g.transform.GetChild(i).gameObject))
				{
					Destroy(g.transform.GetChild(i).gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Affects deletion only if called before Start runs.
	/// </summary>
	public void AddToKeepList(GameObject gameObject)
	{
		m_keep.Add(gameObject);
	}
}
