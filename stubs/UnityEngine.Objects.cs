// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms and assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		string objectName = string.Empty;
		internal bool destroyed, dying;

		// Components share the name of their game object.
		internal virtual Object NameOwner { get { return this; } }
		public string name { get { return NameOwner.objectName; } set { NameOwner.objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Copies the object with its components and children; references to objects inside the copied
		// hierarchy point to their copies.
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
			// Unity's Instantiate also copies other objects, a ScriptableObject among them, but
			// this stub throws for anything that is neither a game object nor a component.
			if (source == null)
				throw new NotSupportedException("The stand-in copies game objects and components only.");
			var map = new Dictionary<Object, Object>();
			GameObject copy = source.CloneTree(map);
			copy.suspended = true;
			copy.name = source.name + "(Clone)";
			copy.transform.SetParent(parent, worldPositionStays);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					Serialization.CopyFields(pair.Key, pair.Value, map);
			copy.suspended = false;
			copy.RefreshTree();
			return (T)map[original];
		}

		// Immediate in the stand-in: OnDisable and OnDestroy run now.
		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.dying)
				return;
			if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is GameObject g)
				g.DestroyTree();
			else if (obj is Component c)
				c.DestroyComponent();
			else
			{
				obj.dying = true;
				if (obj is ScriptableObject)
				{
					Messages.Send(obj, "OnDisable");
					Messages.Send(obj, "OnDestroy");
					EngineHost.assets.Remove((ScriptableObject)obj);
				}
				obj.destroyed = true;
			}
		}

		public static void DestroyImmediate(Object obj) { Destroy(obj); }

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		// Components and objects on active game objects, and live ScriptableObjects.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject g in EngineHost.gameObjects)
				if (g.activeInHierarchy)
				{
					if (g is T t) found.Add(t);
					foreach (Component c in g.components)
						if (c is T tc && !c.destroyed) found.Add(tc);
				}
			foreach (ScriptableObject s in EngineHost.assets)
				if (s is T ts) found.Add(ts);
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool selfActive = true;
		// Set while a copy is built or a hierarchy destroyed: nothing in it counts as active.
		internal bool suspended;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			transform.go = this;
			this.components.Add(transform);
			EngineHost.gameObjects.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get; private set; }
		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform.parentTransform;
				return selfActive && !suspended && !dying && !destroyed && (parent == null || parent.go.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			selfActive = value;
			RefreshTree();
		}

		// Sends Awake/OnEnable/OnDisable where the active state changed, children after parents.
		internal void RefreshTree()
		{
			foreach (Component c in components.ToArray())
				c.Refresh();
			foreach (Transform child in transform.children.ToArray())
				child.go.RefreshTree();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			Component c = AddRaw(componentType);
			c.Refresh();
			// As the editor does, a script added in edit mode gets OnValidate.
			if (!Application.isPlaying) Messages.Send(c, "OnValidate");
			return c;
		}

		internal Component AddRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour b)
				EngineHost.behaviours.Add(b);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		internal GameObject CloneTree(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name);
			copy.suspended = true;
			copy.selfActive = selfActive;
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components)
				if (!(c is Transform) && !c.destroyed)
					map[c] = copy.AddRaw(c.GetType());
			foreach (Transform child in transform.children)
				child.go.CloneTree(map).transform.SetParent(copy.transform, false);
			copy.suspended = false;
			return copy;
		}

		internal void DestroyTree()
		{
			var all = new List<GameObject>();
			Collect(all);
			foreach (GameObject g in all)
			{
				g.dying = true;
				foreach (Component c in g.components) c.dying = true;
			}
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray()) c.Refresh();
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour b && b.awoken) Messages.Send(b, "OnDestroy");
			foreach (GameObject g in all)
			{
				g.destroyed = true;
				foreach (Component c in g.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour b) EngineHost.behaviours.Remove(b);
				}
				EngineHost.gameObjects.Remove(g);
			}
			transform.Detach();
		}

		void Collect(List<GameObject> all)
		{
			all.Add(this);
			foreach (Transform child in transform.children)
				child.go.Collect(all);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		internal override Object NameOwner { get { return ReferenceEquals(go, null) ? this : go; } }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }

		internal virtual void Refresh() { }

		internal void DestroyComponent()
		{
			dying = true;
			Refresh();
			if (this is MonoBehaviour b && b.awoken)
				Messages.Send(this, "OnDestroy");
			destroyed = true;
			go.components.Remove(this);
			if (this is MonoBehaviour mb)
				EngineHost.behaviours.Remove(mb);
		}
	}

	public class Transform : Component
	{
		Vector3 position0;
		Quaternion rotation0 = Quaternion.identity;
		Vector3 scale0 = Vector3.one;
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return position0; } set { position0 = value; } }
		public Quaternion localRotation { get { return rotation0; } set { rotation0 = value; } }
		public Vector3 localScale { get { return scale0; } set { scale0 = value; } }

		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An index out of range gives the list's ArgumentOutOfRangeException here, where Unity
		/// throws its own UnityException about the child being out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(position0, rotation0, scale0);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return localToWorldMatrix.MultiplyPoint3x4(Vector3.zero); }
			set { position0 = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		// Local values are kept: every caller passes worldPositionStays false.
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == null) p = null; // a destroyed parent is none
			// This stub never reads worldPositionStays, so local values stay whatever it is; Unity
			// with true changes them so that the world position, rotation and scale stay.
			Detach();
			parentTransform = p;
			if (p != null) p.children.Add(this);
			go.RefreshTree();
		}

		internal void Detach()
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = null;
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled != value) { m_Enabled = value; Refresh(); } }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		internal override void Refresh()
		{
			if (destroyed) return;
			if (!awoken && !dying && go.activeInHierarchy)
			{
				awoken = true;
				Messages.Send(this, "Awake");
			}
			bool on = !dying && !destroyed && enabled && go.activeInHierarchy;
			if (on != live)
			{
				live = on;
				Messages.Send(this, on ? "OnEnable" : "OnDisable");
			}
			if (dying || !go.activeInHierarchy)
				StopAllCoroutines();
		}

		// Runs the routine to its first yield at once; later steps run in EngineHost frames.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			routines.Add(c);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) routine.Finish();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines.ToArray())
				c.Finish();
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type) { return Create(type, null); }

		// An asset's fields are read from its JSON before Awake and OnEnable.
		internal static ScriptableObject Create(Type type, string json)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineHost.assets.Add(o);
			if (json != null)
				JsonUtility.FromJsonOverwrite(json, o);
			Messages.Send(o, "Awake");
			Messages.Send(o, "OnEnable");
			return o;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
	}

	public class Texture2D : Object
	{
		/// <summary>
		/// Width and height are ignored here, so this texture holds no size or pixels; Unity's
		/// Texture2D reports them through its width and height.
		/// </summary>
		public Texture2D(int width, int height) { }
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		/// <summary>
		/// The shader argument is dropped in this stub, whereas a Unity material keeps it as its
		/// shader.
		/// </summary>
		public Material(Shader shader) { }
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }
	}

	public class Font : Object
	{
		static string[] installed;

		public Font(string name) { this.name = name; }

		// The machine's font families, as fc-list names them.
		public static string[] GetOSInstalledFontNames()
		{
			if (installed == null)
			{
				var names = new SortedSet<string>(StringComparer.Ordinal);
				try
				{
					var info = new ProcessStartInfo("fc-list", ": family") { RedirectStandardOutput = true, UseShellExecute = false };
					using (Process p = Process.Start(info))
					{
						foreach (string line in p.StandardOutput.ReadToEnd().Split('\n'))
							foreach (string family in line.Split(','))
								if (family.Trim().Length > 0) names.Add(family.Trim());
						p.WaitForExit();
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("No installed fonts found: " + e.Message);
				}
				installed = new List<string>(names).ToArray();
			}
			return (string[])installed.Clone();
		}

		public static Font CreateDynamicFontFromOSFont(string fontname, int size)
		{
			// The size is ignored and no font data is loaded here; Unity builds a dynamic font
			// from the named OS font at that size.
			return new Font(fontname);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
