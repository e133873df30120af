/*
 * Plays a scroll sound each time the ScrollRect's vertical position enters a different one of
 * m_audioSegments equal bands. It listens only while enabled and stays silent while the
 * WallController is rotating.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;


[RequireComponent(typeof(ScrollRect))]
public class UIScrollAudio : MonoBehaviour
{
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    protected MasterAudioLink m_scrollAudioLink;

    [SerializeField]
    protected int m_audioSegments;
    protected int m_lastY;

    public void OnEnable()
    {
        gameObject.GetComponent<ScrollRect>().onValueChanged.AddListener(OnScrollChanged);
        // -1 means no band has been recorded yet, so the first change after enabling only stores a
        // band and plays nothing.
        m_lastY = -1;
    }
    public void OnDisable()
    {
        gameObject.GetComponent<ScrollRect>().onValueChanged.RemoveListener(OnScrollChanged);
    }

    public void OnScrollChanged(Vector2 pos) {
        if (WallController.instance.IsRotating) {
            return;
        }

        // With 10 segments, y 0.37 is band 3; moving to 0.41 enters band 4 and plays once.
        int newY = (int)(pos.y * m_audioSegments);
        if (m_lastY >= 0 && m_lastY != newY) {
            m_scrollAudioLink.Play();
        }
        m_lastY = newY;
    }
}
