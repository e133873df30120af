/*
 * Stores a serialized priority and a camera factor defaulting to 0.5, both readable and writable
 * through properties; its enable and disable hooks do nothing.
 */
using UnityEngine;

public class CameraPOI : MonoBehaviour
{
    [SerializeField]
    private int m_priority;
    public int Priority
    {
        get { return m_priority; }
        set { m_priority = value; }
    }

    [SerializeField]
    private float m_cameraFactor = 0.5f;
    public float CameraFactor
    {
        get { return m_cameraFactor; }
        set { m_cameraFactor = value; }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }


}
