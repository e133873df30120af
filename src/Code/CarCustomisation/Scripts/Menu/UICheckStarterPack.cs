/*
 * Shows the starter pack option only while the time stored under "StarterPackAvailable" parses and
 * is still later than the current UTC time.
 */
using System;
using UnityEngine;

public class UICheckStarterPack : MonoBehaviour {

    public GameObject m_starterPackOption;

    public void OnEnable()
    {
        DateTime time;

        if (DateTime.TryParse(PlayerPrefs.GetString("StarterPackAvailable"), out time))
        {
            TimeSpan timeDifference = time.Subtract(DateTime.UtcNow);

            // The difference is positive only while the stored time is still in the future.
            m_starterPackOption.SetActive(timeDifference.Ticks > 0);
        }
        else
        {
            m_starterPackOption.SetActive(false);
        }
    }
}
