/*
 * Crossfades music between two playlist controllers, Main and Sub. Play only records which
 * controller is primary, the playlist id it should play and a loop count. Update then polls both
 * controllers every frame and moves each one step toward that target. The primary controller is
 * changed, started or unpaused and faded up to m_maxVolume. The other one is faded to m_minVolume
 * and then paused (Main) or stopped (Sub). Start must find both controllers before Update runs.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class MasterPlaylist : MonoBehaviour
{
  [Range(0f, 1f)]
  private float m_minVolume = 0f;

  [Range(0f, 1f)]
  private float m_maxVolume = 0.5f;

  [SerializeField]
  private float m_fadeTime = 1f;

  [SerializeField]
  private PlaylistController m_main;

  [SerializeField]
  private PlaylistController m_sub;

  private bool m_primaryIsMain = true;

  private string m_mainDesiredId = string.Empty;
  private string m_subDesiredId = string.Empty;

  /// <summary>
  /// -1 never reaches 0 when decremented, so restarts continue without limit; 1 allows a single
  /// start, after which 0 blocks further restarts from the Stopped state.
  /// </summary>
  private int m_loopCount = -1;


  /// <summary>
  /// Falls back to child objects named "Main" and "Sub" only when nothing was assigned in the
  /// inspector.
  /// </summary>
  public void Start()
  {
    if (m_main == null) {
      m_main = transform.FindChild("Main").GetComponent<PlaylistController>();
    }
    if (m_sub == null) {
      m_sub = transform.FindChild("Sub").GetComponent<PlaylistController>();
    }
  }

  /// <summary>
  /// Takes effect over the following Update calls. The other controller's desired id keeps its
  /// previous value, and each call resets the loop count.
  /// </summary>
  public void Play(string id, bool onMain = true, bool loop = true)
  {
    m_primaryIsMain = onMain;
    if (m_primaryIsMain) {
      m_mainDesiredId = id;
    } else {
      m_subDesiredId = id;
    }
    m_loopCount = (loop == true) ? -1 : 1;
  }

  public void Update()
  {
    // Until Play has given the primary controller an id, both controllers are left untouched.
    if (string.IsNullOrEmpty(m_primaryIsMain ? m_mainDesiredId : m_subDesiredId))
      return;

    switch (m_main.PlaylistState) {
      case PlaylistController.PlaylistStates.Playing:
        if (m_primaryIsMain) {
          if (m_main.PlaylistName.Equals(m_mainDesiredId) == false) {
            m_main.ChangePlaylist(m_mainDesiredId);
          }
        } else {
          // Starts a fade down when no fade is running; the volume-zero check, and so the pause,
          // is reached only while a fade is in progress.
          if (!m_main.IsFading) {
            m_main.FadeToVolume(m_minVolume, m_fadeTime);
          } else if (m_main.PlaylistVolume == 0) {
            m_main.PausePlaylist();
          }
        }
        break;

      // Only Main has a Paused case, and it acts only when Main is primary: it resumes the same
      // playlist or switches playlists, then fades up.
      case PlaylistController.PlaylistStates.Paused:
        if (m_primaryIsMain) {
          if (m_main.PlaylistName.Equals(m_mainDesiredId)) {
            m_main.UnpausePlaylist();
          } else {
            m_main.ChangePlaylist(m_mainDesiredId);
          }
          m_main.FadeToVolume(m_maxVolume, m_fadeTime);
        }
        break;

      case PlaylistController.PlaylistStates.Stopped:
        // Each restart from Stopped uses up one loop (1 becomes 0), so a non-looping Play starts
        // once.
        if (m_primaryIsMain && m_loopCount != 0) {
          m_main.StartPlaylist(m_mainDesiredId);
          m_main.FadeToVolume(m_maxVolume, m_fadeTime);
          m_loopCount--;
        }
        break;
    }

    switch (m_sub.PlaylistState) {
      case PlaylistController.PlaylistStates.Playing:
        if (m_primaryIsMain) {
          if (!m_sub.IsFading) {
            m_sub.FadeToVolume(m_minVolume, m_fadeTime);
          } else if (m_sub.PlaylistVolume == 0) {
            // Unlike Main, Sub is stopped rather than paused once silent.
            m_sub.StopPlaylist();
          }
        } else {
          if (m_sub.PlaylistName.Equals(m_subDesiredId) == false) {
            m_sub.ChangePlaylist(m_subDesiredId);
          } else if (m_sub.PlaylistVolume < 1 && !m_sub.IsFading) {
            m_sub.FadeToVolume(m_maxVolume, m_fadeTime);
          }
        }
        break;

      case PlaylistController.PlaylistStates.Stopped:
        if (!m_primaryIsMain && m_loopCount != 0) {
          m_sub.StartPlaylist(m_subDesiredId);
          m_sub.FadeToVolume(m_maxVolume, m_fadeTime);
          m_loopCount--;
        }
        break;
    }
  }
}
