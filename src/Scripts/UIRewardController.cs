/*
 * Builds a UI car from a definition under m_carParent, or returns null when the definition is
 * null.
 */
using UnityEngine;

public class UIRewardController : MonoBehaviour
{
    [SerializeField] public Car m_carPrefab;
    [SerializeField] public Transform m_carParent;
    public Car GetCar(CarInstanceDefinition def)
    {
        if (def == null)
        {
            return null;
        }
        return def.CreateForUI(m_carParent);
    }
}
