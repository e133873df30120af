/*
 * Drives the end-of-tutorial screens. An "all done" panel slides out to the left while a name
 * entry panel slides in from the right. The typed name is length-checked locally and then sent to
 * PlayfabManager.AttemptSetNickname. The server callback routes to NameSuccess, which dismisses
 * the message window and leaves the tutorial, or to NameFailed, which restores the submit button,
 * shows localized retry text on the second backing colour and shakes the backing. OnEnable must
 * run before NextScreen so that the name panel starts parked off screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITrainingComplete : MonoBehaviour
{
    [SerializeField, Header("Sequencing")]
    private Transform m_allDone;
    [SerializeField]
    private Transform m_nameEntry;
    [SerializeField]
    private AnimationCurve m_animCurve;
    [SerializeField]
    private InputField m_inputField;
    [SerializeField, Header("Name Entry Stuff")]
    private Image m_infoBacking;
    [SerializeField]
    private Text m_infoText;
    [SerializeField]
    private string m_tryAgainInfo;
    [SerializeField]
    private Color[] m_backingColors;
    [SerializeField]
    private GameObject m_loadingSwirl;
    [SerializeField]
    private GameObject m_submitButton;
    [SerializeField]
    private AnimationCurve m_shakeCurve;
    [SerializeField, Header("Finished Tute")]
    private UIMenuGenericMessagePopUp m_messageWindow;

    /// <summary>
    /// Horizontal distance in local units treated as off screen; both slide directions use it as
    /// the parked position on either side.
    /// </summary>
    private float m_offScreen = 1600;

    void OnEnable()
    {
        m_allDone.gameObject.SetActive(true);
        m_nameEntry.gameObject.SetActive(true);
        // Parks the name panel to the right, so the advancing slide in AnimateScreen brings it
        // from +1600 to 0.
        m_nameEntry.transform.localPosition = Vector3.right * m_offScreen;
    }

    public void NextScreen()
    {
        StartCoroutine(AnimateScreen(m_allDone, m_nameEntry, true));
    }

    IEnumerator AnimateScreen(Transform oldT, Transform newT, bool isAdvancing)
    {
        float timer = 0;
        float animTime = 0.4f;

        while (timer < animTime)
        {
            if (isAdvancing)
            {
                // LerpUnclamped lets a curve value above 1 overshoot the target. At timer 0.2 of
                // 0.4, the curve is sampled at 0.5.
                oldT.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.left * m_offScreen, m_animCurve.Evaluate(timer / animTime));
                newT.localPosition = Vector3.LerpUnclamped(Vector3.right * m_offScreen, Vector3.zero, m_animCurve.Evaluate(timer / animTime));
            }
            else
            {
                oldT.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.right * m_offScreen, m_animCurve.Evaluate(timer / animTime));
                newT.localPosition = Vector3.LerpUnclamped(Vector3.left * m_offScreen, Vector3.zero, m_animCurve.Evaluate(timer / animTime));
            }

            timer += Time.deltaTime;
            yield return null;
        }

        // The loop exits once timer passes animTime, so the last frame can stop short of the end;
        // this snaps the new panel to the centre.
        newT.localPosition = Vector3.zero;

        if (newT == m_nameEntry)
        {
            // Focuses the input field only after the name panel has arrived, so the player can
            // type straight away.
            m_inputField.Select();
        }
    }

    public void NameSubmitted()
    {
        // Resets the backing to the first colour and hides the button and info text while the
        // attempt is pending; NameFailed shows them again.
        m_infoBacking.color = m_backingColors[0];
        m_submitButton.SetActive(false);
        m_infoText.gameObject.SetActive(false);

        var inputName = m_inputField.text;

        // Only names of 3 to 13 characters go to the server. A 2-character name, or one of 14 or
        // more, fails at once with no request.
        if (inputName.Length < 3 || inputName.Length >= 14)
        {
            NameFailed();
        }
        else
        {
            m_loadingSwirl.SetActive(true);
            // NameEntryComplete receives the result, and the loading swirl stays on until one of
            // its branches runs.
            Bootstrap.Instance.PlayfabManager.AttemptSetNickname(inputName, NameEntryComplete);
        }
    }

    private void NameEntryComplete(string name, bool complete)
    {
        if (complete)
        {
            NameSuccess();
        }
        else
        {
            NameFailed();
        }
    }

    public void NameFailed()
    {
        m_submitButton.SetActive(true);
        m_infoText.gameObject.SetActive(true);
        m_loadingSwirl.SetActive(false);
        m_infoBacking.color = m_backingColors[1];

        m_infoText.text = I2.Loc.ScriptLocalization.Get(m_tryAgainInfo);

        StartCoroutine(ShakeMenu(m_infoBacking.transform));
    }

    public void NameSuccess()
    {
        m_messageWindow.Dismiss();
        Game.Instance.LeaveTutorial();
    }
    
    private IEnumerator ShakeMenu(Transform t)
    {
        float timer = 0;
        float animTime = 0.5f;
        // The start position is captured once, so the shake offsets from it and returns the
        // transform exactly there at the end.
        Vector3 ogPos = t.localPosition;

        while (timer < animTime)
        {
            // The curve value times 40 gives the leftward offset; a curve value of 0.5 moves the
            // backing 20 units left.
            t.localPosition = ogPos + Vector3.left * m_shakeCurve.Evaluate(timer / animTime) * 40;
            timer += Time.deltaTime;
            yield return null;
        }

        t.localPosition = ogPos;
    }
}
