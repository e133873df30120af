/*
 * Turns a UI object into a press button: pointer down shifts the visual child by an offset,
 * darkens its backing Image and fires the press event. Pointer up fires the click event only if
 * the pointer stayed within SWIPE_RANGE of where it went down. Drags are passed on to any parent
 * ScrollRect, so a swipe scrolls the list and cancels the press. Enabled back buttons join a
 * shared static list, and Escape presses only the last of them. While enabled, a coroutine hides
 * the children whenever the visual is outside the camera's viewport.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class Button3D :MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IMeshModifier
{

	/// <summary>
	/// Fired by a completed click and by FireEvents, and returned by AssignButton so callers can
	/// add listeners.
	/// </summary>
	[SerializeField]
	private UnityEvent m_clickEvent;
	[SerializeField]
	private UnityEvent m_pressEvent;
	[SerializeField]
	private UnityEvent m_movedOffEvent;
	[SerializeField]
	private GameObject m_buttonVisual;
	[SerializeField]
	private Vector3 m_buttonPressOffset;
	Vector3 originalPosition;
	[SerializeField]
	private bool m_isForward = true;
	[SerializeField]
	private bool m_isDisabled;
	[SerializeField]
	private bool m_darkenOnDepress = true;
	[SerializeField]
	private Material m_disabledMaterial;
	/// <summary>
	/// When false, a completed click leaves the visual in its pressed position; when true it
	/// returns to rest unless forced down.
	/// </summary>
	[SerializeField]
	private bool m_staysOnScreen;
	[SerializeField]
	private bool m_isGradient = true;
	[SerializeField]
	private CanvasController m_goToCanvas;
	[SerializeField]
	private bool m_ignoreSmartDisable;
	[SerializeField]
	private bool m_isBackButton;

	[MasterAudioBusGroup(new[]{"Menu", "Interface"})]
	[SerializeField]
	private MasterAudioLink m_onDownAudioLink;
	[MasterAudioBusGroup(new[]{"Menu", "Interface"})]
	[SerializeField]
	private MasterAudioLink m_onUpAudioLink;

	private bool m_forcedDown;
	Vector2 originalInputPos;
	Camera m_myCam;
	Image backingImage;
	Text buttonText;
	Material originalBackingMaterial;
	Color originalTextColour;
	ScrollRect sr;
	/// <summary>
	/// True from a pointer down until the release or the first drag past SWIPE_RANGE, so a
	/// cancelled press cannot click on release.
	/// </summary>
	bool canClick;
    private Color origBackingColour;

	public bool isDisabled
	{
		get { return m_isDisabled; }
		set
		{
			m_isDisabled = value;
			SetEnabled();
		}
	}

    private bool isChildrenActive = true;

    /// <summary>
    /// Holds only the children that SmartDisable switched off while they were active, so children
    /// that were already inactive stay off on restore.
    /// </summary>
    private List<Transform> m_disabledItems = new List<Transform>();

	/// <summary>
	/// Enabled back buttons in enable order; Update lets only the last one answer Escape.
	/// </summary>
	static List<Button3D> m_backButtonStack = new List<Button3D>();

	void Awake()
	{
		originalPosition = m_buttonVisual.transform.localPosition;
		backingImage = m_buttonVisual.GetComponent<Image>();
		buttonText = m_buttonVisual.GetComponentInChildren<Text>();
		// The original material and colour are captured only here, so with darkening off
		// SetEnabled returns early and changes nothing.
		if (m_darkenOnDepress)
        {
			originalBackingMaterial = backingImage.material;
			origBackingColour = backingImage.color;
		}
		if (buttonText != null)
			originalTextColour = buttonText.color;
		// Searches this object and its parents, so drags can be forwarded to an enclosing scroll
		// view.
		sr = GetComponentInParent<ScrollRect>();
	}

	public void ModifyMesh(Mesh mesh)
    {
        var vh = new VertexHelper(mesh);
        ModifyMesh(vh);
        vh.FillMesh(mesh);
        vh.Dispose();
    }

    /// <summary>
    /// Sets each vertex's uv1.y to its height within the mesh, 0 at the bottom and 1 at the top;
    /// e.g. vertices spanning y -20 to 20 give a vertex at y 0 the value 0.5.
    /// </summary>
    public void ModifyMesh(VertexHelper helper)
	{
		if(!gameObject.activeInHierarchy || helper.currentVertCount == 0)
			return;
		var vertexes = new List<UIVertex>();
		helper.GetUIVertexStream(vertexes);

		float lowestY = float.MaxValue, highestY = float.MinValue;
		for(int i = 0; i < vertexes.Count; i++)
		{
			lowestY = Mathf.Min(lowestY, vertexes[i].position.y);
			highestY = Mathf.Max(highestY, vertexes[i].position.y);
		}

		float height = highestY - lowestY;

		UIVertex vertex = new UIVertex();
		for(int i = 0; i < helper.currentVertCount; i++)
		{
			helper.PopulateUIVertex(ref vertex, i);
			if(m_isGradient)
            {
				vertex.uv1 = new Vector2(0, (vertex.position.y - lowestY) / height);
			}
            else
            {
				vertex.uv1 = new Vector2(0, 1);
			}
			helper.SetUIVertex(vertex, i);
		}
	}



	/// <summary>
	/// Distance in the screen units of PointerEventData.position beyond which a press counts as a
	/// swipe.
	/// </summary>
	const float SWIPE_RANGE = 50f;

	public void Update()
	{
		// Simulates a press, then releases 0.1 seconds later through Invoke so the pressed look
		// shows briefly; null data makes OnPointerUp treat it as an in-place click.
		if(m_isBackButton && Input.GetKeyDown(KeyCode.Escape) && m_backButtonStack[m_backButtonStack.Count - 1] == this)
		{
			OnPointerDown(null);
			Invoke("TriggerPointerUpBackButton", 0.1f);
		}
	}

	public void TriggerPointerUpBackButton()
	{
		OnPointerUp(null);
	}

	public void SetForcedDown(bool val)
	{
		// Ignores repeated values; releasing restores the rest look only when no pointer press is
		// in progress, so an active press keeps its pressed look.
		if(m_forcedDown == val)
			return;
		m_forcedDown = val;
		if(m_forcedDown)
		{
			m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
			if(m_darkenOnDepress)
				backingImage.color = new Color(origBackingColour.r - .1f, origBackingColour.g - .1f, origBackingColour.b - .1f);
		}
		else
            if(!canClick)
            {
				m_buttonVisual.transform.localPosition = originalPosition;
				if(m_darkenOnDepress)
					backingImage.color = origBackingColour;
			}
	}

	void OnEnable()
	{
        m_buttonVisual.transform.localPosition = originalPosition;
		m_myCam = Camera.main;
		SetEnabled();
		if(!m_ignoreSmartDisable)
		{
			StartCoroutine(SmartDisable());
		}
		if(m_isBackButton)
			m_backButtonStack.Add(this);
	}

	public void OnDrag(PointerEventData data)
	{
		// Cancels the press once by routing through OnPointerUp, which clears canClick; the drag
		// is still forwarded to the scroll view.
		if(canClick && (data.position - originalInputPos).magnitude > SWIPE_RANGE)
		{
			OnPointerUp(data);
		}
		if(sr != null)
			sr.OnDrag(data);
	}

	public void OnBeginDrag(PointerEventData data)
	{
		if(sr != null)
			sr.OnBeginDrag(data);
	}

	public void OnEndDrag(PointerEventData data)
	{
		if(sr != null)
			sr.OnEndDrag(data);
	}

	public void OnPointerDown(PointerEventData data)
	{
		if(m_isDisabled)
			return;

		canClick = true;
		m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
		if(m_darkenOnDepress)
			backingImage.color = new Color(origBackingColour.r - .1f, origBackingColour.g - .1f, origBackingColour.b - .1f);
		if(data != null)
			originalInputPos = data.position;

        m_onDownAudioLink.Play(null);
		m_pressEvent.Invoke();
	}

    public void FireEvents()
    {
        m_clickEvent.Invoke();
    }

    public void OnPointerUp(PointerEventData data)
	{
		if(m_isDisabled)
			return;
		Vector2 v = Vector2.zero;
		if(data != null)
			v = data.position - originalInputPos;
		// Example: down at (100, 100) and up at (130, 140) is 50 away, not under SWIPE_RANGE, so
		// this takes the swipe branch and fires m_movedOffEvent.
		if(data == null || v.magnitude < SWIPE_RANGE)           // if this is a back button, it's just going to send in pointer up with null data
		{
			if(canClick)
            {
				if(m_goToCanvas != null)
				{
					MoveMenu();
				}

				m_clickEvent.Invoke();
                m_onUpAudioLink.Play(null);
        		if(!m_staysOnScreen)
				{
					m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;          // the button actually goes down 
				}
				else
				{
					if(!m_forcedDown)
						m_buttonVisual.transform.localPosition = originalPosition;
				}
				if(!m_forcedDown)
					if(m_darkenOnDepress)
						backingImage.color = origBackingColour;
			}
            else
            {
                if (v.magnitude >= SWIPE_RANGE)
                {
                    // The user initiated the click, but then swiped it away.
                    m_movedOffEvent.Invoke();
                }

                if(!m_forcedDown)
				{
					m_buttonVisual.transform.localPosition = originalPosition;
					if(m_darkenOnDepress)
						backingImage.color = origBackingColour;
				}
			}
		}
		else
		{
			if(canClick && v.magnitude >= SWIPE_RANGE)
            {
                // The user initiated the click, but then swiped it away.
                m_movedOffEvent.Invoke();
            }

			if(!m_forcedDown)
			{
				m_buttonVisual.transform.localPosition = originalPosition;
				if(m_darkenOnDepress)
					backingImage.color = origBackingColour;
			}
		}

		canClick = false;
	}

	void MoveMenu()
	{
		// Does nothing if the target canvas is already current; otherwise sets the target's wall
		// number to the current one plus 1 forward or plus 3 back, e.g. from wall 2 to 3 or 5.
		if(m_goToCanvas == WallController.instance.m_currentCanvas)
			return;
		
		if(m_isForward)
			m_goToCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 1;
		else
			m_goToCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 3;

		WallController.instance.GoToWallByMenu(m_goToCanvas);
	}

	void SetEnabled()
	{
        // Returns without change until Awake has cached backingImage, or when either material is
        // missing.
        if (backingImage == null || m_disabledMaterial == null || originalBackingMaterial == null)
        {
            return;
        }
        // Disabled buttons sit in the pressed position with the disabled material, a white tint
        // and grey 0.4 text.
        if (isDisabled)
		{
            if (m_darkenOnDepress)
            {
				backingImage.material = m_disabledMaterial;
                backingImage.color = Color.white;
            }
            m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
		}
		else
		{
            if (m_darkenOnDepress)
            {
				backingImage.material = originalBackingMaterial;
                backingImage.color = origBackingColour;
            }
            m_buttonVisual.transform.localPosition = originalPosition;
		}
		if(buttonText == null)
			return;

        if (m_darkenOnDepress)
        {
            if (isDisabled)
            {
                buttonText.color = new Color(.4f, .4f, .4f);
            }
            else
            {
                buttonText.color = originalTextColour;
            }
        }
	}

	void OnValidate()
	{
		// Runs only in play mode, so inspector changes to m_isDisabled update the look while
		// running.
		if(Application.isPlaying)
			SetEnabled();
	}

    /// <summary>
    /// Sets the label if Awake found a Text and returns the click event for the caller to add
    /// listeners to.
    /// </summary>
    public UnityEvent AssignButton(string s)
    {
        if (buttonText != null)
            buttonText.text = s;
        return m_clickEvent;
    }

    IEnumerator SmartDisable()
    {
        Vector2 lastPos = new Vector2(1f, 1f);
        // Polls once per frame while the visual's viewport position moves more than 0.0001 between
        // frames, and stops once it settles; a visual resting exactly at the (1, 1) start is never
        // checked.
        while(Vector2.Distance(lastPos, m_myCam.WorldToViewportPoint(m_buttonVisual.transform.position)) > .0001f)
        {
            lastPos = m_myCam.WorldToViewportPoint(m_buttonVisual.transform.position);
            // Outside the 0 to 1 viewport square, children are deactivated once and remembered;
            // back inside, only the remembered ones are reactivated.
            if (lastPos.x > 1f || lastPos.x < 0f || lastPos.y > 1f || lastPos.y < 0f)
            {
                if (isChildrenActive)
                {
                    isChildrenActive = false;
                    foreach (var child in GetComponentsInChildren<Transform>())
                    {
                        if (child != transform)
                        {
                            if (child.gameObject.activeSelf)
                            {
                                m_disabledItems.Add(child);
                            }
                            child.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                if (!isChildrenActive)
                {
                    isChildrenActive = true;
                    foreach (var child in m_disabledItems)
                    {
                        child.gameObject.SetActive(true);
                    }
                    m_disabledItems.Clear();
                }
            }
            yield return 0;
        }
        // If the visual came to rest off screen, children are switched off again before the
        // coroutine ends.
        if(!isChildrenActive)
        {
            foreach (var child in GetComponentsInChildren<Transform>())
            {
                if (child != transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

	void OnDisable()
	{
		if(m_isBackButton)
			m_backButtonStack.Remove(this);
        StopAllCoroutines();
	}

	/// <summary>
	/// Only stores the rest colour; the Image shows it at the next release, enable or SetEnabled
	/// call.
	/// </summary>
	public void ResetColour(Color c)
    {
		origBackingColour = c;
	}
}
