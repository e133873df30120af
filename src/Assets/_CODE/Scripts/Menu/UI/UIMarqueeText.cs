/*
 * Scrolls a single line of text leftwards without end by keeping two copies of the same Text
 * object, one trailing the other by the text's width plus a gap. SetText fills in the text,
 * measures it and clones it. Update then moves both copies each frame, and when one has scrolled
 * fully past the left edge of this object's rect, it jumps to just behind the other. Start takes
 * the first text from the bootstrap ticker when one exists.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIMarqueeText : MonoBehaviour
{
    [SerializeField]
    private float m_scrollSpeed;

    [SerializeField]
    private float m_messageGap;

    [SerializeField]
    private float m_fadeUpTime;

    [SerializeField]
    private UIBlockingMessageManager m_messageManager;

    [SerializeField]
    private GameObject m_text;

    private GameObject textCopy;

    private float copyOffset;
    private RectTransform parentRect;

    private RectTransform originalTextRectTransform;


    private void Start()
    {
        if (Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null && Bootstrap.Instance.PlayfabManager.HaveTicker)
        {
            SetText(Bootstrap.Instance.PlayfabManager.TickerBody);
        }
    }



    private void Update()
    {
        // Nothing scrolls until SetText has created the copy, so without a ticker the text stays
        // still.
        if (textCopy == null)
        {
            return;
        }

        // A copy has fully left when its right edge (local x plus its rect xMax) is left of the
        // parent's xMin.
        if (m_text.transform.localPosition.x + originalTextRectTransform.rect.xMax < parentRect.rect.xMin)
        {
            //move "me" to where copy is (then copy will be moved to the end straight after)
            m_text.transform.localPosition = textCopy.transform.localPosition + Vector3.right * copyOffset;
        }
        else
        {
            m_text.transform.localPosition = new Vector3(m_text.transform.localPosition.x - (m_scrollSpeed * Time.deltaTime), m_text.transform.localPosition.y, m_text.transform.localPosition.z);
        }

        if (textCopy.transform.localPosition.x + originalTextRectTransform.rect.xMax < parentRect.rect.xMin)
        {
            //move copy to where "me" is (then "me will be moved to the end straight after")
            textCopy.transform.localPosition = m_text.transform.localPosition + Vector3.right * copyOffset;
        }
        else
        {
            textCopy.transform.localPosition = new Vector3(textCopy.transform.localPosition.x - (m_scrollSpeed * Time.deltaTime), textCopy.transform.localPosition.y, textCopy.transform.localPosition.z);
        }
    }

    public void SetText(string s)
    {
        if (textCopy != null)
        {
            Destroy(textCopy);
        }

        parentRect = gameObject.GetComponent<RectTransform>();

        m_text.GetComponent<Text>().text = s;
        originalTextRectTransform = m_text.GetComponent<RectTransform>();
        // This is the distance between the two copies: preferred width times x scale, plus the
        // gap. For example, width 400, scale 1 and gap 50 give 450.
        copyOffset = LayoutUtility.GetPreferredWidth(originalTextRectTransform) * m_text.transform.localScale.x + m_messageGap;

        textCopy = Instantiate(m_text, transform, true);

        textCopy.transform.localPosition = textCopy.transform.localPosition + Vector3.right * copyOffset;
    }
}
