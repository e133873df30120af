/*
 * Manages a car's upgrades, weapon, targeting, hit reactions, locally predicted health and
 * incoming network transforms. Each upgrade sits in m_upgrades, and its functions are filed per
 * slot in m_upgradeFunctions, which GetUpgradeMultiplied folds into a stat. Targeting uses the
 * m_enemiesInBounds list: AddEnemyBound and RemoveEnemyBound keep it up to date, ClosestEnemy
 * sorts it, and FireWeapon fires at the first valid entry. DoLocalDamage and DoLocalHeal turn a
 * 0–100 health value into a 0–3 health level, and at the lowest level they set m_explodeSource to
 * -2. The next non-miss hit in DoWeaponVisualHitInternal then starts the kill. ReceiveTransform
 * drops stale packets, updates the leaderboard position and health level, and then either snaps
 * the car into place or queues the packet for interpolation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Car : MonoBehaviour
{
    /// <summary>
    /// Membership test using the list's Contains, so it matches by the Upgrade type's default
    /// equality.
    /// </summary>
    public bool HaveUpgrade(Upgrade upgrade)
    {
        return m_upgrades.Contains(upgrade);
    }

    public bool HaveUpgrade(uint upgrade)
    {
        // Resolves the numeric id through Game.Instance. An unknown id yields false rather than a
        // Contains(null) search.
        Upgrade checkUpgrade = Game.Instance.GetUpgrade(upgrade);
        if (checkUpgrade == null) return false;
        return m_upgrades.Contains(checkUpgrade);
    }

    private void AddNetworkUpgrade(Upgrade upgrade)
    {
        // The public overloads pass raw lookup results here, so an id that resolves to no upgrade
        // is silently ignored.
        if (upgrade == null) return;
        // Passes false, plus whether this car is the local player's car, on to AddUpgrade.
        AddUpgrade(upgrade, false, this == m_localPlayerCar);
    }

    public void AddNetworkUpgrade(uint ID)
    {
        AddNetworkUpgrade(Game.Instance.GetUpgrade(ID));
    }

    public void AddNetworkUpgrade(int serverID, int serverLevel, bool timed = false)
    {
        // The server id, level and timed flag together select the upgrade; a failed lookup ends in
        // the null guard above.
        AddNetworkUpgrade(Game.Instance.GetUpgrade(serverID, serverLevel, timed));
    }

    /// <summary>
    /// Undoes the bookkeeping for one upgrade: slot functions, slot loop audio, any timeout entry,
    /// the halted flag and spawned particles. Only after all of that does it drop the upgrade from
    /// m_upgrades. A null upgrade is ignored.
    /// </summary>
    public void RemoveUpgrade(Upgrade upgrade)
    {
        if (upgrade == null) return;
        foreach (Upgrade.UpgradeFunction function in upgrade.m_functions)
        {
            if (m_upgradeFunctions.ContainsKey(function.m_slot))
            {
                m_upgradeFunctions[function.m_slot].Remove(function);
            }

            if (m_upgradeAudioLoopSlot.ContainsKey(function.m_slot))
            {
                // Stops the looping audio registered for every slot that this upgrade's functions
                // touch.
                MasterAudioLoopLink audio = m_upgradeAudioLoopSlot[function.m_slot];
                audio.Stop();
            }
        }

        // Only the first timeout entry for this upgrade is removed. Its running audio is stopped
        // and the upgrade's end-of-duration sound is played on this car.
        int index = m_upgradeTimeouts.FindIndex(x => x.m_upgrade == upgrade);
        if (index >= 0)
        {
            m_upgradeTimeouts[index].m_audio.Stop();
            m_upgradeTimeouts[index].m_upgrade.m_durationEndAudioLink.Play(transform);
            m_upgradeTimeouts.RemoveAt(index);
        }

        if (m_haltedUpgrades.Contains(upgrade)) m_haltedUpgrades.Remove(upgrade);

        if (m_upgradeParticles.ContainsKey(upgrade))
        {
            if (upgrade.m_functions.Count > 0)
            {
                // Only the first function's slot is used to find the particle systems registered
                // in m_upgradeParticlesSlot.
                Upgrade.UpgradeFunction.Slot slot = upgrade.m_functions[0].m_slot;
                // Matches are gathered into a separate list first, because removing from the slot
                // list while enumerating it would throw InvalidOperationException.
                List<ParticleSystem> slotParticles = new List<ParticleSystem>();
                if (m_upgradeParticlesSlot.ContainsKey(slot))
                {
                    foreach (ParticleSystem particles in m_upgradeParticlesSlot[slot])
                    {
                        if (m_upgradeParticles[upgrade].Contains(particles.transform))
                        {
                            slotParticles.Add(particles);
                        }
                        // When a particle system is owned by this upgrade, its direct children are
                        // also removed from the slot list.
                        if (particles.transform.childCount != 0 && m_upgradeParticles[upgrade].Contains(particles.transform))
                        {
                            foreach (Transform childObj in particles.transform)
                            {
                                slotParticles.Add(childObj.GetComponent<ParticleSystem>());
                            }
                        }
                    }
                }
                foreach (ParticleSystem slotParticle in slotParticles)
                {
                    m_upgradeParticlesSlot[slot].Remove(slotParticle);
                }
            }

            foreach (Transform go in m_upgradeParticles[upgrade])
            {
                // Objects carrying SelfDestroy have emission stopped on themselves and their
                // direct child particle systems, and then that component is enabled. Any other
                // object is destroyed at once.
                if (go.gameObject.GetComponent<SelfDestroy>() != null)
                {
                    go.GetComponent<ParticleSystem>().Stop();
                    foreach (Transform child in go)
                    {
                        if (child.GetComponent<ParticleSystem>() != null)
                        {
                            child.GetComponent<ParticleSystem>().Stop();
                        }
                    }
                    go.gameObject.GetComponent<SelfDestroy>().enabled = true;
                }
                else
                {
                    Destroy(go.gameObject);
                }
            }
            // Forgetting the entry here means a second RemoveUpgrade call skips all particle
            // handling.
            m_upgradeParticles.Remove(upgrade);
        }

        m_upgrades.Remove(upgrade);
    }

    /// <summary>
    /// Applies every Additive function for the slot first, then every Multiply function, so list
    /// order never mixes them. Example: value 10 with +5 and ×2 gives (10+5)×2 = 30, never 10×2+5.
    /// A slot with no entry returns the value unchanged, and other function kinds are ignored.
    /// </summary>
    public float GetUpgradeMultiplied(float value, Upgrade.UpgradeFunction.Slot slot)
    {
        if (!m_upgradeFunctions.ContainsKey(slot))
        {
            return value;
        }

        foreach (Upgrade.UpgradeFunction upgradeFunction in m_upgradeFunctions[slot])
        {
            if (upgradeFunction.m_function == Upgrade.UpgradeFunction.Function.Additive)
            {
                value += upgradeFunction.m_value;
            }
        }


        foreach (Upgrade.UpgradeFunction upgradeFunction in m_upgradeFunctions[slot])
        {
            if (upgradeFunction.m_function == Upgrade.UpgradeFunction.Function.Multiply)
            {
                value *= upgradeFunction.m_value;
            }
        }

        return value;
    }

    public bool IsFiring
    {
        get
        {
            // m_currentHealer is read without a null check, so a healer must exist whenever this
            // is read. The weapon is optional.
            return m_currentHealer.Firing || (m_currentWeapon != null && m_currentWeapon.Firing);
        }
    }

    public bool IsReloading
    {
        get
        {
            return m_currentHealer.Reloading || (m_currentWeapon != null && m_currentWeapon.Reloading);
        }
    }

    /// <summary>
    /// Alternates axes through m_lastAxis, giving a point on the edge of the explosion rectangle at
    /// the fixed explosion height. One call pins x to ±RangeX with z random in ±RangeZ; the next
    /// call pins z instead. The integer Random.Range(0, 2) returns only 0 or 1, which picks the
    /// side.
    /// </summary>
    public Vector3 RandomExplosionOffset()
    {
        if (m_lastAxis == 0)
        {
            m_lastAxis = 1;
            float x = UnityEngine.Random.Range(0, 2) == 0 ? -m_propVisual.m_onCarExplosionRangeX : m_propVisual.m_onCarExplosionRangeX;
            return new Vector3(x, m_propVisual.m_onCarExplosionHeight, UnityEngine.Random.Range(-m_propVisual.m_onCarExplosionRangeZ, m_propVisual.m_onCarExplosionRangeZ));
        }
        else
        {
            m_lastAxis = 0;
            float z = UnityEngine.Random.Range(0, 2) == 0 ? -m_propVisual.m_onCarExplosionRangeZ : m_propVisual.m_onCarExplosionRangeZ;
            return new Vector3(UnityEngine.Random.Range(-m_propVisual.m_onCarExplosionRangeX, m_propVisual.m_onCarExplosionRangeX), m_propVisual.m_onCarExplosionHeight, z);
        }
    }

    public void AddEnemyBound(Car car)
    {
        // Prevents duplicates so that RemoveEnemyBound's single Remove fully clears a car.
        if (!m_enemiesInBounds.Contains(car)) m_enemiesInBounds.Add(car);
    }

    public void RemoveEnemyBound(Car car)
    {
        m_enemiesInBounds.Remove(car);
    }

    public Car ClosestEnemy()
    {
        // Reassigns the stored list in nearest-first order, so the list stays sorted by distance
        // after each call.
        m_enemiesInBounds = m_enemiesInBounds.OrderBy(x => Vector3.Distance(x.transform.position, this.transform.position)).ToList();
        foreach (Car x in m_enemiesInBounds)
        {
            // Skips dead cars, cars disabled for ROI and cars whose shop state isn't Running. The
            // result is null when the list is empty or no car qualifies.
            if (!x.IsDead && !x.IsDisabledForROI && x.NetworkShopState == KinematicState.Running)
            {
                return x;
            }
        }
        return null;
    }

    public void SetClosestTargetRings(bool enabled)
    {
        // The rings are forced off unless this car's own shop state is Running.
        if (NetworkShopState != KinematicState.Running) enabled = false;

        // Without a Game instance the method returns before any ring is touched, so rings keep
        // their previous state.
        if (Game.Instance == null) return;

        if (Game.Instance == null || Game.Instance.Camera == null || Game.Instance.Camera.Camera == null)
        {
            enabled = false;
        }

        // Disabled, or missing a camera: hide the ring on every car.
        if (!enabled)
        {
            // see if we want to hide all
            for (int i = 0; i < m_allCarsList.Count; i++)
            {
                m_allCarsList[i].TargetRing.Hide();
            }
        }
        else
        {
            // The frustum planes are computed once and reused for every car's bounds test.
            Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Game.Instance.Camera.Camera);
            for (int i = 0; i < m_allCarsList.Count; i++)
            {
                bool hide = true;
                if (m_allCarsList[i].IsDisabledForROI == false && !m_allCarsList[i].IsDead && m_allCarsList[i].NetworkShopState == KinematicState.Running && m_allCarsList[i].gameObject.activeSelf)
                {
                    // A car with no body renderer, or with bounds outside the view, is hidden and
                    // skips the friend/opponent checks.
                    if (m_allCarsList[i].m_bodyRenderer == null || !GeometryUtility.TestPlanesAABB(cameraPlanes, m_allCarsList[i].m_bodyRenderer.bounds))
                    {
                        m_allCarsList[i].TargetRing.Hide();
                        continue;
                    }

                    if (IsOpponent(m_allCarsList[i]))
                    {
                        // An opponent only gets a ring while this car holds a weapon that has
                        // ammo. Show(false) marks opponents and Show(true) marks friends.
                        if (Weapon != null && Weapon.HasAmmo)
                        {
                            m_allCarsList[i].TargetRing.Show(false);
                            hide = false;
                        }
                    }
                    else if (IsFriend(m_allCarsList[i]) && m_allCarsList[i] != m_localPlayerCar)
                    {
                        m_allCarsList[i].TargetRing.Show(true);

                        hide = false;
                    }
                }

                if (hide)
                {
                    m_allCarsList[i].TargetRing.Hide();
                }
            }
        }
    }

    public bool IsCarInRange(Car c)
    {
        // This is a membership test on the bounds list, not a distance check.
        return m_enemiesInBounds.Contains(c);
    }

    public void RegisterRocket(WeaponRocket rocket)
    {
        // Rockets recorded here are all visually destroyed when a pending kill is carried out in
        // DoWeaponVisualHitInternal.
        m_rocketsHitting.Add(rocket);
    }

    public void RemoveRocket(WeaponRocket rocket)
    {
        m_rocketsHitting.Remove(rocket);
    }

    public Vector3 RandomMissOffset(MinMax minMax)
    {
        // minMaxX and minMaxZ offset the miss band by the car's explosion extents. Their Min
        // values act as the inner half-widths that a miss is pushed beyond.
        MinMax minMaxX = minMax + m_propVisual.m_onCarExplosionRangeX;
        MinMax minMaxZ = minMax + m_propVisual.m_onCarExplosionRangeZ;

        float attackAreaX = minMax.Length * (minMaxZ.Min * 2);
        float attackAreaZ = minMax.Length * (minMaxX.Min * 2);

        // Picks one of three region groups with probability proportional to these weights.
        // Example: Length 2, minMaxX.Min 3 and minMaxZ.Min 4 give attackAreaX 16, attackAreaZ 12
        // and centre 4π ≈ 12.57, for a total ≈ 68.57.
        float attackAreaCentre = (minMax.Length * 2) * Mathf.PI;

        float totalArea = attackAreaX * 2 + attackAreaZ * 2 + attackAreaCentre;

        float rand = UnityEngine.Random.Range(0.0f, totalArea);

        // With the example weights, rand ≤ 12.57 takes this branch, ≤ 44.57 takes the x-side
        // branch, and anything higher takes the z-side branch.
        if (rand <= attackAreaCentre)
        {
            // A random point in a circle of radius Length is shifted outward on both axes by the
            // inner extents, landing beyond a corner. Mathf.Sign returns 1 for zero, so a zero
            // coordinate goes positive.
            Vector2 offset = UnityEngine.Random.insideUnitCircle * minMax.Length;
            offset.x += Mathf.Sign(offset.x) * minMaxX.Min;
            offset.y += Mathf.Sign(offset.y) * minMaxZ.Min;
            return new Vector3(offset.x, 0.0f, offset.y);
        }
        else if (rand <= attackAreaCentre + (attackAreaX * 2))
        {
            // x spans ±Length and is pushed past minMaxX.Min, while z stays within ±minMaxZ.Min,
            // giving the strips beside the car along x.
            Vector2 offset = new Vector2(UnityEngine.Random.Range(-minMax.Length, minMax.Length), UnityEngine.Random.Range(-minMaxZ.Min, minMaxZ.Min));
            offset.x += Mathf.Sign(offset.x) * minMaxX.Min;
            return new Vector3(offset.x, 0.0f, offset.y);
        }
        else
        {
            // This is the mirror case: x stays within ±minMaxX.Min, while z spans ±Length and is
            // pushed past minMaxZ.Min.
            Vector2 offset = new Vector2(UnityEngine.Random.Range(-minMaxX.Min, minMaxX.Min), UnityEngine.Random.Range(-minMax.Length, minMax.Length));
            offset.y += Mathf.Sign(offset.y) * minMaxZ.Min;
            return new Vector3(offset.x, 0.0f, offset.y);
        }
    }

    /// <summary>
    /// Returns 0 beyond m_cameraGlobalDistance.Max and clamps closer distances up to Min. It then
    /// normalises the distance by Length, maps it through the curve and scales it by the maximum
    /// intensity. Example: Min 5, Length 20 and distance 15 gives 0.5 before the curve.
    /// </summary>
    public float GetGlobalEffectIntensity(Vector3 position, WeaponProperties weapon)
    {
        float distance = Vector3.Distance(transform.position, position);
        if (distance > weapon.m_cameraGlobalDistance.Max) return 0.0f;
        if (distance < weapon.m_cameraGlobalDistance.Min) distance = weapon.m_cameraGlobalDistance.Min;
        distance = (distance - weapon.m_cameraGlobalDistance.Min) / weapon.m_cameraGlobalDistance.Length;
        distance = weapon.m_cameraGlobalIntensityCurve.Evaluate(distance);
        distance *= weapon.m_cameraMaxGlobalIntensity;
        return distance;
    }

    public void GiveWeapon(string name)
    {
        // Asking again for the weapon already held by name does nothing, and an unknown name is
        // ignored.
        if (m_currentWeapon != null && m_currentWeapon.WeaponName == name) return;

        WeaponProperties wp = Game.Instance.GetWeapon(name);
        if (wp != null)
        {
            // isRemote is false, so for the local player's car this path can broadcast the equip
            // event.
            GiveWeapon(wp, false);
        }
    }

    public bool HasWeapon
    {
        get
        {
            return m_currentWeapon != null;
        }
    }
    public bool FullAmmo
    {
        get
        {
            return m_currentWeapon != null && m_currentWeapon.HasFullAmmo;
        }
    }

    public void RefreshWeapon()
    {
        // m_currentWeapon is dereferenced without a check, so callers must ensure a weapon is
        // equipped.
        m_currentWeapon.ShowGetTitle();
        m_currentWeapon.FullAmmo();
    }

    public void FireWeapon()
    {
        // Firing is suppressed entirely while the Photon manager reports high latency.
        if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
        {
            return;
        }

        if (m_currentWeapon != null)
        {
            Car closest = ClosestEnemy();
            if (closest != null)
            {
                // Fires only at the nearest valid enemy in bounds; with no target, nothing
                // happens.
                m_currentWeapon.FireAt(closest);
            }
        }
    }

    public void GiveWeapon(WeaponProperties definition, bool isRemote = false)
    {
        // Re-equipping the same definition is a no-op and keeps the current instance and its ammo.
        if (m_currentWeapon != null && m_currentWeapon.Definition == definition) return;

        if (m_currentWeapon != null)
        {
            // destroy existing
            m_currentWeapon.DestroyMe();
        }

        GameObject go = new GameObject();
        WeaponInstance instance = go.AddComponent<WeaponInstance>();

        // A car disabled for ROI gets its weapon object parked far away instead of at the car.
        if (IsDisabledForROI)
            go.transform.position = new Vector3(10000,10000,10000);
        else
            go.transform.position = transform.position;

        // A ready car gets a full Setup and the equip sound. Otherwise the instance is only
        // preloaded.
        if (IsReady)
        {
            instance.Setup(this, definition);
            definition.m_equipAudioLink.Play(transform);
        }
        else
        {
            instance.SetupPreload(this, definition);
        }

        m_currentWeapon = instance;

        // Only the local player's own, non-remote equips are broadcast, and never in the tutorial
        // scene. The payload is this car's view id and the definition CRC, sent reliably.
        if (Bootstrap.Instance != null && this == m_localPlayerCar && !isRemote && SceneManagerHelper.ActiveSceneName != "tutorial")
        {
            int[]	content = { NetworkViewID, (int)definition.CRC };
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.EQUIP_WEAPON, content, true, RaiseEventOptions.Default);
        }
    }

    public void DoWeaponVisualHit(WeaponProperties definition, WeaponInstance.HitType hitType, int points, Car source, Vector3 worldDestination, float delay = 0.0f)
    {
        // Inactive cars ignore hits entirely, including the death marking below.
        if (!gameObject.activeSelf) return;

        // Marks the car for death at once, before the delayed coroutine runs, whenever a non-miss
        // lands while a kill is pending.
        if (hitType != WeaponInstance.HitType.Miss && m_explodeSource != -1)
        {
            m_markedForDeath = true;
        }

        StartCoroutine(DoWeaponVisualHitInternal(definition, hitType, points, source, worldDestination, delay));
    }

    private IEnumerator DoWeaponVisualHitInternal(WeaponProperties definition, WeaponInstance.HitType hitType, int points, Car source, Vector3 worldDestination, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Tutorial rule shared with DoLocalDamage: points double when the shooter has exactly one
        // upgrade.
        if (SceneManagerHelper.ActiveSceneName == "tutorial" && source.UpgradeCount == 1)
        {
            points *= 2;
        }

        FlashWhite(PropVisual.m_whiteFlashTime);

        // Only the shooter's client sees feedback. A miss shows at the world point only when the
        // weapon allows it, while a hit shows its points over this car and adds to score.
        if (source == LocalPlayerCar)
        {
            if (hitType == WeaponInstance.HitType.Miss)
            {
                if (definition.m_showMisses)
                    Game.Instance.UIHitDamageHandler.CreateMessage(0, hitType, null, worldDestination, true);
            }
            else
            {
                Game.Instance.UIHitDamageHandler.CreateMessage(points, hitType, transform, Vector3.zero, true);
                m_localPlayerCar.AddScore(points, false);
            }
        }

        if (HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot.Armour))
        {
            // Each hit resets the armour timeout to one second while an Armour-slot upgrade is
            // fitted.
            m_armourTimeout = 1.0f;
        }

        UpdateDamageVisual();

        if (hitType == WeaponInstance.HitType.Miss)
        {
            if (definition.m_missExplosion != null)
                Game.Instance.TryPooledInstantiateSelfReturn(definition.m_missExplosion, null, worldDestination, definition.m_missExplosion.rotation);

            if (definition.m_cameraMissGlobalEffect != null)
            {
                float intensity = LocalPlayerCar.GetGlobalEffectIntensity(transform.position, definition);
                if (intensity != 0.0f)
                {
                    Game.Instance.Camera.ApplyForceEffect(definition.m_cameraMissGlobalEffect, intensity);
                }
            }
        }
        else
        {
            // A value other than -1 means a kill is pending. -2 is the value set by the local
            // health emulation, so no warning is logged for it.
            if (m_explodeSource != -1)
            {
                if (m_explodeSource != source.NetworkViewID && m_explodeSource != -2)
                {
                    Debug.LogWarning(string.Format("Explode source {0} is not hit source {1} - we will visually destroy this car but receive no glory!", m_explodeSource, source.NetworkViewID));
                }

                foreach (WeaponRocket rocket in m_rocketsHitting)
                {
                    rocket.VisualDestroy();
                }

                // m_explodeSource is saved into m_explodedSource and then reset to -1, so only the
                // first qualifying hit starts the kill.
                StartCoroutine(DelayedKill(0.0f, m_explodeSource, m_explodeScore));
                m_explodedSource = m_explodeSource;
                m_explodeSource = -1;

                // When the local player dies, the camera switches to the death view and then
                // returns to the menu.
                if (this == LocalPlayerCar)
                {
                    Game.Instance.GoToDeathCam();
                    Game.Instance.GoToMenuAfterDeath();
                }
            }

            if (definition.m_hitExplosion != null)
            {
                // The hit explosion is parented to this car and given a back-reference to it, then
                // registered as a hit effect.
                GameObject go = Game.Instance.TryPooledInstantiateSelfReturn(definition.m_hitExplosion, transform, worldDestination, definition.m_hitExplosion.rotation).gameObject;
                go.GetComponent<SelfReturnToPool>().m_car = this;
                RegisterHitEffect(go.transform);
            }

            if (definition.m_cameraHitGlobalEffect != null)
            {
                float intensity = LocalPlayerCar.GetGlobalEffectIntensity(transform.position, definition);
                if (intensity != 0.0f)
                {
                    Game.Instance.Camera.ApplyForceEffect(definition.m_cameraHitGlobalEffect, intensity);
                }
            }

            // Critical hits use m_critDamage, and any other hit uses m_damagePerImpact. The
            // scaling truncates, so 10 × 0.35 = 3.5 becomes 3.
            int collectablesToSpawn = hitType == WeaponInstance.HitType.Critical ? definition.m_critDamage : definition.m_damagePerImpact;
            collectablesToSpawn = (int)(collectablesToSpawn * m_propWeapons.m_damageToCollectibleHit);

            if (source == LocalPlayerCar)
            {
                // For the local shooter, the count also goes through its Score-slot upgrades.
                collectablesToSpawn = (int)LocalPlayerCar.GetUpgradeMultiplied(collectablesToSpawn, Upgrade.UpgradeFunction.Slot.Score);
            }

            if (this == LocalPlayerCar && source != null)
            {
                Game.Instance.UIDamageFeedback.Hit(source.transform, 0);
            }

            ForceEffect effect = null;
            float effectIntensity = 1.0f;
            // Plain hits use the normal force effect, and every other non-miss type uses the
            // critical one.
            if (hitType == WeaponInstance.HitType.Hit)
            {
                effect = definition.m_hitForceEffect;
                effectIntensity = definition.m_hitForceIntensity;
            }
            else
            {
                effect = definition.m_hitForceCritEffect;
                effectIntensity = definition.m_hitForceCritIntensity;
            }

            if (effect != null)
            {
                Vector3 direction = this.HitDirectionVectorFrom(worldDestination);
                // Flattening the direction keeps the pushback horizontal.
                direction.y = 0.0f;
                ApplyForceEffect(effect, direction, effectIntensity);
                if (this == LocalPlayerCar)
                {
                    Game.Instance.Camera.ApplyForceEffect(effect, effectIntensity);
                }
            }
            definition.m_hitTargetAudioLink.Play(transform);
        }
    }

    public void RemoveWeapon()
    {
        // This only clears the reference; the instance itself isn't destroyed here.
        m_currentWeapon = null;
    }

    public void RemoveWeaponNetwork()
    {
        if (Weapon != null)
        {
            Weapon.DestroyMe();
        }
    }

    public WeaponInstance Weapon { get { return m_currentWeapon; } }

    public void SetNetworkShopAction(KinematicState val)
    {
        m_networkShopAction = val;
    }

    public void LeaderboardUpdate(byte lbPos)
    {
        if (lbPos != LeaderboardPosition)
        {
            LeaderboardPosition = lbPos;
            Game.Instance.UICarLabels.UpdateLeaderboardPosition(this, LeaderboardPosition);
        }
    }

    public void DoLocalDamage(float amount, Car source)
    {
        // Perks adjust the damage twice: first this car's "Take" value, then the source's "Give"
        // value. source is dereferenced, so it must not be null.
        amount = GetPerkFloatValue(amount, PerkDefinition.PerkItem.ApplyTo.Damage, "Take");
        amount = source.GetPerkFloatValue(amount, PerkDefinition.PerkItem.ApplyTo.Damage, "Give");

        if (SceneManagerHelper.ActiveSceneName == "tutorial" && source.UpgradeCount == 1)
        {
            amount *= 2;
        }

        // The value is floored at 0 and then truncated to a byte. Example: 60 − 12.7 = 47.3
        // becomes 47, which falls in level 1.
        m_localHealthEmulation = (byte)Mathf.Max(0, m_localHealthEmulation - amount);

        // Maps health to levels: ≤25 → 0, ≤50 → 1, ≤75 → 2, else 3. Level 0 queues an exploding
        // kill with source -2 if the car is alive and has no kill pending.
        if (m_localHealthEmulation <= 25)
        {
            m_networkDesiredHealth = 0;
            if (!IsDead && m_explodeSource == -1) m_explodeSource = -2;
        }
        else if (m_localHealthEmulation <= 50)
        {
            m_networkDesiredHealth = 1;
        }
        else if (m_localHealthEmulation <= 75)
        {
            m_networkDesiredHealth = 2;
        }
        else
        {
            m_networkDesiredHealth = 3;
        }
    }

    public void DoLocalHeal(int amount, Car source)
    {
        // Capped at 100 and bucketed exactly as in DoLocalDamage, including the level-0 branch.
        m_localHealthEmulation = (byte)Mathf.Min(100, m_localHealthEmulation + amount);

        if (m_localHealthEmulation <= 25)
        {
            m_networkDesiredHealth = 0;
            if (!IsDead && m_explodeSource == -1) m_explodeSource = -2;
        }
        else if (m_localHealthEmulation <= 50)
        {
            m_networkDesiredHealth = 1;
        }
        else if (m_localHealthEmulation <= 75)
        {
            m_networkDesiredHealth = 2;
        }
        else
        {
            m_networkDesiredHealth = 3;
        }
    }

    public void ReceiveTransform(NetworkSyncPacket data)
    {
        // Packets at or before the last accepted visual time are dropped, which discards
        // duplicates and out-of-order arrivals.
        if (m_lastTransformReceivedTime >= data.m_visualTime) return;

        if (data.m_visualTime > m_unregisterVisualTime)
        {
            // A newer packet clears the unregister marker, so the re-enable test below succeeds
            // for any later time.
            m_unregisterVisualTime = -1;
        }

        if (!gameObject.activeSelf && !IsDead)
        {
            gameObject.SetActive(true);
        }

        if (m_disabledForROI && data.m_visualTime > m_unregisterVisualTime)
        {
            // Coming back from ROI disablement resets every interpolation counter. With
            // m_transformsReceived at zero, this packet is handled as the first one and snaps the
            // car.
            if (m_chassisNode != null) m_chassisNode.gameObject.SetActive(true);

            if (m_networkPacketQueue.Count != 0)
            {
                Debug.LogWarning("Disabled yet there's stuff in my queue...!");
                m_networkPacketQueue.Clear();
            }
            m_timeWithoutInterpolation = 0.0f;
            m_networkTimeAheadWeHave = 0f;
            m_networkBehind = 0f;
            m_transformsReceived = 0;
            m_disabledForROI = false;

            m_bullbar.gameObject.SetActive(true);
        }

        // Remote cars take their leaderboard position from the packet; the local car sets it
        // through LeaderboardUpdate.
        if (this != m_localPlayerCar && data.m_lbPosition != LeaderboardPosition)
        {
            LeaderboardPosition = data.m_lbPosition;
            Game.Instance.UICarLabels.UpdateLeaderboardPosition(this, LeaderboardPosition);
        }

        if (m_debugHealth) data.m_health = (byte)m_debugHealthValue;
        if (m_networkDesiredHealth != data.m_health)
        {
            m_networkDesiredHealth = data.m_health;
            // The visual is refreshed immediately on the first packet, in debug mode, or when
            // health rises above the current level. Other changes are left for later.
            if (m_debugHealth || m_transformsReceived == 0 || m_networkDesiredHealth > m_networkCurrentHealth) UpdateDamageVisual();
        }

        // Local or sync-dropping cars only count packets and never move from them.
        if (m_isLocal || m_debugDropSyncs)
        {
            m_transformsReceived++;
            return;
        }

        // oldTime keeps the absolute stamp for the staleness check. m_baseTime keeps it too, while
        // m_visualTime becomes the gap since the last packet: 10.0 then 10.1 gives 0.1.
        float oldTime = data.m_visualTime;
        data.m_baseTime = data.m_visualTime;
        data.m_visualTime = data.m_visualTime - m_lastTransformReceivedTime;
        // Velocity and turn rate arrive as fractions and are scaled here by this car's maxima.
        data.m_velocity *= PropSpeed.m_maxVelocity;
        data.m_turnRate *= PropSteering.m_maxTurn;

        if (m_transformsReceived == 0)
        {
            // The first packet snaps the transform and becomes the interpolation start.
            m_currentInterpolatorStart = data;
            transform.position = data.m_position;
            transform.rotation = data.m_rotation;
            m_networkCurrentLerpTime = 0.0f;
        }
        else if (Vector3.Distance(data.m_position, transform.position) > m_propNetworking.m_teleportDistance)
        {
            // A jump beyond the teleport distance snaps as well and discards queued packets, so
            // the car doesn't interpolate across the gap.
            m_currentInterpolatorStart = data;
            transform.position = data.m_position;
            transform.rotation = data.m_rotation;
            m_networkCurrentLerpTime = 0.0f;
            m_networkPacketQueue.Clear();
        }
        else
        {
            if (m_timeWithoutInterpolation > 0.0f)
            {
                // When the gap exceeds the packet-loss limit, the packet is flagged and the
                // current rotation is saved. The gap is taken off its time, so a delta of 0.5
                // after a 0.4 gap becomes 0.1.
                if (m_timeWithoutInterpolation > m_propNetworking.m_maxPacketloss)
                {
                    data.m_wasPacketLoss = true;
                    m_packetLossStartRotation = transform.rotation;
                    data.m_visualTime = data.m_visualTime - m_timeWithoutInterpolation;
                }
                m_timeWithoutInterpolation = 0.0f;
            }
            m_networkPacketQueue.Enqueue(data);
        }

        m_transformsReceived++;
        // This is updated even for snapped packets, so the next staleness check uses this packet's
        // stamp.
        m_lastTransformReceivedTime = oldTime;

        if (m_debugNetworkInfo)
        {
            EnsureNetworkTR();
            // Logs position, Euler rotation, packet time and local time to four decimals, one line
            // per packet.
            m_networkDebugTR.WriteLine(string.Format("*{0},{1},{2},{3},{4},{5},{6},{7}", data.m_position.x.ToString("F4"), data.m_position.y.ToString("F4"), data.m_position.z.ToString("F4"), data.m_rotation.eulerAngles.x.ToString("F4"), data.m_rotation.eulerAngles.y.ToString("F4"), data.m_rotation.eulerAngles.z.ToString("F4"), m_lastTransformReceivedTime.ToString("F4"), Time.time.ToString("F4")));
            m_networkDebugTR.Flush();
        }
    }

    public KinematicState NetworkShopState { get { return m_networkShopAction; } }
}
