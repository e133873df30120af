/*
 * A floating name label that follows one other car on screen. It shows the car's nickname,
 * leaderboard position, team badge, a gradient backing built from the car's colours, and flairs.
 * UICarLabels clones and configures it, setting myCar and m_carNameString before activating it so
 * that OnEnable can read them. Every LateUpdate moves the label over its car, and asks the manager
 * to remove it once the car is gone, too far from the local player or no longer InWorld.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarLabelTemplate : MonoBehaviour {
    [Header ("Hook Ups")]
    [SerializeField]
    private UICarLabels m_labelManager;
    [SerializeField]
    public Text m_carName;
    [SerializeField]
    private RectTransform m_canvas;
    [SerializeField]
    private GameObject m_label;
    [SerializeField]
    private Image m_backingImage;
    [SerializeField]
    private UIImageGradient m_gradient;
    [SerializeField]
    private Text m_positionText;
    [SerializeField]
    private UIFlairHolder m_flairHolder;
    [Header("Team Settings")]
    [SerializeField]
    private GameObject m_teamMateContainer;
    [SerializeField]
    private Image m_teamMate;
    [SerializeField]
    private TeamProperties[] m_teams;
    [SerializeField]
    private Image m_teamBadge;

	[Header ("Label Settings")]
    [SerializeField]
    private float m_removeDistance;
    [SerializeField]
    private Vector3 m_offsetFromCar;

	[Header ("Locked On UI")]
    [SerializeField]
    public UITapToFire m_tapToFire;
    [SerializeField]
    private AnimationCurve m_highlightAppearCurve;

	[Header ("Other")]
	[SerializeField]
	private CanvasGroup m_canvasGroup;
	[SerializeField]
	private MinMax m_labelAlpha;

	[SerializeField]
	public string m_carNameString;
	public Car myCar;

    [SerializeField]
    private GameObject m_crown;

    private bool m_setGradient;


    // Use this for initialization
    void OnEnable()
    {
        // Safety code
        if(myCar == null) { return; }
        m_carName.text = m_carNameString;

        // A position of -1 shows a dash. Any other position is localised through a Positions/ key;
        // for example, 3 looks up Positions/3.
        if (myCar.LeaderboardPosition != -1)
        {
            m_positionText.text = I2.Loc.ScriptLocalization.Get("Positions/" + myCar.LeaderboardPosition.ToString());
            m_crown.SetActive(false);
        }
        else
        {
            m_positionText.text = "-";
        }
        m_label.SetActive(true);
        // Viewport coordinates run from 0 to 1, so they are scaled by the canvas size. For
        // example, viewport (0.5, 0.25) on a 1920 by 1080 canvas gives (960, 270). LateUpdate also
        // adds m_offsetFromCar, which this first placement leaves out.
        transform.localPosition = new Vector2(Game.Instance.Camera.Camera.WorldToViewportPoint(myCar.transform.position).x * m_canvas.rect.width, Game.Instance.Camera.Camera.WorldToViewportPoint(myCar.transform.position).y * m_canvas.rect.height);

        m_teamBadge.sprite = m_teams[0].m_teamBadge;
        m_teamBadge.color = myCar.GetBottomBRDFColor();
        // The gradient keys are written only once per label instance: the bottom colour at time 0
        // and the top colour at time 1, both fully opaque.
        if (!m_setGradient)
        {
            m_gradient.m_gradient.SetKeys(new GradientColorKey[] { new GradientColorKey() { color = myCar.GetBottomBRDFColor(), time = 0f }, new GradientColorKey() { color = myCar.GetTopLBColor(), time = 1f } }
            , new GradientAlphaKey[] { new GradientAlphaKey() { alpha = 1f, time = 0f }, new GradientAlphaKey() { alpha = 1f, time = 1f } });
            m_setGradient = true;
        }
        m_carName.color = myCar.GetTextColor();
        m_positionText.color = myCar.GetTextColor();

        if(m_flairHolder != null)
        {
            int flairBits = 0;
            // The local car's flairs come from the PlayFab manager; a remote car's flairs come
            // from the definition looked up by its network view ID.
            if (myCar.IsLocal)
                flairBits = Bootstrap.Instance.PlayfabManager.FlairBits;
            else
                flairBits = Car.GetDefinition(myCar.NetworkViewID).m_flairBits;
            m_flairHolder.SetFlairs(flairBits, myCar.GetTopLBColor());
        }


	}

    public void UpdateLeaderboardPosition(int position)
    {
        m_positionText.text = I2.Loc.ScriptLocalization.Get("Positions/" + position.ToString());
        m_crown.SetActive(false);
        // The text uses the position passed in, but the crown depends on the car's own
        // LeaderboardPosition being 1.
        if (myCar.LeaderboardPosition == 1)
        {
            m_crown.SetActive(true);
        }
    }

    public void UpdateCarName()
    {
        m_carName.text = m_carNameString;
    }

    void LateUpdate() {
        if(myCar == null) {
            m_labelManager.RemoveLabel(this);
            return;
        }
        // RemoveLabel drops this label from the manager's dictionary and destroys its object.
        if (Vector3.Distance(myCar.transform.position, Car.LocalPlayerCar.transform.position) > m_removeDistance || myCar.NetworkShopState != Car.ShopState.InWorld)
        {
            m_labelManager.RemoveLabel(this);
        }
        else
        {
            transform.localPosition = new Vector3(Game.Instance.Camera.Camera.WorldToViewportPoint(myCar.transform.position).x * m_canvas.rect.width
                , Game.Instance.Camera.Camera.WorldToViewportPoint(myCar.transform.position).y * m_canvas.rect.height) + m_offsetFromCar;
        }
    }
}
