/*
 * Swaps a car's body and its add-on components as they finish loading, and merges their meshes so
 * the car renders and moves as one piece. UpdateFromGarageInfo takes a garage definition and
 * starts the asynchronous loads through LoadChassis, LoadBody, SetWheels and LoadComponent.
 * CheckBodyLoading and CheckComponentLoading are then polled to finish those loads. When a body
 * swap finishes, the shared attachment nodes (brake lights, weapon, suspension markers, aerial,
 * damage and components) move from the old body back to the chassis. The old body is destroyed,
 * and the nodes are re-parented under the new one. Component meshes are merged into the body mesh
 * and a single-submesh ghost mesh, or they are instantiated as separate child objects when merging
 * is not possible.
 */
using UnityEngine;

using System.Collections.Generic;



public partial class Car : MonoBehaviour
{
    // Make sure all loaded parts are put into the correct positions.
    bool CheckBodyLoading()
    {
        // With no body request there is nothing to place yet, so the method reports false.
        if (m_bodyLoadRequest == null)
        {
            return false;
        }

        // Both requests must be complete, because the chassis supplies the "Body", suspension and
        // aerial marker nodes that the body setup looks up. Until then the else branch returns
        // false, and the method can be called again later.
        if (m_chassisLoadRequest.isDone && m_bodyLoadRequest.isDone)
        {
                // A non-null m_bodyNode means an earlier body is in place. Nodes that were moved
                // onto it must be handed back to the chassis before it is destroyed, or they would
                // be destroyed along with it.
                if (m_bodyNode != null)
                {
                    // This adds back the chassis "Body" offset that the child loop near the end
                    // subtracted when this body was built. For example, with an offset of (0, 0.5,
                    // 0), a child stored at (0, -0.5, 0) returns to (0, 0, 0).
                    Vector3 offset = FindNodeInChassis("Body").localPosition;
                    for (int ii = 0; ii < m_bodyNode.childCount; ii++)
                    {
                        m_bodyNode.GetChild(ii).localPosition += offset;
                    }
                    // Destroy existing car body.
                    m_brakeLightNodeL.SetParent(m_chassisNode, false);
                    // Passing false keeps each node's local values, so it sits under the chassis
                    // as it did before. The later FindNodeInChassis calls can then find these
                    // nodes again. Shadow_Body passes true so it keeps its world placement
                    // instead.
                    m_brakeLightNodeR.SetParent(m_chassisNode, false);
                    m_weaponNode.SetParent(m_chassisNode, false);
                    FindNodeInBody("Shadow_Body").SetParent(m_chassisNode, true);
                    m_suspensionVisual[0].SetParent(m_chassisNode, false);
                    m_suspensionVisual[3].SetParent(m_chassisNode, false);
                    FindNodeInBody("SuspensionFrontLeft").SetParent(m_chassisNode, false);
                    FindNodeInBody("SuspensionBackRight").SetParent(m_chassisNode, false);

                    // The aerial base goes to the car's own root rather than the chassis and keeps
                    // its world position. The new body reclaims it further down.
                    m_aerialBase.transform.SetParent(this.gameObject.transform, true);

                    FindNodeInBody("Aerial").SetParent(m_chassisNode, false);
                    FindNodeInBody("Damage").SetParent(m_chassisNode, false);

                    // Components are parented to the body, so they are lifted off as well. This
                    // lets them survive the Destroy below and be re-parented onto the new body.
                    foreach (var component in m_components)
                    {
                        if (component != null && component.m_node != null)
                        {
                            component.m_node.SetParent(m_chassisNode, false);
                        }
                    }

                    Object.Destroy(m_bodyNode.gameObject);
                    
                }
                // Set up new car body.
                m_bodyLoaded = true;
                // The loaded asset is expected to be a Transform prefab. It is instantiated under
                // the chassis and keeps its authored local values.
                Transform resource = m_bodyLoadRequest.asset as Transform;
                m_bodyNode = Instantiate(resource, m_chassisNode, false);
                m_bodyNode.gameObject.layer = Layers.Car;
                
                // The collider home now points at the new body. The BoxCollider itself is the one
                // on this car's own GameObject.
                m_meshBodyColliderHome = m_bodyNode;
                m_meshBodyCollider = GetComponent<BoxCollider>();
                
                SetShadowMode(m_bodyNode.GetComponent<MeshRenderer>());

                foreach (var renderer in m_bodyNode.gameObject.GetComponentsInChildren<MeshRenderer>())
                {
                    SetShadowMode(renderer);
                }

                GetBodyMeshMeshObject().GetComponent<MeshRenderer>().receiveShadows = false;
                
                m_bodyRenderer = GetBodyMeshMeshObject().GetComponent<MeshRenderer>();
                                
                // Only the part after the last '/' is kept. For example, "CarModels/Truck/BodyB"
                // becomes "Body (BodyB)". With no '/', LastIndexOf gives -1, so the whole name is
                // used.
                m_bodyNode.name = "Body (" + m_bodyName.Substring(m_bodyName.LastIndexOf('/') + 1) + ")";

                // Possibly apply custom car material that has paint.
                Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;

                for (int ii = 0; ii < materials.Length; ii++)
                {
                    // Matching is by name prefix. If several slots match, m_carPaintMaterial ends
                    // up holding the clone made for the last one.
                    if (materials[ii].name.StartsWith("CarPaint"))
                    {
                        // Copy it so don't change the prefab.
                        m_carPaintMaterial = new Material(materials[ii]);

                        ApplyMaskingToMaterial(m_carPaintMaterial);

                        materials[ii] = m_carPaintMaterial;
                    }
                    else if (materials[ii].name.StartsWith("CarWindshield"))
                    {
                        m_windshieldMaterial = new Material(materials[ii]);

                        ApplyMaskingToMaterial(m_windshieldMaterial);

                        materials[ii] = m_windshieldMaterial;
                    }
                    else
                    {
                        // Other materials are cloned only for UI cars, so the masking change never
                        // reaches the shared asset material.
                        if (ForUI)
                        {
                            Material standardMaterial = new Material(materials[ii]);
                            ApplyMaskingToMaterial(standardMaterial);
                            materials[ii] = standardMaterial;
                        }
                    }
                }

                GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = materials;

                
                // The chassis "Body" offset is read here and later subtracted from every child of
                // the new body. The same amount is added back at the start of the next body swap.
                Vector3 prevBodyNodeOffset = FindNodeInChassis("Body").localPosition;
                m_initialBodyOffset = m_bodyNode.transform.localPosition;

                // Passing true keeps world positions, so each node stays where the chassis placed
                // it while now following the body.
                m_brakeLightNodeL.SetParent(m_bodyNode, true);
                m_brakeLightNodeR.SetParent(m_bodyNode, true);
                m_weaponNode.SetParent(m_bodyNode, true);
                // Only the front-left and back-right markers exist in the chassis. The other
                // suspension points are derived from this diagonal pair.
                Transform suspensionFront = FindNodeInChassis("SuspensionFrontLeft");
                Transform suspensionBack = FindNodeInChassis("SuspensionBackRight");
                suspensionFront.SetParent(m_bodyNode, true);
                suspensionBack.SetParent(m_bodyNode, true);
                m_damageNode.SetParent(m_bodyNode, true);
                FindNodeInChassis("Shadow_Body").SetParent(m_bodyNode, true);

                FindNodeInChassis("Aerial").SetParent(m_bodyNode, false);
                m_aerialBase.transform.SetParent(m_bodyNode, false);
                // A definition aerial of -1 means no aerial, so the base is hidden. A topper mesh
                // is assigned only when Bootstrap exists and the index is within the Aerials item
                // list.
                m_aerialBase.gameObject.SetActive(m_carDefinition.m_aerial != -1);
                if (m_carDefinition.m_aerial != -1 && Bootstrap.Instance != null && m_carDefinition.m_aerial < Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count)
                {
                    m_aerialTopper.sharedMesh = Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials)[m_carDefinition.m_aerial].m_mesh;
                    // In a masked UI list, both aerial segments and the topper switch to the
                    // masked material.
                    if (ForMaskedUIList)
                    {
                        m_aerialBase.GetComponent<aerialBase>().m_segments[0].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                        m_aerialBase.GetComponent<aerialBase>().m_segments[1].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                        m_aerialTopper.transform.GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                    }
                }
                // The aerial base is snapped to the world position of the Aerial marker now under
                // the body.
                m_aerialBase.transform.position = FindNodeInBody("Aerial").transform.position;

                // Left and right take x from the front-left and back-right markers, front and back
                // take z, and the other axes are averaged. For example, with front-left (-0.8,
                // 0.3, 1.4), back-right (0.8, 0.2, -1.2) and Average giving the midpoint: left is
                // (-0.8, 0.25, 0.1), right is (0.8, 0.25, 0.1), front is (0, 0.25, 1.4) and back
                // is (0, 0.25, -1.2).
                m_suspensionLeft = new Vector3(suspensionFront.localPosition.x, MathExtensions.Average(suspensionBack.localPosition.y, suspensionFront.localPosition.y), MathExtensions.Average(suspensionBack.localPosition.z, suspensionFront.localPosition.z));
                m_suspensionRight = new Vector3(suspensionBack.localPosition.x, MathExtensions.Average(suspensionBack.localPosition.y, suspensionFront.localPosition.y), MathExtensions.Average(suspensionBack.localPosition.z, suspensionFront.localPosition.z));
                m_suspensionFront = new Vector3(MathExtensions.Average(suspensionBack.localPosition.x, suspensionFront.localPosition.x), MathExtensions.Average(suspensionBack.localPosition.y, suspensionFront.localPosition.y), suspensionFront.localPosition.z);
                m_suspensionBack = new Vector3(MathExtensions.Average(suspensionBack.localPosition.x, suspensionFront.localPosition.x), MathExtensions.Average(suspensionBack.localPosition.y, suspensionFront.localPosition.y), suspensionBack.localPosition.z);

                // Slots 0 (front-left) and 3 (back-right) come from the chassis. Slots 1 and 2 are
                // new empty objects that mirror them across x. For example, slot 0 at (-0.7, 0.1,
                // 1.3) puts slot 1 at (0.7, 0.1, 1.3).
                m_suspensionVisual[0] = FindNodeInChassis("Visual_SuspensionFrontLeft");
                m_suspensionVisual[0].SetParent(m_bodyNode, true);
                m_suspensionVisual[3] = FindNodeInChassis("Visual_SuspensionBackRight");
                m_suspensionVisual[3].SetParent(m_bodyNode, true);
                m_suspensionVisual[1] = new GameObject("Visual_SuspensionFrontRight").transform;
                m_suspensionVisual[1].transform.SetParent(m_suspensionVisual[0].parent, false);
                m_suspensionVisual[1].transform.localPosition = new Vector3(-m_suspensionVisual[0].localPosition.x, m_suspensionVisual[0].localPosition.y, m_suspensionVisual[0].localPosition.z);
                m_suspensionVisual[2] = new GameObject("Visual_SuspensionBackLeft").transform;
                m_suspensionVisual[2].transform.SetParent(m_suspensionVisual[0].parent, false);
                m_suspensionVisual[2].transform.localPosition = new Vector3(-m_suspensionVisual[3].localPosition.x, m_suspensionVisual[3].localPosition.y, m_suspensionVisual[3].localPosition.z);

                // The mean of the four points works out to the midpoint of the two markers. In the
                // example above that is (0, 0.25, 0.1), which is subtracted from the body's
                // starting local position.
                m_initialBodyOffset -= (m_suspensionLeft + m_suspensionRight + m_suspensionFront + m_suspensionBack) / 4f;

                // UpdateSuspension runs only after the suspension points and the initial offset
                // above have been set.
                UpdateSuspension();

                // Perk slots, perks and monster mode are applied again, because the body they were
                // applied to has just been replaced.
                SetPerkSlots(m_carDefinition.m_perkSlots);
                SetPerks(m_carDefinition.m_perks);

                if(m_carDefinition.m_isMonster){
                    ForceMonster();
                }

                // Adds a ghost mesh to let us move the car at the proper height without having to worry if the wheels or the body are taller
                foreach (var component in m_components)
                {
                    // Components are re-parented onto the new body with their local values kept,
                    // matching how they were parked on the chassis.
                    if (component != null && component.m_node != null)
                    {
                        component.m_node.SetParent(m_bodyNode, false);
                    }
                }

                // Any previous ghost is destroyed first, so at most one ghost exists under the
                // body.
                if(m_ghostObject != null){
                    Destroy(m_ghostObject);
                }

                // Create a Ghost!
                if(!m_forUI){
                    // The ghost is a clone of the body mesh object, parented under it with an
                    // identity local transform, so it overlaps the body exactly. UI cars get no
                    // ghost.
                    m_ghostObject = Instantiate(GetBodyMeshMeshObject().gameObject, GetBodyMeshMeshObject(), false);
                    m_ghostObject.name = "Ghost";
                    m_ghostObject.transform.localPosition = Vector3.zero;
                    m_ghostObject.transform.localScale = Vector3.one;
                    m_ghostObject.transform.localRotation = Quaternion.identity;

                    if(ForMaskedUIList) m_ghostObject.gameObject.SetActive(false);

                    // The ghost gets a single-submesh copy of the body mesh. Only its first
                    // material is kept to match that one submesh, and its vertex colours are set
                    // by ColoriseBodyGhost.
                    m_ghostMesh = MergedSubmeshes(m_ghostObject.GetComponent<MeshFilter> ().sharedMesh);
                    m_ghostObject.GetComponent<MeshFilter> ().sharedMesh = m_ghostMesh;
                    m_ghostObject.GetComponent<MeshRenderer>().sharedMaterials = new[] { m_ghostObject.GetComponent<MeshRenderer>().sharedMaterials[0] };
                    m_ghostObject.GetComponent<MeshRenderer>().receiveShadows = false;

                    ColoriseBodyGhost(m_ghostMesh);
                }

            // Every child of the new body, including the nodes just re-parented, is shifted by the
            // chassis "Body" offset and moved to the Car layer.
            for (int ii = 0; ii < m_bodyNode.childCount; ii++)
            {
                m_bodyNode.GetChild(ii).localPosition -= prevBodyNodeOffset;
                m_bodyNode.GetChild(ii).gameObject.layer = Layers.Car;
            }

            // Paint and decal are applied once per car, while windshield colour and decal index
            // are reapplied on every body load.
            if (!m_appliedPaint)
            {
                ApplyPaintAndDecal();
            }

            SetWindshieldColor (m_carDefinition.m_windshield);
            SetDecal (m_decalIndex);

            // should ony load the texture when not in the car garage
            if (Bootstrap.Instance != null) {
                // The dirtiness texture is taken from the owner dirtiness map, indexed by the
                // definition's owner count.
                SetDirtiness (Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap [m_carDefinition.m_owners].m_texture);
        

                // A colour of -1 selects slider mode 1. Otherwise the paint type of the chosen
                // paint entry, cast to int, selects the mode.
                if (m_carDefinition.m_color == -1) {
                    SetMaterialSliders (1);
                } else {
                    SetMaterialSliders ((int)PropVisual.m_paintInfo [m_carDefinition.m_color].m_paintType);
                }
            }
        }
        else
        {
            return false;
        }
        // True means the body has been fully set up during this call.
        return true;
    }




    #region Vehicle Conditions
    void UpdateBrakeLights()
    {
        // Cars shown in a masked UI list never show brake lights.
        if (ForMaskedUIList)
        {
            m_brakeLightNodeL.gameObject.SetActive(false);
            m_brakeLightNodeR.gameObject.SetActive(false);
            return;
        }

        if (m_isLocal)
        {
            // A local car lights its brakes only after it has moved at least once, and then while
            // braking or while physics is on and the speed is exactly 0.
            m_brakeLightNodeL.gameObject.SetActive(m_everMoved && (m_isBraking || (m_physicsOn && m_velocity == 0f)));
            m_brakeLightNodeR.gameObject.SetActive(m_everMoved && (m_isBraking || (m_physicsOn && m_velocity == 0f)));
        }
        else
        {
            // A remote car has no braking flag to check here, so its brake lights follow only
            // whether the speed is exactly 0.
            m_brakeLightNodeL.gameObject.SetActive(m_velocity == 0f);
            m_brakeLightNodeR.gameObject.SetActive(m_velocity == 0f);
        }
    }
    #endregion


    #region Setting Up Vehicle
    public void UpdateFromGarageInfo(CarInstanceDefinition definition)
    {
        // A definition without a make and model leaves the car unchanged.
        if (definition == null || definition.m_carMakeAndModel == null)       // Incomplete information, cannot create this car
        {
            return;
        }

        // The definition is stored before the make-and-model check, so it is kept even when that
        // check returns early.
        m_carDefinition = definition;

        if (m_currentMakeAndModel != null && definition.m_carMakeAndModel != m_currentMakeAndModel)
        {
            Debug.LogError("Changing MakeAndModel is not supported - create a new car instead!");
            return;
        }

        // The first definition applied fixes the make and model for the lifetime of this car.
        if (m_currentMakeAndModel == null)
        {
            m_currentMakeAndModel = definition.m_carMakeAndModel;
        }
        if (m_currentMakeAndModel == null)     // This really shouldn't be possible by this point, but whatevs.
        {
            return;
        }
        if (IsDisabledForROI)
        {
            return;
        }

        // The component array is sized once from the make and model's component list. This relies
        // on that list staying the same, which the make-and-model check above enforces.
        if (m_components == null)
        {
            m_components = new ComponentWrapper[m_currentMakeAndModel.m_components.Count];
        }

        if (!m_chassisLoaded)
        {
            LoadChassis("CarModels/" + m_currentMakeAndModel.m_chassis);
        }

        // The body reloads only when the index changes. An index past the end loads body 0, but
        // m_bodyIndex still records the requested value. For example, requesting body 5 with 3
        // bodies loads bodyData[0], stores 5, and does not reload when 5 is requested again.
        if (m_bodyIndex != definition.m_body)
        {
            int bodyIndex = definition.m_body;
            if (bodyIndex >= m_currentMakeAndModel.m_bodyData.Count)
            {
                bodyIndex = 0;
            }
            LoadBody("CarModels/" + m_currentMakeAndModel.m_bodyData[bodyIndex].m_path);
            m_bodyIndex = definition.m_body;
        }

        if (m_wheelIndex != definition.m_wheels)
        {
            SetWheels(definition.m_wheels);
        }

        SetPerkSlots(definition.m_perkSlots);
        SetPerks(definition.m_perks);

        // Monster mode and aerial state are applied here only when both parts are already loaded.
        // Otherwise CheckBodyLoading applies them once the body finishes.
        if(m_bodyLoaded && m_chassisLoaded){
            if(m_carDefinition.m_isMonster){
                ForceMonster();
            }
            
            if (definition.m_aerial == -1){
                m_aerialBase.SetActive(false);
            } else {
                m_aerialBase.SetActive(true);
                if (Bootstrap.Instance != null && definition.m_aerial < Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count)
                    m_aerialTopper.sharedMesh = Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials)[definition.m_aerial].m_mesh;
                if(ForMaskedUIList){
                    m_aerialBase.GetComponent<aerialBase>().m_segments[0].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                    m_aerialBase.GetComponent<aerialBase>().m_segments[1].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                    m_aerialTopper.transform.GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                }
            }
        }
        
        // Set up components.
        for (int ii = 0; ii < m_currentMakeAndModel.m_components.Count; ii++)
        {
            // A slot loads when it is empty and the definition wants a part, or when the loaded
            // index differs from the wanted one. A wanted index of -1 removes the part.
            if (m_components[ii] == null && definition.m_components[ii] != -1)		// Don't have this one loaded, so load it now.
            {
                LoadComponent(ii, definition.m_components[ii]);
            }
            else if (m_components[ii] != null && m_components[ii].m_index != definition.m_components[ii])	// Need a new one?
            {
                LoadComponent(ii, definition.m_components[ii]);
            }
        }
        // UI cars reapply paint and decal on every update, not only on first body load.
        if (m_forUI)
        {
            ApplyPaintAndDecal();
        }

        SetWindshieldColor (m_carDefinition.m_windshield);

        // Without a Bootstrap instance, the dirtiness texture is passed as null.
        SetDirtiness (Bootstrap.Instance == null ? null : Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap [m_carDefinition.m_owners].m_texture);
        if (m_carDefinition.m_color == -1) {
            SetMaterialSliders (1);
        } else {
            SetMaterialSliders ((int)PropVisual.m_paintInfo [m_carDefinition.m_color].m_paintType);
        }
        // The definition's suspension value is an integer cast directly to the SuspensionHeight
        // enum.
        m_suspensionHeight = (PropCarSuspension.SuspensionHeight)definition.m_suspension;
    }


    #region Asset Loading
    /// <summary>
    /// An index of -1 hides and destroys the slot's node. Any other index starts an asynchronous
    /// Resources load under "CarModels/".
    /// </summary>
    public void LoadComponent(int slot, int index)
    {
        if (index == -1)
        {
            if (m_components[slot] != null && m_components[slot].m_node != null)
            {
                m_components[slot].m_node.gameObject.SetActive(false);
                Object.Destroy(m_components[slot].m_node.gameObject);
                m_components[slot].m_index = index;
            }
        }
        else
        {
            if (m_components[slot] == null)
            {
                m_components[slot] = new ComponentWrapper();
            }

            // While a request for this slot is still in flight, a new index is ignored, and the
            // pending load keeps its own index.
            if (m_components[slot].m_request != null) return;
            m_components[slot].m_name = "CarModels/" + m_currentMakeAndModel.m_components[slot].m_components[index].m_path;
            m_components[slot].m_request = Resources.LoadAsync<Transform>(m_components[slot].m_name);
            m_components[slot].m_index = index;
        }
    }

    public void CheckComponentLoading()
    {
        // First pass: if any component request is unfinished, nothing is applied yet, so every
        // pending component is applied together in one call.
        for (int ii = 0; ii < m_components.Length; ii++)
        {
            ComponentWrapper item = m_components[ii];

            if (item == null) continue;

            if (item.m_request != null && !item.m_request.isDone)
            {
                return;
            }
        }

        bool doReupload = false;
        bool doBodyReupload = false;

        for (int ii = 0; ii < m_components.Length; ii++)
        {
            ComponentWrapper item = m_components[ii];
            if (item == null)
            {
                continue;
            }
            if (item.m_request != null && item.m_request.isDone)
            {
                // A finished request replaces whatever node the slot had before.
                if (item.m_node != null)
                {
                    item.m_node.gameObject.SetActive(false);
                    Object.Destroy(item.m_node.gameObject);
                }
                if (item.m_request.asset == null)
                {
                    Debug.LogError("Failed to load component " + item.m_name + ", check to make sure it exists!");

                    // Assign null so we stop continually trying to load this thing that doesn't exist
                    item.m_request = null;
                }
                else
                {
                    item.m_resource = item.m_request.asset as Transform;
                    item.m_request = null;

                    bool forceComposite = false;
                    // UI cars always instantiate components as separate objects instead of merging
                    // them into the body mesh.
                    if (ForUI)
                    {
                        forceComposite = true;
                    }
                    else
                    {
                        Transform currentComponent = null; 
                        // The renderer is taken from the prefab root when it has no children, or
                        // from its first child. Anything else is skipped with a warning, and its
                        // request has already been cleared.
                        if (item.m_resource.childCount == 0 && item.m_resource.GetComponent<MeshRenderer>() != null)
                        {
                            currentComponent = item.m_resource;
                        }
                        else if (item.m_resource.childCount != 0 && item.m_resource.GetChild(0).GetComponent<MeshRenderer>() != null)
                        {
                            currentComponent = item.m_resource.GetChild(0);
                        }
                        else
                        {
                            Debug.LogWarning(m_carDefinition.m_carMakeAndModel.name + " has placeholder(?) component " + item.m_resource.gameObject.name + ", skipping...");

                            continue;
                        }
                        MeshFilter meshFilter = currentComponent.GetComponent<MeshFilter>();

                        MeshRenderer meshRenderer = currentComponent.GetComponent<MeshRenderer>();

                        // Validate submeshes
                        for (int jj = 0; jj < meshFilter.sharedMesh.subMeshCount; jj++)
                        {
                            // Every submesh's material must match one of the car's materials by
                            // name. A single miss sends the whole component down the
                            // separate-object path.
                            int materialIndex = GetMaterialIndex(meshRenderer.sharedMaterials[jj].name);
                            if (materialIndex == -1)
                            {
                                Debug.LogWarning("Car has no " + meshRenderer.sharedMaterials[jj].name + " material, cannot merge!");
                                forceComposite = true;
                                break;
                            }
                        }

                        if (!forceComposite)
                        {
                            // Each pair holds the body submesh index (first) and the component
                            // submesh index (second) whose triangles will be appended to it.
                            List<Tuple<int,int>> meshMapping = new List<Tuple<int, int>> ();
                            for (int jj = 0; jj < meshFilter.sharedMesh.subMeshCount; jj++)
                            {
                                int materialIndex = GetMaterialIndex(meshRenderer.sharedMaterials[jj].name);
                                meshMapping.Add(new Tuple<int, int>(materialIndex, jj));
                            }

                            // MeshFilter.mesh gives this object its own mesh instance, so the
                            // merge changes that instance and not the shared asset.
                            MergeIntoBodyMesh(GetBodyMeshMeshObject().GetComponent<MeshFilter>().mesh, meshFilter.sharedMesh, meshMapping);
                            MergeIntoGhostMesh(m_ghostMesh, meshFilter.sharedMesh);
                            doBodyReupload = true;
                            doReupload = true;
                        }
                    }

                    if (forceComposite)
                    {
                        // To ensure that the position is edited just the values inside the asset reference, not the asset itself (which will not save those values while in the Editor), we instantiate it and parent it without changing its local transformation matrix.
                        item.m_node = Instantiate(item.m_resource, m_bodyNode, false);

                        item.m_node.localPosition -= FindNodeInChassis("Body").localPosition;
                        if (item.m_node.transform.childCount == 0 && item.m_node.transform.GetComponent<MeshRenderer>() != null)
                        {
                            doReupload = true;
                            SetComponentTexture(item.m_node.transform.GetComponent<MeshRenderer>());
                        }
                        else if (item.m_node.transform.childCount != 0 && item.m_node.transform.GetChild(0).GetComponent<MeshRenderer>() != null)
                        {
                            doReupload = true;
                            SetComponentTexture(item.m_node.transform.GetChild(0).GetComponent<MeshRenderer>());
                        }

                    }
                }
            }
        }

        if (doReupload && m_ghostObject != null)
        {
            // Passing false to UploadMeshData keeps the mesh readable on the CPU, so later merges
            // can still read its vertices and triangles.
            m_ghostMesh.UploadMeshData(false);
        }
        if (doBodyReupload)
        {
            GetBodyMeshMeshObject().GetComponent<MeshFilter>().mesh.UploadMeshData(false);
        }
    }


    void SetComponentTexture(MeshRenderer renderer)
    {
        Material[] materials = renderer.sharedMaterials;
        for (int jj = 0; jj < materials.Length; jj++)
        {
            // A CarPaint slot takes the car's shared paint clone. Outside a masked UI list the
            // loop stops at the first paint slot and leaves later slots as they are.
            if (renderer.sharedMaterials[jj].name.StartsWith("CarPaint"))
            {
                materials[jj] = m_carPaintMaterial;
                if(!ForMaskedUIList) break;
            }
            else {
                if(ForMaskedUIList){
                    // In a masked UI list, each other material is cloned and masked so the shared
                    // asset is untouched.
                    Material standardMaterial = new Material(materials[jj]);
                    ApplyMaskingToMaterial(standardMaterial);
                    materials[jj] = standardMaterial;
                }
            }
        }
        renderer.sharedMaterials = materials;
        // Separately instantiated components cast no shadows.
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        if (m_ghostObject != null)
        {
            // Components kept as separate objects still add their geometry to the ghost, so the
            // ghost covers them too.
            MergeIntoGhostMesh(m_ghostMesh, renderer.gameObject.GetComponent<MeshFilter>().sharedMesh);
        }
    }
    #endregion


    #endregion

    #region Mesh Transform
    void MergeIntoGhostMesh(Mesh destination, Mesh source)
    {
        // Source vertices are appended after the destination's, and all source submeshes are
        // folded into destination submesh 0. Only positions, triangles and colours are carried
        // over.
        Vector3[] vertices = destination.vertices;
        Vector3[] sourceVertices = source.vertices;
        Vector3[] newVertices = new Vector3[vertices.Length + sourceVertices.Length];

        System.Array.Copy(vertices, newVertices, vertices.Length);      // Vertices of body (original)
        int startingIndex = vertices.Length;
        System.Array.Copy(sourceVertices, 0, newVertices, startingIndex, sourceVertices.Length);       // Vertices of component

        int numIndices = destination.GetTriangles(0).Length;
        for (int ii = 0; ii < source.subMeshCount; ii++)
        {
            numIndices += source.GetTriangles(ii).Length;
        }

        int[] newIndices = new int[numIndices];
        int[] indices = destination.GetTriangles(0);

        System.Array.Copy(indices, newIndices, indices.Length);     // Indices for body (original)
        startingIndex = indices.Length;
        for (int ii = 0; ii < source.subMeshCount; ii++)
        {
            int[] sourceIndices = source.GetTriangles(ii);
            for (int jj = 0; jj < sourceIndices.Length; jj++)
            {
                // GetTriangles returns a fresh array, so offsetting it leaves the source mesh
                // unchanged. For example, with 100 existing vertices, source triangle (0, 1, 2)
                // becomes (100, 101, 102).
                sourceIndices[jj] += vertices.Length;           // Because the indices are offset based on the current position in the triangle.
            }
            System.Array.Copy(sourceIndices, 0, newIndices, startingIndex, sourceIndices.Length);      // Indices for component
            startingIndex += sourceIndices.Length;
        }

        Color32[] colors = new Color32[vertices.Length + sourceVertices.Length];
        // Every vertex, old and new, gets the same bottom BRDF colour.
        Color32 brdfGhost = GetBottomBRDFColor();
        for (int ii = 0; ii < vertices.Length + sourceVertices.Length; ii++){
            colors[ii] = brdfGhost;
        }

        // Vertices are assigned before triangles, so the new indices never refer past the mesh's
        // vertex count.
        destination.vertices = newVertices;
        destination.SetTriangles(newIndices, 0);
        destination.colors32 = colors;
    }

    /// <summary>
    /// Color normals
    /// </summary>
    /// <param name="destination">Destination.</param>
    void ColoriseBodyGhost(Mesh destination)
    {
        // Every vertex gets the one colour from GetBottomBRDFColor. The upload keeps the mesh
        // readable for later MergeIntoGhostMesh calls.
        Color32[] colors = new Color32[destination.vertexCount];
        Color32 brdfGhost = GetBottomBRDFColor();
        for (int ii = 0; ii < destination.vertexCount; ii++){
            colors[ii] = brdfGhost;
        }
        destination.colors32 = colors;
        destination.UploadMeshData (false);
    }

    Mesh MergeIntoBodyMesh(Mesh destination, Mesh source, List<Tuple<int, int>> meshMapping)
    {
        // Vertices, UVs and normals are appended. Then each mapped component submesh's triangles
        // are appended to the body submesh that uses the same material. The destination mesh is
        // returned.
        Vector3[] vertices = destination.vertices;
        Vector3[] sourceVertices = source.vertices;
        Vector3[] newVertices = new Vector3[vertices.Length + sourceVertices.Length];

        System.Array.Copy(vertices, newVertices, vertices.Length);      // Vertices of body (original)
        int startingIndex = vertices.Length;
        System.Array.Copy(sourceVertices, 0, newVertices, startingIndex, sourceVertices.Length);       // Vertices of component

        Vector2[] uvs = destination.uv;
        Vector2[] sourceUV = source.uv;
        // The UV array is sized by the vertex total, so a source with no UVs leaves its new
        // entries at zero.
        Vector2[] newUV = new Vector2[uvs.Length + sourceVertices.Length];
        System.Array.Copy(uvs, newUV, uvs.Length);
        if (sourceUV.Length > 0)
        {
            System.Array.Copy(sourceUV, 0, newUV, uvs.Length, sourceUV.Length);
        }

        Vector3[] normals = destination.normals;
        Vector3[] sourceNormals = source.normals;
        Vector3[] newNormals = new Vector3[normals.Length + sourceNormals.Length];
        System.Array.Copy(normals, newNormals, normals.Length);
        System.Array.Copy(sourceNormals, 0, newNormals, normals.Length, sourceNormals.Length);

        destination.vertices = newVertices;
        destination.uv = newUV;
        destination.normals = newNormals;

        for (int ii = 0; ii < meshMapping.Count; ii++)
        {
            // For example, pair (2, 0) appends component submesh 0 to body submesh 2, with indices
            // offset by the body's original vertex count.
            int[] sourceIndices = source.GetTriangles(meshMapping[ii].second);
            int[] indices = destination.GetTriangles(meshMapping[ii].first);

            int[] newIndices = new int[sourceIndices.Length + indices.Length];

            System.Array.Copy(indices, 0, newIndices, 0, indices.Length);     // Indices for body (original)

            for (int jj = 0; jj < sourceIndices.Length; jj++)
            {
                sourceIndices[jj] += vertices.Length;           // Because the indices are offset based on the current position in the triangle.
            }

            System.Array.Copy(sourceIndices, 0, newIndices, indices.Length, sourceIndices.Length);      // Indices for component

            destination.SetTriangles(newIndices, meshMapping[ii].first);
        }

        return destination;
    }

    /// <summary>
    /// The triangles property joins all submeshes into one list. The returned mesh therefore has a
    /// single submesh and no UVs or normals.
    /// </summary>
    Mesh MergedSubmeshes(Mesh originalMesh)
    {
        Mesh meshContainer = new Mesh ();
        meshContainer.vertices = originalMesh.vertices;
        meshContainer.triangles = originalMesh.triangles;
        meshContainer.UploadMeshData (false);
        return meshContainer;
    }
    #endregion


    #region Particle Systems
    public void PlayEquipParticles(Transform prefab, InventoryManager.ItemGroup itemGroup)
    {
        // Without a body there is nothing to attach particles to.
        if (m_bodyNode == null)
        {
            return;
        }

        // Each effect is parented to its target and uses the prefab's own rotation. Wheels get one
        // effect per wheel, four in all, and other item groups get none.
        switch (itemGroup)
        {
            case InventoryManager.ItemGroup.Aerials:
                Instantiate(prefab, m_aerialTopper.transform.position, prefab.rotation, m_aerialTopper.transform);
                break;
            case InventoryManager.ItemGroup.Decals:
                Instantiate(prefab, m_bodyNode.transform.position, prefab.rotation, m_bodyNode.transform);
                break;
            case InventoryManager.ItemGroup.Wheels:
                Instantiate(prefab, GetWheel(CarWheel.Index.FrontLeft).Node.position, prefab.rotation, GetWheel(CarWheel.Index.FrontLeft).Node);
                Instantiate(prefab, GetWheel(CarWheel.Index.FrontRight).Node.position, prefab.rotation, GetWheel(CarWheel.Index.FrontRight).Node);
                Instantiate(prefab, GetWheel(CarWheel.Index.BackLeft).Node.position, prefab.rotation, GetWheel(CarWheel.Index.BackLeft).Node);
                Instantiate(prefab, GetWheel(CarWheel.Index.BackRight).Node.position, prefab.rotation, GetWheel(CarWheel.Index.BackRight).Node);
                break;
        }
    }
    #endregion
}
