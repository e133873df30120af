/*
 * Plays the child particle system whose GameObject name matches a key and stops the others. SetKey
 * switches between them, and Stop halts every emitter. The emitter list is gathered in Start, so
 * particle changes need Start to have run.
 */
using UnityEngine;

public class ParticleSwapKey : MonoBehaviour
{
  protected string m_key;
  protected ParticleSystem[] m_emitterList;

  public void Start()
  {
    m_emitterList = GetComponentsInChildren<ParticleSystem>();
  }

  public void SetKey(string key)
  {
    if ((m_emitterList != null) && !key.Equals(m_key)) {
      for (int i = 0, count = m_emitterList.Length; i < count; i++) {
        // Only direct children are switched here; deeper emitters found by GetComponentsInChildren
        // are stopped only by Stop.
        if (m_emitterList[i].transform.parent != this.transform)
          continue;

        if (m_emitterList[i].name.Equals(key)) {
          if (!m_emitterList[i].isPlaying) {
            m_emitterList[i].Play();
          }
        }
        else {
          if (!m_emitterList[i].isStopped) {
            m_emitterList[i].Stop();
          }
        }
      }
    }

    m_key = key;
  }

  public void Stop()
  {
    if (m_emitterList != null) {
      for (int i = 0, count = m_emitterList.Length; i < count; i++) {
        if (!m_emitterList[i].isStopped) {
          m_emitterList[i].Stop();
        }
      }
    }

    // Clearing the key lets the next SetKey act even with the same key as before.
    m_key = null;
  }
}
