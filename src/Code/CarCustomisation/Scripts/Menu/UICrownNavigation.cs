/*
 * Places a crown marker on the screen edge in the direction of the leader, relative to where the
 * camera faces. The images are hidden when there is no leader position or the local player is the
 * leader.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICrownNavigation : MonoBehaviour {

	[SerializeField]
	Image[] m_images;

    [SerializeField]
    float m_border;

    [SerializeField]
    float m_smoothing;

    float m_desiredAngle;

    // Update is called once per frame
    void Update()
    {
        if (Game.Instance.HaveLeaderPosition && !Game.Instance.AmILeader)
        {
            foreach (Image i in m_images)
            {
                i.enabled = true;
            }

            float desiredAngle = MathExtensions.AngleSigned((Game.Instance.LeaderPosition - Car.LocalPlayerCar.transform.position).normalized, Camera.main.transform.forward, Vector3.up);

            // DeltaAngle takes the shortest way round, so smoothing from 350 to 10 degrees moves
            // forward through 0 instead of back through 180. m_smoothing is the fraction closed
            // each frame.
            m_desiredAngle = Mathf.Lerp(m_desiredAngle, m_desiredAngle + Mathf.DeltaAngle(m_desiredAngle, desiredAngle), m_smoothing);

            // An angle of 0 points straight up, (0, 1), and 90 points left, (-1, 0).
            Vector2 dir = new Vector2(Mathf.Sin(m_desiredAngle * Mathf.Deg2Rad) * -1, Mathf.Cos(m_desiredAngle * Mathf.Deg2Rad));

            // Zero components are nudged so the edge-intersection maths below never divides by
            // zero.
            if (dir.x == 0)
            {
                dir.x = 0.001f;
            }

            if (dir.y == 0)
            {
                dir.y = 0.001f;
            }

            // Half the screen size, converted to the parent's local units and shrunk by the
            // border, gives the rectangle the marker sits on.
            float x = (Screen.width / 2) / transform.parent.localScale.x - m_border;
            float y = (Screen.height / 2) / transform.parent.localScale.y - m_border;

            // A is where the direction hits a vertical edge and B where it hits a horizontal edge;
            // the nearer one lies on the rectangle. With dir (0.6, 0.8), x 500 and y 300, A is
            // (500, 667) and B is (225, 300), so B is used, on the top edge.
            Vector2 A = new Vector2(x * Mathf.Sign(dir.x), dir.y * (x * Mathf.Sign(dir.x) / dir.x));
            Vector2 B = new Vector2(dir.x * (y * Mathf.Sign(dir.y) / dir.y), y * Mathf.Sign(dir.y));

            if (A.magnitude < B.magnitude)
            {
                transform.localPosition = A;
            }

            else
            {
                transform.localPosition = B;
            }
        }
        else
        {
            foreach (Image i in m_images)
            {
                i.enabled = false;
            }
        }
    }
}
