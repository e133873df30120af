/*
 * Sets a car label's name text and its mesh transform's local scale from the values passed to
 * SetUp.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarSubMenu : MonoBehaviour
{
    [SerializeField]
    private Text m_name;

    [SerializeField]
    public Transform m_carMesh;

    public void SetUp(string name, bool killedYou, Vector3 scale)
    {
        m_carMesh.localScale = scale;
        m_name.text = name;
    }
}
