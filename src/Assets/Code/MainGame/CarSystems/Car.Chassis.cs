/*
 * Loads a car's chassis, body and shared parts through asynchronous Resources requests, and polls
 * them each step until the car is fully assembled. CheckMeshesLoading checks each stage in turn;
 * the chassis stage instantiates the prefab, wires wheel, weapon, damage and light nodes, and only
 * then can EnsureAxlesAndSuspension place axle and spring meshes between those nodes. The rest
 * tunes the body's paint and windshield materials, runs the shield's deploy and teardown with its
 * depth-texture user count, switches damage particle effects by networked health level, and looks
 * up car components by index.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649
public partial class Car : MonoBehaviour
{
	/// <summary>
	/// Matches by name prefix against the body mesh's shared materials and returns the first hit,
	/// or null when nothing matches; a prefix tolerates suffixes Unity appends to material names.
	/// </summary>
	public Material GetMaterial(string name)
	{
		Material[] materials	= GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;

		for(int i = 0; i < materials.Length; ++i)
		{
			if(materials[i].name.StartsWith(name))
			{
				return materials[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the same prefix rule as GetMaterial but returns the slot index, or -1 when no material
	/// matches.
	/// </summary>
	public int GetMaterialIndex(string name)
	{
		Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;

		for(int i = 0; i < materials.Length; ++i)
		{
			if (materials[i].name.StartsWith(name))
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Replaces every slot whose name matches, not just the first. The array must be assigned back
	/// because the sharedMaterials getter hands out a copy.
	/// </summary>
	public void ReplaceMaterial(string name, Material m)
	{
		Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;

		for (int i = 0; i < materials.Length; ++i)
		{
			if (materials[i].name.StartsWith(name))
			{
				materials[i] = m;
			}
		}

		GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = materials;
	}

	public void SetMaterialSliders(Color specColor, float specPower, float glossiness, float falloffSpread, float reflectionAmount, float reflectionPower)
	{
		// Returns early until the body has loaded, so the paint material these calls use has been
		// set up.
		if (!m_bodyLoaded || m_windshieldMaterial == null)
			return;

		m_carPaintMaterial.SetColor("_SpecularColor", specColor);

		m_carPaintMaterial.SetFloat("_SpecPower", specPower);
		m_carPaintMaterial.SetFloat("_Glossiness", glossiness);
		m_carPaintMaterial.SetFloat("_FalloffPower", falloffSpread);
		m_carPaintMaterial.SetFloat("_ReflAmount", reflectionAmount);
		m_carPaintMaterial.SetFloat("_ReflPower", reflectionPower);
	}

	public void SetDirtiness(Texture2D dirt)
	{
		if (!m_bodyLoaded)
			return;

		// A null texture clears the slot and disables the DIRTINESS keyword, so the shader variant
		// without dirt is used.
		if (dirt == null)
		{
			m_carPaintMaterial.SetTexture("_Dirtiness", null);
			m_carPaintMaterial.DisableKeyword("DIRTINESS");
		}
		else
		{
			m_carPaintMaterial.SetTexture("_Dirtiness", dirt);
			m_carPaintMaterial.EnableKeyword("DIRTINESS");
		}
	}


	public void SetWindshieldColor(int index)
	{
		// Does nothing when there is no Bootstrap instance. Otherwise the index selects a tint and
		// specular pair from the inventory's windshield colour list.
		if(Bootstrap.Instance == null)
			return;

		InventoryManager.WindshieldColor col = Bootstrap.Instance.InventoryManager.m_windshieldColors[index];
		SetWindshieldColor(col.m_tint, col.m_specular);
	}

	public void SetWindshieldColor(Color color, Color specular)
	{
		if (!m_bodyLoaded)
			return;

		m_windshieldMaterial.SetColor("_MainTint", color);
		m_windshieldMaterial.SetColor("_SpecularColor", specular);
	}

	public void SetPlayEffectOnLand(Transform effect)
	{
		m_playEffectOnLand = effect;
	}

	/// <summary>
	/// A second call logs an error but still starts a new request. Clearing m_chassisLoaded makes
	/// CheckChassisLoading run again on the next poll.
	/// </summary>
	public void LoadChassis(string path)
	{
		// temp, needs to support reloading in the future if the localplayer changes chassis mid-match
		if (m_chassisLoaded)
		{
			Debug.LogError("Chassis reloading not supported yet!");
		}

		m_chassisLoaded = false;
		m_chassisName = path;

		m_chassisLoadRequest = Resources.LoadAsync<Transform>(path);
	}

	public void LoadBody(string path)
	{
		// Clearing the flag makes CheckMeshesLoading wait for this request again before the car
		// counts as loaded.
		m_bodyLoaded = false;
		m_bodyName = path;
		m_bodyLoadRequest = Resources.LoadAsync<Transform>(path);
	}

	public void LoadStandardParts()
	{
		// CheckStandardPartLoading waits until all three of these requests finish.
		m_carStandardPartsRequest = Resources.LoadAsync<Transform>("CarModels/StandardCarParts");
		m_wheelPartsRequest = Resources.LoadAsync<Transform>("CarModels/Wheels");
		m_monsterWheelPartsRequest = Resources.LoadAsync<Transform>("CarModels/Wheels_Monster");
	}

	private Transform FindNodeInChassis(string name)
	{
		// A missing node is logged with the chassis path and returned as null, so callers should
		// expect null.
		var node = m_chassisNode.FindChild(name);
		if (node == null)
		{
			Debug.LogError("Could not find " + name + " in mesh " + m_chassisName);
		}
		return node;
	}

	private Transform FindNodeInBody(string name)
	{
		var node = m_bodyNode.FindChild(name);
		if (node == null)
		{
			Debug.LogError("Could not find " + name + " in mesh " + m_bodyName);
		}
		return node;
	}

	private void SetShadowMode(MeshRenderer mr)
	{
		if (mr == null) return;

		// Nodes named with the "Shadow_" prefix render only into shadow maps, and every other mesh
		// casts no shadow at all.
		if (!mr.gameObject.name.StartsWith("Shadow_"))
		{
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		else
		{
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
		}
	}

	public void QueueShield()
	{
		m_pendingShield = true;
	}

	public void DeployShield(float time = 20)
	{
		// An existing shield releases its depth-texture user before a new one is added, so each
		// live shield holds exactly one user.
		if (m_shieldInstance != null)
		{
			Destroy(m_shieldInstance.gameObject);
			Game.Instance.Camera.RemoveDepthTextureUser();
		}

		Game.Instance.Camera.AddDepthTextureUser();

		m_shieldInstance = Instantiate(m_shieldPrefab);
		m_shieldInstance.GetComponent<Animator>().SetTrigger("WarmUp");

		if (m_weaponNode != null)
		{
			m_shieldInstance.transform.position = m_weaponNode.transform.position + m_shieldPrefab.transform.position;
			m_shieldInstance.transform.rotation = m_weaponNode.transform.rotation;
		}

		// Only the local player's car gets a timer, so HasShield reports false for other cars even
		// while their shield is visible.
		if (this == Car.LocalPlayerCar)
		{
			m_shieldTimer = time;
		}

		m_propAudio.m_shieldLoopAudioLink.PlayLoop(transform, ref m_shieldLoopLink);

	}
	
	public bool HasShield
	{
		get
		{
			return m_shieldTimer != 0.0f;
		}
	}

	private void DestroyShield()
	{
		// The depth-texture user is released only when a shield instance exists, which matches the
		// single AddDepthTextureUser call in DeployShield. The instance plays its End animation
		// and removes itself 2.5 seconds later.
		if (m_shieldInstance != null)
		{
			if (Game.Instance != null && Game.Instance.Camera != null)
				Game.Instance.Camera.RemoveDepthTextureUser();

			m_shieldInstance.GetComponent<Animator>().SetTrigger("End");

			SelfDestroy d	 = m_shieldInstance.gameObject.AddComponent<SelfDestroy>();
			d.m_time		 = 2.5f;

			m_shieldInstance = null;

			m_shieldLoopLink.Stop();
			m_propAudio.m_shieldEndAudioLink.Play(transform, false);
		}
	}

	// returns true if this car is fully loaded
	private bool CheckMeshesLoading()
	{
		// shared parts
		if (m_carStandardParts == null && !CheckStandardPartLoading())
			return false;

		// chassis
		if (!m_chassisLoaded && !CheckChassisLoading())
			return false;

		// body
		if(!m_bodyLoaded && !CheckBodyLoading())
			return false;

		// Reached only after all three stages report loaded, so the wheel nodes and standard part
		// prefabs that the next call reads are available.
		ApplyBRDF();
		EnsureAxlesAndSuspension();

		m_meshesLoaded = true;
		return true;
	}

	/// <summary>
	/// Each step is guarded by a null check, so repeated calls after loading build the axles and
	/// springs only once.
	/// </summary>
	private void EnsureAxlesAndSuspension()
	{

		if (m_axles == null)
		{

			m_axles = new Transform[2];

			Vector3 pos;
			Quaternion ori;

			// The back axle is placed and oriented along the line between the two back wheel
			// nodes, and the front axle does the same with the front pair.
			MathExtensions.GetOrientationBetweenTwoPoints(
				GetWheel(CarWheel.Index.BackLeft).NodePosition, 
				GetWheel(CarWheel.Index.BackRight).NodePosition, out pos, out ori);

			m_axles[0] = GameObject.Instantiate(m_carStandardPartsAxle, pos, ori, m_chassisNode);
			m_axles[0].name = "Axle (back)";

			SetShadowMode(m_axles[0].GetComponent<MeshRenderer>());

			// The ghost copy is parented to the axle with its world pose kept. It is deactivated
			// for the masked UI list, where the axle materials also get masking; the .material
			// calls there give each renderer its own material instance.
			GameObject g = GameObject.Instantiate(m_axles[0].gameObject, m_axles[0], true);
			g.name = "Ghost";

			if (ForMaskedUIList)
				g.SetActive(false);

			MathExtensions.GetOrientationBetweenTwoPoints(
				GetWheel(CarWheel.Index.FrontLeft).NodePosition, 
				GetWheel(CarWheel.Index.FrontRight).NodePosition,  out pos, out ori);

			m_axles[1] = GameObject.Instantiate(m_carStandardPartsAxle, pos, ori, m_chassisNode);
			m_axles[1].name = "Axle (front)";
			SetShadowMode(m_axles[1].GetComponent<MeshRenderer>());

			g = GameObject.Instantiate(m_axles[1].gameObject, m_axles[1], true);
			g.name = "Ghost";
			
			if(ForMaskedUIList)
				g.SetActive(false);

			if (ForMaskedUIList)
			{
				ApplyMaskingToMaterial(m_axles[0].GetComponent<MeshRenderer>().material);
				ApplyMaskingToMaterial(m_axles[1].GetComponent<MeshRenderer>().material);
			}
		}

		if (m_suspension == null)
		{

			m_suspension = new Transform[4];

			for (CarWheel.Index i = CarWheel.Index.First; i < CarWheel.Index.Max; i++)
			{
				Vector3 pos;
				Quaternion ori;

				// The spring's lower end sits off the wheel node along its right vector by
				// m_suspensionSpringOffset. The spring is then oriented between that point and the
				// matching suspension anchor.
				Vector3 end = GetWheel(i).NodePosition + GetWheel(i).NodeRight * m_propVisual.m_suspensionSpringOffset;

				MathExtensions.GetOrientationBetweenTwoPoints(end, m_suspensionVisual[(int)i].position, out pos, out ori);

				m_suspension[(int)i] = GameObject.Instantiate(m_carStandardPartsSuspension, pos, ori, m_chassisNode);

				m_suspension[(int)i].name = "Suspension (" + i.ToString() + ")";

				Vector3 scale = m_suspension[(int)i].localScale;

				// The spring is stretched along z to 80% of the gap; for example, a 1.5 gap gives
				// a z scale of 1.2.
				scale.z = Vector3.Distance(m_suspensionVisual[(int)i].position, end) * 0.8f;

				m_suspension[(int)i].localScale = scale;

				SetShadowMode(m_suspension[(int)i].GetComponent<MeshRenderer>());

				if (ForMaskedUIList)
				{
					ApplyMaskingToMaterial(m_suspension[(int)i].GetComponent<MeshRenderer>().material);
				}
			}
		}
	}

	#region UPGRADES
	private void UpdateUpgradePFX()
	{
		// The armour effect stays on while this timeout is still above zero.
		MathExtensions.TimerTowardsZero(ref m_armourTimeout);
		
		if(HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot.Regen))
			SetPFXEnabled(Upgrade.UpgradeFunction.Slot.Regen, m_healing && !m_dead);

		if (HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot.Armour))
			SetPFXEnabled(Upgrade.UpgradeFunction.Slot.Armour, m_armourTimeout != 0.0f);
	}
	#endregion

	private bool CheckStandardPartLoading()
	{
		// Returns false until a request exists and all three requests are done. It then caches the
		// Axle and Suspension children and the child lists of both wheel prefab assets; these are
		// asset transforms, not scene instances.
		if (m_carStandardPartsRequest == null)
			return false;

		if (m_carStandardPartsRequest.isDone && m_wheelPartsRequest.isDone && m_monsterWheelPartsRequest.isDone)
		{
			// node
			m_carStandardParts = m_carStandardPartsRequest.asset as Transform;

			m_carStandardPartsAxle = m_carStandardParts.FindChild("Axle");
			m_carStandardPartsSuspension = m_carStandardParts.FindChild("Suspension");

			m_wheelParts = new Transform[(m_wheelPartsRequest.asset as Transform).childCount];

			for (int i = 0; i < m_wheelParts.Length; i++)
			{
				m_wheelParts[i] = (m_wheelPartsRequest.asset as Transform).GetChild(i);
			}

			m_monsterWheelParts = new Transform[(m_monsterWheelPartsRequest.asset as Transform).childCount];

			for (int i = 0; i < m_monsterWheelParts.Length; i++)
			{
				m_monsterWheelParts[i] = (m_monsterWheelPartsRequest.asset as Transform).GetChild(i);
			}
		}
		else
			return false;

		return true;
	}

	public Mesh ShadowMesh
	{
		get { return m_shadowMesh; }
	}

	private bool CheckChassisLoading()
	{
		if (m_chassisLoadRequest == null)
			return false;

		// Once the request is done, the chassis is instantiated and its mesh shadow modes are set.
		// It is parented under the car with its local transform kept, and named after the last
		// path segment, so "A/B/Name" becomes "Chassis (Name)".
		if (m_chassisLoadRequest.isDone)
		{
			m_chassisLoaded = true;

			Transform node = m_chassisLoadRequest.asset as Transform;
			m_chassisNode = Instantiate(node);

			SetShadowMode(m_chassisNode.GetComponent<MeshRenderer>());
			foreach (var mr in m_chassisNode.gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				SetShadowMode(mr);
			}

			m_chassisNode.SetParent(transform, false);
			m_chassisNode.name = "Chassis (" + m_chassisName.Substring(m_chassisName.LastIndexOf('/') + 1) + ")";

			// The target ring and its arrow move under the chassis while keeping their world pose,
			// so they follow the chassis from now on.
			m_targetRing.transform.SetParent(m_chassisNode, true);
			m_targetRing.GetComponent<TargetRingNewAnimations>().m_arrow.transform.SetParent(m_chassisNode, true);

			m_rotationNode = FindNodeInChassis("DiffNode");
			m_weaponNode = FindNodeInChassis("Weapon");

			m_damageNode = FindNodeInChassis("Damage");

			// The parent of the damage effects is snapped to the origin of the chassis Damage
			// node.
			m_damageVisualEffects[0].transform.parent.SetParent(m_damageNode, true);
			m_damageVisualEffects[0].transform.parent.localPosition = Vector3.zero;

			GetWheel(CarWheel.Index.FrontLeft).SetNodes(FindNodeInChassis("WheelFrontL"), FindNodeInChassis("WheelFrontSkidL"), FindNodeInChassis("Shadow_WheelFrontL"));
			GetWheel(CarWheel.Index.FrontRight).SetNodes(FindNodeInChassis("WheelFrontR"), FindNodeInChassis("WheelFrontSkidR"), FindNodeInChassis("Shadow_WheelFrontR"));
			GetWheel(CarWheel.Index.BackLeft).SetNodes(FindNodeInChassis("WheelBackL"), FindNodeInChassis("WheelBackSkidL"), FindNodeInChassis("Shadow_WheelBackL"));
			GetWheel(CarWheel.Index.BackRight).SetNodes(FindNodeInChassis("WheelBackR"), FindNodeInChassis("WheelBackSkidR"), FindNodeInChassis("Shadow_WheelBackR"));

			// The shadow mesh is read before the node may be hidden for the masked UI list, so
			// ShadowMesh is still set in that case.
			m_shadowMesh = FindNodeInChassis("Shadow_Body").GetComponent<MeshFilter>().sharedMesh;

			if (ForMaskedUIList)
				FindNodeInChassis("Shadow_Body").gameObject.SetActive(false);

			m_brakeLightNodeL = FindNodeInChassis("BrakeLightL");
			m_brakeLightNodeR = FindNodeInChassis("BrakeLightR");

			// Wheels are applied only after all four wheel nodes are bound above.
			SetWheels(m_wheelIndex);

			if (m_disabledForROI)
				m_chassisNode.gameObject.SetActive(false);
		}
		else
			return false;

		return true;
		
	}

	public void InstantRemoveHealthEffects()
	{
		foreach (var v in m_damageVisualEffects)
			v.SetActive(false);
	}

	public Transform WeaponNode
	{
		get { return m_weaponNode;  }
	}

	public Collider BodyMeshCollider
	{
		get { return m_meshBodyCollider;  }
	}

	public Transform BodyMeshColliderHome
	{
		get { return m_meshBodyColliderHome; }
	}

	public Transform Body
	{
		get { return m_bodyNode;  }
	}

	public int ComponentCountTotal
	{
		get { return m_components.Length; }
	}

	public int ComponentCountActive
	{
		// Counts only entries that are non-null and have a node, which is the same filter
		// ComponentActive uses for its indexing.
		get 
		{
			int i = 0;
			foreach(var c in m_components)
			{
				if (c == null)
					continue;

				if (c.m_node != null)
					++i;
			}

			return i; 
		}
	}

	public Transform Component(int index)
	{
		// An index past the end, or an empty slot, returns null.
		if (index >= m_components.Length)
			return null;

		if (m_components[index] == null)
			return null;

		return m_components[index].m_node;
	}

	/// <summary>
	/// A leaf node uses its own renderer's bounds centre, and a node with children uses its first
	/// child's renderer. When neither has a renderer, the result is Vector3.zero.
	/// </summary>
	public Vector3 ComponentCenter(int index)
	{
		if (index >= m_components.Length)
			return Vector3.zero;

		if (m_components[index] == null)
			return Vector3.zero;

		if (m_components[index].m_node == null)
			return Vector3.zero;

		if (m_components[index].m_node.transform.childCount == 0 && m_components[index].m_node.transform.GetComponent<MeshRenderer>() != null)
		{
			return m_components[index].m_node.transform.GetComponent<MeshRenderer>().bounds.center;
		}
		else if (m_components[index].m_node.transform.childCount != 0 && m_components[index].m_node.transform.GetChild(0).GetComponent<MeshRenderer>() != null)
		{
			return m_components[index].m_node.transform.GetChild(0).GetComponent<MeshRenderer>().bounds.center;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Returns the index-th component that has a node, skipping gaps; for example, entries [A,
	/// null, B without a node, C] with index 1 return C.
	/// </summary>
	public Transform ComponentActive(int index)
	{
		int ii = 0;
		for(int i = 0; i < m_components.Length; ++i)
		{
			if (m_components[i] == null)
				continue;

			if(m_components[i].m_node != null)
			{
				if(index == ii)
				{
					return m_components[i].m_node;
				}

				++ii;
			}
		}

		return null;
	}

	public Transform SuspensionSpring(int index)
	{
		return m_suspension[index];
	}

	public Transform BackAxle()
	{
		return m_axles[0];
	}

	public Transform FrontAxle()
	{
		return m_axles[1];
	}

	/// <summary>
	/// Health runs from 0 to 3. Level 3 has no effect, and any lower level h uses effect slot 2 -
	/// h, so level 2 maps to slot 0 and level 0 to slot 2. The old level's particles are stopped
	/// and the new level's are started.
	/// </summary>
	public void UpdateDamageVisual()
	{
		if (m_networkCurrentHealth == m_networkDesiredHealth)
			return;

		if (m_networkCurrentHealth != 3)
		{
			m_damageVisualEffects[2 - m_networkCurrentHealth].GetComponent<ParticleSystem>().Stop();
			ParticleSystem.EmissionModule emission = m_damageVisualEffects[2 - m_networkCurrentHealth].GetComponent<ParticleSystem>().emission;
			emission.enabled = false;
			foreach (ParticleSystem c in m_damageVisualEffects[2 - m_networkCurrentHealth].GetComponentsInChildren<ParticleSystem>())
			{
				c.Stop();
				emission = c.emission;
				emission.enabled = false;
			}
		}

		// Update cache
		m_networkCurrentHealth = m_networkDesiredHealth;

		if (m_networkDesiredHealth != 3)
		{
			m_damageVisualEffects[2 - m_networkDesiredHealth].SetActive(true);
			ParticleSystem.EmissionModule emission = m_damageVisualEffects[2 - m_networkDesiredHealth].GetComponent<ParticleSystem>().emission;
			emission.enabled = true;
			m_damageVisualEffects[2 - m_networkDesiredHealth].GetComponent<ParticleSystem>().Play();
			foreach (ParticleSystem c in m_damageVisualEffects[2 - m_networkDesiredHealth].GetComponentsInChildren<ParticleSystem>())
			{
				emission = c.emission;
				emission.enabled = true;
				c.Play();
			}

			// At health 0, wheel sparks are attached to the current sparks wheel, provided that
			// wheel and its node exist.
			if (m_networkDesiredHealth == 0 && GetWheel(GetCurrentWheelSparksNode()) != null && GetWheel(GetCurrentWheelSparksNode()).Node != null)
			{
				m_wheelSparks = Instantiate(m_propVisual.m_wheelDamageEffect, GetWheel(GetCurrentWheelSparksNode()).Node);
				m_wheelSparks.localPosition = Vector3.zero;
				m_wheelSparks.localRotation = Quaternion.identity;
			}

		}

		// Leaving health 0 removes any sparks spawned earlier.
		if (m_networkDesiredHealth != 0 && m_wheelSparks != null)
		{
			Destroy(m_wheelSparks.gameObject);
			m_wheelSparks = null;
		}
	}

	/// <summary>
	/// The renderable body mesh is the body's first child when it has one, otherwise the body node
	/// itself.
	/// </summary>
	public Transform GetBodyMeshMeshObject()
	{
		if(m_bodyNode.childCount == 0)
		{
			return m_bodyNode;
		}
		else
		{
			return m_bodyNode.GetChild(0);
		}
	}

	public void RegisterHitEffect(Transform effect)
	{
		m_registeredHitEffects.Add(effect);
	}

	public void UnregisterHitEffect(Transform effect)
	{
		m_registeredHitEffects.Remove(effect);
	}
}
