using UnityEngine;
using System;
using System.Collections.Generic;


// Used to analyse and fill out the ROI dataset
public class ROIAnalyser : MonoBehaviour
{
	public ROIDataSet m_dataSet;
	public int m_gridDivision = 10;
	public int m_cameraChecks = 100;
	public int m_cameraSwing = 30;
	/// <summary>
	/// Runs the whole sweep in one call on enable. For each grid point clear of walls, the local
	/// car turns through every m_cameraSwing step, and each ROI square hit by random camera rays is
	/// recorded against the car's own square.
	/// </summary>
	void OnEnable()
	{
		// Places we visited
		Vector2 ROISrc = Car.LocalPlayerCar.GetROISquare();
		Debug.Log(ROISrc.ToString() + " is our ROI...");

		HashSet<Vector2> hitList = new HashSet<Vector2>();

		// Work out offset
		float gridSize = Game.Instance.m_ROISize / m_gridDivision;
		Vector3 initialPosition = new Vector3(ROISrc.x * Game.Instance.m_ROISize + Game.Instance.m_ROIOffset.x, 0f, ROISrc.y * Game.Instance.m_ROISize + Game.Instance.m_ROIOffset.z);
		Car.LocalPlayerCar.ChangeVelocity(6.5f);
		
		for (int i = 0; i < m_gridDivision; ++i)
		{
			for (int j = 0; j < m_gridDivision; ++j)
			{
				// Calculate point 
				Vector3 pointCast = initialPosition + new Vector3(i * gridSize, 0f, j * gridSize);

				// Raycast down
				if (!Physics.Raycast(pointCast + new Vector3(0f, 20f, 0f), Vector3.down, float.MaxValue, 1 << Layers.Walls ) )
				{
					Car.LocalPlayerCar.transform.position = pointCast;
					// turn to face 360 degrees
					for (int angle = 0; angle < 360; angle += m_cameraSwing)
					{
						Car.LocalPlayerCar.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);

						// The camera is snapped at each heading so the viewport rays below use the
						// new orientation.
						Game.Instance.Camera.SnapCameraImmediate();
						Game.Instance.Camera.SnapCameraDebug();

						for (int c = 0; c < m_cameraChecks; ++c)
						{
							// X and Y are random, Z is always 0 (or close)
							float x = UnityEngine.Random.Range(0.0f, 1.0f);
							float y = UnityEngine.Random.Range(0.0f, 1.0f);

							RaycastHit hit;
							Ray ray = Game.Instance.Camera.Camera.ViewportPointToRay(new Vector3(x, y, 0));
							if (Physics.Raycast(ray, out hit))
							{
								// Convert hitpoint into a ROI 
								Vector2 roi = Game.Instance.PositionToROI(hit.point);

								// Check we're not already got it
								if (!hitList.Contains(roi))
								{
									hitList.Add(roi);
								}
							}
						}
					}
				}
			}
		}
		Car.LocalPlayerCar.ChangeVelocity(0f);
		Debug.Log(hitList.Count.ToString() + " ROIs");

		// Save to dataset
		if (m_dataSet != null)
		{
			foreach (Vector2 roi in hitList)
			{
				// The dataset drops pairs it already holds, so running the sweep again adds
				// nothing twice.
				m_dataSet.Add(ROISrc, roi);
			}
		}
	}
}
