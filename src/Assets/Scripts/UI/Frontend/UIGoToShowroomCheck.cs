/*
 * Enters the showroom only while neither the menu transition nor the wall rotation is running, and
 * calls made during either are ignored rather than queued.
 */
using UnityEngine;

public class UIGoToShowroomCheck : MonoBehaviour
{
    [SerializeField]
    UIShowroomController m_showroomController;
    [SerializeField]
    GameObject m_showRoom;
    [SerializeField]
    MenuController m_menuController;
    [SerializeField]
    WallController m_wallController;

    public void TryGoToShowroom()
    {
        if (!m_menuController.IsTransitioning && !m_wallController.IsRotating)
        {
            m_showroomController.GoToShowroom(m_showRoom);
        }
    }
}
