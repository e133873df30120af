/*
 * Scene-wide singleton, set in Awake and cleared in OnDestroy, over an inspector-filled array of
 * Smashable objects addressed by index. It gives each its index as unique ID, resets one or all,
 * and tracks gem-spawner markers so the nearest ready one can be measured from the local player's
 * car.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmashableMaster : MonoBehaviour 
{
    private static SmashableMaster s_instance = null;

    public static SmashableMaster Instance
    {
        get { return s_instance; }
    }

    public Smashable[] m_smashables;

    private List<Smashable> m_gemMarkers = new List<Smashable>();

    public void Awake()
    {
        s_instance = this;
    }

    public void OnDestroy()
    {
        s_instance = null;
    }

    public void AssignGuids()
    {
        for( int i = 0; i < m_smashables.Length; i++ )
        {
            if (m_smashables[i] != null)
            {
                // Null entries are skipped but keep their slot, so each ID equals the array
                // position.
                m_smashables[i].SetUniqueID(i);      
            }
        }
    }

    public void Respawn( int index )
    {
        if( index >= 0 && index < m_smashables.Length  && m_smashables[index] != null )
        {
            m_smashables[index].ResetObject(false);
        }
    }

    public void RespawnAll()
    {
        for (int i = 0; i < m_smashables.Length;i++ )
        {
            if (m_smashables[i] != null)
            {
                m_smashables[i].ResetObject(false);
            }
        }
    }

    /// <summary>
    /// Out-of-range indices are logged and ignored; the marker list does not check for duplicates,
    /// so marking an index twice adds it twice.
    /// </summary>
    public void MarkGemSpawner( short index )
    {
        if( index < 0 || index >= m_smashables.Length )
        {
            Debug.Log("Trying to respawn smashable " + index + ", but list is " + m_smashables.Length + " items long");
            return;
        }

        if (index >= 0 && index < m_smashables.Length && m_smashables[index] != null)
        {
            m_smashables[index].SetGemSpawner(true);
            m_gemMarkers.Add(m_smashables[index]);
        }
    }

    public void ClearGemMarker(Smashable s)
    {
        m_gemMarkers.Remove(s);
    }

    /// <summary>
    /// Returns the squared distance to the nearest marker in the Ready state, or float.MaxValue
    /// when there is no local car or no ready marker.
    /// </summary>
    public float ClosestGemDistance()
    {
        float maxDist = float.MaxValue;

        if (Car.LocalPlayerCar != null)
        {
            for (int i = 0; i < m_gemMarkers.Count; i++)
            {
                if (m_gemMarkers[i].GetSmashedState == Smashable.States.Ready)
                {
                    maxDist = Mathf.Min(maxDist, (Car.LocalPlayerCar.transform.position - m_gemMarkers[i].transform.position).sqrMagnitude);
                }
            }
        }

        return maxDist;
    }


    /// <summary>
    /// Returns false for an index past the end, true only when expected and actual nullness agree,
    /// and otherwise requires the smashable's ROI cell and points to match.
    /// </summary>
    public bool Check(int idx, bool isNull, int roiX, int roiZ, int points)
    {
        if(m_smashables.Length <= idx)
        {
            Debug.LogFormat("Smashable Check : index {0} exceeds array size", idx);
            return false;
        }
        Smashable s = m_smashables[idx];
        if(isNull || s == null)
        {
            Debug.LogFormat("Smashable Check : empty array index at {0} is mismatched", idx);
            return (s == null) == isNull;
        }
        // Cell is position minus offset over cell size, truncated and clamped to the grid.
        // Example: x 250, offset 0, size 100, four cells gives 2.
        int checkRoiX = Mathf.Clamp((int)((s.transform.position.x - Game.Instance.m_ROIOffset.x) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.x - 1));
        int checkRoiZ = Mathf.Clamp((int)((s.transform.position.z - Game.Instance.m_ROIOffset.z) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.y - 1));
        if(roiX != checkRoiX || roiZ != checkRoiZ)
        {
            Debug.LogFormat("Smashable Check : roi at index {0} is incorrect", idx);
            return false;
        }
        if(s.m_points != points)
        {
            Debug.LogFormat("Smashable Check : points at index {0} is incorrect", idx);
            return false;
        }
        return true;
    }
}
