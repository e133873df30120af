/*
 * Drives the on-screen boost button. It fills the ammo display on enable, hides the button while
 * the local car is in the shop and shakes it when boost is pressed with nothing to spend. Presses
 * go to the local car, and other code updates the ammo display through TakeBoostAmmoVisual and
 * RefillAmmo.
 */
using UnityEngine;

public class UIBoost : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_leftPos;

    [SerializeField]
    private Vector3 m_rightPos;

    [SerializeField]
    private UIWeaponAmmo m_boostAmmo;

    [SerializeField]
    private UIButtonSlideOnOff m_buttonSlideOnOff;

    [SerializeField]
    private Button3D m_button;

    private RectTransform m_buttonRect;

    [SerializeField]
    private Vector2 m_shakeAmplitude;

    [SerializeField]
    private float m_shakeTime;

    private float m_currentShakeTime;

    private void OnEnable()
    {
        m_buttonRect = m_button.transform.parent.GetComponent<RectTransform>();
        m_buttonSlideOnOff.SetButtonPos();
        // The tutorial scene always starts with 3 boosts. Elsewhere the count is the car's
        // Boost-category perk value "m_startingAmmo".
        if (SceneManagerHelper.ActiveSceneName == "tutorial")
        {
            m_boostAmmo.SetUpAmmo(3);
        }
        else
        {
            m_boostAmmo.SetUpAmmo(Car.LocalPlayerCar.GetPerkIntValue(PerkDefinition.PerkItem.Category.Boost, PerkDefinition.PerkItem.ApplyTo.BoostAmmo, "m_startingAmmo", string.Empty));
        }
        m_buttonSlideOnOff.ShowButton();
    }

    public void TakeBoostAmmoVisual()
    {
        m_boostAmmo.SpendAmmo();
    }

    public void RefillAmmo(int amount)
    {
        m_boostAmmo.SetUpAmmo(amount);
    }

    public static void SetButtonDown(bool val)
    {
        Game.Instance.BoostButton.SetForcedDown(val);
    }

    public void ForceUpdate()
    {
        m_buttonSlideOnOff.ForceUpdate();
    }

    public void Boost()
    {
        // These two checks are independent. A press with no ammo while not boosting shakes the
        // button, and a boost still starts whenever CanBoost allows it.
        if (!Car.LocalPlayerCar.HasBoostAmmo && !Car.LocalPlayerCar.IsBoosting)
        {
            Shake();
        }
        if (Car.LocalPlayerCar.CanBoost)
        {
            Car.LocalPlayerCar.StartBoostTest(false);
        }
    }

    public void Update()
    {
        if (m_buttonSlideOnOff.m_isButtonShowing && Car.LocalPlayerCar.InShop)
        {
            m_buttonSlideOnOff.HideButton();
        }
        else if (!m_buttonSlideOnOff.m_isButtonShowing && !Car.LocalPlayerCar.InShop)
        {
            m_buttonSlideOnOff.ShowButton();
        }
        if (m_buttonSlideOnOff.m_isButtonShowing && m_currentShakeTime > 0f)
        {
            // While the shake timer is positive, each frame places the button at a random offset
            // from its on-screen position. An amplitude of (4,2) moves it up to 4 units across and
            // 2 units vertically.
            m_buttonRect.anchoredPosition = new Vector2(m_buttonSlideOnOff.OnScreenPos.x, m_buttonSlideOnOff.OnScreenPos.y) + new Vector2(Random.Range(0f - m_shakeAmplitude.x, m_shakeAmplitude.x), Random.Range(0f - m_shakeAmplitude.y, m_shakeAmplitude.y));
            MathExtensions.TimerTowardsZero(ref m_currentShakeTime);
        }
    }

    public void Shake()
    {
        m_currentShakeTime = m_shakeTime;
    }
}
