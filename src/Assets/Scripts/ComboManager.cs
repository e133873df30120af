/*
 * Tracks streaks of game events per named style and fires configured milestones as the count
 * grows. AddCombo finds the style, resets its tracker when the last event is older than the
 * cut-off, then adds to the count. When the count crosses the next sequence's threshold, Trigger
 * shows a message and plays audio. The first time a sequence is reached, Trigger also appends its
 * progress ID to a comma list in PlayerPrefs. Start reads that list to mark sequences already
 * reached, and Update sends it to PlayFab on the next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComboManager : MonoBehaviour
{
    #region Construction

    public const string COMBO_SAVE_KEY = "ComboProgress";

    /// <summary>
    /// Set by Trigger when the saved list changes. Update sends the list and clears the flag, so
    /// several triggers in one frame cause one upload.
    /// </summary>
    protected bool m_upload;

    #endregion

    [SerializeField]
    protected List<Style> m_styleList = new List<Style>();

    [Serializable]
    protected class Style
    {
        #region Construction

        [SerializeField]
        public string           m_type;
        [SerializeField]
        public UIMessageManager.MessageSprite m_icon = UIMessageManager.MessageSprite.DEATH;
        [SerializeField]
        public bool             m_enable = true;
        [SerializeField]
        public float            m_cutOffTime;
        [SerializeField]
        public bool             m_trackIndividual;
        [SerializeField]
        public Sequence[]       m_comboList;

        [HideInInspector]
        public Tracker          m_tracker;

        #endregion

        /// <summary>
        /// Stores the progress for Combo tracking
        /// </summary>
        public struct Tracker
        {
            /// <summary>
            /// UTC ticks of the last accepted event; 0 after Reset, which makes InTime false until
            /// the next add.
            /// </summary>
            public long         m_lastTimeStamp;
            public int          m_counter;
            /// <summary>
            /// Index of the next sequence to reach; equals m_comboList.Length once all have fired.
            /// </summary>
            public int          m_nextIdx;
            /// <summary>
            /// IDs already counted when m_trackIndividual is set. Reset creates the list, so Reset
            /// must run before Add.
            /// </summary>
            public List<int>    m_idList;

            /// <summary>
            /// Resets the Tracker to its start values
            /// </summary>
            public void Reset()
            {
                m_lastTimeStamp = 0;
                m_counter       = m_nextIdx = 0;
                if (m_idList == null) m_idList = new List<int>();
                m_idList.Clear();
            }
        }

        [Serializable]
        public class Sequence
        {

            #region Construction

            [SerializeField]
            public string       m_progressId;
            [SerializeField]
            public int          m_count;
            [MasterAudioBusGroup(new string[] { "Interface" })]
            [SerializeField]
            public MasterAudioLink m_audio;
            [SerializeField]
            public bool         m_achievement;
            /// <summary>
            /// Multiplies the style's m_cutOffTime while this sequence is the next target.
            /// </summary>
            [SerializeField]
            public float        m_cutOffScale = 1;
            [SerializeField]
            public string       m_message = string.Empty;
            [SerializeField]
            public Color        m_color = Color.white;
            [SerializeField]
            public string       m_achievementId = string.Empty;

            [HideInInspector]
            public bool         m_triggered;

            #endregion

            /// <summary>
            /// Determines if this combo has been progressed to its end
            /// </summary>
            public bool Fire(int p, int c)
            {
                // True only on the add that crosses m_count: the previous total is below it and
                // the new total is at or above it. E.g. with m_count 5, 4->6 fires but 5->6 does
                // not.
                return p < m_count && m_count <= c;
            }
        }

        /// <summary>
        /// Determines if this combo can progress
        /// </summary>
        public bool InTime()
        {
            // Uses the next sequence's scale, clamped to the last one once all have fired. E.g. a
            // 3 s cut-off with scale 2 keeps the streak alive if the last event is at most 6 s
            // old.
            long cutOff = DateTime.UtcNow.AddSeconds(-m_cutOffTime * m_comboList[Math.Min(m_tracker.m_nextIdx, m_comboList.Length-1)].m_cutOffScale).Ticks;
            return cutOff <= m_tracker.m_lastTimeStamp;
        }

        /// <summary>
        /// Adds progress to this combo
        /// </summary>
        /// <returns> True if the combo was progressed; Otherwise false</returns>
        public bool Add(int p, int id, out int index)
        {
            // The sequence aimed at before this add; the caller uses it only when true is
            // returned.
            index = m_tracker.m_nextIdx;

            if (m_trackIndividual)
            {
                // A repeated ID adds nothing and does not refresh the timestamp.
                if (m_tracker.m_idList.Contains(id))
                    return false;

                m_tracker.m_idList.Add(id);
            }

            int tmp = m_tracker.m_counter;
            m_tracker.m_counter += p;

            m_tracker.m_lastTimeStamp = DateTime.UtcNow.Ticks;
            // Only the next sequence is tested, so at most one fires per call.
            if (m_tracker.m_nextIdx < m_comboList.Length && m_comboList[m_tracker.m_nextIdx].Fire(tmp, m_tracker.m_counter))
            {
                ++(m_tracker.m_nextIdx);
                return true;
            }

            return false;
        }
    }

    
    public void Start()
    {
        // Progress IDs saved by Trigger or Import are comma-separated; empty entries are dropped.
        string progressString = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
        string[] progressIds = progressString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < m_styleList.Count; ++i)
        {
            for (int j = 0; j < m_styleList[i].m_comboList.Length; ++j)
            {
                m_styleList[i].m_comboList[j].m_triggered = Array.IndexOf(progressIds, m_styleList[i].m_comboList[j].m_progressId) >= 0;
                m_styleList[i].m_tracker.Reset();//make sure it's clear in case we're at debug/editor time
            }
        }

        m_upload = false;
    }

    public void Update() 
    {
        if (m_upload)
        {
            string str = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
            Bootstrap.Instance.PlayfabManager.OnCombo(str);
            Debug.LogFormat("Send combo string : {0}", str);
            m_upload = false;
        }
    }

    /// <summary>
    /// Searches the registered combo lists and progresses if nessasary
    /// </summary>
    public void AddCombo(string style, int id, int num = 1)
    {
        // Style names must match exactly and the first match wins; unknown or disabled styles are
        // ignored.
        Style s = m_styleList.Find(x => x.m_type.Equals(style));
        if (s != null && s.m_enable)
        {
            // A streak broken by time restarts from zero before this event is counted, so this
            // event begins the new streak.
            if (!s.InTime())
                s.m_tracker.Reset();

            int index;
            if (s.Add(num, id, out index))
            {
                Trigger(s, s.m_comboList[index]);
            }
        }
    }

    /// <summary>
    /// Progresses the combo
    /// </summary>
    protected void Trigger(Style style, Style.Sequence combo)
    {
        // The message and sound play every time the sequence is reached, not only the first time.
        Game.Instance.UIMessageManager.CreateMessage(style.m_icon, combo.m_color, combo.m_message, 0.2f);
        combo.m_audio.Play();

        // The ID is appended only on the first trigger, which keeps this path from adding repeats
        // to the saved list.
        if (!combo.m_triggered)
        {
            combo.m_triggered = true;

            string str = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
            if (string.IsNullOrEmpty(str))
            {
                str = combo.m_progressId;
            }
            else
            {
                str = string.Format("{0},{1}", str, combo.m_progressId);
            }
            PlayerPrefs.SetString(COMBO_SAVE_KEY, str);
            PlayerPrefs.Save();

            m_upload = true;
        }
        // The achievement is given on every trigger, not only the first.
        if (combo.m_achievement)
            Achievement.Give(combo.m_achievementId);
    }


    public static void Import(string str)
    {
        // Replaces saved progress wholesale; in-memory m_triggered flags stay as they are until
        // Start reads the list again.
        PlayerPrefs.SetString(COMBO_SAVE_KEY, str);
        PlayerPrefs.Save();
    }


    public Dictionary<string, bool> GetComboProgess()
    {
        Dictionary<string, bool> ret = new Dictionary<string, bool>();
        for (int i = 0; i < m_styleList.Count; ++i)
        {
            for (int j = 0; j < m_styleList[i].m_comboList.Length; ++j)
            {
                // Keyed by message text, so sequences sharing a message merge, and the entry is
                // true if any of them has triggered.
                if (!ret.ContainsKey(m_styleList[i].m_comboList[j].m_message) || m_styleList[i].m_comboList[j].m_triggered)
                    ret[m_styleList[i].m_comboList[j].m_message] = m_styleList[i].m_comboList[j].m_triggered;
            }
        }

        return ret;
    }

    public static void DebugReset()
    {
        // Clears the saved list and, when the bootstrap's manager exists, every flag and tracker,
        // so progress starts over; nothing is uploaded.
        PlayerPrefs.DeleteKey(COMBO_SAVE_KEY);
        PlayerPrefs.Save();

        if (Bootstrap.Instance != null && Bootstrap.Instance.ComboManager != null)
        {
            for (int i = 0; i < Bootstrap.Instance.ComboManager.m_styleList.Count; ++i)
            {
                for (int j = 0; j < Bootstrap.Instance.ComboManager.m_styleList[i].m_comboList.Length; ++j)
                {
                    Bootstrap.Instance.ComboManager.m_styleList[i].m_comboList[j].m_triggered = false;
                    Bootstrap.Instance.ComboManager.m_styleList[i].m_tracker.Reset();
                }
            }
        }
    }
}
