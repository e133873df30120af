/*
 * On each hit, clones a hidden spike template, aims it toward the hit source on screen, and
 * animates its alpha, stretch and width over a random duration before destroying it. It also fades
 * a fringe image. Only one fringe fade runs at a time: a hit during a fade resets the shared timer
 * so the fade starts over, and the fade's last step sets alpha to zero, which marks it finished.
 * Show time, size, jitter and fringe time are MinMax ranges sampled per use.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIDamageFeedback : MonoBehaviour
{
    [Header("Hook Ups")]
    [SerializeField]
    private Image m_fringeImage;

    [SerializeField]
    private UIDamageSpike m_spikeHolder;

    [SerializeField]
    private Image m_spikeImage;

    [SerializeField]
    private AnimationCurve m_spikeAlpha;

    [SerializeField]
    private RectTransform m_canvas;

    [SerializeField]
    private Sprite[] m_spikeSprites;

    [Header("Variables")]
    [SerializeField]
    private MinMax m_showTime;

    [SerializeField]
    private MinMax m_startHeight;

    [SerializeField]
    private MinMax m_startWidth;

    [SerializeField]
    private MinMax m_angleJitter;


    [SerializeField]
    private MinMax m_fringeTime;

    [SerializeField]
    private AnimationCurve m_fringeAlpha;

    [SerializeField]
    private AnimationCurve m_stretchScaleY;

    [SerializeField]
    private AnimationCurve m_stretchScaleX;

    [Header("Debug")]
    [SerializeField]
    private Transform _debugTransform;

    private Color m_origFringeColor;

    /// <summary>
    /// Shared with the running FringeAlpha coroutine; setting it to zero restarts that fade.
    /// </summary>
    private float fringeTimer = 1.0f;

    void Start()
    {
        // The template stays inactive; each clone is activated in ShowHit.
        m_spikeHolder.gameObject.SetActive(false);

        m_origFringeColor = m_fringeImage.color;
    }

    public void Hit(Transform source, int damage)
    {
        // worldPositionStays true keeps the template's world placement when the clone is parented
        // to this transform.
        var spike = GameObject.Instantiate(m_spikeHolder, transform, true);
        StartCoroutine(ShowHit(spike, source, 10));

        // A nonzero alpha means a fade is in progress, so it is restarted rather than starting a
        // second coroutine.
        if (m_origFringeColor.a > 0)
        {
            fringeTimer = 0.0f;
        }
        else
        {
            StartCoroutine(FringeAlpha());
        }
    }

    System.Collections.IEnumerator FringeAlpha()
    {

 

        fringeTimer = 0.0f;
        // The duration is sampled once, so a restart replays the curve over the same length.
        float timeToShow = m_fringeTime.Random();

        while (fringeTimer < timeToShow)
        {
            m_origFringeColor.a = m_fringeAlpha.Evaluate(fringeTimer / timeToShow);
            m_fringeImage.color = m_origFringeColor;
            fringeTimer += Time.deltaTime;
            yield return null;
        }

        m_origFringeColor.a = 0.0f;
        m_fringeImage.color = m_origFringeColor;
    }


    System.Collections.IEnumerator ShowHit(UIDamageSpike spike, Transform source, int damage)
    {
        spike.gameObject.SetActive(true);

        // Random spike image, scale
        spike.m_spikeGraphic.sprite = m_spikeSprites[Random.Range(0, m_spikeSprites.Length)];
        // A random sign gives a scale x of 1 or -1, mirroring the sprite about half the time.
        spike.m_spikeGraphic.transform.localScale = new Vector3(Mathf.Sign(Random.Range(-1.0f, 1.0f)), 1.0f, 1.0f);

        float timer = 0.0f;
        float timeToShow = m_showTime.Random();
        float angleJitter = m_angleJitter.Random();

        var col = m_spikeImage.color;

        Vector2 origSize = new Vector2(    m_startWidth.Random(), m_startHeight.Random());

        spike.m_spikeGraphic.rectTransform.sizeDelta = origSize;

        // Rotate spike to be facing other direction
        if (source != null)
        {
            // Viewport coordinates minus 0.5 put the screen center at the origin. Atan2 gives the
            // angle from +x, and subtracting 90 measures it from +y. E.g. a source right of
            // center, (0.3, 0), gives 0 and a z rotation of -90 plus jitter. A null source leaves
            // the clone's rotation unchanged.
            Vector2 dmgSource = new Vector2(Camera.main.WorldToViewportPoint(source.position).x - 0.5f, Camera.main.WorldToViewportPoint(source.position).y - 0.5f);
            print(dmgSource);
            float angle = Mathf.Atan2(dmgSource.y, dmgSource.x) * Mathf.Rad2Deg;
            spike.transform.localRotation = Quaternion.AngleAxis(angle - 90 + angleJitter, Vector3.forward);
        }



        while (timer < timeToShow)
        {
            float time = timer / timeToShow;

            col.a = m_spikeAlpha.Evaluate(time);
            spike.m_spikeGraphic.color = col;
            
            spike.m_rearLignedHolder.transform.localScale = new Vector3(m_stretchScaleX.Evaluate(time), m_stretchScaleY.Evaluate(time),1.0f);

            // In landscape the width grows by |cos z|, up to double at 0 or 180 degrees. In
            // portrait |sin z| is used instead, doubling at 90 or 270 degrees.
            if (Camera.main.aspect > 1.0f)
            {
                float horizBias = Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * spike.transform.localRotation.eulerAngles.z));
                spike.m_spikeGraphic.rectTransform.sizeDelta = new Vector2(origSize.x * (1.0f + horizBias), origSize.y);
            }
            else
            {
                float vertBias = Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad * spike.transform.localRotation.eulerAngles.z));
                spike.m_spikeGraphic.rectTransform.sizeDelta = new Vector2(origSize.x * (1.0f + vertBias), origSize.y);
            }

            timer += Time.deltaTime;
            yield return null;
        }

        Destroy(spike.gameObject);
    }

}
