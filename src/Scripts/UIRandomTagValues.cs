/*
 * Flips a car tag like a card in an endless loop started by OnEnable. It squashes the tag's height
 * to zero over 0.1 s and swaps in a random localized part name at the car sequence's level. It
 * then scales the tag back up and waits a random delay drawn from m_delay.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class UIRandomTagValues : MonoBehaviour {
    [System.Serializable]
    private class TagCombo {
        public int value = 0;
        public string name = string.Empty;
    }

    
    [SerializeField] UICarTag m_carTag;
    [SerializeField] MinMax m_delay;
    [SerializeField] bool m_isShort;
    [SerializeField] UICarSequence m_carSeq;

	void OnEnable () {	
        StartCoroutine(FlipCard());
    }

    

    IEnumerator FlipCard() {
        float timer = 0;
        float flipTime = .1f;
        while (true) {

            // The timer starts at 0.01 rather than 0, so the first frame already uses a lerp
            // factor of 0.1 instead of showing full scale.
            timer = .01f;
            while (timer < flipTime) {
                // The target (1,0,1) collapses only the Y axis, so the tag shrinks to a flat line
                // like a card seen edge-on.
                m_carTag.transform.localScale = Vector3.LerpUnclamped(Vector3.one,new Vector3(1,0,1) , Mathf.Clamp01(timer / flipTime));
                timer += Time.deltaTime;
                yield return null;
            }

            //change value
            int rand = UnityEngine.Random.Range(0, 1000);
            string randomTag;
            if(!m_isShort)
            randomTag = ScriptLocalization.Get("Car Random Parts Long");
            else
                randomTag = ScriptLocalization.Get("Car Random Parts Short");
            // The localized string is a comma-separated list, and m_isShort picks the long or
            // short list.
            string[] namePart1Array = randomTag.Split(new char[] { ',' });
            // rand is 0 to 999 and wraps onto the list: with 4 names, rand 537 gives index 1.
            string carNameString = namePart1Array[(rand) % namePart1Array.Length];

            m_carTag.SetUpTag(m_carSeq.m_carLevel, carNameString, true);
            timer = .01f;
            while (timer < flipTime)
            {
                m_carTag.transform.localScale = Vector3.LerpUnclamped(new Vector3(1, 0, 1), Vector3.one, Mathf.Clamp01(timer / flipTime));
                timer += Time.deltaTime;
                yield return null;
            }
            // Snaps to full scale, because the last lerp step can stop just short of 1.
            m_carTag.transform.localScale = Vector3.one;
            yield return new WaitForSeconds( m_delay.Random());
        }
    }
}
