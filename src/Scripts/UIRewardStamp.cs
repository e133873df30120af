/*
 * Shows an animated stamp for one of three reward types: 0 XP, 1 "CN" currency and 2 "GM"
 * currency. ShowStamp picks the colour, icon and text by type, then StampAnimate drives the scale
 * and alpha curves. Once normalized time first passes m_shakeTime it shakes the camera and spawns
 * the type's particles. Unless m_doNotAwardCurrency is set, it also credits the amount through the
 * PlayFab manager. m_backingColours, m_icons and m_particles are indexed by type, so each needs
 * three entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardStamp : MonoBehaviour
{
    [SerializeField] Image m_backingImage;
    [SerializeField] Image m_icon;
    [SerializeField] Text m_textField;

    [SerializeField] Color[] m_backingColours;
    [SerializeField] Sprite[] m_icons;

    [SerializeField] CanvasGroup m_canvasGroup;
    [SerializeField] AnimationCurve m_scaleCurve;
    [SerializeField] AnimationCurve m_alphaCurve;
    [SerializeField] float m_animateTime;

    [SerializeField][Header("Effects")] UICameraShakeable m_cameraShake;
    [SerializeField] ForceEffect m_forceEffect;
    [SerializeField] float m_shakeTime;
    [SerializeField] GameObject[] m_particles;

    /// <summary>
    /// Makes the shake, particles and credit happen once per stamp.
    /// </summary>
    bool hasDoneShake = false;

    [SerializeField] bool m_doNotAwardCurrency = false;

    public void ShowStamp(int type, int amount)
    {
        if(amount <= 0)
        {
            Destroy(gameObject);
        }
        // Types outside 0 to 2 log a warning and show nothing.
        if(type < 0 || type > 2)
        {
            Debug.LogWarning("Badly formatted Show Stamp Request!");
            return;
        }
        m_backingImage.color = m_backingColours[type];
        m_icon.sprite = m_icons[type];
        // "n0" formats with digit grouping and no decimals, so 12500 becomes "+ 12,500" in an
        // English culture.
        m_textField.text = "+ "+amount.ToString("n0");
        StartCoroutine(StampAnimate(type, amount));
    }

    IEnumerator StampAnimate(int type, int amount)
    {
        float timer = 0;
        while (timer < m_animateTime)
        {
            float ratio = timer / m_animateTime;
            transform.localScale = Vector3.one * m_scaleCurve.Evaluate(ratio);
            m_canvasGroup.alpha = m_alphaCurve.Evaluate(ratio);
            // m_shakeTime is a 0-to-1 fraction of m_animateTime, not seconds. With m_animateTime
            // 0.5 and m_shakeTime 0.4 the effect fires after about 0.2 s, and a value of 1 or more
            // never fires.
            if(ratio > m_shakeTime && !hasDoneShake)
            {
                m_cameraShake.ApplyForceEffect(m_forceEffect, 1);
                hasDoneShake = true;
                GameObject pfx = Instantiate(m_particles[type], transform, false);
                pfx.transform.localPosition = new Vector3(0, 0, -50);
                if (!m_doNotAwardCurrency)
                {
                    if (type == 0)
                    {
                        Bootstrap.Instance.PlayfabManager.AddXP(amount);
                    }
                    if (type == 1)
                    {
                        print("added " + amount + "coins");
                        Bootstrap.Instance.PlayfabManager.AddCurrency("CN", amount);
                    }
                    if (type == 2)
                    {
                        Bootstrap.Instance.PlayfabManager.AddCurrency("GM", amount);
                    }
                }
            }
            timer += Time.deltaTime;
            yield return null;
        }
        // Snaps to full scale and opacity after the curves end.
        transform.localScale = Vector3.one;
        m_canvasGroup.alpha = 1;
    }
}
