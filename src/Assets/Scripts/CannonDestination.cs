/*
 * On Start, moves the object down onto ground and registers it with its assigned
 * ShopLaunchSequencer, logging a warning when no shop is set.
 */
using UnityEngine;

public class CannonDestination : MonoBehaviour
{
    [SerializeField]
    public ShopLaunchSequencer m_shop;
    
    public Vector3 GetPoint(float t)
    {
        return Vector3.zero;
    }

    void Awake()
    {
    }

    void Start()
    {
        RaycastHit hit;
        // Casting from ten units above lets the ray hit Ground or HigherGround surfaces slightly
        // above the current position as well as below it.
        Ray ray = new Ray(transform.position + new Vector3(0.0f, 10.0f, 0.0f), Vector3.down);
        if (Physics.Raycast(ray, out hit, float.MaxValue, (1 << Layers.Ground) | (1 << Layers.HigherGround)))
            transform.position = hit.point;

        if (m_shop != null)
            m_shop.RegisterDestination(this);
        else
            Debug.LogWarning("Cannon destination has no shop!");
    }


    void OnDestroy()
    {
    }
}
