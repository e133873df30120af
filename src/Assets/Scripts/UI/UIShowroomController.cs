/*
 * Switches the showroom's UI between its child menus and tells the MenuController when the
 * showroom is entered or left. DisableMenus hides every child and sets a flag so repeat calls do
 * nothing until a Go method shows something again and clears it. The results screen is a fresh
 * clone of an inactive template, and ExitShowroom destroys that clone. MoveJazzy toggles a
 * sideways shuffle of a chosen object's children and snaps them back on the next call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIShowroomController : MonoBehaviour
{
	[SerializeField]
	private MenuController m_menuController;
	[SerializeField]
	private GameObject m_resultsMenu;
	[SerializeField]
	private GameObject m_setUsernameMenu;
	[SerializeField]
	private GameObject m_buyCar;
    [SerializeField]
    private GameObject m_blankShowroom;

    [SerializeField]
    public GameObject m_userNameBackButton;

    [SerializeField]
    [Header("Jazz")]
    private float m_jazzyTime = 1.5f;
    [SerializeField]
    private float m_jazzAmount = 10;
    [SerializeField]
    private AnimationCurve m_jazzyPath;

    /// <summary>
    /// Children of the shuffled parent sorted by world height, with their local positions stored at
    /// the same index; both lists are empty when no shuffle is active.
    /// </summary>
    private List<Transform> m_backup = new List<Transform>();
    private List<Vector3> m_backupPos = new List<Vector3>();
    [HideInInspector]
    public GameObject m_jazz;


	/// <summary>
	/// The results template stays inactive, so only the clones made in GoToResultsScreen appear.
	/// </summary>
	private void Awake()
	{
		DisableMenus();
		m_resultsMenu.SetActive(false);
	}

	/// <summary>
	/// True after DisableMenus has run and nothing has been shown since; each Go method resets it
	/// to false so the next switch hides the menus again.
	/// </summary>
	private bool isEverythingDisabled = false;

	public void DisableMenus()
	{
		if (isEverythingDisabled)
		{
			return;
		}

		foreach (Transform t in transform)
		{
			if (t.gameObject != gameObject)
			{
				t.gameObject.SetActive(false);
			}
		}

		isEverythingDisabled = true;
	}

	GameObject m_resultsInstance;
	public void GoToShowroom(GameObject menu)
	{
		DisableMenus();
		menu.SetActive(true);
		isEverythingDisabled = false;
		m_menuController.EnterShowroom();
	}

	public void GoToResultsScreen()
	{
		DisableMenus();
		// Cloned under the template's own parent with local layout kept, so the template can be
		// reused on each visit.
		m_resultsInstance = Instantiate(m_resultsMenu, m_resultsMenu.transform.parent, false);
		m_resultsInstance.SetActive(true);
		m_resultsInstance.GetComponent<UIResultsScreen2>().StartAnimating();
		isEverythingDisabled = false;
	}

	public void GoToEndOfTutorial()
	{
		DisableMenus();
		// GoToShowroom's own DisableMenus call is skipped here because the flag is already set.
		GoToShowroom(m_buyCar);
		m_buyCar.GetComponent<UICarSequence>().Reset();
		isEverythingDisabled = false;
	}

	public void GoToSetUsername()
	{
		DisableMenus();
		GoToShowroom(m_setUsernameMenu);
		isEverythingDisabled = false;
	}

    public void GoToBlankShowroom()
	{
        DisableMenus();
        m_blankShowroom.SetActive(true);
        isEverythingDisabled = false;
        m_menuController.SkipToInShowroom();
	}

    public void MoveJazzy()
    {
        MoveJazzy(m_jazz);
    }

    public void MoveJazzy(GameObject parent)
    {
        if (parent == null || parent.transform == null)
        {
            return;
        }

        // The first call records and animates; a second call restores the saved local positions
        // and empties both lists so the next call starts over.
        if (m_backup.Count == 0)
        {
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                m_backup.Add(parent.transform.GetChild(i));
            }

            // Sorting by world y assigns alternate directions in vertical order from the bottom
            // up, not in sibling order.
            m_backup = m_backup.OrderBy(x => x.position.y).ToList();

            for (int i = 0; i < parent.transform.childCount; i++)
            {
                m_backupPos.Add(m_backup[i].localPosition);
            }

            for (int i = 0; i < parent.transform.childCount; i++)
            {
                // Even indices get true and move toward +x, odd ones toward -x, so neighbouring
                // rows shift apart.
                StartCoroutine(MoveOneJazzy(m_backup[i], i, i % 2 == 0));
            }
        }
        else
        {
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                m_backup[i].localPosition = m_backupPos[i];
            }

            m_backup.Clear();
            m_backupPos.Clear();
        }
    }

    /// <summary>
    /// Each frame adds deltaTime / m_jazzyTime of m_jazzAmount, so the total shift is about
    /// m_jazzAmount over m_jazzyTime seconds. With the defaults that is 10 units over 1.5 s, and
    /// the last frame can push slightly past it.
    /// </summary>
    IEnumerator MoveOneJazzy(Transform t, int index, bool left)
    {
        yield return null;
        yield return null;

        float timer = 0;
        while (timer < m_jazzyTime)
        {
            timer += Time.deltaTime;
            if (left)
            {
                t.transform.GetComponent<RectTransform>().anchoredPosition += new Vector2((Time.deltaTime / m_jazzyTime) * m_jazzAmount, 0);
            }
            else
            {
                t.transform.GetComponent<RectTransform>().anchoredPosition += new Vector2((Time.deltaTime / m_jazzyTime) * (-m_jazzAmount), 0);
            }
            yield return null;
        }

    }

	public void ExitShowroom()
	{
		m_menuController.ExitShowroom();
		// Removes the results clone made by GoToResultsScreen.
		Destroy(m_resultsInstance);
	}
}
