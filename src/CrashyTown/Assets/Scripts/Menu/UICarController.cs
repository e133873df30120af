/*
 * Rebuilds the 3D preview of the player's current car each time this object is enabled. It
 * destroys the old instance and spawns a fresh prefab copy as a child, set up for display only:
 * input off, kinematic rigidbody and garage appearance applied. It also tints the rarity images
 * and localises the rarity labels from the current car. Reload first rolls a random car in the
 * inventory, then rebuilds the preview the same way without touching the rarity widgets.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UICarController : MonoBehaviour {

    [SerializeField]
    private Car m_car;
    [SerializeField]
    private Car m_prefab;
    [SerializeField]
    private Transform m_parent;
    [SerializeField]
    private Image[] m_rarityImages;
    [SerializeField]
    private Text[] m_rarityText;
    [SerializeField]
    private bool m_ignoreRotation;

    void OnEnable () {
        // Nothing happens unless there is an existing preview to replace and the Bootstrap
        // instance exists.
        if (m_car != null && Bootstrap.Instance != null) { 
            Destroy(m_car.gameObject);
            if (!m_ignoreRotation)
            {
                m_car = Instantiate(m_prefab, new Vector3(0f, -0.189f, 0), m_parent.rotation * Quaternion.AngleAxis(135f, Vector3.up), transform);
            }
            else
            {
                m_car = Instantiate(m_prefab, new Vector3(0f, -0.189f, 0), Quaternion.identity, transform);
                m_car.transform.localRotation = (Quaternion.AngleAxis(255f, Vector3.up));
            }
            // Instantiate with a parent takes the position in world space, so the local offset
            // under this transform is applied afterwards.
            m_car.transform.localPosition = new Vector3(0f, -0.189f, 0);
            m_car.SetLocalPlayer();
            m_car.InputEnabled = false;
            m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
            m_car.SetLocalPlayer();
            m_car.ForUI = true;
            // Kinematic so that physics does not move the preview car.
            m_car.GetComponent<Rigidbody>().isKinematic = true;
            foreach(Image im in m_rarityImages)
            {
                im.color = Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_color;
            }
            foreach (Text im in m_rarityText)
            {
                im.text = ScriptLocalization.Get(Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_name);
            }
        }
    }

    public void SwitchCar()
    {
        // Reuses the enable path to rebuild the preview from whichever car is now current.
        OnEnable();
    }

    public void Reload()
    {
        Bootstrap.Instance.InventoryManager.RollRandomCar();
        Destroy(m_car.gameObject);
        if (!m_ignoreRotation)
        {
           
            m_car = Instantiate(m_prefab, new Vector3(0f, -0.189f, 0), m_parent.rotation * Quaternion.AngleAxis(135f, Vector3.up), transform);
        }
        else
        {
            m_car = Instantiate(m_prefab, new Vector3(0f, -0.189f, 0), Quaternion.AngleAxis(90, Vector3.up), transform);
        }
        m_car.transform.localPosition = new Vector3(0f, -0.189f, 0);
        m_car.SetLocalPlayer();
        m_car.InputEnabled = false;
        m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
        m_car.SetLocalPlayer();
        m_car.ForUI = true;
        m_car.GetComponent<Rigidbody>().isKinematic = true;
    }
}
