/*
 * Debug UI handlers that step the local player's car through its customisation options by calling
 * the matching debug methods on Car.LocalPlayerCar. Other handlers roll a random car, randomise
 * the current inventory car's parts, or upload the current car through the Bootstrap managers.
 */
using UnityEngine;

public class UIDebugPersonalize : MonoBehaviour
{
    public void NextHeadlight()
    {
        Car.LocalPlayerCar.DebugNextHeadlight();
    }

    public void NextSpoiler()
    {
        Car.LocalPlayerCar.DebugNextSpoiler();
    }

    public void NextDecal()
    {
        Car.LocalPlayerCar.DebugNextDecal();
    }

    public void NextCar()
    {
        Debug.LogError("This isn't done yet...");
    }

    public void NextBody()
    {
        Car.LocalPlayerCar.DebugNextBody();
    }

    public void NextWheel()
    {
        Car.LocalPlayerCar.DebugNextWheel();
    }

    public void NextSuspension()
    {
        Car.LocalPlayerCar.DebugNextSuspension();
    }

    public void NextBodyKit()
    {
        Car.LocalPlayerCar.DebugNextBodyKit();
    }

    public void NextExhaust()
    {
        Car.LocalPlayerCar.DebugNextExhaust();
    }

    /// <summary>
    /// The window-tint control steps the car's windshield option.
    /// </summary>
    public void NextWindowTint()
    {
        Car.LocalPlayerCar.DebugNextWindshield();
    }

    /// <summary>
    /// Car quality is stepped through the car's dirtiness setting.
    /// </summary>
    public void NextCarQuality()
    {
        Car.LocalPlayerCar.DebugNextDirtiness();
    }

    /// <summary>
    /// Paint style steps the car's slider values.
    /// </summary>
    public void NextCarPaintStyle()
    {
        Car.LocalPlayerCar.DebugNextSliders();
    }

    public void RollRandomCar()
    {
        // The inventory manager's AddIfCurrentStoredForUpload step runs before the random roll, so
        // it sees the car as it was before this call.
        Bootstrap.Instance.InventoryManager.AddIfCurrentStoredForUpload();
        Car.LocalPlayerCar.DebugRandomCar();
    }

    public void RandomParts()
    {
        // The stored garage data is randomised first, and the live car is then rebuilt from that
        // data with UpdateFromGarageInfo.
        Bootstrap.Instance.InventoryManager.CurrentCar.Randomise();
        Car.LocalPlayerCar.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
    }

    public void UploadCar()
    {
        Bootstrap.Instance.PlayfabManager.UploadCurrentCar();
    }

    public void SetTeam(int team)
    {
    }
}
