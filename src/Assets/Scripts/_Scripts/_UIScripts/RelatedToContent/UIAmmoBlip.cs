/*
 * Shows one ammo charge as a group of images. SpendAmmo flashes them all in the flash colour for
 * m_flashTime seconds, then leaves them in the spent colour. ResetAmmo stops any running flash and
 * restores the colour read in Awake.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIAmmoBlip : MonoBehaviour {
   [SerializeField]
   private Image[] m_images;
   [SerializeField]
   private Color m_flashColour;
   [SerializeField]
   private Color m_spentColour;

   [SerializeField]
   private float m_flashTime;

   private Color m_originalColour;

    /// <summary>
    /// Only element 0's colour is stored, so every image is restored to that one colour.
    /// </summary>
    void Awake()
    {
        m_originalColour = m_images[0].color;
    }

    public void SpendAmmo()
    {
        StartCoroutine(SpendAmmoAnimation());
    }

    IEnumerator SpendAmmoAnimation()
    {
        float timer = 0;
        // The colour is re-applied every frame. A flash time of zero or less skips straight to the
        // spent colour.
        while (timer < m_flashTime)
        {
            foreach (var image in m_images)
            {
                image.color = m_flashColour;
            }

            timer += Time.deltaTime;
            yield return null;
        }

        foreach (var image in m_images)
        {
            image.color = m_spentColour;
        }
    }

    public void ResetAmmo()
    {
        // Stopping coroutines first keeps a running flash from overwriting the restored colour
        // with the spent one.
        StopAllCoroutines();
        foreach (var image in m_images)
        {
            image.color = m_originalColour;
        }
    }
}
