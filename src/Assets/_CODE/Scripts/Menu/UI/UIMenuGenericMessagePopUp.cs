/*
 * Drives one modal message box. SetUpMessage fills the heading, body and button labels with
 * localised text, falling back to the raw key when the lookup returns empty. PopUpMessage
 * activates the object and slides the box down from 1334 units above while the blocking backing
 * fades in. Dismiss plays the pop-out animation, then tells the blocking message manager the
 * message closed, restores its shoot button, destroys this object and enables an optional
 * follow-up object. The shoot button stays hidden from pop-in until pop-out finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class UIMenuGenericMessagePopUp : MonoBehaviour
{
    #region Animation
    [Header("Animation Variables")]
    [SerializeField]
    private float m_PopInTime;
    [SerializeField]
    private AnimationCurve m_popInAnimation;
    [SerializeField]
    private float m_PopOutTime;
    [SerializeField]
    private AnimationCurve m_popOutAnimation;
    [SerializeField]
    private float m_backingAlpha;
    [SerializeField]
    private AnimationCurve m_backingFadeInAnimation;
    [SerializeField]
    private AnimationCurve m_backingFadeOutAnimation;
    #endregion


    #region Hooks
    [Header("Hook Ups")]
    [SerializeField]
    private Transform   m_MessageRect;          //the area of the menu
    [SerializeField]
    private Image       m_BlockingImage;        //the big image behind the message rect

    [SerializeField]
    private Text        m_headingText;          
    [SerializeField]
    private Text        m_bodyText;             
    [SerializeField]
    private Button3D    m_button;               
    [SerializeField]
    private Text        m_buttonText;
    [SerializeField]
    private Button3D    m_button2;
    [SerializeField]
    private Text        m_buttonText2;
    [SerializeField]
    private Image       m_image;
    [SerializeField]
    private GameObject  m_backButton;
    [SerializeField]
    private GameObject  m_backButtonAccent;

    [SerializeField]
    private UIBlockingMessageManager    m_blockingMessageManager;


    [SerializeField]
    private GameObject m_enableObject;          //this gets enabled when the popup closes if there is one
    #endregion

    [SerializeField]
    private string      m_style;
    public string       Style
    {
        get { return m_style; }
        set { m_style = value; }
    }

    private Color m_origColour;


    #region Class Routines
    private void Awake()
    {
        // Caches the backing colour so that both animations can reuse its RGB and vary only the
        // alpha. It must run before PopUpMessage.
        m_origColour = m_BlockingImage.color;
    }

    public void SetUpMessage(string heading, string body, string button, Texture image = null, string button2 = null)
    {
        string h = ScriptLocalization.Get(heading);
        if (h == string.Empty)
        {
            h = heading;
            Debug.LogWarning(string.Format("Could not find localisation for message {0} ,show raw string", heading));
        }

        string b = ScriptLocalization.Get(body);
        if (b == string.Empty)
        {
            b = body;
            Debug.LogWarning(string.Format("Could not find localisation for message {0} ,show raw string", body));
        }

        string bu = ScriptLocalization.Get(button);
        if (bu == string.Empty)
        {
            bu = button;
            Debug.LogWarning(string.Format("Could not find localisation for message {0} ,show raw string", button));
        }

        string bu2 = string.Empty;
        if(button2 != null)
        {
            bu2 = ScriptLocalization.Get(button2);
            if (bu2 == string.Empty)
            {
                bu2 = button2;
                Debug.LogWarning(string.Format("Could not find localisation for message {0} ,show raw string", button2));
            }
        }

        m_headingText.text = h;
        m_bodyText.text    = b;
        m_buttonText.text  = bu;

        // bu is empty only when both the lookup and the raw button string are empty, for example
        // when button is passed as "". That hides the button row, the back button and its accent.
        if( bu == string.Empty )
        {
            //we want no buttons, so just deactivate them all
            m_button.transform.parent.gameObject.SetActive(false);
            m_backButton.SetActive(false);
            m_backButtonAccent.SetActive(false);
        }

        // The second button is only switched on here. When button2 is null or resolves empty, the
        // button keeps whatever active state it already had.
        if(bu2 != string.Empty)
        {
            //we want two buttons, so set the second one up
            m_button2.transform.parent.gameObject.SetActive(true);
            m_buttonText2.text = bu2;
        }

        if ( image != null )
        {
            SetImage(image);
        }
    }

    public void SetImage(Texture image)
    {
        if (m_image != null)
        {
            // The cast needs the texture to be a Texture2D. The sprite spans the whole texture,
            // with its pivot at the bottom-left corner.
            m_image.sprite = Sprite.Create((Texture2D)image, new Rect(0f, 0f, (float)image.width, (float)image.height), Vector2.zero);
        }
    }

    public void PopUpMessage()
    {
        gameObject.SetActive(true);
        StartCoroutine(MessagePopUp());
    }

    private IEnumerator MessagePopUp()
    {
        if(m_blockingMessageManager.m_shootButton != null)
        {
            m_blockingMessageManager.m_shootButton.SetActive(false);
        }

        float popInTimer = 0.0f;
        Color backingAlphaTemp = m_origColour;
        backingAlphaTemp.a = 0.0f;

        // t runs from 0 toward 1 over m_PopInTime. Alpha is the fade curve at t times
        // m_backingAlpha. LerpUnclamped lets curve values above 1 overshoot past the centre; for
        // example, 1.1 puts the box 133.4 units below it.
        while(popInTimer < m_PopInTime)
        {
            backingAlphaTemp.a      = m_backingFadeInAnimation.Evaluate(popInTimer / m_PopInTime) * m_backingAlpha;
            m_BlockingImage.color   = backingAlphaTemp;

            m_MessageRect.transform.localPosition = Vector3.LerpUnclamped(Vector3.up * 1334, Vector3.zero, m_popInAnimation.Evaluate(popInTimer / m_PopInTime));

            popInTimer += Time.deltaTime;

            yield return null;
        }

        // The loop exits before t reaches 1, so the final alpha and position are set here. With a
        // zero pop-in time the loop is skipped and the box appears at once.
        backingAlphaTemp.a      = m_backingFadeInAnimation.Evaluate(1.0f) * m_backingAlpha;
        m_BlockingImage.color   = backingAlphaTemp;

        m_MessageRect.transform.localPosition = Vector3.zero;
    }

    public void Dismiss()
    {
        StartCoroutine(MessagePopOut());
    }

    private IEnumerator MessagePopOut()
    {
        float popOutTimer = 0.0f;
        // Starts at full backing alpha. The pop-out curves map t onto the same 1334-to-zero range,
        // so those curves decide which way the box leaves.
        Color backingAlphaTemp = new Color(m_origColour.r, m_origColour.g, m_origColour.b, m_backingAlpha);

        while(popOutTimer < m_PopOutTime)
        {
            backingAlphaTemp.a      = m_backingFadeOutAnimation.Evaluate(popOutTimer / m_PopOutTime) * m_backingAlpha;
            m_BlockingImage.color   = backingAlphaTemp;

            m_MessageRect.transform.localPosition = Vector3.LerpUnclamped(Vector3.up * 1334, Vector3.zero, m_popOutAnimation.Evaluate(popOutTimer / m_PopOutTime));

            popOutTimer += Time.deltaTime;

            yield return null;
        }

        // Runs only once the pop-out animation has finished, after the last frame of movement.
        m_blockingMessageManager.ClosedMessage(this);

        if (m_blockingMessageManager.m_shootButton != null)
        {
            m_blockingMessageManager.m_shootButton.SetActive(true);
        }

        // Destroy takes effect at the end of the frame, so the lines after it still run.
        Destroy(gameObject);

        if (m_enableObject != null)
        {
            m_enableObject.SetActive(true);
        }
    }

    public void SetButtonText( string str )
    {
        m_buttonText.text = str;
    }

    public void SetButton2Text(string str)
    {
        m_buttonText2.text = str;
    }
    #endregion
}
