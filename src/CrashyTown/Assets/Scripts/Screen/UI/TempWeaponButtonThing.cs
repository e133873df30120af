using UnityEngine;

/// <summary>
/// Tags a shop weapon button with the weapon it grants; the shop compares m_weapon against held and
/// registered weapons.
/// </summary>
public class TempWeaponButtonThing : MonoBehaviour
{
    public WeaponProperties m_weapon;

    // Use this for initialization
    void Start()
    {}

    // Update is called once per frame
    void Update()
    {}
}
