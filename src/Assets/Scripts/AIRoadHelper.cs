/*
 * Holds an inspector-set array of float values for possible directions.
 */
using UnityEngine;

public class AIRoadHelper : MonoBehaviour 
{
    [SerializeField]
    public float[] m_possibleDirections;
}
