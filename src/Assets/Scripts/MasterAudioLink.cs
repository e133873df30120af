/*
 * Wraps MasterAudio playback behind serializable links. MasterAudioLink plays one sound group by
 * ID, and MasterAudioCollection maps parameter names to group IDs. Looping sounds are tracked in a
 * MasterAudioLoopLink that callers own and pass by ref. Each PlayLoop call can then see what is
 * already playing and either keep it running if it is the same group or stop it before starting
 * the new one. An empty ID makes every play call a no-op.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;

[Serializable]
public class MasterAudioLink
{
    [SerializeField]
    protected string m_audioId = string.Empty;

    public string AudioId { get { return m_audioId; } }

    /// <summary>
    /// A null transform plays a non-positional sound. Otherwise, follow chooses between tracking
    /// the transform as it moves and playing once at its current position.
    /// </summary>
    public void Play(UnityEngine.Transform t = null, bool follow = false)
    {
        if (!string.IsNullOrEmpty(m_audioId))
        {
            if (t == null)
                MasterAudio.PlaySoundAndForget(m_audioId);
            else if (follow)
                MasterAudio.PlaySound3DFollowTransformAndForget(
                    m_audioId, t);
            else
                MasterAudio.PlaySound3DAtTransformAndForget(
                    m_audioId, t);
        }
    }
    public void PlayLoop(UnityEngine.Transform t, 
        ref MasterAudioLoopLink loopLink)
    {
        if (!string.IsNullOrEmpty(m_audioId))
        {
            // If the same group is already looping, return without restarting it. The group name
            // is compared with the ID, so any variation of that group counts as the same sound.
            if (loopLink.IsPlaying)
            {
                if (loopLink.SoundResult.ActingVariation.ParentGroup
                    .name.Equals(m_audioId))
                    return;

                loopLink.Stop();
            }

            // These calls return a result, unlike the fire-and-forget ones. It is stored in the
            // caller's link so it can later be checked, repitched and stopped.
            if (t == null)
                loopLink.SoundResult = MasterAudio.PlaySound(m_audioId);
            else
                loopLink.SoundResult = MasterAudio.PlaySound3DFollowTransform(
                    m_audioId, t);
        }
    }
}

[Serializable]
public class MasterAudioCollection
{
    [Serializable]
    public struct AudioParamLink
    {
        public string m_param;
        public string m_audioId;
    }

    [SerializeField]
    public List<AudioParamLink> m_audioList =
        new List<AudioParamLink>();

    #region Accessor

    public string[] AudioIds
    {
        get
        {
            List<string> result = new List<string>();
            for (int i = 0; i < m_audioList.Count; ++i)
                result.Add(m_audioList[i].m_audioId);
            return result.ToArray();
        }
    }

    #endregion

    #region 
    
    /// <summary>
    /// FindIndex returns -1 when no entry has this parameter, and Play(int) treats that as out of
    /// range and does nothing. The first matching entry wins.
    /// </summary>
    public void Play(string param)
    {
        Play(
            m_audioList.FindIndex(
            (AudioParamLink x) => { return x.m_param.Equals(param); }));
    }
    public void Play(int index)
    {
        if (index < 0 || index >= m_audioList.Count)
            return;

        if (string.IsNullOrEmpty(m_audioList[index].m_audioId))
            return;

        MasterAudio.PlaySoundAndForget(m_audioList[index].m_audioId);
    }
    public void Play(string param, UnityEngine.Transform t)
    {
        Play(m_audioList.FindIndex(
            (AudioParamLink x) => { return x.m_param.Equals(param); }), t);
    }
    public void Play(int index, UnityEngine.Transform t)
    {
        if (index < 0 || index >= m_audioList.Count)
            return;

        if (string.IsNullOrEmpty(m_audioList[index].m_audioId))
            return;

        MasterAudio.PlaySound3DAtTransformAndForget(
            m_audioList[index].m_audioId, t);
    }
    public void PlayLoop(string param, UnityEngine.Transform t,
        ref MasterAudioLoopLink loopLink)
    {
        // Plays only the first entry whose parameter matches.
        for (int i = 0; i < m_audioList.Count; ++i)
        {
            if (m_audioList[i].m_param.Equals(param))
            {
                PlayLoop(i, t, ref loopLink);
                break;
            }
        }
    }
    public void PlayLoop(int index, UnityEngine.Transform t,
        ref MasterAudioLoopLink loopLink)
    {
        if (index < 0 || index >= m_audioList.Count)
            return;

        if (String.IsNullOrEmpty(m_audioList[index].m_audioId))
            return;

        if (loopLink.IsPlaying)
        {
            if (loopLink.SoundResult.ActingVariation.ParentGroup
                .name.Equals(m_audioList[index].m_audioId))
                return;

            loopLink.Stop();
        }

        // Unlike MasterAudioLink.PlayLoop, this always follows the transform, so it needs a
        // non-null transform.
        loopLink.SoundResult = MasterAudio.PlaySound3DFollowTransform(
            m_audioList[index].m_audioId, t);
    }

    #endregion
}

/// <summary>
/// A struct, so methods that change it take it by ref. A copy would keep its own sound result.
/// </summary>
public struct MasterAudioLoopLink
{
    private PlaySoundResult m_soundResult;
    public PlaySoundResult SoundResult
    {
        get { return m_soundResult; }
        set { m_soundResult = value; }
    }

    /// <summary>
    /// False before anything has been started and after Stop has cleared the result.
    /// </summary>
    public bool IsPlaying
    {
        get { return m_soundResult == null ?
            false : m_soundResult.ActingVariation.IsPlaying; }
    }

    public void SetPitch(float pitch)
    {
        if (IsPlaying)
            m_soundResult.ActingVariation.VarAudio.pitch = pitch;
    }
    /// <summary>
    /// Fades out when the variation is set to use fades and stops at once otherwise. The result is
    /// cleared only when something was playing.
    /// </summary>
    public void Stop()
    {
        if (IsPlaying)
        {
            if (m_soundResult.ActingVariation.useFades)
                m_soundResult.ActingVariation.FadeOutNow();
            else
                m_soundResult.ActingVariation.Stop();
            m_soundResult = null;
        }
    }
}

/// <summary>
/// Stores the bus names passed where the attribute is applied in m_busNames.
/// </summary>
public class MasterAudioBusGroupAttribute : PropertyAttribute
{
    public string[] m_busNames;

    public MasterAudioBusGroupAttribute(params string[] busNames)
    {
        m_busNames = busNames;
    }
}
