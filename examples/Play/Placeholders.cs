using System;
using System.Reflection;
using UnityEngine;

// The game's art and data assets are not here: a prefab's unset references get blank placeholders of their type (empty
// objects, default settings), as the host's part of loading a scene.
public static class Placeholders
{
	public static T Fill<T>(T target, int depth = 2) where T : class
	{
		// DeclaredOnly reads each class's own fields once per level, so private fields of base
		// classes are reached too; the engine's base types are never entered.
		for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				bool serializeField = f.GetCustomAttribute<SerializeField>() != null;
				// These are Unity's serialization rules: skip readonly, NonSerialized and
				// HideInInspector fields, and private fields without SerializeField.
				if (f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null || f.GetCustomAttribute<HideInInspector>() != null || (!f.IsPublic && !serializeField))
					continue;
				// a public behaviour field is the script's own state; a part of the prefab is a serialized field
				if (typeof(Behaviour).IsAssignableFrom(f.FieldType) && !serializeField)
					continue;
				object value = f.GetValue(target);
				// `!o` is Unity's bool operator on objects, which also catches a reference whose
				// object is destroyed or missing.
				if (value == null || value is UnityEngine.Object o && !o)
				{
					object blank = Blank(f.FieldType, f.Name, target as Component, depth);
					if (blank != null)
						f.SetValue(target, blank);
				}
				else if (depth > 0 && !(value is UnityEngine.Object) && f.FieldType.IsClass && f.FieldType.GetCustomAttribute<SerializableAttribute>() != null && !(value is System.Collections.IEnumerable))
					Fill(value, depth - 1);
			}
		return target;
	}

	static object Blank(Type type, string name, Component owner, int depth)
	{
		if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
		{
			// The type is only known at run time, so the parameterless generic CreateInstance<T>
			// is found and closed over it by reflection.
			ScriptableObject so = (ScriptableObject)typeof(ScriptableObject).GetMethod("CreateInstance", Type.EmptyTypes).MakeGenericMethod(type).Invoke(null, null);
			so.name = name;
			return depth > 0 ? Fill(so, depth - 1) : so;
		}
		// && binds before ||, so the abstract check applies only to Component types; GameObject
		// and Transform always pass.
		if (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
		{
			GameObject g = GameObject.CreatePrefab(name);
			// For a component field of a component, such as a Collider, a child of the owner is
			// made, so the part sits under the prefab.
			if (owner != null && typeof(Component).IsAssignableFrom(type) && type != typeof(Transform))
			{
				// a part of the prefab itself, as a child
				g = new GameObject(name);
				g.transform.SetParent(owner.transform, false);
			}
			if (type == typeof(GameObject))
				return g;
			// Reuses a component the object already has before adding one.
			Component c = type == typeof(Transform) ? g.transform : g.GetComponent(type) ?? g.AddComponent(type);
			// Only scripts are filled further; engine components keep their defaults.
			return depth > 0 && c is MonoBehaviour ? Fill(c, depth - 1) : c;
		}
		if (type == typeof(Material))
			return new Material { name = name };
		if (type == typeof(Texture2D) || type == typeof(Texture))
			return new Texture2D(1, 1) { name = name };
		if (type == typeof(Mesh))
			return new Mesh { name = name };
		if (type == typeof(Sprite))
			return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		return null;
	}

	// The car's art: blank models with the nodes the car looks up by name, each a blank mesh, where Resources finds them.
	public static void CarModels(PropCarMakeModelList cars)
	{
		Resources.Put("CarModels/StandardCarParts", Model("StandardCarParts", "Axle", "Suspension"));
		Resources.Put("CarModels/Wheels", Model("Wheels", "Wheel0", "Wheel1", "Wheel2"));
		Resources.Put("CarModels/Wheels_Monster", Model("Wheels_Monster", "Wheel0", "Wheel1", "Wheel2"));
		foreach (CarMakeAndModel car in cars.m_carDefinitionList)
		{
			// Every node named here is made at the model's origin.
			Transform chassis = Model(car.m_chassis, "Body", "DiffNode", "Weapon", "Damage", "Aerial", "Shadow_Body", "BrakeLightL", "BrakeLightR", "SuspensionFrontLeft", "SuspensionBackRight", "Visual_SuspensionFrontLeft", "Visual_SuspensionBackRight");
			foreach (string end in new[] { "Front", "Back" })
			{
				foreach (string side in new[] { "L", "R" })
				{
					// the wheels at the corners
					Vector3 corner = new Vector3(side == "L" ? -1f : 1f, 0f, end == "Front" ? 1.5f : -1.5f);
					// Each of the four corners gets three nodes: the wheel, its skid and its
					// shadow, all at that corner.
					foreach (string node in new[] { "Wheel" + end + side, "Wheel" + end + "Skid" + side, "Shadow_Wheel" + end + side })
					{
						Model(node, chassis, corner);
					}
				}
			}
			Resources.Put("CarModels/" + car.m_chassis, chassis);
			// a body is its mesh, painted and windowed
			foreach (CarMakeAndModel.ComponentItem body in car.m_bodyData)
			{
				Transform model = Model(body.m_path, "Mesh");
				// Child 0 is the only node, "Mesh". Its single material is replaced by the two
				// named materials the body's paint and glass use.
				model.GetChild(0).GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = "CarPaint" }, new Material { name = "CarWindshield" } };
				Resources.Put("CarModels/" + body.m_path, model);
			}
			foreach (CarMakeAndModel.ComponentList list in car.m_components)
			{
				foreach (CarMakeAndModel.ComponentItem component in list.m_components)
				{
					Resources.Put("CarModels/" + component.m_path, Model(component.m_path, "Mesh"));
				}
			}
		}
	}

	static Transform Model(string name, params string[] nodes)
	{
		Transform model = GameObject.CreatePrefab(name).transform;
		foreach (string node in nodes)
		{
			Model(node, model, Vector3.zero);
		}
		return model;
	}

	static void Model(string name, Transform parent, Vector3 position)
	{
		// Each node gets its own mesh and material, both named after the node.
		GameObject node = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		node.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
		node.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = name } };
		node.transform.SetParent(parent, false);
		node.transform.localPosition = position;
	}
}
