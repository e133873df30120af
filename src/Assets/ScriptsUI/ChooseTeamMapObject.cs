/*
 * The first time the local player's car enters the trigger, creates the choose-team prefilled
 * message and spawns two tutorial AIs at the first two tutorial spawner transforms; m_triggered
 * stops any later entry from repeating this.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseTeamMapObject : MonoBehaviour 
{
	[SerializeField]
	private UIBlockingMessageManager m_messageManager;
	[SerializeField]
	private UIMenuGenericMessagePopUp m_chooseTeam;

    private bool m_triggered = false;
    private void OnTriggerEnter(Collider other)
    {
        if (!m_triggered && other.gameObject.GetComponent<Car>() != null)
        {
            Car c = other.gameObject.GetComponent<Car>();
            if(c == Car.LocalPlayerCar)
            {
                m_triggered = true;
                m_messageManager.CreatePrefilledMessage(m_chooseTeam);
                for(int i = 0; i < 2; i++)
                {
                    Game.Instance.AIManager.CreateTutorialAI(i, Game.Instance.m_AISpawnersTutorial[i].transform);
                }
            }
        }
    }
}
