// Stand-in for the Unity engine (UnityEngine): meshes, mesh combining, renderers and colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Triangles exists here; Unity's MeshTopology also has Quads, Lines, LineStrip and
	/// Points.
	/// </summary>
	public enum MeshTopology { Triangles = 0 }

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	// Arrays go in and out as copies; an unset channel is an empty array.
	public sealed class Mesh : Object
	{
		Vector3[] positions = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Vector2[] uv0 = new Vector2[0];
		Vector2[] uv1 = new Vector2[0];
		Color[] colorArray = new Color[0];
		Vector4[] tangentArray = new Vector4[0];
		List<int[]> indices = new List<int[]> { new int[0] };
		List<MeshTopology> topologies = new List<MeshTopology> { MeshTopology.Triangles };

		public Bounds bounds { get; set; }
		public int vertexCount { get { return positions.Length; } }

		// A new vertex count resizes the other channels, as in Unity.
		public Vector3[] vertices
		{
			get { return (Vector3[])positions.Clone(); }
			set
			{
				// Any vertex count is taken here; a Unity mesh with the default 16-bit index
				// format cannot hold more than 65535 vertices and needs indexFormat set to UInt32
				// for more.
				positions = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				normalArray = Fit(normalArray);
				uv0 = Fit(uv0);
				uv1 = Fit(uv1);
				colorArray = Fit(colorArray);
				tangentArray = Fit(tangentArray);
			}
		}

		public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = Channel(value, normalArray, "normals"); } }
		public Vector2[] uv { get { return (Vector2[])uv0.Clone(); } set { uv0 = Channel(value, uv0, "uv"); } }
		public Vector2[] uv2 { get { return (Vector2[])uv1.Clone(); } set { uv1 = Channel(value, uv1, "uv2"); } }
		public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = Channel(value, colorArray, "colors"); } }
		public Vector4[] tangents { get { return (Vector4[])tangentArray.Clone(); } set { tangentArray = Channel(value, tangentArray, "tangents"); } }

		T[] Fit<T>(T[] channel)
		{
			if (channel.Length != 0 && channel.Length != positions.Length)
				Array.Resize(ref channel, positions.Length);
			return channel;
		}

		T[] Channel<T>(T[] value, T[] old, string what)
		{
			if (value == null || value.Length == 0)
				return new T[0];
			if (value.Length != positions.Length)
			{
				Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return old;
			}
			return (T[])value.Clone();
		}

		public int subMeshCount
		{
			get { return indices.Count; }
			set
			{
				while (indices.Count < value) { indices.Add(new int[0]); topologies.Add(MeshTopology.Triangles); }
				if (value >= 0 && indices.Count > value) { indices.RemoveRange(value, indices.Count - value); topologies.RemoveRange(value, topologies.Count - value); }
			}
		}

		public int[] GetIndices(int submesh) { return (int[])indices[submesh].Clone(); }
		public MeshTopology GetTopology(int submesh) { return topologies[submesh]; }

		// Unlike Unity, a submesh past the end grows subMeshCount.
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh < 0)
				throw new IndexOutOfRangeException("Submesh index out of range.");
			foreach (int i in indices)
				if (i < 0 || i >= positions.Length)
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + positions.Length);
					return;
				}
			if (subMeshCount <= submesh)
				subMeshCount = submesh + 1;
			this.indices[submesh] = (int[])indices.Clone();
			topologies[submesh] = topology;
			// Bounds are always recalculated here; Unity's SetIndices takes a calculateBounds
			// argument, true by default, and a baseVertex offset as well.
			RecalculateBounds();
		}

		public void RecalculateBounds()
		{
			Bounds b = new Bounds(positions.Length > 0 ? positions[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 p in positions)
				b.Encapsulate(p);
			bounds = b;
		}

		// Vertices and normals (and tangent directions) are moved by each instance's matrix when
		// useMatrices; a channel that only some meshes have is filled with defaults (colors white).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			var parts = new List<CombineInstance>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null || c.subMeshIndex < 0 || c.subMeshIndex >= c.mesh.subMeshCount)
				{
					Debug.LogError("Combine mesh instance has no mesh or no submesh " + c.subMeshIndex + ".");
					continue;
				}
				CombineInstance part = c;
				if (!useMatrices) part.transform = Matrix4x4.identity;
				// This mesh may be one of the parts: it is read from a copy of its present state.
				if (ReferenceEquals(c.mesh, this)) part.mesh = (Mesh)MemberwiseClone();
				parts.Add(part);
			}
			var subs = new List<int[]>();
			var topo = new List<MeshTopology>();
			var merged = new List<int>();
			int start = 0;
			foreach (CombineInstance part in parts)
			{
				int[] sub = (int[])part.mesh.indices[part.subMeshIndex].Clone();
				for (int i = 0; i < sub.Length; i++)
					sub[i] += start;
				start += part.mesh.vertexCount;
				merged.AddRange(sub);
				if (!mergeSubMeshes || topo.Count == 0)
				{
					subs.Add(sub);
					topo.Add(part.mesh.topologies[part.subMeshIndex]);
				}
			}
			if (mergeSubMeshes)
				subs = new List<int[]> { merged.ToArray() };
			positions = Join(parts, m => m.positions, (v, t) => t.MultiplyPoint3x4(v), Vector3.zero);
			normalArray = Join(parts, m => m.normalArray, (v, t) => t.MultiplyVector(v), Vector3.zero);
			uv0 = Join(parts, m => m.uv0, (v, t) => v, Vector2.zero);
			uv1 = Join(parts, m => m.uv1, (v, t) => v, Vector2.zero);
			colorArray = Join(parts, m => m.colorArray, (v, t) => v, Color.white);
			tangentArray = Join(parts, m => m.tangentArray, (v, t) => { Vector3 d = t.MultiplyVector(v); return new Vector4(d.x, d.y, d.z, v.w); }, Vector4.zero);
			indices = subs;
			topologies = topo;
			RecalculateBounds();
		}

		// One channel of all the parts, each value moved by its part's matrix; empty when no part has it.
		static T[] Join<T>(List<CombineInstance> parts, Func<Mesh, T[]> channel, Func<T, Matrix4x4, T> move, T missing)
		{
			var all = new List<T>();
			if (parts.Exists(p => channel(p.mesh).Length > 0))
				foreach (CombineInstance p in parts)
				{
					T[] values = channel(p.mesh);
					for (int i = 0; i < p.mesh.vertexCount; i++)
						all.Add(values.Length > 0 ? move(values[i], p.transform) : missing);
				}
			return all.ToArray();
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class MeshCollider : Collider
	{
		[SerializeField] Mesh m_Mesh;

		/// <summary>
		/// The mesh is only stored here; in Unity, assigning sharedMesh also rebuilds the
		/// collider's physics shape from that mesh.
		/// </summary>
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}
}
