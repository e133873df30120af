using UnityEngine;

/// <summary>
/// Spawns the AI
/// </summary>
public class AIManager : MonoBehaviour
{
    private int m_localAIPlayersCreated;

    /// <summary>
    /// True if it's next AI enemy should be spawned along a path to the target
    /// </summary>
    private bool m_spawnForTarget;

    [SerializeField]
    private StoredCar[] m_tutorialCars;

    /// <summary>
    /// Reading this property consumes the flag: the first read after CreateWeaponAI returns true
    /// and resets it, so any later read returns false until the next call.
    /// </summary>
    public bool IsSpawnForTarget
    {
        get
        {
            bool retval = m_spawnForTarget;
            m_spawnForTarget = false;
            return retval;
        }
    }

    /// <summary>
    /// Spawns an AI player near a target (if in multiplayer)
    /// </summary>
    public void CreateWeaponAI()
    {
        // The event is raised first and the flag is set after it, so the flag covers the next AI
        // spawn that reads IsSpawnForTarget.
        RequestNetworkAI(true);
        m_spawnForTarget = true;
    }

    /// <summary>
    /// Spawns AIs - in single player without the photon scripts, else "requesting" it through an event
    /// </summary>
    /// <param name="count">How many AIs to spawn</param>
    public void CreateAIPlayers(int count, Car.AIBehaviour behaviour)
    {
        if (Bootstrap.Instance == null)
        {
            //If this local creation is running it means there is only one player.
            //The parent needs to be set in Update because the creator could bounce around several transforms at first.
            for (int i = 0; i < count; i++)
            {
                // Invoke finds the method by its string name, so renaming CreateLocalAI silently
                // stops spawning. The random delay of 0 to 1 seconds staggers the cars, and the
                // returned Car is discarded.
                Invoke("CreateLocalAI", Random.Range(0.0f, 1.0f));
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                // Invoke can only call a method with no parameters, so it resolves to the
                // parameterless overload, which leaves the team random.
                Invoke("RequestNetworkAI", Random.Range(0.0f, 1.0f));
            }
        }
    }

    /// <summary>
    /// Single Player - Spawns one AI car at a random location, around the map (around the center = the player spawn)
    /// </summary>
    /// <returns>The AI Car that's spawned, so you can set the definition etc</returns>
    private Car CreateLocalAI()
    {
        // Assuming this level spawns the AI on a requirement, spawn the car every time
        Car newAICar = Object.Instantiate<Car>(Game.Instance.CarPrefab);
        // The counter is read before the increment, so the first car is named "Car (AI 0)".
        newAICar.gameObject.name = "Car (AI " + m_localAIPlayersCreated + ")";
        m_localAIPlayersCreated++;

        // Random car definition for this car
        CarInstanceDefinition definition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        definition.Randomise();

        // Set it to the model
        newAICar.SetAI(definition);

        // Copy the hat, tire, decal, and paint info from the archetype into the model
        newAICar.UpdateFromGarageInfo(definition);

        // Transform it to one of the spawn locations
        Transform spawner = PlayerSpawner.GetRandomSpawner();
        newAICar.transform.position = spawner.position;
        // Only the spawner's yaw is kept, so the car starts level even if the spawner transform is
        // tilted.
        newAICar.transform.rotation = Quaternion.AngleAxis(spawner.rotation.eulerAngles.y, Vector3.up);

        return newAICar;
    }

    /// <summary>
    /// Single Player - Spawns one tutorial AI car at a pre-arranged spawn transform
    /// </summary>
    /// <param name="team">Which team it should belong to</param>
    /// <param name="spawner">Where it should spawn</param>
    /// <returns>Its Car class</returns>
    public Car CreateTutorialAI(int team, Transform spawner)
    {
        // Assuming this level spawns the AI on a requirement, spawn the car every time
        Car newAICar = Object.Instantiate<Car>(Game.Instance.CarPrefab);
        newAICar.gameObject.name = "Tutorial AI";
        // Tutorial cars also advance the counter, so later local AI names skip those numbers.
        m_localAIPlayersCreated++;

        // Random car definition for this car
        CarInstanceDefinition definition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        definition.Randomise();
        definition.m_team = team;
        definition.m_decal = -1;

        // Use modified cars in the tutorial instead
        if (m_tutorialCars != null && m_tutorialCars.Length > team && m_tutorialCars[team] != null)
        {
            definition = m_tutorialCars[team].CarInstanceDefinition;
        }

        // Set it to the model
        newAICar.SetAI(definition);

        // Copy the hat, tire, decal, and paint info from the archetype into the model
        newAICar.UpdateFromGarageInfo(definition);
        newAICar.SetAINickname(team);

        // Update the UI elements
        newAICar.LeaderboardUpdate((byte)(team + 2)); //Gets put in the "replace AI slots" in LeaderboardManager
        newAICar.AddScore(team, false);

        newAICar.transform.position = spawner.position;
        newAICar.transform.rotation = Quaternion.AngleAxis(spawner.rotation.eulerAngles.y, Vector3.up);
        newAICar.SetVelocityOverride(0.5f);

        // Team 0 starts with 90 damage and every other team with 40.
        if (team == 0)
        {
            //Hit the tutorial AI to make it look more "in progress"
            newAICar.DoLocalDamage(90f, Car.LocalPlayerCar);
        }
        else
        {
            //Hit the tutorial AI to make it look more "in progress"
            newAICar.DoLocalDamage(40f, Car.LocalPlayerCar);
        }
        // This runs after the damage so the visual shows the hits just applied.
        newAICar.UpdateDamageVisual();

        return newAICar;
    }

    /// <summary>
    /// Multi-Player - Sends an RaiseEvent containing a serialized CarInstanceDefinition
    /// </summary>
    private void RequestNetworkAI()
    {
        RequestNetworkAI(false);
    }
    private void RequestNetworkAI(bool forceOtherTeam)
    {
        CarInstanceDefinition definition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        definition.Randomise();
        if (forceOtherTeam)
        {
            // This steps to the next of three teams and wraps around: team 0 gives 1, and team 2
            // gives 0. It matches the 0 to 2 range used in Randomise.
            definition.m_team = (Car.LocalPlayerCar.Team + 1) % 3;
        }
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Debug.AI_SPAWN, definition.Serialize(), true, RaiseEventOptions.Default);
    }
}
