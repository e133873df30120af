/*
 * Holds the list of car make-and-model assets and provides lookup by asset name, a random pick,
 * and export of every entry in list order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class PropCarMakeModelList : ScriptableObject
{
    public List<CarMakeAndModel> m_carDefinitionList;

    /// <summary>
    /// Linear scan that returns the first entry whose asset name matches exactly, or null if none
    /// does.
    /// </summary>
    public CarMakeAndModel Find(string name)
    {
        foreach (CarMakeAndModel instance in m_carDefinitionList)
        {
            if (instance.name == name)
            {
                return instance;
            }
        }

        return null;
    }

    /// <summary>
    /// Range's int upper bound is exclusive, so every index can be picked; with an empty list,
    /// index 0 is out of range.
    /// </summary>
    public CarMakeAndModel Random()
    {
        return m_carDefinitionList[UnityEngine.Random.Range(0, m_carDefinitionList.Count)];
    }

	public void ExportToPlayfab(StreamWriter sr)
	{
        foreach (CarMakeAndModel car in m_carDefinitionList)
        {
            car.ExportToPlayfab(sr);
        }
    }
}
