/*
 * Breaks a box made of child objects apart piece by piece. ExplodeBox gathers the children, then
 * ExplodeAnim picks them in random order. Each picked piece is hidden while a temporary copy flies
 * outward, spins and is destroyed. SetUpBox re-enables the children to show the box again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UICarRevealer : MonoBehaviour
{
    [SerializeField] private float m_shrapTime;
    [SerializeField] private float m_shrapDistance;
    /// <summary>
    /// Children still waiting to be blasted; ExplodeAnim removes each one as it launches it.
    /// </summary>
    private List<GameObject> m_parts = new List<GameObject>();

    void Start()
    {

    }

    public void ExplodeBox()
    {
        m_parts.Clear();
        foreach (Transform t in gameObject.transform)
        {
            m_parts.Add(t.gameObject);
        }
        StartCoroutine(ExplodeAnim());
    }

    IEnumerator ExplodeAnim()
    {
        float partDelayTimer = 1.5f;
        while (m_parts.Count > 0)
        {
            int rand = Random.Range(0, m_parts.Count);
            StartCoroutine(BlastOutPiece(m_parts[rand]));
            m_parts.RemoveAt(rand);
            yield return new WaitForSeconds(partDelayTimer);
            // Each wait is 75% of the one before (1.5, 1.125, about 0.84 seconds), so the pieces
            // fly off faster and faster.
            partDelayTimer = Mathf.Lerp(partDelayTimer, 0f, 0.25f);
        }
    }

    public void SetUpBox()
    {
        foreach (Transform t in gameObject.transform)
        {
            t.gameObject.SetActive(true);
        }
    }

    IEnumerator BlastOutPiece(GameObject g)
    {
        float timer = 0;
        // Only the copy moves and is destroyed, while the original is merely hidden so SetUpBox
        // can restore it.
        GameObject shrapnel = Instantiate(g, g.transform.parent);

        g.SetActive(false);

        Vector3 ogPos = shrapnel.transform.localPosition;
        Quaternion ogRot = shrapnel.transform.localRotation;

        Quaternion newRot = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

        while (timer < m_shrapTime)
        {
            // With t above 1, lerping from zero past ogPos pushes the piece outward along its
            // offset, ending near ogPos times (1 + m_shrapDistance).
            shrapnel.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, ogPos, 1 + (timer / m_shrapTime) * m_shrapDistance);
            // The factor reaches 1 after a twentieth of m_shrapTime and keeps rising to 20,
            // extrapolating past newRot.
            shrapnel.transform.localRotation = Quaternion.LerpUnclamped(ogRot, newRot, (timer / m_shrapTime) * 20f);
            timer += Time.deltaTime;
            yield return null;
        }

        Destroy(shrapnel);
    }
}
