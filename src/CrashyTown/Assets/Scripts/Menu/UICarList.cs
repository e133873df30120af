/*
 * Scales and shifts a car display in a scrolling list according to how far this entry sits
 * vertically from a menu base. Once the entry strays too far, a loading display replaces the car.
 * The display also shrinks further when the entry is rotated more than 10 degrees.
 */
using UnityEngine;

public class UICarList : MonoBehaviour
{
    [SerializeField]
    public GameObject m_carDisplay;
    [SerializeField]
    private GameObject m_loadingDisplay;
    [SerializeField]
    private Transform m_menuBase;
    [SerializeField]
    private Vector3 m_maxScale;
    [SerializeField]
    private Vector3 m_minScale;
    [SerializeField]
    private float m_scaleDistance;
    [SerializeField]
    private float m_maxY;
    [SerializeField]
    private float m_minY;
    [SerializeField]
    private Vector3 m_defaultPos;
    [SerializeField]
    private float m_topScaledYOffset;
    [SerializeField]
    private float m_bottomScaledYOffset;

    // Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {

        float yDif = m_menuBase.position.y - transform.position.y;

        // Strictly inside the band, the car shows at full scale and at its default position.
        if (yDif < m_maxY && yDif > m_minY)
        {
            m_carDisplay.SetActive(true);
            m_carDisplay.transform.localScale = m_maxScale;
            m_carDisplay.transform.localPosition = m_defaultPos;
            m_loadingDisplay.SetActive(false);
        }
        else
        {
            float overshoot = 0;

            Vector3 newPos = m_defaultPos;
            if (yDif < m_minY)
            {
                overshoot = m_minY - yDif;
                newPos.y = Mathf.Lerp(m_defaultPos.y, m_bottomScaledYOffset, (overshoot / m_scaleDistance));
                m_carDisplay.transform.localPosition = newPos;
            }
            else
            {
                overshoot = yDif - m_maxY;
                                newPos.y = Mathf.Lerp(m_defaultPos.y, m_topScaledYOffset, (overshoot / m_scaleDistance));
                m_carDisplay.transform.localPosition = newPos; 
            }
            if (overshoot < m_scaleDistance)
            {
                m_carDisplay.SetActive(true);
                m_loadingDisplay.SetActive(false);
                // For example, with maxY 100, scaleDistance 50 and yDif 125, overshoot is 25 and t
                // is 0.5. The scale and y position are then halfway to their min and offset
                // values. At an overshoot of 50 or more, the loading display replaces the car.
                m_carDisplay.transform.localScale = Vector3.Lerp(m_maxScale, m_minScale, (overshoot/m_scaleDistance));
            }
            else
            {
                m_carDisplay.SetActive(false);
                m_loadingDisplay.SetActive(true);
            }
        }

        if(Quaternion.Angle(transform.rotation, Quaternion.identity) > 10)
        {
            // Scale is multiplied by 10 divided by the angle; for example, a 20 degree tilt halves
            // it.
            m_carDisplay.transform.localScale = Vector3.Lerp(Vector3.zero, m_carDisplay.transform.localScale, (10 / Quaternion.Angle(transform.rotation, Quaternion.identity)));
        }
    }
}
