/*
 * Counts taps on a debug control. When m_numberOfClicks taps arrive, each within m_clickTime of
 * the previous one, DoDebugAction runs and raises a Photon debug event, but only for admin
 * accounts.
 */
using UnityEngine;
using System.Collections;

public class UIDebugSmashables : MonoBehaviour
{
    [SerializeField]
    private float m_clickTime;
    [SerializeField]
    private int m_numberOfClicks;

    private int m_clickCounter;

    public void Clicked()
    {
        // Each tap cancels the pending reset timer, so the time window restarts from the latest
        // tap. Reaching the count resets the counter without starting a new timer.
        StopAllCoroutines();
        m_clickCounter++;
        if (m_clickCounter == m_numberOfClicks)
        {
            DoDebugAction();
            m_clickCounter = 0;
        }
        else
        {
            StartCoroutine(Timer());
        }
    }

    public void DoDebugAction()
    {
        if (Bootstrap.Instance.PlayfabManager.IsAdmin)
        {
            Debug.Log("Activated");
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Debug.CHECK_SMASHABLE, null, true, RaiseEventOptions.Default);
        }
        else
        {
            Debug.Log("No Admin rights");
        }

    }

    private IEnumerator Timer()
    {
        yield return new WaitForSeconds(m_clickTime);
        m_clickCounter = 0;
        StopAllCoroutines();

    }
}
