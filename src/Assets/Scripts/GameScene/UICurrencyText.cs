/*
 * Shows a currency balance from the PlayfabManager in a Text, subscribing to change notifications
 * while enabled and unsubscribing when disabled. On each change the stored value is refreshed.
 * Unless tick-up is disabled locally or globally, a coroutine then counts the text from the old
 * value to the new one while the object is enlarged, and afterwards shrinks it back. m_origScale
 * holds the resting scale; it is captured in Awake and again before each new animation, except
 * while one is already running.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UICurrencyText : MonoBehaviour
{
    public string m_currencyID;
    public Text m_text;

    /// <summary>
    /// Last value shown or animated to; CurrencyChanged uses it as the starting point of the count.
    /// </summary>
    private int m_currentValue;
    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioLink    m_tickAudioLink;

    [SerializeField]
    private bool m_disableTickUp;

    /// <summary>
    /// Static, so it applies to every instance at once; when true, changes are written straight to
    /// the text with no animation.
    /// </summary>
    private static bool m_globalDisableTickUp = false;

    private Vector3 m_origScale;

    private Coroutine m_tickRoutine;

    private void Awake()
    {
        m_origScale = transform.localScale;

    }

    private void Update()
    {

    }

    public static bool GlobalDisableTickUp
    {
        set { m_globalDisableTickUp = value; }
    }


    void OnEnable()
    {
       // "{0:n0}" adds group separators and no decimals, e.g. 12345 becomes "12,345" under an
       // English culture. Resetting the scale undoes an enlargement left by an animation that was
       // cut off.
       if(m_text != null && Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null )
       {
            m_currentValue = Bootstrap.Instance.PlayfabManager.GetCurrency(m_currencyID);
             m_text.text = string.Format("{0:n0}", m_currentValue);
            transform.localScale = m_origScale;
       }
      

       if(Bootstrap.Instance != null )
       {
            Bootstrap.Instance.PlayfabManager.RegisterCurrencyChanged(m_currencyID, CurrencyChanged);
       }
      
    }

    void OnDisable()
    {
         if(m_text != null && Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null )
       {
            m_text.text = string.Format("{0:n0}", Bootstrap.Instance.PlayfabManager.GetCurrency(m_currencyID));
       }

       if(Bootstrap.Instance != null )
       {
            Bootstrap.Instance.PlayfabManager.UnregisterCurrencyChanged(m_currencyID, CurrencyChanged);
       }

    }

    void CurrencyChanged()
    {
        if(m_text != null && Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null )
       {
           int old = m_currentValue;
            m_currentValue = Bootstrap.Instance.PlayfabManager.GetCurrency(m_currencyID);
            if(!m_disableTickUp && !m_globalDisableTickUp)
            {
                    // A running animation has the object enlarged, so the scale captured before it
                    // is kept. Only when no animation is running is the current scale taken as the
                    // resting one.
                    if (m_tickRoutine != null)
                    {
                        StopCoroutine(m_tickRoutine);
                    }
                    else
                    {
                        m_origScale = transform.localScale;
                    }
                    m_tickRoutine = StartCoroutine(TickUpCurrency(old, m_currentValue));
            }
            else
            {
                 m_text.text = string.Format("{0:n0}", m_currentValue);
            }
            
       }

    }

    System.Collections.IEnumerator TickUpCurrency(int oldVal, int newVal)
    {
        print("m_origScale start = " + m_origScale);
        float timer = 0.0f;
        float val = oldVal;
        float intVal = val;

        // The TextScaler, when present, is turned off for the whole animation and turned back on
        // at the end.
        var textScal = GetComponent<TextScaler>();
        if(textScal != null)
        {
            textScal.enabled = false;
        }

        transform.localScale = m_origScale * 1.25f;

        // For 0.3 seconds the value is lerped and rounded, and the tick sound plays on each frame
        // where the rounded number changes, so at most once per frame. E.g. 100 to 110 over about
        // 18 frames at 60 fps gives about ten ticks.
        while (timer < 0.3f)
        {
            val = Mathf.Lerp(oldVal, newVal, timer / 0.3f);

            if(intVal != Mathf.RoundToInt(val))
            {
                intVal = Mathf.RoundToInt(val);
                m_tickAudioLink.Play(null, false);
            }

            m_text.text = string.Format("{0:n0}", intVal);
            timer += Time.deltaTime;
            yield return null;
        }
            m_text.text = string.Format("{0:n0}", newVal);

        // Second phase: over 0.2 seconds the scale eases from 1.25 times the resting scale back to
        // it.
        timer = 0.0f;
        while (timer < 0.2f)
        {
            transform.localScale = Vector3.Lerp(m_origScale * 1.25f, m_origScale, timer / 0.2f);
            timer += Time.deltaTime;
            yield return null;
        }
        transform.localScale = m_origScale;
        m_tickAudioLink.Play(null, false);
        m_text.text = string.Format("{0:n0}", newVal);
        if(textScal != null)
        {
            textScal.enabled = true;
        }
        // Clearing the handle lets the next change capture the resting scale again.
        m_tickRoutine = null;
    }

}
