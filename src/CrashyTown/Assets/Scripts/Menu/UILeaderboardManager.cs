/*
 * Fills a fixed set of name and score rows from all cars, highest score first, and shows the local
 * player's position text. Update adds token icons until their count matches the local car's
 * Tokens. RemoveToken and ClearTokens animate icons out and drop them. UpdateCar finds rows from
 * the list built by the last RebuildScoreList, so a rebuild must come first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UILeaderboardManager : MonoBehaviour
{
	[Header("Score List")]
	[SerializeField]
	private Text[] m_nameTexts;

	[SerializeField]
	private Text[] m_scoreTexts;

	[SerializeField]
	private Text m_playerPositionText;

	[Header("Tokens")]
	[SerializeField]
	private UITokenAnimation m_tokenTemplate;

	private List<Car> m_scoreList = new List<Car>();
	private List<UITokenAnimation> m_tokens = new List<UITokenAnimation>();

	void Awake()
	{
		// The template stays hidden, and only its clones are made active in Update.
		m_tokenTemplate.gameObject.SetActive(false);
	}

	void Update()
	{
		if (Car.LocalPlayerCar == null)
		{
			return;
		}

		// a token pops in for each one the car has picked up
		while (m_tokens.Count < Car.LocalPlayerCar.Tokens)
		{
			UITokenAnimation token = Instantiate(m_tokenTemplate, m_tokenTemplate.transform.parent, false);
			token.gameObject.SetActive(true);
			m_tokens.Add(token);
		}
	}

	public void RebuildScoreList()
	{
		// Null cars are dropped. Only as many cars as there are name texts get a row, and the
		// remaining rows are hidden.
		m_scoreList = Car.m_allCarsList.Where(x => x != null).OrderByDescending(x => x.Score).ToList();

		for (int i = 0; i < m_nameTexts.Length; i++)
		{
			if (i < m_scoreList.Count)
			{
				m_nameTexts[i].gameObject.SetActive(true);
				m_scoreTexts[i].gameObject.SetActive(true);
				SetRow(i, m_scoreList[i]);
			}
			else
			{
				m_nameTexts[i].gameObject.SetActive(false);
				m_scoreTexts[i].gameObject.SetActive(false);
			}
		}
	}

	public void UpdateCar(Car car)
	{
		// This uses the order from the last rebuild, so a car whose score has changed its rank
		// keeps its old row until the next rebuild. Cars without a row are ignored.
		int i = m_scoreList.IndexOf(car);
		if (i >= 0 && i < m_nameTexts.Length)
		{
			SetRow(i, car);
		}
	}

	public void UpdatePlayerCarPosition(int position)
	{
		m_playerPositionText.text = I2.Loc.ScriptLocalization.Get("Positions/" + position.ToString());
		// The text is set for any position, but only positions above zero are stored in
		// m_lastValidLeaderboard.
		if (position > 0)
		{
			UIAnimateEndCap.m_lastValidLeaderboard = position;
		}
	}

	public void RemoveToken()
	{
		if (m_tokens.Count > 0)
		{
			m_tokens[m_tokens.Count - 1].DoAnimateOut();
			m_tokens.RemoveAt(m_tokens.Count - 1);
		}
	}

	public void ClearTokens()
	{
		foreach (UITokenAnimation token in m_tokens)
		{
			token.DoAnimateOut();
		}
		m_tokens.Clear();
	}

	void SetRow(int i, Car car)
	{
		m_nameTexts[i].text = car.Nickname;
		// The "n0" format adds group separators and drops decimals, so 12345 shows as "12,345" in
		// an English culture.
		m_scoreTexts[i].text = string.Format("{0:n0}", car.Score);
	}
}
