/*
 * Each time it is enabled, even in the editor, tints this object's Image from the source Image's
 * colour at 60% RGB with full alpha, or from the material's _ColorGradient1 at 60/60/70% RGB with
 * 0.7 alpha. White becomes (0.6, 0.6, 0.6, 1).
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIAutoBackImageColour : MonoBehaviour {

	[SerializeField]
	private Image m_img;
    [SerializeField]
    private bool m_getColourFromShader;

	void OnEnable () {
		if (m_img == null)	{	return;	}
        if (m_getColourFromShader)
        {
            var getColor = m_img.material.GetColor("_ColorGradient1");
			GetComponent<Image>().color = new Color(getColor.r * 0.6f,getColor.g * 0.6f, getColor.b * 0.7f, 0.7f);
        }
        else
        {
			GetComponent<Image>().color = new Color(m_img.color.r * 0.6f, m_img.color.g * 0.6f, m_img.color.b * 0.6f, 1f);
        }

	}
}
