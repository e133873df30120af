/*
 * Each time the object is enabled, it places this canvas 1.51 units from its parent's origin and
 * turns it to face one of four sides, chosen by m_myWall modulo 4. The wall controller's
 * isRotatationVertical flag decides how the sides are laid out. When it is set, the sides lie
 * around the X axis (front, below, back, above). When it is clear, they lie around the Y axis
 * (front, right, back, left).
 */
using UnityEngine;

public class CanvasController : MonoBehaviour
{
    [SerializeField]
    public int m_myWall;

    [SerializeField]
    WallController m_wallController;

    /// <summary>
    /// Read-only view of m_myWall, which is itself public as well.
    /// </summary>
    public int myWall
    {
        get
        {
            return m_myWall;
        }
    }

	void OnEnable ()
    {
        float distToWall = 1.51f;
        Transform t = gameObject.transform;
        if (m_wallController.isRotatationVertical)
        {
            // The modulo lets larger indices wrap (5 % 4 = 1). A negative index gives a negative
            // remainder in C#, matches no branch and leaves the transform as it was.
            if(myWall%4 == 0)
            {
                t.localRotation = Quaternion.identity;
                t.localPosition = new Vector3(0.0f, 0.0f, -distToWall);
            }
            if (myWall % 4 == 1)
            {
                // Vertical mode, wall 1: the canvas sits below the centre at -Y and is tilted 270
                // degrees about X.
                t.localRotation = Quaternion.Euler(270.0f, 0.0f, 0.0f);
                t.localPosition = new Vector3(0.0f, -distToWall, 0.0f);
            }
            if (myWall % 4 == 2)
            {
                t.localRotation = Quaternion.Euler(0.0f + 180f, 0.0f, 0.0f);
                t.localPosition = new Vector3(0.0f, 0.0f, distToWall);
            }
            if (myWall % 4 == 3)
            {
                t.localRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
                t.localPosition = new Vector3(0.0f, distToWall, 0.0f);
            }
        }
        else
        {
            if (myWall % 4 == 0)
            {
                t.localRotation = Quaternion.identity;
                t.localPosition = new Vector3(0.0f, 0.0f, -distToWall);
            }
            if (myWall % 4 == 1)
            {
                // Horizontal mode, wall 1: the canvas sits at +X with a -90 degree yaw. Wall 3
                // mirrors it at -X with +90 degrees.
                t.localRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
                t.localPosition = new Vector3(distToWall, 0.0f, 0.0f);
            }
            if (myWall % 4 == 2)
            {
                t.localRotation = Quaternion.Euler(0.0f, 0.0f + 180f, 0.0f);
                t.localPosition = new Vector3(0.0f, 0.0f, distToWall);
            }
            if (myWall % 4 == 3)
            {
                t.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
                t.localPosition = new Vector3(-distToWall, 0.0f, 0.0f);
            }
        }
    }
}
