/*
 * Runs the screen that previews one perk and installs it on the current car. SetUpScreen puts the
 * perk's mesh on the pin, resets the pin's pose and decides whether the apply button is usable.
 * ApplyPerk blocks input and plays an intro animation, then sends PlayfabManager.AddPerk with
 * AttemptApply as the callback. On success the perk is recorded locally and ApplySuccess flies the
 * badge to its slot from UIMyPerks; on failure a generic error is shown. Both outcomes end in
 * FinishedAnimation, which unblocks input and moves the wall menu on.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIApplyPerk : MonoBehaviour
{
    [SerializeField]
    private Transform m_destination;

    [SerializeField]
    private CanvasGroup m_blockInput;

    [Header("Animation Settings")]
    [SerializeField]
    private Vector3 m_gotoSpot;

    [SerializeField]
    private Transform m_pin;

    [SerializeField]
    private AnimationCurve m_moveCurve;

    [SerializeField]
    private AnimationCurve m_moveCurve2;

    [SerializeField]
    private AnimationCurve m_rotationCurve;

    [SerializeField]
    private float m_rotationAmount;

    [SerializeField]
    private float m_animationTime;

    [SerializeField]
    private float m_animationTimeStart;

    /// <summary>
    /// Scale over the success flight by normalised time. Its value at 0 is also the scale the intro
    /// moves towards, so the two stages join without a jump.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_scale;

    [SerializeField]
    private UIMyPerks m_myPerks;

    [Header("PostAnimation")]
    [SerializeField]
    private UICameraShakeable m_cameraShake;

    [SerializeField]
    private ForceEffect m_cameraEffect;

    [SerializeField]
    private CanvasController m_canvas;

    [SerializeField]
    private GameObject m_pfx;

    [SerializeField]
    private GameObject m_confetti;

    [SerializeField]
    private Transform m_confettiNode;

    [Header("Setup Screen")]
    [SerializeField]
    private Text m_heading;

    [SerializeField]
    private Text m_description;

    /// <summary>
    /// The perk mesh cloned under m_pin by SetUpScreen. It is destroyed when the next perk is set
    /// up or when the badge lands.
    /// </summary>
    private GameObject m_pinMesh;

    [SerializeField]
    private Image m_backing;

    [SerializeField]
    private GameObject m_perkButtons;

    [SerializeField]
    private UIBlockingMessageManager m_messages;

    [Header("Status")]
    [SerializeField]
    private Image m_statusBacking;

    [SerializeField]
    private Text m_statusText;

    [SerializeField]
    private Color m_canApplyColor;

    [SerializeField]
    private Color m_cannotApplyColor;

    [SerializeField]
    private Button3D m_applyButton;

    private PerkDefinition m_perkDef;

    /// <summary>
    /// Captured in Start and restored by each SetUpScreen, so the end point of an earlier animation
    /// doesn't carry over.
    /// </summary>
    private Vector3 m_originalPosition;

    [MasterAudioBusGroup("Menu")]
    [Header("Audio Links")]
    [SerializeField]
    private MasterAudioLink m_introAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField]
    private MasterAudioLink m_spinBadgeAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField]
    private MasterAudioLink m_confettiAudioLink;

    private void Start()
    {
        m_originalPosition = m_pin.localPosition;
    }

    public void SetUpScreen(PerkDefinition perkDef)
    {
        Destroy(m_pinMesh);
        m_description.text = ScriptLocalization.Get("Perks/" + perkDef.m_displayDescription);
        m_pinMesh = Instantiate(perkDef.m_mesh, m_pin, false);
        m_backing.color = perkDef.m_color;
        m_perkDef = perkDef;
        m_pin.localPosition = m_originalPosition;
        m_pin.localScale = Vector3.one;
        m_pin.localRotation = Quaternion.identity;
        m_blockInput.alpha = 0f;
        // The duplicate check wins: an owned perk reads "Duplicate Perk" even when no slot is
        // free. The slot is only checked otherwise, and -1 means the category has no free slot.
        bool isDuplicate = false;
        foreach (PerkDefinition perk in Car.LocalPlayerCar.Perks)
        {
            if (perk == perkDef)
            {
                isDuplicate = true;
            }
        }
        if (isDuplicate)
        {
            m_applyButton.isDisabled = true;
            m_statusBacking.color = m_cannotApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/Duplicate Perk");
        }
        else if (Car.LocalPlayerCar.FindFirstFreePerkSlot(perkDef.m_category) == -1)
        {
            m_applyButton.isDisabled = true;
            m_statusBacking.color = m_cannotApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/No Slot");
        }
        else
        {
            m_applyButton.isDisabled = false;
            m_statusBacking.color = m_canApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/Apply Perk");
        }
    }

    public void ApplyPerk()
    {
        m_blockInput.gameObject.SetActive(true);
        StartCoroutine(ApplyAnimation());
    }

    private IEnumerator ApplyAnimation()
    {
        Vector3 startPos = m_pin.position;
        m_introAudioLink.Play();
        float timer = 0f;
        // Intro over m_animationTimeStart seconds: position and scale follow m_moveCurve2, and
        // LerpUnclamped lets curve values outside 0..1 overshoot. For example, 0.25s into a 0.5s
        // intro samples the curve at 0.5.
        while (timer < m_animationTimeStart)
        {
            Vector3 desPos = Vector3.LerpUnclamped(startPos, m_gotoSpot, m_moveCurve2.Evaluate(timer / m_animationTimeStart));
            m_pin.position = desPos;
            m_pin.localScale = Mathf.Lerp(1f, m_scale.Evaluate(0f), m_moveCurve2.Evaluate(timer / m_animationTimeStart)) * Vector3.one;
            m_blockInput.alpha = timer / m_animationTimeStart;
            timer += Time.deltaTime;
            yield return null;
        }
        // The slot must be stored before AddPerk, because its callback can start ApplySuccess,
        // which reads m_destination.
        m_destination = m_myPerks.GetPerkLocation(m_perkDef.m_category);
        Bootstrap.Instance.PlayfabManager.AddPerk(Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID, m_perkDef.name, AttemptApply);
    }

    private IEnumerator ApplySuccess()
    {
        m_spinBadgeAudioLink.Play();
        float timer = 0f;
        // The flight starts from the pin's current position, wherever the intro left it.
        Vector3 startPos = m_pin.position;
        while (timer < m_animationTime)
        {
            Vector3 desPos = Vector3.LerpUnclamped(startPos, m_destination.position, m_moveCurve.Evaluate(timer / m_animationTime));
            m_pin.position = desPos;
            // Spins about local up by m_rotationAmount times the curve value; 720 with a curve
            // value of 0.5 gives 360 degrees.
            m_pin.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(0f, m_rotationAmount, m_rotationCurve.Evaluate(timer / m_animationTime)), Vector3.up);
            m_pin.localScale = m_scale.Evaluate(timer / m_animationTime) * Vector3.one;
            timer += Time.deltaTime;
            yield return null;
        }
        // The loop ends before normalised time reaches 1, so the final pose is set explicitly.
        m_pin.position = m_destination.position;
        m_pin.localRotation = Quaternion.identity;
        GameObject pfx = Instantiate(m_pfx, m_destination.parent, false);
        pfx.transform.position = m_destination.position;
        GameObject confetti = Instantiate(m_confetti, m_destination.parent, false);
        confetti.transform.position = m_confettiNode.position;
        Destroy(m_pinMesh);
        m_blockInput.alpha = 0f;
        // Turning the object off and on re-runs the disable and enable callbacks of components on
        // m_perkButtons and its children.
        m_perkButtons.SetActive(false);
        m_perkButtons.SetActive(true);
        m_cameraShake.ApplyForceEffect(m_cameraEffect, 1f);
        m_confettiAudioLink.Play();
        yield return new WaitForSeconds(2f);
        FinishedAnimation();
    }

    private void AttemptApply(bool success)
    {
        print("Applied perk: " + success);
        if (success)
        {
            // The garage data changes only after the server reports success. The local car is then
            // rebuilt from that data.
            Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Add(m_perkDef.name);
            Car.LocalPlayerCar.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
            StartCoroutine(ApplySuccess());
        }
        else
        {
            // On failure nothing is recorded, and the screen still leaves through
            // FinishedAnimation.
            m_messages.CreatePrefilledMessage(m_messages.m_genericError);
            FinishedAnimation();
        }
    }

    public void FinishedAnimation()
    {
        m_blockInput.gameObject.SetActive(false);
        // The target is three walls past the current one; from wall 5 the canvas is given wall 8
        // and then navigated to.
        m_canvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 3;
        WallController.instance.GoToWallByMenu(m_canvas);
    }
}
