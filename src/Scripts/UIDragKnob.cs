/*
 * Treats a press released within 0.1 seconds of ClickedDown as a tap that toggles the auto-fire
 * button. The drag and drop handlers do nothing.
 */
using UnityEngine;


public class UIDragKnob : MonoBehaviour
{


    [SerializeField]
    private Vector2 m_minMaxXPos;
    [SerializeField]
    private AutoFire m_autoFireButton;

    private Vector2 m_mousePos = Vector2.zero;
    private float m_clickedDownTime;



    public void KnobDrag()
    {

    }

    public void KnobDrop()
    {

    }

    public void ClickedDown()
    {
        m_clickedDownTime = Time.time;
    }

    public void ClickedUp()
    {
        if(Time.time < m_clickedDownTime + 0.1f)
        {
            m_autoFireButton.Toggle();
        }
        m_clickedDownTime = 0f;

    }

}
