/*
 * Keeps a static registry of spawners keyed by a position-derived ID, added in Start and removed
 * in OnDestroy, and offers static lookups for the closest spawner position, the first debug
 * spawner found and a uniformly random spawner.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerSpawner : MonoBehaviour 
{
    private static Dictionary<int, PlayerSpawner> m_serverLookup = new Dictionary<int, PlayerSpawner>();


    public int GetUniqueID()
    {
        // Example: x 1.23 and z 4.56 give 12 * 100000 + 45 = 1200045; two spawners in the same
        // 0.1-unit cell share an ID, and Dictionary.Add then throws in Start.
        return ((int)(transform.position.x * 10)) * 100000 + (int)(transform.position.z * 10);
    }

    void Start()
    {
        m_serverLookup.Add(GetUniqueID(), this);
    }

    public static Vector3 GetClosestPos( Vector3 pos )
    {
        float dist = Mathf.Infinity;
        Vector3 minSpawner = Vector3.zero;

        foreach (KeyValuePair<int, PlayerSpawner> si in m_serverLookup)
        {
            if (Vector3.Distance(pos, si.Value.transform.position) < dist)
            {
                dist = Vector3.Distance(pos, si.Value.transform.position);
                minSpawner = si.Value.transform.position;
            }
        }
        // Returns Vector3.zero when no spawner is registered.
        return minSpawner;
    }


    [SerializeField]
    public bool m_isDebugSpawner = false;

    public static Transform GetDebugSpawner()
    {
        foreach (KeyValuePair<int, PlayerSpawner> si in m_serverLookup)
        {
            if (si.Value.m_isDebugSpawner)
            {
                return si.Value.transform;
            }
        }

        return null;
    }

    public static Transform GetRandomSpawner()
    {
        int ind = UnityEngine.Random.Range(0, m_serverLookup.Count);

        foreach (KeyValuePair<int, PlayerSpawner> si in m_serverLookup)
        {
            if (ind == 0)
            {
                return si.Value.transform;
            }

            ind--;
        }

        return null;
    }

    void OnDestroy()
    {
        m_serverLookup.Remove(GetUniqueID());
    }
}
