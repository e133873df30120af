using UnityEngine;

public class UIHUDElement : MonoBehaviour
{

    [SerializeField]
    private bool m_disableIfDead;

    [SerializeField]
    private bool m_enabledTutorial = true;

    [SerializeField]
    private bool m_enabledGame    = true;


	/// <summary>
	/// Only the "tutorial" and "game" scenes apply the flags; other scenes keep the authored active
	/// state.
	/// </summary>
	void Start()
    {
        // Turn on or off depending on whether this element is enabled for the current scene
        if (SceneManagerHelper.ActiveSceneName == "tutorial")
        {
            gameObject.SetActive(m_enabledTutorial);
        }
        else if(SceneManagerHelper.ActiveSceneName == "game")
        {
            gameObject.SetActive(m_enabledGame);   
        }


		// Died, dont allow button presses
		if (m_disableIfDead)
		{
			// The dead state is read once at Start, and this needs a "ButtonFace" child with a
			// Button3D.
			if (Car.LocalPlayerCar != null && Car.LocalPlayerCar.IsDead)
			{
				transform.FindChild("ButtonFace").GetComponent<Button3D>().isDisabled = true;
			}
			else
			{
				transform.FindChild("ButtonFace").GetComponent<Button3D>().isDisabled = false;
			}
		}
		
    }


}
