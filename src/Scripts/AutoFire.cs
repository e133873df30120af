/*
 * While toggled on, fires the local car's weapon on every frame it has ammo and is neither firing
 * nor reloading; the two visuals show the state.
 */
using UnityEngine;

public class AutoFire : MonoBehaviour
{
    [SerializeField]
    private GameObject m_onVisual;

    [SerializeField]
    private GameObject m_offVisual;

    private bool m_isOn;

    private void OnEnable()
    {
        // Matches the visuals to m_isOn, which starts false on each load because it is not
        // serialized.
        SetVisual();
    }

    private void Update()
    {
        if (!m_isOn || Car.LocalPlayerCar == null)
        {
            return;
        }

        Car car = Car.LocalPlayerCar;
        if (car.Weapon != null && car.Weapon.HasAmmo && !car.IsFiring && !car.IsReloading)
        {
            car.FireWeapon();
        }
    }

    public void Toggle()
    {
        m_isOn = !m_isOn;
        SetVisual();
    }

    private void SetVisual()
    {
        m_onVisual.SetActive(m_isOn);
        m_offVisual.SetActive(!m_isOn);
    }
}
