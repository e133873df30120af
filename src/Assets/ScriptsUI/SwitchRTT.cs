/*
 * Draws a texture at the top-left above other GUI. Once animating, it slides right by the curve
 * value times the texture width until m_backToMenuTime elapses, then clears the texture and
 * deactivates the object. Enable resets the timer and shows it still.
 */
using UnityEngine;

public class SwitchRTT : MonoBehaviour
{
    public Texture2D m_texture;
    public AnimationCurve m_backToMenuCurve;
    private bool m_animated;
    private float m_currentBackToMenuTime;
    private int m_lastAnimatedFrame = -1;
    public float m_backToMenuTime = 1.0f;

    void OnGUI()
    {
        if (m_texture != null)
        {
            float offsetX = 0.0f;
            if (m_animated)
                offsetX = m_backToMenuCurve.Evaluate(m_currentBackToMenuTime / m_backToMenuTime) * m_texture.width;

            GUI.depth = -1000;
            GUI.DrawTexture(new Rect(offsetX, 0, m_texture.width, m_texture.height), m_texture);

            // OnGUI can run more than once per frame, so the frame-count check advances the timer
            // only once per frame.
            if (m_animated && m_lastAnimatedFrame != Time.frameCount)
            {
                m_lastAnimatedFrame = Time.frameCount;
                m_currentBackToMenuTime += Time.deltaTime;
                if (m_currentBackToMenuTime >= m_backToMenuTime)
                    Disable();
            }
        }
    }

    public void Enable()
    {
        m_currentBackToMenuTime = 0.0f;
        m_animated = false;
        gameObject.SetActive(true);
    }

    public void StartAnimating()
    {
        m_animated = true;
    }

    public void Disable()
    {
        m_texture = null;
        gameObject.SetActive(false);
    }
}
