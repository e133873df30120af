/*
 * Previews rarity odds and a price for a chosen level. Increment moves the level within m_range,
 * and SetProbs builds four weights, one per rarity. Each weight peaks at m_maxIndividualProb when
 * the level's fraction of the range maximum sits on that rarity's point, and falls to zero
 * two-thirds of the way away. The weights are then normalised into bar widths, rounded percentage
 * labels and a price.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITestProbs : MonoBehaviour 
{
	[SerializeField]
	private LayoutElement[] m_layouts;
	[SerializeField]
	private Text[] m_texts;
	[SerializeField]
	private MinMax m_range;
	[SerializeField]
	private float m_maxIndividualProb;
	[SerializeField]
	private float m_totalSize;
	[SerializeField]
	private Text m_price = null;
	[SerializeField]
	private int m_startPrice;
	[SerializeField]
	private int m_priceIncrement;

	private float m_start = 0f;

	private void OnEnable()
	{
		m_start = 0f;
		SetProbs (0);
	}

	public void Increment(int i)
	{
		m_start += i;
		m_start = Mathf.Clamp (m_start, m_range.Min, m_range.Max);
		SetProbs ((int)m_start);
	}

	private void SetProbs(int i)
	{
		float[] probs = new float[4];
		var values = new float[]{ 0f, 0.33333f, 0.66666f, 1f };
		var value = i / m_range.Max;
		var sum = 0f;
		for (int j = 0; j < probs.Length; j++) {
			// For example, with a maximum of 60 and the level at half the range maximum, the
			// weights are about 15, 45, 45 and 15, giving shares of about 12.5% and 37.5%.
			probs [j] = Mathf.Clamp((float)(m_maxIndividualProb - (Mathf.Abs (values [j] - value) / 0.6666 * m_maxIndividualProb)), 0f, 100f);
			sum += probs[j];
		}

		for (int j = 0; j < probs.Length; j++) {
			print (j.ToString () + "   " + (probs [j] / sum).ToString ());
			m_layouts [j].preferredWidth = probs [j] / sum * m_totalSize;
		}
		m_texts [0].text = Mathf.RoundToInt(probs [0] / sum * 100).ToString() + "% Common";
		m_texts [1].text = Mathf.RoundToInt(probs [1] / sum * 100).ToString() + "% Special";
		m_texts [2].text = Mathf.RoundToInt(probs [2] / sum * 100).ToString() + "% Rare";
		m_texts [3].text = Mathf.RoundToInt(probs [3] / sum * 100).ToString() + "% Legendary";
		var p = m_startPrice;
		// Each step adds the increment times the step number, so level 3 costs the start price
		// plus 1+2+3 = 6 increments.
		for (int j = 0; j < i; j++)
			p += m_priceIncrement * (j + 1);
		m_price.text = p.ToString ();
		print (i);
	}
}
