// Stand-in for the Unity engine (UnityEngine): Resources, JsonUtility and Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	// Reads <program dir>/Resources/<path>: a ScriptableObject of the asked type from <path>.asset
	// holding JSON, or a TextAsset from <path>.txt or .json. Loaded assets are kept.
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".txt", ".json" };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance) { return LoadFile(Path.Combine(Root, path), systemTypeInstance); }

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		/// <summary>
		/// The file is read at once here, unlike Unity, which loads in the background; isDone still
		/// turns true only a frame later, so asset is already set while isDone is false.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

		// The assets of the type in the folder and its subfolders.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var found = new List<T>();
			string dir = Path.Combine(Root, path);
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				T o = LoadFile(Path.ChangeExtension(file, null), typeof(T)) as T;
				if (o != null && !found.Contains(o)) found.Add(o);
			}
			return found.ToArray();
		}

		// file is the path without its extension.
		static Object LoadFile(string file, Type type)
		{
			// Only a concrete ScriptableObject subtype reads .asset files, so Load with Object or
			// ScriptableObject as the type finds only .txt or .json text in this stub, where Unity
			// would return the stored asset whatever its type.
			bool asset = typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && !type.IsAbstract;
			string ext = asset ? ".asset" : Array.Find(textExtensions, e => File.Exists(file + e));
			if ((!asset && !type.IsAssignableFrom(typeof(TextAsset))) || ext == null || !File.Exists(file + ext))
				return null;
			string key = file + ext + "|" + type.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && o)
				return o;
			try
			{
				string text = File.ReadAllText(file + ext);
				o = asset ? ScriptableObject.Create(type, text) : new TextAsset(text);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
			o.name = Path.GetFileName(file);
			return cache[key] = o;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int doneFrame;

		public bool isDone { get { return Time.frameCount >= doneFrame; } }
	}

	// Done after the next frame.
	public class ResourceRequest : AsyncOperation
	{
		readonly Object loaded;

		internal ResourceRequest(Object asset)
		{
			loaded = asset;
			doneFrame = Time.frameCount + 1;
		}

		public Object asset { get { return loaded; } }
	}

	// Public and [SerializeField] fields, enums as numbers or names, nested [Serializable] classes,
	// arrays and lists; fields holding engine objects (Font, Texture2D...) are left as they are.
	public static class JsonUtility
	{
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object o = Serialization.New(type);
			FromJsonOverwrite(json, o);
			return o;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
				return;
			using (JsonDocument doc = JsonDocument.Parse(json, options))
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object)
					throw new ArgumentException("JSON must represent an object type.");
				Fill(objectToOverwrite, doc.RootElement, 0);
			}
		}

		static void Fill(object target, JsonElement json, int depth)
		{
			foreach (FieldInfo f in Serialization.Fields(target.GetType()))
			{
				JsonElement value;
				if (!typeof(Object).IsAssignableFrom(f.FieldType) && json.TryGetProperty(f.Name, out value))
					f.SetValue(target, Read(value, f.FieldType, f.GetValue(target), depth + 1));
			}
			if (target is ISerializationCallbackReceiver receiver)
				receiver.OnAfterDeserialize();
		}

		static object Read(JsonElement e, Type t, object existing, int depth)
		{
			JsonValueKind kind = e.ValueKind;
			if (kind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(t) || depth > 10)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string))
				return kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum)
				return kind == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : Enum.Parse(t, e.GetString(), true);
			if (t == typeof(bool))
				return kind == JsonValueKind.True || kind == JsonValueKind.False ? e.GetBoolean() : bool.Parse(e.GetString());
			if (t.IsPrimitive)
			{
				string number = kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				if (t == typeof(float) || t == typeof(double))
					return Convert.ChangeType(double.Parse(number, CultureInfo.InvariantCulture), t);
				return Convert.ChangeType(decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture), t);
			}
			if (kind == JsonValueKind.Array)
			{
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					items.Add(Read(item, element, null, depth + 1));
				if (t.IsArray)
				{
					Array array = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in items) list.Add(item);
				return list;
			}
			if (kind != JsonValueKind.Object)
				throw new ArgumentException("JSON value " + e.GetRawText() + " does not fit " + t.Name + ".");
			object o = existing ?? Serialization.New(t);
			Fill(o, e, depth);
			return o;
		}
	}

#pragma warning disable SYSLIB0050 // NonSerialized and Serializable are Unity's serialization markers too.
	// Unity's rules for which fields are serialized, and the copy that Instantiate makes of them.
	static class Serialization
	{
		static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

		// Public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type;
		// base class fields first.
		internal static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (fields.TryGetValue(type, out list))
				return list;
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
				chain.Insert(0, t);
			list = new List<FieldInfo>();
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
			return fields[type] = list;
		}

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(t.GetGenericArguments()[0]);
			return (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
				&& !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t);
		}

		internal static object New(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
				f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map, 0));
		}

		// A deep copy of serialized data; engine objects are shared, or swapped for their copies in map.
		static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || depth > 10)
				return null;
			if (v is Object o)
			{
				Object copy;
				return map != null && map.TryGetValue(o, out copy) ? copy : o;
			}
			if (v is string || t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Assembly == typeof(Object).Assembly))
				return v;
			if (v is Array array)
			{
				Type element = t.GetElementType();
				Array result = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++) result.SetValue(Copy(array.GetValue(i), element, map, depth + 1), i);
				return result;
			}
			if (v is IList list)
			{
				Type element = t.GetGenericArguments()[0];
				var result = (IList)Activator.CreateInstance(t);
				foreach (object item in list) result.Add(Copy(item, element, map, depth + 1));
				return result;
			}
			object clone = New(v.GetType());
			foreach (FieldInfo f in Fields(v.GetType()))
				f.SetValue(clone, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
			return clone;
		}
	}
}
