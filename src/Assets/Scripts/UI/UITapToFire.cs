/*
 * Fades a prompt in and out on a repeating cycle while it is requested. Show starts a cycle
 * coroutine, and at the end of each cycle that coroutine starts the next one if the message is
 * still wanted, otherwise it hides the message. Hide and StopMessage only clear the flag, so the
 * current cycle finishes before the message disappears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITapToFire : MonoBehaviour
{
    [SerializeField]
    private GameObject m_message;

    [SerializeField]
    private Image m_backingImage;
    [SerializeField]
    private float m_backingMaxAlpha;

    [SerializeField]
    private Text m_text;
    [SerializeField]
    private float m_textMaxAlpha;

    [SerializeField]
    private float m_cycleTime;

    [SerializeField]
    private AnimationCurve m_cycleAlpha;

    private int m_loops = 0;
    private bool m_showingMessage = false;

    [SerializeField]
    private bool m_continueUntilFired = true;

    private void Awake() {
        m_message.SetActive(false);

        // Alpha is forced to 1 here; while cycling, it is driven by m_cycleAlpha times each max
        // alpha.
        m_text.color = new Color(m_text.color.r,m_text.color.g,m_text.color.b, 1f);
        m_backingImage.color = new Color(m_backingImage.color.r,m_backingImage.color.g,m_backingImage.color.b, 1f);
    }

    public void Show() {
        // In limited mode each Show resets the count to two extra cycles, three in all if the flag
        // stays set.
        if (!m_continueUntilFired) {
            m_loops = 2;
        }

        // Calling Show while already showing only refreshes the count, and no second coroutine
        // starts.
        if (!m_showingMessage) {
            m_showingMessage = true;
            StartCoroutine(StartMessage());
        }
    }

    public void Hide() {
        if (m_showingMessage){
            m_showingMessage = false;
        }
    }

    private IEnumerator StartMessage() {
        m_message.SetActive(true);

        float cycleTimer = 0;
        while (cycleTimer < m_cycleTime) {
            m_text.color = new Color(m_text.color.r,m_text.color.g,m_text.color.b, m_cycleAlpha.Evaluate(cycleTimer/m_cycleTime) * m_textMaxAlpha);
            m_backingImage.color = new Color(m_backingImage.color.r,m_backingImage.color.g,m_backingImage.color.b, m_cycleAlpha.Evaluate(cycleTimer/m_cycleTime) * m_backingMaxAlpha);
    
            cycleTimer += Time.deltaTime;

            yield return null;
        }

        // Each new cycle runs in a fresh coroutine started from the end of the previous one.
        if (m_showingMessage && m_continueUntilFired) {
            StartCoroutine(StartMessage());
        }
        else if (m_showingMessage && !m_continueUntilFired && m_loops > 0) {
            m_loops--;
            StartCoroutine(StartMessage());
        }
        else {
            StopMessage();
            m_message.SetActive(false);
        }

    }


    public void StopMessage() {
        m_showingMessage = false;
    }

}
