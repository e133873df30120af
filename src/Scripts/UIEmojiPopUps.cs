/*
 * Keeps one UIEmojiBubble per tracked transform. ShowEmoji reuses the bubble already following
 * that transform or clones the template, HideEmoji starts its shrink, and Update destroys bubbles
 * once IsFinished is true. The emoji button handlers only start and stop the local car's honk and
 * ignore the emoji index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEmojiPopUps : MonoBehaviour
{
    [Header("Template Set Up")]
    [SerializeField]
    private UIEmojiBubble m_template;

    [SerializeField]
    [Header("Positional Settings")]
    private Vector2[] m_emojiPositions;

    [SerializeField]
    [Header("Show Emoji")]
    private float m_regularScale;
    [SerializeField]
    private AnimationCurve m_regularCurve;
    [SerializeField]
    private Vector3 m_regularMoveDistance;
    [SerializeField]
    private AnimationCurve m_regularMoveCurve;
    [SerializeField]
    private MinMax m_regularTime;

    private List<UIEmojiBubble> m_emojiTracker = new List<UIEmojiBubble>();

    private void Update()
    {
        for (int i = 0; i < m_emojiTracker.Count; i++)
        {
            if (m_emojiTracker[i].IsFinished)
            {
                Destroy(m_emojiTracker[i].gameObject);
                // Steps the index back after removing an entry, so the element that shifts into
                // this slot is still checked.
                m_emojiTracker.RemoveAt(i--);
            }
        }
    }

    private void OnEnable()
    {
        // Keeps the template inactive, so its clones start inactive until Show activates them.
        // Destroys bubbles left over from the last time this was enabled.
        m_template.gameObject.SetActive(false);
        foreach (UIEmojiBubble bubble in m_emojiTracker)
        {
            Destroy(bubble.gameObject);
        }
        m_emojiTracker.Clear();
    }

    public void PressedEmojiButton(int emoji)
    {
        Car.LocalPlayerCar.StartHonk();
    }

    public void ReleasedEmojiButton(int emoji)
    {
        Car.LocalPlayerCar.EndHonk();
    }

    public void ShowEmoji(Sprite emoji, Transform t)
    {
        // Looks up a bubble by its tracked transform, so repeated emojis from the same source
        // replace the sprite instead of stacking bubbles.
        UIEmojiBubble bubble = m_emojiTracker.Find(x => x.m_transformPos == t);
        if(bubble == null)
        {
            bubble = Instantiate(m_template, transform, true);
            bubble.m_transformPos = t;
            m_emojiTracker.Add(bubble);
        }
        bubble.SetSprite(emoji);
        bubble.Show();
    }

    public void HideEmoji(Transform t)
    {
        UIEmojiBubble bubble = m_emojiTracker.Find(x => x.m_transformPos == t);
        if(bubble != null)
        {
            bubble.Hide();
        }
    }

}
