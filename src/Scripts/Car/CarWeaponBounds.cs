/*
 * Passes trigger contacts of this volume on to its Car. Cars entering are added as enemy or ally
 * bounds and cars leaving are removed, with IsOpponent checked before IsFriend.
 */
using UnityEngine;

public class CarWeaponBounds : MonoBehaviour {
    [SerializeField]
    private Car m_car;

    public void SetCar( Car car ) {
        m_car = car;
    }

    void OnTriggerEnter( Collider other ) {
        Car car = other.transform.GetComponent<Car>();

        if( m_car != null && m_car.IsLocal && car != null ) {
            if( m_car.IsOpponent( car ) )
                m_car.AddEnemyBound( car );
            else if( m_car.IsFriend( car ) )
                m_car.AddAllyBound( car );
        }
    }

    void OnTriggerExit( Collider other ) {
        Car car = other.transform.GetComponent<Car>();

        // Removal is gated on m_car being Car.LocalPlayerCar, while adding in OnTriggerEnter is
        // gated on m_car.IsLocal.
        if( m_car != null && m_car == Car.LocalPlayerCar && car != null ) {
            if( m_car.IsOpponent( car ) )
                m_car.RemoveEnemyBound( car );
            else if( m_car.IsFriend( car ) )
                m_car.RemoveAllyBound( car );
        }
    }
}
