/*
 * Keeps a serialized list of source-to-match ROI pairs; Add scans the whole list and skips a pair
 * already present, so each pair is stored once.
 */
using UnityEngine;
using System.Collections.Generic;

public class ROIDataSet : ScriptableObject
{
	[System.Serializable] 
	public class ROIMatch
	{
		public Vector2 source;
		public Vector2 match;
	};

	public List<ROIMatch> m_data = new List<ROIMatch>();

	public void Add( Vector2 _source, Vector2 _match )
	{
		foreach (ROIMatch roimatch in m_data)
		{
			if (roimatch.source == _source && roimatch.match == _match)
			{
				return;
			}
		}

		// Doesnt exist in our dataset, add it
		m_data.Add(new ROIMatch(){source=_source, match=_match});
	}
}
