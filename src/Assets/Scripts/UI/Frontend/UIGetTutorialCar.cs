/*
 * On enable, shows the tutorial button when the Bootstrap's tutorial team is anything other than
 * -1, and the real and back buttons otherwise; it leaves them as they are when there is no
 * Bootstrap.
 */
using UnityEngine;

public class UIGetTutorialCar : MonoBehaviour
{
    [SerializeField]
    GameObject m_realButton;
    [SerializeField]
    GameObject m_tutorialButton;
    [SerializeField]
    GameObject m_backButton;

    void OnEnable()
    {
        if( Bootstrap.Instance == null ) return;
        if( Bootstrap.Instance.m_tutorialJoinTeam != -1 )
        {
            m_realButton.SetActive(false);
            m_tutorialButton.SetActive(true);
            m_backButton.SetActive(false);
        }
        else
        {
            m_realButton.SetActive(true);
            m_tutorialButton.SetActive(false);
            m_backButton.SetActive(true);
        }
    }
}
