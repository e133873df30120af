/*
 * Holds inspector references for a club selection button: its bonus and full tags, team properties
 * and 3D button.
 */
using UnityEngine;

public class UIClubSelectButton : MonoBehaviour
{
    [SerializeField]
    public GameObject m_bonusTag;
    [SerializeField]
    public GameObject m_fullTag;
    [SerializeField]
    public TeamProperties m_teamProps;
    [SerializeField]
    public Button3D m_button;

}
