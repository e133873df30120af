using UnityEngine;
using System.Collections;

/// <summary>
/// Spawns toast messages that stack. Each newer message pushes the older ones one slot further
/// along.
/// </summary>
public class UIMessageManager : MonoBehaviour
{
    #region Enums
    //enum to define the icons that the player can see
    public enum MessageSprite
    {
        /// <summary>
        /// The order of these values must match the order of m_sprites, because GetSprite indexes
        /// by the enum value.
        /// </summary>
        ROCKIT,
        BLASTER,
        SHIELD,
        AMMO,
        DEATH,
        TOKEN,
        SMASHCOMBO,
        CLOSECALL,
        OLDTIMEY,
        DAILY_GEM,
        COFFEE,
	}
    #endregion

    #region Unity Inspector Variables
    [SerializeField]
    [Header("Template Set Up")]
    private UIMessageTemplate   m_templateMessage;          //the template to use for the message

    [SerializeField]
    private float               m_messageTime;              //how long the message stays on screen
    [SerializeField]
    private AnimationCurve      m_xScale;                   //the animation curve for the X scale
    [SerializeField]
    private AnimationCurve      m_yScale;                   //the animation curve for the Y scale
    [SerializeField]
    private AnimationCurve      m_shineX;                   //teh animation curvefor the shine movement
    [SerializeField]
    private float               m_maxScale;                 //the size of the object

    [SerializeField]
    [Header("Message Stacking")]
    private float               m_yOffset;                  //the amount in Y to offset each message
    [SerializeField]
    private float               m_scaleMod;                 //the amount of messages to have to start scaling

    [SerializeField]
    [Header("Icons")]
    private Sprite[]            m_sprites;

    [Header("Position Offset")]
    [SerializeField]
    private float m_landscapePosition;                         //the amount the message is moved by


    [SerializeField]
    private float m_portraitPosition;                         //the amount the message is moved by
    #endregion

    [Header("Shine")]
    [SerializeField]
    private float m_shineDistance = 300f;

    #region Class Variabls
    //here's my two hack variables for hack life, and hack liberty
    private int                 m_messagesShown;        //counter for the amount of messages that are shown
    private float               m_desiredNewScale = 1f;
    #endregion


    #region Class Routines
    /// <summary>
    /// Update yo 
    /// </summary>
    private void Update()
    {
     
    }

    /// <summary>
    /// Gets the icon for the spore dependent on which sprite. UIMessageManager's enum is the order
    /// </summary>
    /// <param name="messageSprite">Message sprite enum</param>
    /// <returns></returns>
    private Sprite GetSprite(MessageSprite messageSprite)
    {
        // An icon value beyond the length of m_sprites throws IndexOutOfRangeException.
        return m_sprites[(int)messageSprite];
    }

    /// <summary>
    /// This is how the message is created and shown
    /// </summary>
    /// <param name="icon">Enum for the MessageSprite</param>
    /// <param name="color">Message background colour</param>
    /// <param name="message">Message</param>
    public void CreateMessage(MessageSprite icon, Color color, string message, float delay = 0f, System.Action displayCallback = null)
    {
        //create message object
        UIMessageTemplate msgToSpawn = Instantiate(m_templateMessage, transform, true);
        msgToSpawn.SetSingleLine(GetSprite(icon), message);
        msgToSpawn.SetMessageColour(color);

        StartCoroutine(ShowMessage(msgToSpawn, delay, displayCallback));
    }

    /// <summary>
    /// warnLoc picks which of the two lines may log a missing-localisation warning.
    /// </summary>
    public void CreateMessage(MessageSprite icon, Color color, string messageTop, string messageBottom, bool largeTextOnTop = false, UIMessageTemplate.WarnLocalisation warnLoc = UIMessageTemplate.WarnLocalisation.Both, float delay = 0f, System.Action displayCallback = null)
    {
        //create message object
        UIMessageTemplate msgToSpawn = Instantiate(m_templateMessage, transform, true);
        msgToSpawn.SetMultiLine(GetSprite(icon), messageTop, messageBottom, largeTextOnTop, warnLoc);
        msgToSpawn.SetMessageColour(color);

        StartCoroutine(ShowMessage(msgToSpawn, delay, displayCallback));
    }


    /// <summary>
    /// Coroutine thatr handles the message bubble while it's onscreen
    /// </summary>
    /// <param name="g">UIMessageTemplate</param>
    /// <returns></returns>
    private IEnumerator ShowMessage(UIMessageTemplate g, float delay, System.Action displayCallback)
    {
        // A delayed message stays hidden and does not take a stack slot until the delay has
        // passed.
        if ( delay != 0f )
        {
            g.gameObject.SetActive(false);
            yield return new WaitForSeconds(delay);
            g.gameObject.SetActive(true);
        }

        // An aspect below 1 means portrait. Moving the manager shifts every message it holds.
        if( Camera.main.aspect < 1 )
        {
            transform.localPosition = Vector3.up * m_portraitPosition;
        }
        else
        {
            transform.localPosition = Vector3.up * m_landscapePosition;
        }

        // This counts every message ever shown. Each coroutine compares it with its own snapshot
        // to see how many arrived after it.
        m_messagesShown++;
        int originalMsgsShown = m_messagesShown;       //store reference to code
        int myPosition = 0;

        Transform shine = g.GetShine();
        if (shine == null)
		{
			Debug.LogError("Shine missing on message pop up");
		}

        float messageTimer = 0.0f;

        if(displayCallback != null)
        {
            // The callback fires once, when the message actually appears, which is after any
            // delay.
            displayCallback();
        }

        while (messageTimer < m_messageTime)
        {
            if(m_messagesShown > originalMsgsShown)     //if there have been more sent since we started, update as to how far from the start we are
            {
                // Example: with a snapshot of 3 and the counter now at 5, this message moves down
                // two slots.
                myPosition += m_messagesShown - originalMsgsShown;   //offset ourselves back by the right amount
                //if we messed up really hard and are past the end of the screen, set the tween time to be over to remove us
                if (myPosition > 8)
                {
                    // Past slot 8 the timer is forced to the end, so the message is destroyed
                    // after this frame.
                    messageTimer = m_messageTime;
                }
            }

            // Resetting the snapshot stops the same newer messages from being counted twice.
            originalMsgsShown   = m_messagesShown;
            // Example: with m_scaleMod 0.1 and slot 2 the target is 0.8, and a lerp of 0.2 gives a
            // scale of 0.96.
            m_desiredNewScale   = Mathf.LerpUnclamped(1f, 1f - m_scaleMod * myPosition, 0.2f);
            g.transform.localScale = new Vector3(m_xScale.Evaluate(messageTimer / m_messageTime), m_yScale.Evaluate(messageTimer / m_messageTime), 1.0f) * m_desiredNewScale * m_maxScale;
            shine.localPosition = new Vector3(m_shineX.Evaluate(messageTimer / m_messageTime) * m_shineDistance, 0f, 0f);

            //count down timer
            messageTimer += Time.deltaTime;

            //if the position of the message isn't correct smoothly move towards it
            float actPos = Mathf.LerpUnclamped(g.transform.localPosition.y, myPosition * (m_yOffset * (1.0f - (m_scaleMod * 0.1f * myPosition))), 0.4f);
            // Each frame covers 40% of the remaining gap to the slot height. Example: m_yOffset
            // 100, m_scaleMod 0.1 and slot 2 give a target of 196.
            g.transform.localPosition = new Vector3(0.0f, actPos, 0.0f);

            yield return null;
        }

        Destroy(g.gameObject);
    }
    #endregion
}
