/*
 * Plays the post-match results sequence as a chain of coroutines. Part1 slides in the points and
 * rank panels, stamps their rewards, fills the XP bar and waits for PressNext. Part2 slides those
 * panels out, and Part3 builds bonus award rows, slides and stamps them, fills the XP bar again
 * and brings in the final button. StartAnimating must be called first to park every panel
 * offscreen at m_xOffset. Mouse clicks raise m_AnimSpeed, which shortens the later waits and
 * slides in every coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIResultsScreen : MonoBehaviour
{
    [SerializeField][Header("Hook Ups")] UIRewardController m_rewardController;
    [SerializeField] UIXPField m_xpField;

    /// <summary>
    /// The template stays inactive; ApplyStamp clones and activates copies of it.
    /// </summary>
    [SerializeField][Header("RewardStamps")] GameObject m_rewardStampTemplate;

    [Header("Animation Settings")]
    [SerializeField]float m_xOffset;
    [SerializeField]AnimationCurve m_moveCurve;

    [Header("Timers")]
    [SerializeField]float m_animateTime;
    [SerializeField]float m_startDelay;
    [SerializeField]float m_pointRankDelay;

    [Header("Points")]
    [SerializeField]GameObject m_finalPoints;
    [SerializeField]float m_finalPointsYPos;
    [SerializeField]Text m_finalPointsText;
    [SerializeField] Text m_bestPointsText;
    [SerializeField]Transform m_pointsStampPos;

    [Header("Rank")]
    [SerializeField]GameObject m_finalRank;
    [SerializeField]float m_finalRankYPos;
    [SerializeField]Text m_finalRankText;
    [SerializeField]Transform m_rankStampPos;

	[Header("Cars")]
	[SerializeField]float[] m_carRotations;
	[SerializeField]Vector3[]m_carPositions;
	[SerializeField]AnimationCurve m_carMoveCurve;
	[SerializeField]float m_carMoveTimer;
	[SerializeField]GameObject m_carSubMenu;
	[SerializeField]UICarSubMenu m_carContainer;
	[SerializeField]float m_headingY;

    [Header("Bonus")]
    [SerializeField]GameObject m_bonusMenu;
    [SerializeField]UIAward m_awardTemplate;
    /// <summary>
    /// m_awards and m_rewardInstances are parallel: index i of each refers to the same bonus.
    /// </summary>
    List<UIAward> m_awards = new List<UIAward>();
    List<RewardInstance> m_rewardInstances = new List<RewardInstance>();

    [Header("Button")]
    [SerializeField]Transform m_button;
    [SerializeField]Transform m_nextButton;

    public bool m_nextButtonPressed;
    /// <summary>
    /// Every wait is divided by this and every slide timer is advanced by it; Update keeps it
    /// between 1 and 5.
    /// </summary>
    public float m_AnimSpeed = 1;

    [SerializeField]
    [Header("AudioLinks")]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_wreckedByInAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_wreckedByOutAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_youWreckedInAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_youWreckedOutAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_panelSlideAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioLink m_nextButtonSlideAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    MasterAudioCollection m_stampAudioLink;

    public void StartAnimating()
    {
         m_rewardStampTemplate.gameObject.SetActive(false);
        //reset Positions
        m_finalPoints.transform.localPosition = new Vector3(m_xOffset, m_finalPointsYPos, 0);
        m_finalRank.transform.localPosition = new Vector3(m_xOffset, m_finalRankYPos, 0);
		m_carContainer.gameObject.SetActive(false);
        m_bonusMenu.transform.localPosition = new Vector3(m_xOffset, 0, 0);
        m_button.localPosition = new Vector3(m_xOffset, 0, 0);
        m_nextButton.localPosition = new Vector3(m_xOffset, 0, 0);
        m_awardTemplate.gameObject.SetActive(false);
		
        StartCoroutine(Part1());
    }

    public void PressNext()
    {
        m_nextButtonPressed = true;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {

            // Each click adds 0.4 up to a cap of 5, so ten clicks take it from 1 to 5.
            m_AnimSpeed += .4f;
            m_AnimSpeed = Mathf.Clamp(m_AnimSpeed, 1f, 5);
        }
    }

    IEnumerator Part1()
    {
        // Entry 0 is used as the points reward and entry 1 as the rank reward, so the list needs
        // at least two entries.
        RewardInstance rewardPoints = Bootstrap.Instance.RewardManager.m_rewardsToGive[0];
        RewardInstance rewardRank = Bootstrap.Instance.RewardManager.m_rewardsToGive[1];
        //Set Points and Rank Text
        m_finalPointsText.text = rewardPoints.m_whatYouDid.ToString();
        string rankText = ScriptLocalization.Get("Positions/Results Position");
        // The position key is players minus m_whatYouDid: with 8 players and 6 it looks up
        // "Positions/2" and formats it with 8 as the total.
        rankText = string.Format(rankText, ScriptLocalization.Get("Positions/" + (rewardRank.m_playersInGame - rewardRank.m_whatYouDid).ToString()),rewardRank.m_playersInGame);
        m_finalRankText.text = rankText;

        // A WaitForSeconds length is fixed when the wait is created, so clicks made during a wait
        // only speed up the waits and slides that come after.
        yield return new WaitForSeconds(m_startDelay/ m_AnimSpeed);

        // MoveObject is started but not awaited, so the panel slides while Part1 goes on by its
        // own delays.
        StartCoroutine(MoveObject(new Vector3(m_xOffset, m_finalPointsYPos, 0),new Vector3(0, m_finalPointsYPos, 0),m_finalPoints.transform,m_animateTime,m_moveCurve,false));

        yield return new WaitForSeconds(m_pointRankDelay/ m_AnimSpeed);

        StartCoroutine(MoveObject(new Vector3(m_xOffset, m_finalRankYPos, 0), new Vector3(0, m_finalRankYPos, 0), m_finalRank.transform, m_animateTime, m_moveCurve, false));
        yield return new WaitForSeconds(m_pointRankDelay/ m_AnimSpeed);

        ApplyStamp(m_pointsStampPos,rewardPoints);

        yield return new WaitForSeconds(m_pointRankDelay/ m_AnimSpeed);

        ApplyStamp(m_rankStampPos, rewardRank);
        
        yield return new WaitForSeconds(m_pointRankDelay/ m_AnimSpeed);

        yield return new WaitForSeconds(0.3f/ m_AnimSpeed);
        m_xpField.AnimateBarFill();
        StartCoroutine(MoveObject(new Vector3(m_xOffset, 0f, 0f), Vector3.zero, m_nextButton, m_animateTime, m_moveCurve, true));

        // Polls every frame until PressNext sets the flag.
        while (!m_nextButtonPressed)
        {
            yield return null;
        }

        StartCoroutine(MoveObject(Vector3.zero, new Vector3(-m_xOffset, 0f, 0f), m_nextButton, m_animateTime, m_moveCurve, false));

        // Speed goes back to 1 before Part2, so clicks made in Part1 don't hurry the rest.
        m_AnimSpeed = 1;
        StartCoroutine(Part2());
    }

    /// <summary>
    /// Plays the button or panel slide sound, then moves the transform along the curve. At
    /// m_AnimSpeed 2 a 1 s slide takes about 0.5 s. It finishes by snapping to end, since the loop
    /// stops before the curve reaches 1.
    /// </summary>
    IEnumerator MoveObject(Vector3 start, Vector3 end, Transform objectToMove, float time, AnimationCurve curve, bool isNextButton)
    {
        if (isNextButton)
        {
            m_nextButtonSlideAudioLink.Play();
        }
        else
        {
            m_panelSlideAudioLink.Play();
        }

        float timer = 0;
        while (timer < time)
        {
            objectToMove.localPosition = Vector3.LerpUnclamped(start, end, curve.Evaluate(timer / time));
            timer += Time.deltaTime * m_AnimSpeed;
            yield return null;
        }
        objectToMove.localPosition = end;

    }

    IEnumerator Part2()
    {
        StartCoroutine(MoveObject(new Vector3(0, m_finalPointsYPos, 0),new Vector3(-m_xOffset, m_finalPointsYPos, 0), m_finalPoints.transform, m_animateTime, m_moveCurve,false));
        StartCoroutine(MoveObject(new Vector3(0, m_finalRankYPos, 0),new Vector3(-m_xOffset, m_finalRankYPos, 0), m_finalRank.transform, m_animateTime, m_moveCurve,false));

        // Part3 starts 0.1 s later, unaffected by m_AnimSpeed, while both slide-outs are still
        // running.
        yield return new WaitForSeconds(.1f);
        StartCoroutine(Part3());
    }

    /// <summary>
    /// Doubles the car mesh scale, then swings the menu from position/rotation 0 to 1 and holds for
    /// 1.3 s scaled by speed. It then swings on to 2 and destroys the whole menu object. Both
    /// m_carPositions and m_carRotations need at least three entries.
    /// </summary>
    IEnumerator MoveCar(UICarSubMenu menu, bool isWreckedBy)
    {
        float timer = 0;
        menu.m_carMesh.transform.localScale = menu.m_carMesh.transform.localScale * 2;
        menu.transform.localPosition = m_carPositions[0];
        menu.m_carMesh.transform.localRotation = Quaternion.AngleAxis(m_carRotations[0], Vector3.up);

        if (isWreckedBy)
        {
            m_wreckedByInAudioLink.Play();
        }
        else
        {
            m_youWreckedInAudioLink.Play();
        }

        while (timer < m_carMoveTimer) {
			menu.transform.localPosition = Vector3.LerpUnclamped(m_carPositions[0],m_carPositions[1],m_carMoveCurve.Evaluate(timer/m_carMoveTimer));
			menu.m_carMesh.transform.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(m_carRotations[0],m_carRotations[1],m_carMoveCurve.Evaluate(timer/m_carMoveTimer)),Vector3.up);
			timer += Time.deltaTime * m_AnimSpeed;
			yield return null;
		}
        yield return new WaitForSeconds(1.3f / m_AnimSpeed);

        if (isWreckedBy)
        {
            m_wreckedByOutAudioLink.Play();
        }
        else
        {
            m_youWreckedOutAudioLink.Play();
        }
        timer = 0;
		while (timer < m_carMoveTimer) {
			menu.transform.localPosition = Vector3.LerpUnclamped(m_carPositions[1],m_carPositions[2],m_carMoveCurve.Evaluate(timer/m_carMoveTimer));
			menu.m_carMesh.transform.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(m_carRotations[1],m_carRotations[2],m_carMoveCurve.Evaluate(timer/m_carMoveTimer)),Vector3.up);
			timer += Time.deltaTime * m_AnimSpeed;
			yield return null;
		}
		Destroy(menu.gameObject);
	}

    IEnumerator Part3()
    {
        // Both lists are emptied so each run builds its award rows from scratch.
        m_awards.Clear();
        m_rewardInstances.Clear();
        RewardInstance bonus = null;
        //Convert rewards into UIAwards and add to the list.
        while (bonus != null)
        {
            Debug.Log("Adding " + bonus.m_reward.name);
            // Clones the template under the same parent, keeping local layout, and parks its
            // holder offscreen at m_xOffset.
            GameObject awardObj = Instantiate(m_awardTemplate.gameObject, m_awardTemplate.transform.parent, false);
            UIAward award = awardObj.GetComponent<UIAward>();
            award.SetUp(bonus.m_reward.m_name, bonus.m_reward.m_description);
            award.m_awardHolder.transform.localPosition = new Vector3(m_xOffset, 0, 0);
            awardObj.SetActive(true);
            m_awards.Add(award);
            m_rewardInstances.Add(bonus);
            bonus = null;
        }
        // The bonus panel slides in only when there are awards. Each row then follows one delay
        // apart, and the rows are stamped in the same order.
        if (m_awards.Count > 0)
        {
            StartCoroutine(MoveObject(new Vector3(m_xOffset, 0, 0), Vector3.zero, m_bonusMenu.transform, m_animateTime, m_moveCurve, false));
            yield return new WaitForSeconds(m_pointRankDelay / m_AnimSpeed);
            for (int i = 0; i < m_awards.Count; i++)
            {
                StartCoroutine(MoveObject(new Vector3(m_xOffset, 0, 0), Vector3.zero, m_awards[i].m_awardHolder, m_animateTime, m_moveCurve, false));
                yield return new WaitForSeconds(m_pointRankDelay / m_AnimSpeed);
            }
            yield return new WaitForSeconds(m_pointRankDelay / m_AnimSpeed);
            for (int i = 0; i < m_rewardInstances.Count; i++)
            {
                // Pairs award i with reward i, so the two lists must stay the same length and
                // order.
                ApplyStamp(m_awards[i].GetStampMarker(), m_rewardInstances[i]);
                yield return new WaitForSeconds(m_pointRankDelay / m_AnimSpeed);
            }
        }

        m_xpField.AnimateBarFill();

        // Starts from wherever the button is now; passing true plays the button slide sound.
        StartCoroutine(MoveObject(m_button.localPosition, Vector3.zero, m_button, m_animateTime, m_moveCurve, true));

    }

    /// <summary>
    /// Clones the stamp template under the marker at zero local offset and shows one currency only.
    /// XP is shown if positive, otherwise coins, otherwise gems, as types 0, 1 and 2 with matching
    /// sound keys. For example, 0 XP and 50 coins give type 1 and "CN".
    /// </summary>
    void ApplyStamp(Transform position, RewardInstance reward)
    {
        GameObject stamp = Instantiate(m_rewardStampTemplate, position, false);
        stamp.transform.SetParent(position);
        stamp.transform.localPosition = Vector3.zero;
        stamp.SetActive(true);
        if (reward.XPToGive() > 0)
        {
            stamp.GetComponent<UIRewardStamp>().ShowStamp(0, reward.XPToGive());
            m_stampAudioLink.Play("XP");
        }
        else if (reward.CoinsToGive() > 0)
        {
            stamp.GetComponent<UIRewardStamp>().ShowStamp(1, reward.CoinsToGive());
            m_stampAudioLink.Play("CN");
        }
        else
        {
            stamp.GetComponent<UIRewardStamp>().ShowStamp(2, reward.GemsToGive());
            m_stampAudioLink.Play("GM");
        }
    }
}
