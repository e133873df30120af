/*
 * Builds a list of 2D road segments in the XZ plane from children of a root transform, then
 * answers two queries against it: the name of the road best matching a position and heading, and
 * the road heading to snap to. Both queries scan only the segments added in Start, and the segment
 * and name lists stay parallel by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadManager : MonoBehaviour
{
    // root transforms
    [SerializeField]
    private Transform m_roadInfo;

    // road information needed at runtime
    private List<LineSegment2D> m_roads = new List<LineSegment2D>();
    private List<string> m_roadNames = new List<string>();

    // Use this for initialization
    void Start ()
    {
        if (m_roadInfo == null)
            return;

        // Each child whose name starts with "Road_" and has exactly one child becomes a segment
        // from its own XZ position to that child's; the stored name is the child's name, not the
        // road node's.
        for (int roadIndex = 0; roadIndex < m_roadInfo.transform.childCount; roadIndex++)
        {
            Transform road = m_roadInfo.GetChild(roadIndex);

            if (!road.name.StartsWith("Road_"))
                continue;

            if (road.childCount != 1)
            {
                Debug.LogError("Node " + road.name + " is a road but has " + road.childCount + " children!");
                continue;
            }
            
            Vector2 roadMarker_A = new Vector2(road.position.x, road.position.z);
            Vector2 roadMarker_B = new Vector2(road.GetChild(0).position.x, road.GetChild(0).position.z);
            
            m_roads.Add(new LineSegment2D(roadMarker_A, roadMarker_B));
            m_roadNames.Add(road.GetChild(0).name);
        }   
    }

    /// <summary>
    /// Among segments whose closest point lies within maxDistance, picks the one whose angle is
    /// nearest to angle or angle+180, so either direction along a road matches; returns an empty
    /// string when none is in range. Example: road angle 90 and heading 265 give a direct
    /// difference of 175 but a reflected one of 5.
    /// </summary>
    public string GetRoadName(Vector3 position, float angle, float maxDistance)
    {
        string roadName = string.Empty;
        float minAngleDiff = float.MaxValue;
        Vector2 posxz = new Vector2(position.x, position.z);

        // roadIndex must advance on every path, including the skip below, to stay aligned with
        // m_roadNames.
        int roadIndex = 0;

        foreach (LineSegment2D road in m_roads)
        {

            Vector2 closestPoint = road.a.ClosestPointOnLine(road.b, posxz);

            if ((posxz - closestPoint).magnitude > maxDistance)
            {
                roadIndex++;
                continue;
            }

            
            // Target forwards direction which we know to be correct
            float angleDiff = Mathf.DeltaAngle(road.angle, angle);

            if (Mathf.Abs(angleDiff) < minAngleDiff)
            {
                minAngleDiff = Mathf.Abs(angleDiff);
                roadName = m_roadNames[roadIndex];
            }

            // Try the reflection
            angleDiff = Mathf.DeltaAngle(road.angle, angle + 180.0f);

            if (Mathf.Abs(angleDiff) < minAngleDiff)
            {
                minAngleDiff = Mathf.Abs(angleDiff);
                roadName = m_roadNames[roadIndex];
            }

            roadIndex++;
        }
        
        return roadName;
    }

    /// <summary>
    /// Returns the angle of the in-range road nearest to the heading within maxAngle, or
    /// float.MaxValue if none qualifies. The reversed heading is tried only when the direct one
    /// fails; then road angle minus 180 is used. Example: road 30, heading 200, maxAngle 20: direct
    /// difference 170 fails, reflected is 10, giving -150.
    /// </summary>
    public float GetCorrectionAngle(Vector3 position, float angle, float maxDistance, float maxAngle)
    {
        float minAngleDiff = float.MaxValue;

        float correctionAngle = float.MaxValue;

        // Avoiding square roots in a processor intensive zone
        maxDistance *= maxDistance;

        Vector2 posxz = new Vector2(position.x, position.z);
        for (int roadIndex = 0; roadIndex < m_roads.Count; roadIndex++)
        {
            LineSegment2D road = m_roads[roadIndex];
            Vector2 closestPoint = road.a.ClosestPointOnLine(road.b, road.BANorm, road.Distance, posxz);

            if ((posxz - closestPoint).sqrMagnitude > maxDistance)
                continue;

            
            // Target forwards direction which we know to be correct
            float angleDiff = Mathf.Abs(Mathf.DeltaAngle(road.angle, angle));

            if (angleDiff < maxAngle && angleDiff < minAngleDiff)
            {
                minAngleDiff = angleDiff;
                correctionAngle = road.angle;
            }
            else
            {
                // Try the reflection
                angleDiff = Mathf.Abs(Mathf.DeltaAngle(road.angle, angle + 180.0f));

                if (angleDiff < maxAngle && angleDiff < minAngleDiff)
                {
                    minAngleDiff = angleDiff;
                    correctionAngle = road.angle - 180.0f;
                }
            }
        }


        // A single wrap brings the result into 0..360, so the -150 from the reflection case
        // becomes 210.
        if (correctionAngle != float.MaxValue)
        {
            if (correctionAngle < 0)
                correctionAngle += 360;
            else if (correctionAngle > 360)
                correctionAngle -= 360;
        }

        return correctionAngle;
    }
}
