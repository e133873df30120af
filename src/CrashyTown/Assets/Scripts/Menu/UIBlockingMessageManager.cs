/*
 * Queues pop-up message instances so only one shows at a time. Each Create method clones a
 * template or prefab under this object, sets it up and hands it to CreateGenericMessage, which
 * enqueues it and pops it up only when it is alone in the queue. The head of the queue is the
 * visible popup. ClosedMessage removes the head and pops up the next one. DismissMessage dismisses
 * the head and can discard everything waiting behind it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIBlockingMessageManager : MonoBehaviour {

    [SerializeField]
    public UIMenuGenericMessagePopUp m_genericMessageTemplate;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_loadingSwirlMessageTemplate;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_notEnoughCoins;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_notEnoughGems;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_sellCar;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_news;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_levelUp;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_genericError;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_updateRequired;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_tutorialComplete;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_levelUpTutorial;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_gemTutorial;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_starterPack;
    [SerializeField]
    public GameObject m_shootButton;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_foundReward;
    [SerializeField]
    public UIMenuGenericMessagePopUp m_newContent;
    public int m_purchaseShortfall = 0;

    private Queue m_messages = new Queue();

    /// <summary>
    /// Style of the popup at the head of the queue, or the empty string when nothing is queued.
    /// </summary>
    public string CurrMsgStyle { get { return m_messages.Count > 0 ? (m_messages.Peek() as UIMenuGenericMessagePopUp).Style : string.Empty; } }

	void Awake () {
        // The two templates are only cloned and never shown themselves, so they are hidden at
        // startup.
        m_genericMessageTemplate.gameObject.SetActive(false);
        m_loadingSwirlMessageTemplate.gameObject.SetActive(false);
	}    

    /// <summary>
    /// Calls Dismiss on the head only. With clearQueue the head is dequeued at once and every
    /// waiting popup's object is destroyed, but the head's own object is not destroyed here.
    /// </summary>
    public void DismissMessage(bool clearQueue = false)
    {
        if (m_messages.Count > 0)
        {
            (m_messages.Peek() as UIMenuGenericMessagePopUp).Dismiss();
            if (clearQueue)
            {
                m_messages.Dequeue();
                while (m_messages.Count > 0)
                {
                    Destroy((m_messages.Dequeue() as UIMenuGenericMessagePopUp).gameObject);
                }
            }
        }
    }

    public void ClosedMessage(UIMenuGenericMessagePopUp msg)
    {
        // Only the head can advance the queue. A popup that closes while not at the head, or after
        // the queue was cleared, changes nothing.
        if(m_messages.Count > 0 && m_messages.Peek().Equals(msg))
        {
            m_messages.Dequeue();
            if(m_messages.Count > 0)
            {
                (m_messages.Peek() as UIMenuGenericMessagePopUp).PopUpMessage();
            }
        }
    }

    public void CreateGenericMessage(UIMenuGenericMessagePopUp gmp)
    {
        m_messages.Enqueue(gmp);
        // A count of 1 means the queue was empty, so this popup shows now; otherwise it waits. For
        // example, with two messages created back to back, the first pops up and the second pops
        // up when ClosedMessage receives the first.
        if (m_messages.Count == 1)
            gmp.PopUpMessage();
    }

    public void CreateGenericMessage(string style, string heading, string body, string button, string button2 = null, Texture image = null)
    {
        UIMenuGenericMessagePopUp gmp = Instantiate(m_genericMessageTemplate, transform, true);
        gmp.SetUpMessage(heading, body, button, image, button2);
        gmp.Style = style;
        CreateGenericMessage(gmp);
    }
    
    public void CreateMessage(UIMenuGenericMessagePopUp msgType, string heading, string body, string button, string button2 = null, Texture image = null)
    {
        UIMenuGenericMessagePopUp gmp = Instantiate(msgType, transform, true);
        gmp.SetUpMessage(heading, body, button, image, button2);
        CreateGenericMessage(gmp);
    }

    public void CreatePrefilledMessage(UIMenuGenericMessagePopUp menu)
    {
        if (menu != null)
            CreateGenericMessage(Instantiate(menu, transform, true));
    }

    public bool CanBumpCube() { return m_messages.Count == 0; }

    public void ClearErrorMessages() { m_messages.Clear(); }
}
