/*
 * Asset storing a car definition string; each property read constructs a fresh
 * CarInstanceDefinition.
 */
using UnityEngine;

public class StoredCar : ScriptableObject
{
	public string		m_definition;
	
	public CarInstanceDefinition	CarInstanceDefinition
	{
		get
		{
			return new CarInstanceDefinition(m_definition);
		}
	}
}
