using UnityEngine;

public class UIShopCompass : MonoBehaviour {
    void Update() {
        if(Car.LocalPlayerCar == null) {
            return;
        }
        // Rotates this object about Z by the signed angle around world up between the local car's
        // forward direction and the direction to the nearest shop.
        transform.localRotation = Quaternion.AngleAxis(MathExtensions.AngleSigned((Game.Instance.FindNearestShop(Car.LocalPlayerCar.transform.position).transform.position -
            Car.LocalPlayerCar.transform.position).normalized, Car.LocalPlayerCar.transform.forward, Vector3.up), Vector3.forward);
    }
}
