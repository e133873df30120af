/*
 * Keeps one UICarLabelTemplate per nearby car. Each Update scans the global car list and clones
 * the hidden template for every other car that is active, InWorld, not on team 3, within
 * m_renderDistance and not yet labelled. Labels are keyed by car in a dictionary. The nickname,
 * leaderboard and tap-to-fire methods use that dictionary to reach a car's label, and labels
 * remove themselves through RemoveLabel.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICarLabels : MonoBehaviour {
    [SerializeField]
    private UICarLabelTemplate m_labelTemplate;
    [SerializeField]
    private float m_renderDistance;
    [SerializeField]
    private UILeaderboardManager m_leaderboardManager;

    private Dictionary<Car, UICarLabelTemplate> m_labelledCarList = new Dictionary<Car, UICarLabelTemplate>();
    
    /// <summary>
    /// Hidden so the template never runs its own label logic; clones of an inactive object also
    /// start inactive.
    /// </summary>
    void Awake() { m_labelTemplate.gameObject.SetActive(false); }

    void Update()
    {
        if (Car.LocalPlayerCar == null) { return; }
        Vector3 lPPosition = Car.LocalPlayerCar.transform.position;
        for (int i = 0; i < Car.m_allCarsList.Count; ++i)
        {
            Car cr = Car.m_allCarsList[i];
            if (cr != null
                && cr != Car.LocalPlayerCar
                && cr.gameObject.activeSelf
                && !cr.IsDisabledForROI
                && cr.NetworkShopState == Car.ShopState.InWorld
                && cr.Team != 3
                && Vector3.Distance(cr.transform.position, lPPosition) < m_renderDistance
                && !m_labelledCarList.ContainsKey(cr))
            {
                UICarLabelTemplate uic = Instantiate(m_labelTemplate, transform, true);
                // The car and name are set before activation because the label's OnEnable reads
                // them.
                uic.myCar = cr;
                uic.m_carNameString = cr.Nickname;
                uic.gameObject.SetActive(true);
                m_labelledCarList.Add(cr, uic);
            }
        }
    }

    public void UpdateNickname(Car c, string nickname)
    {
        if(m_labelledCarList.ContainsKey(c))
        {
            m_labelledCarList[c].m_carNameString = nickname;
            m_labelledCarList[c].UpdateCarName();
        }

    }

    public void UpdateLeaderboardPosition(Car c, int leaderboardPosition)
    {
        // The local player never gets a label, so its position goes to the leaderboard manager
        // instead.
        if (c == Car.LocalPlayerCar)
        {
            m_leaderboardManager.UpdatePlayerCarPosition(leaderboardPosition);
        }
        else if (m_labelledCarList.ContainsKey(c))
        {
            m_labelledCarList[c].UpdateLeaderboardPosition(leaderboardPosition);
        }
    }

    public void RemoveLabel(Car car)
    {
        if(m_labelledCarList.ContainsKey(car))
        {
            RemoveLabel(m_labelledCarList[car]);
        }
    }

    public void RemoveLabel(UICarLabelTemplate uic)
    {
        if (uic == null)
        {
            return;
        }
        // Removing by the label's car keeps the dictionary and the scene in step. A label that is
        // not in the dictionary is left untouched.
        if (m_labelledCarList.ContainsKey(uic.myCar))
        {
            m_labelledCarList.Remove(uic.myCar);
            Destroy(uic.gameObject);
        }
    }

    public void StartTapToFire()
    {
        // Does nothing when there is no target or the target has no label.
        if (Car.LocalPlayerCar.Weapon.Target == null)
            return;

        UICarLabelTemplate uic;
        if (!m_labelledCarList.TryGetValue(Car.LocalPlayerCar.Weapon.Target, out uic))
            return;

        uic.m_tapToFire.Show();
    }

    public void StopTapToFire()
    {
        if (Car.LocalPlayerCar.Weapon == null)
            return;

        if (Car.LocalPlayerCar.Weapon.Target == null)
            return;
        UICarLabelTemplate uic;
        if (!m_labelledCarList.TryGetValue(Car.LocalPlayerCar.Weapon.Target, out uic))
            return;

        uic.m_tapToFire.Hide();
    }
}
