/*
 * Each frame maps the distance to the closest gem, or a debug distance, onto m_distance to drive a
 * pulsing backing alpha, its pulse speed and a bar fill, and clears all three when out of range.
 * It rewrites the collected/max gem label only when either count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGemCounter : MonoBehaviour
{
    [Header("Hot and Cold Hint")]
    [SerializeField]
    Image m_backing;
    [SerializeField]
    Image m_bar;

    [SerializeField]
    MinMax m_distance;
    [SerializeField]
    float m_debugDistance;
    [SerializeField]
    MinMax m_alpha;
    [SerializeField]
    MinMax m_pulseSpeed;
    [SerializeField]
    AnimationCurve m_alphaCurve;

    [SerializeField]
    Text m_text;

    [SerializeField]
    bool m_useDebugDistance;

    float m_time;

    Color m_col;

    /// <summary>
    /// -1 means nothing has been shown yet, so the label is written on the first Update whose
    /// values differ.
    /// </summary>
    int m_lastCount = -1;
    int m_lastMax = -1;

    void Start()
    {
        m_col = m_backing.color;
        m_lastCount = m_lastMax = -1;
    }

    void Update()
    {
        float dist = SmashableMaster.Instance.ClosestGemDistance();
        if (m_useDebugDistance)
        {
            dist = m_debugDistance;
        }

        if (dist < m_distance.Max)
        {
            // Running InverseLerp from Max to Min makes nearer gems score higher: with a range of
            // 2..10 and a dist of 4, it gives 0.75.
            float aMod = Mathf.Lerp(m_alpha.Min, m_alpha.Max, Mathf.InverseLerp(m_distance.Max, m_distance.Min, dist));
            float speed = Mathf.Lerp(m_pulseSpeed.Min, m_pulseSpeed.Max, Mathf.InverseLerp(m_distance.Max, m_distance.Min, dist));
            // Scaling time by speed makes the curve pulse faster as the gem gets closer.
            m_time += Time.deltaTime * speed;
            m_col.a = m_alphaCurve.Evaluate(m_time) * aMod;
            m_backing.color = m_col;

            m_bar.fillAmount = Mathf.InverseLerp(m_distance.Max, m_distance.Min, dist);
        }
        else
        {
            // Zeroing the time restarts the pulse when a gem next comes in range.
            m_time = 0;
            m_col.a = 0;
            m_backing.color = m_col;

            m_bar.fillAmount = 0;
        }

        if( Bootstrap.Instance != null )
        {
            if( m_lastCount != Bootstrap.Instance.PlayfabManager.GetDailyGemsCollected(false) ||
                m_lastMax != Bootstrap.Instance.PlayfabManager.PhotonMaxGems )
            {
                m_lastCount = Bootstrap.Instance.PlayfabManager.GetDailyGemsCollected(false);
                m_lastMax = Bootstrap.Instance.PlayfabManager.PhotonMaxGems;
                m_text.text = string.Format("{0}/{1}", m_lastCount, m_lastMax);
            }
        }
    }
}
