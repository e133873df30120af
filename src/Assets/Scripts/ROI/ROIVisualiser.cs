/*
 * In the editor, draws a 6.5-unit cube at the centre of each matched ROI cell recorded for the
 * source cell (m_x, m_z).
 */
using UnityEngine;

public class ROIVisualiser : MonoBehaviour
{
	public ROIDataSet m_dataSet;
	public int m_x;
	public int m_z;



	void OnDrawGizmos()
	{
		if (m_dataSet!=null)
		{
			foreach (ROIDataSet.ROIMatch roimatch in m_dataSet.m_data)
			{
				if (roimatch.source.x == m_x && roimatch.source.y == m_z)
				{
					// Cell to world centre: match (2,3), size 10 and offset x 5, z 7 give corner
					// (25,37) and centre (30,0,42).
					Vector2 middle = roimatch.match;

					middle.x *= Game.Instance.m_ROISize;
					middle.y *= Game.Instance.m_ROISize;
					middle.x += Game.Instance.m_ROIOffset.x;
					middle.y += Game.Instance.m_ROIOffset.z;
					Vector3 middle3d = new Vector3(middle.x + Game.Instance.m_ROISize/2f,0, middle.y + Game.Instance.m_ROISize/2f);
					Gizmos.DrawCube(middle3d, Vector3.one * 6.5f);
				}
			}
		}
	}
}
