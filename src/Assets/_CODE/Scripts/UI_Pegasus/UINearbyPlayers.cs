/*
 * Keeps one marker per remote car and pools hidden markers for reuse. RefreshCarPosition creates a
 * marker the first time a car is seen, and RemoveCar hides it and returns it to the pool.
 * LateUpdate repositions every marker around the local player's car each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UINearbyPlayers : MonoBehaviour
{

    [SerializeField]
    private UINearbyPlayerItem m_template;

    private Dictionary<Car, UINearbyPlayerItem> m_items = new Dictionary<Car, UINearbyPlayerItem>();

    private Stack<UINearbyPlayerItem> m_reusableItems = new Stack<UINearbyPlayerItem>();

    [SerializeField]
    private float m_distanceFromCar = 1.5f;

    // Update is called once per frame
    private void LateUpdate()
    {
        foreach ( KeyValuePair<Car,UINearbyPlayerItem> kvp in m_items)
        {
            // Unity's equality reports destroyed cars as null. Their markers are skipped but stay
            // in the dictionary until RemoveCar.
            if (kvp.Key == null)
            {
                continue;
            }

            var normalDir = (kvp.Key.transform.position - Car.LocalPlayerCar.transform.position).normalized;
            var pos = Car.LocalPlayerCar.transform.position + normalDir * m_distanceFromCar;

            //make sure the Y is only the local cars Y 
            pos.y = Car.LocalPlayerCar.transform.position.y;

            // Takes the signed angle about world up between the camera's yaw-only forward and the
            // direction to the other car, so the marker's rotation follows the camera's heading.
            var rot = MathExtensions.AngleSigned((Quaternion.AngleAxis(Game.Instance.Camera.transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward), normalDir, Vector3.up);

            m_items[kvp.Key].SetPosition(pos, rot);
            m_items[kvp.Key].SetDistance(Vector3.Distance(Car.LocalPlayerCar.transform.position, kvp.Key.transform.position));
        }
    }

    public void RefreshCarPosition(Car c, Vector3 position)
    {
        if (!m_items.ContainsKey(c))
        {
            m_items.Add(c, NewMarker(c));
        }
    }

    public UINearbyPlayerItem NewMarker(Car c)
    {
        UINearbyPlayerItem item;

        // Only fresh instances need parenting and a reset transform. Pooled items keep the
        // settings from their first use.
        if (m_reusableItems.Count == 0)
        {
            item = Instantiate(m_template);
            item.transform.SetParent(transform);
            item.transform.localScale = Vector3.one;//Regular UI style
            item.transform.localRotation = Quaternion.identity;
        }
        else
        {
            item = m_reusableItems.Pop();
        }

        item.gameObject.SetActive(true);

        item.SetCar(c);

        return item;
    }

    public void RemoveCar(Car c)
    {
        if (!m_items.ContainsKey(c))
        {
            return;
        }
        m_items[c].gameObject.SetActive(false);
        m_reusableItems.Push(m_items[c]);
        m_items.Remove(c);
    }
}
