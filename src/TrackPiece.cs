/*
 * Builds a track piece's render mesh, collider mesh and play-mode fixtures by laying segment
 * meshes end to end along x and bending them onto a curve, and links pieces end to end. Rebuild
 * runs Init first to read the curve's end points and count whole segments. The mesh and fixture
 * builders then use GetKnots to pick a segment for each knot pair, and EvaluateUpFrame to move
 * each vertex onto the curve; past either end it reads the neighbor's curve, so the two pieces
 * line up at the join. Snap searches the shared static Pieces list for free ends within
 * SnapDistance, moves this piece onto one and records links on both sides through SetNeighbor.
 * SetNeighbor marks the linked pieces dirty, so Update rebuilds them in play mode; in the editor
 * Update rebuilds every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

[ExecuteInEditMode, RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshCollider)), RequireComponent(typeof(MeshFilter))]
public class TrackPiece : Piece
{
	public static float ColliderResolution = 4;
	/// <summary>
	/// Each enabled piece adds itself in OnEnable and removes itself in OnDisable; Snap searches
	/// this list and reorders it while doing so.
	/// </summary>
	public static List<TrackPiece> Pieces = new List<TrackPiece>();
	public static bool EditMode = false;
	public static bool hasPieceSnapping = true;
	/// <summary>
	/// Snap compares squared distances against this value, so two ends snap when they are less than
	/// 2.5 units apart in the XY plane.
	/// </summary>
	public static float SnapDistance = 2.5f;

	[Serializable]
	public class WorldSpecificSettings
	{
		[HideInInspector]
		public string Name;
		public List<TrackSegmentKnot> Knots = new List<TrackSegmentKnot>();
	}

	public TrackSegmentKnot FirstSegmentKnot { get { return Knots[0]; } }

	/// <summary>
	/// The index wraps by the knot count: with 3 knots and SegmentCount 4 this is Knots[1]. The
	/// next piece's GetKnots uses it as its own first knot.
	/// </summary>
	public TrackSegmentKnot LastSegmentKnot { get { return Knots[SegmentCount % Knots.Count]; } }

	[Header("Type, Color, Visual Water Speed, Acceleration")]
	public int WorldIndex = 0;

	public List<TrackSegmentKnot> Knots { get {
			// A WorldIndex past the end reads the last world: index 5 with 2 worlds reads world 1.
			// OnValidate keeps at least one entry.
			int index = (WorldIndex >= WorldSettings.Count)? WorldSettings.Count - 1:WorldIndex;
			return WorldSettings[index].Knots;
		} }

	public List<WorldSpecificSettings> WorldSettings = new List<WorldSpecificSettings>();

	public Topology.Curve3D Curve;
	public TrackSegmentSet SegmentSet;
	public bool StickyOverride;
	public bool rebuildOnEnable = false;
	[NonSerialized]
	public int SegmentCount;
	[NonSerialized]
	public float MeshLength;
	/// <summary>
	/// When false, Rebuild only updates the bounds and keeps the meshes it already has.
	/// </summary>
	public bool shouldRebuild = true;

	[Header("Internal")]
	[SerializeField]
	MeshFilter meshFilter;

	[SerializeField]
	MeshCollider meshCollider;

	[SerializeField]
	MeshRenderer meshRenderer;

	Mesh filterMesh;
	Mesh colliderMesh;

	[HideInInspector]
	public Vector3[] Nodes = new Vector3[2];

	[HideInInspector]
	public TrackPiece[] Neighbors = new TrackPiece[2];

	public bool EnableVertexMerging = true;

	/// <summary>
	/// Fixture instances spawned by UpdateFixtures; each play-mode rebuild destroys them and spawns
	/// new ones.
	/// </summary>
	List<Fixture> fixtures = new List<Fixture>();

	public override void OnEnable()
	{
		base.OnEnable();

		Pieces.Add(this);
		if (rebuildOnEnable) {
			Rebuild();
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();

		Pieces.Remove(this);
	}

	public override void Rebuild()
	{
		// Cannot build mesh & collider until everything has been completely assigned.
		if ((Curve == null) || (SegmentSet == null) || !shouldRebuild)
		{
			// The bounds are updated even when no mesh can be built.
			UpdateBounds();
			return;
		}

		// Init must run first, because GetKnots needs SegmentCount and EvaluateUpFrame needs
		// MeshLength.
		Init();
		UpdateFilterMesh();
		UpdateColliderMesh();
		// Fixtures spawn only in play mode, so the per-frame editor rebuilds create no objects.
		if (Application.isPlaying)
			UpdateFixtures();
		IsDirty = false;

		UpdateBounds();
	}

	protected override void UpdateCulling(bool Visible)
	{
		base.UpdateCulling(Visible);

		// Hiding a piece also turns off its collider, so a culled piece takes no part in physics.
		if (meshRenderer != null)
			meshRenderer.enabled = Visible;
		if (meshCollider != null)
			meshCollider.enabled = Visible;
	}

	public override void Disconnect()
	{
		// For each side that has a neighbor, both directions of the link are cleared. The neighbor
		// is rebuilt at once so its end no longer takes knot data from this piece; this piece is
		// rebuilt last.
		for (int i = 0; i < 2; ++i) {
			if (Neighbors[i])
			{
				// Slot 1 - i is the neighbor's side that faces this piece: the piece at this start
				// links back through its end slot.
				Neighbors[i].Data.Neighbors[1 - i] = string.Empty;
				Neighbors[i].Neighbors[1 - i] = null;
				Neighbors[i].Rebuild();
				
				Data.Neighbors[i] = string.Empty;
				Neighbors[i] = null;
			}
		}

		Rebuild();
	}

	public override void Snap()
	{
		// Find closest start and end
		Pieces.Sort((TrackPiece p1, TrackPiece p2) => {
			return GetSnapVector(p1, true).sqrMagnitude.CompareTo(GetSnapVector(p2, true).sqrMagnitude);
		});

		// Stays null when no other piece has a free end, and GetSnapVector then returns zero.
		TrackPiece start = null;
		for (int i = 0; i < Pieces.Count; ++i)
			if ((Pieces[i] != this) && ((Pieces[i].Neighbors[1] == null) || (Pieces[i].Neighbors[1] == this))) {
				start = Pieces[i];
				break;
			}

		Pieces.Sort((TrackPiece p1, TrackPiece p2) => {
			return GetSnapVector(p1, false).sqrMagnitude.CompareTo(GetSnapVector(p2, false).sqrMagnitude);
		});

		TrackPiece end = null;
		for (int i = 0; i < Pieces.Count; ++i)
			if ((Pieces[i] != this) && ((Pieces[i].Neighbors[0] == null) || (Pieces[i].Neighbors[0] == this))) {
				end = Pieces[i];
				break;
			}
		
		Vector3 startv = GetSnapVector(start, true);
		Vector3 endv = GetSnapVector(end, false);

		// The two offsets agree within 0.1 units when this piece fits exactly between both
		// candidates, so one move closes both gaps and both ends are linked.
		if (Vector3.SqrMagnitude(startv - endv) < 0.01f) {
			if ((startv != Vector3.zero) && (startv.sqrMagnitude < (SnapDistance * SnapDistance)))
			{
				SnapToPiece(start, true);
				SetNeighbor(start, true);
				SetNeighbor(end, false);
			} else
			{
				SetNeighbor(null, true);
				SetNeighbor(null, false);
			}
		} else {
			// A zero vector means no candidate, so it never counts as a snap.
			if ((startv != Vector3.zero) && (startv.sqrMagnitude < endv.sqrMagnitude) && (startv.sqrMagnitude < (SnapDistance * SnapDistance))) {
				SnapToPiece(start, true);
				SetNeighbor(start, true);
				SetNeighbor(null, false);
			}
			else if ((startv != Vector3.zero) && (startv.sqrMagnitude < endv.sqrMagnitude)) {
				SetNeighbor(null, true);
				SetNeighbor(null, false);
			}
			else if ((endv != Vector3.zero) && (endv.sqrMagnitude < (SnapDistance * SnapDistance))) {
				SnapToPiece(end, false);
				SetNeighbor(end, false);
				SetNeighbor(null, true);
			}
			else {
				// A zero or in-range start offset keeps the start link as it is, for example when
				// the start is already joined exactly; only the end link is cleared.
				if (startv.sqrMagnitude >= (SnapDistance * SnapDistance))
					SetNeighbor(null, true);
				SetNeighbor(null, false);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Serialized references are used when they are set; otherwise the components are fetched,
		// and RequireComponent ensures they exist.
		if (meshFilter == null)
			meshFilter = GetComponent<MeshFilter>();
		if (meshCollider == null)
			meshCollider = GetComponent<MeshCollider>();
		if (meshRenderer == null)
			meshRenderer = GetComponent<MeshRenderer>();

		Init();
	}

	private void Init()
	{
		// Without a curve or a segment set, Nodes, SegmentCount and MeshLength keep their previous
		// values.
		if ((Curve == null) || (SegmentSet == null))
			return;
		// A negative x scale mirrors the piece, so the curve's far end becomes node 0 and snapping
		// still treats node 0 as the start.
		if (transform.localScale.x < 0) {
			Nodes[0] = Curve.EvaluateED(1);
			Nodes[1] = Curve.EvaluateED(0);
		}
		else {
			Nodes[0] = Curve.EvaluateED(0);
			Nodes[1] = Curve.EvaluateED(1);
		}

		// Segments come in whole numbers: a curve of length 11 with segment length 2.5 gives 4.4,
		// rounded to 4, so MeshLength is 10 and the mesh is stretched to the curve through x /
		// MeshLength. A very short curve still gets one segment.
		SegmentCount = Mathf.Max(Mathf.RoundToInt((float)Curve.Length / SegmentSet.SegmentLength), 1);
		MeshLength = SegmentCount * SegmentSet.SegmentLength;
	}

	void Update()
	{
		// Handle runtime and editor differently, since auto-rebuilds will break undo's
		if (!Application.isPlaying) {
			Rebuild();
			return;
		}
		else if (IsDirty)
			Rebuild();
	}

    /// <summary>
    /// Maps a distance x along the straight mesh to a frame on the curve at parameter x /
    /// MeshLength. Beyond either end it takes the neighbor's frame converted into this piece's
    /// local space, so overhanging segments follow the neighbor's curve.
    /// </summary>
    private Matrix4x4 EvaluateUpFrame(double x)
    {
        if ((x < 0) && (Neighbors[0] != null)) {
            if(!Neighbors[0].Curve) { Debug.LogError("Trackpiece has no Curve"); return Curve.EvaluateUpFrameED(x / MeshLength); }
            Matrix4x4 neighborToLocal = transform.worldToLocalMatrix * Neighbors[0].transform.localToWorldMatrix;
            // Here x is negative, so x / length + 1 lands near the neighbor's far end: x = -1 with
            // neighbor length 10 gives 0.9.
            return neighborToLocal * Neighbors[0].Curve.EvaluateUpFrameED((x / Neighbors[0].MeshLength) + 1);
        }
        if ((x > MeshLength) && (Neighbors[1] != null)) {
			if(!Neighbors[1].Curve) { Debug.LogError("Trackpiece has no Curve"); return Curve.EvaluateUpFrameED(x / MeshLength); }
            
            Matrix4x4 neighborToLocal = transform.worldToLocalMatrix * Neighbors[1].transform.localToWorldMatrix;
            // The distance past this end becomes a parameter on the next curve: x = 12 with
            // MeshLength 10 and neighbor length 5 gives 0.4.
            return neighborToLocal * Neighbors[1].Curve.EvaluateUpFrameED((x - MeshLength) / Neighbors[1].MeshLength);
        }
        return Curve.EvaluateUpFrameED(x / MeshLength);
    }

	private	TrackSegmentKnot[]	GetKnots()
	{
		// Returns SegmentCount + 2 knots, cycling through Knots. Segment i runs from knot i to
		// knot i + 1, and the two outer knots come from the neighbors when they exist.
		int len = SegmentCount + 2;
		TrackSegmentKnot[] result = new TrackSegmentKnot[len];
		for (int i = 0; i < result.Length; ++i)
			result[i] = Knots[i % Knots.Count];
		
		// Get precomputed chained data
		if (Neighbors[0] != null)
			result[0] = Neighbors[0].LastSegmentKnot;
		// Make sure there's no extra added track
		else {
			// A copy is used so that setting its type to None leaves the shared knot unchanged.
			result[0] = FirstSegmentKnot.Copy();
			result[0].Type = KnotType.None;
		}
		
		if (Neighbors[1] != null)
			result[result.Length - 1] = Neighbors[1].FirstSegmentKnot;
		else {
			result[result.Length - 1] = LastSegmentKnot.Copy();
			result[result.Length - 1].Type = KnotType.None;
		}
		
		return result;
	}

	struct Bin
	{
		/// <summary>
		/// Holds the indices of vertices whose coordinate on the longest bounds axis falls in one
		/// 0.5-unit slab.
		/// </summary>
		public List<int> Vertices;
	}
	
	public static Mesh MergeVertices(Mesh Mesh, float Threshold, float UVThreshold)
	{
		// Welds vertices that lie within Threshold in position and within UVThreshold in UV, and
		// returns a new mesh with fewer vertices and remapped indices. Sorting vertices into bins
		// along the longest axis means each vertex is compared only with its own bin and the bins
		// beside it.
		Vector3[] oldVerts = Mesh.vertices;
		Vector3[] oldNormals = Mesh.normals;
		Color[] oldColors = Mesh.colors;
		Vector2[] oldUv2 = Mesh.uv2;
		Vector2[] oldUVs = Mesh.uv;
		Vector4[] oldTangents = Mesh.tangents;
		Vector3[] verts = new Vector3[oldVerts.Length];
		Vector3[] normals = new Vector3[oldNormals.Length];
		Color[] colors = new Color[oldColors.Length];
		Vector2[] uv2 = new Vector2[oldUv2.Length];
		Vector2[] uvs = new Vector2[oldUVs.Length];
		Vector4[] tangents = new Vector4[oldTangents.Length];
	 
		Bounds bounds = new Bounds(oldVerts[0], Vector3.zero);
		for (int i = 0; i < Mesh.vertexCount; ++i)
			bounds.Encapsulate(oldVerts[i]);
	 
		// Picks the longest axis of the bounds: sizes (4, 10, 2) pick y.
		int axis = 0;
		if (bounds.size.y > bounds.size.x)
			axis = 1;
		if (bounds.size.z > bounds.size.y && bounds.size.z > bounds.size.x)
			axis = 2;
	 
		// Uses one bin per half unit along that axis, with at least one bin: a length of 10 gives
		// 20 bins.
		int numBins = Mathf.Max(1, (int)(bounds.size[axis] / 0.5f));
		Bin[] bins = new Bin[numBins];
		for (int i = 0; i < bins.Length; ++i)
			bins[i].Vertices = new List<int>(1000);
	 
		float	min = bounds.min[axis];
		float	max = bounds.max[axis];
		// Adding 0.01 to the span keeps a vertex at max inside the array: a span of 10 with 20
		// bins puts it at 19.98, which is bin 19.
		float	multiplier = 1 / (bounds.size[axis] + 0.01f) * bins.Length;
		for (int outer = 0; outer < Mesh.vertexCount; ++outer)
		{
			int bin = (int)((oldVerts[outer][axis] - min) * multiplier);
			bins[bin].Vertices.Add(outer);
		}

		// Each redirect entry points to a lower-index vertex that the entry merges into, or to the
		// entry itself.
		int[] redirect = new int[oldVerts.Length];
		for (int i = 0; i < redirect.Length; ++i)
			redirect[i] = i;
	 
		float threshold = Threshold * Threshold;
		float uvThreshold = UVThreshold * UVThreshold;
		for (int bin = 0; bin < bins.Length; ++bin)
		{
			// Only adjacent bins are searched, and binAbove is exclusive, so pairs more than one
			// bin apart along the axis are never welded.
			int binBelow = Mathf.Max(0, bin - 1);
			int binAbove = Mathf.Min(bins.Length, bin + 2);
			for (int vert = 0; vert < bins[bin].Vertices.Count; ++vert)
			{
				int v1 = bins[bin].Vertices[vert];
				for (int bin2 = binBelow; bin2 < binAbove; ++bin2)
				{
					for (int vert2 = 0; vert2 < bins[bin2].Vertices.Count; ++vert2)
					{
						int v2 = bins[bin2].Vertices[vert2];
						if (v2 == v1) continue;
	 
						float d = Vector3.SqrMagnitude(oldVerts[v2] - oldVerts[v1]);
						if (d < threshold)
						{
							float dUV = Vector2.SqrMagnitude(oldUVs[v2] - oldUVs[v1]);
							if (dUV < uvThreshold)
							{
								// Each match points the higher index at the lowest partner seen so
								// far. Chains therefore always step downward and end at a vertex
								// that redirects to itself.
								int highV = Mathf.Max(v2, v1);
								int lowV = Mathf.Min(v2, v1);
								if (redirect[highV] >= lowV)
									redirect[highV] = lowV;
							}
						}
					}
				}
			}
		}
	 
		// Only vertices that redirect to themselves survive, and finalMapping gives their new
		// compacted index: if vertices 0, 2 and 5 survive, they become 0, 1 and 2.
		int[] finalMapping = new int[oldVerts.Length];
		int id = 0;
		for (int i = 0; i < oldVerts.Length; ++i)
		{
			int assign = redirect[i];
			if (assign == i)
			{
				verts[id] = oldVerts[i];
				// A channel that the mesh lacks stays empty.
				if (normals.Length > 0) normals[id] = oldNormals[i];
				uvs[id] = oldUVs[i];
				if (uv2.Length > 0) uv2[id] = oldUv2[i];
				if (colors.Length > 0) colors[id] = oldColors[i];
				if (tangents.Length > 0) tangents[id] = oldTangents[i];
	 
				finalMapping[i] = id;
				id++;
			}
		}
		// Arrays are trimmed to the surviving count; a channel the mesh lacks keeps length zero.
		Array.Resize(ref verts, id);
		Array.Resize(ref normals, Mathf.Min(id, normals.Length));
		Array.Resize(ref uvs, id);
		Array.Resize(ref uv2, Mathf.Min(id, uv2.Length));
		Array.Resize(ref colors, Mathf.Min(id, colors.Length));
		Array.Resize(ref tangents, Mathf.Min(id, tangents.Length));
	 
		Mesh newMesh = new Mesh();
		newMesh.vertices = verts;
		newMesh.normals = normals;
		newMesh.uv = uvs;
		newMesh.uv2 = uv2;
		newMesh.colors = colors;
		newMesh.tangents = tangents;
	 
		for (int submesh = 0; submesh < Mesh.subMeshCount; ++submesh)
		{
			int[] inds = Mesh.GetIndices(submesh);
			MeshTopology topo = Mesh.GetTopology(submesh);
			for (int i = 0; i < inds.Length; ++i)
			{
				int o = inds[i];
				// Follows the chain down to its surviving root: 7 → 4 → 2, where redirect[2] = 2,
				// resolves vertex 7 to the new index of vertex 2.
				while (redirect[o] != o)
					o = redirect[o];
	 
				inds[i] = finalMapping[o];
			}
			newMesh.SetIndices(inds, topo, submesh);
		}
	 
		return newMesh;
	}

	private void UpdateFilterMesh()
	{
		// The mesh is created once and reused on later rebuilds; OnDestroy frees it.
		if (filterMesh == null) {
			filterMesh = new Mesh();
			filterMesh.name = "Track Mesh";
		}
		
		TrackSegmentKnot[] knots = GetKnots();
		// Without an end neighbor all SegmentCount + 1 knot pairs are built, the last one ending
		// on the None-typed knot; with a neighbor that final pair is left out. SegmentCount 4
		// gives 5 segments or 4.
		int knotLength = knots.Length - ((Neighbors[1] == null)? 1:2);
		Matrix4x4 segmentMatrix = Matrix4x4.identity;

		int materialCount = SegmentSet.Materials.Length;
		List<CombineInstance> combines = new List<CombineInstance>();
		List<Material> materials = new List<Material>();
		CombineInstance combine = new CombineInstance();

		for (int m = 0; m < materialCount; ++m)
		{
			List<CombineInstance> submeshCombines = new List<CombineInstance>();
			for (int i = 0; i < knotLength; ++i)
			{
				Mesh mesh = SegmentSet.GetSegment(knots[i].Type, knots[i + 1].Type).GetMesh(m);
				if (mesh == null) continue;

				CombineInstance c = combine;
				// Segment i is shifted to (i - 0.5) * SegmentLength along x: with length 2.5,
				// segment 0 sits at -1.25 and segment 2 at 3.75.
				segmentMatrix.m03 = (i - 0.5f) * SegmentSet.SegmentLength;
				c.mesh = mesh;
				c.subMeshIndex = 0;
				c.transform = segmentMatrix;
				submeshCombines.Add(c);
			}

			// A material with no segment meshes is dropped, so the material list stays aligned
			// with the submeshes that actually exist.
			if (submeshCombines.Count == 0) continue;
			CombineInstance cs = combine;
			cs.mesh = new Mesh();
			cs.mesh.CombineMeshes(submeshCombines.ToArray(), mergeSubMeshes: true);
			cs.subMeshIndex = 0;
			combines.Add(cs);
			materials.Add(SegmentSet.Materials[m]);
		}

		if (combines.Count == 0) {
			meshFilter.sharedMesh = null;
			meshRenderer.sharedMaterials = new Material[0];
			return;
		}

		// With mergeSubMeshes false each kept material becomes its own submesh, in the same order
		// as the materials list.
		filterMesh.CombineMeshes(combines.ToArray(), mergeSubMeshes: false, useMatrices: false);
		// The per-material meshes are needed only for combining.
		for (int i = 0; i < combines.Count; ++i)
			DestroyImmediate(combines[i].mesh);

		Vector3[] vertices = filterMesh.vertices;
		Vector3[] normals = filterMesh.normals;
		Color[] colors = new Color[filterMesh.vertexCount];
		Vector2[] uv2s = new Vector2[vertices.Length];
		Vector4[] tangents = new Vector4[vertices.Length];
		for (int i = 0; i < filterMesh.vertexCount; ++i) {
			Matrix4x4 upFrame = EvaluateUpFrame(vertices[i].x);
			
			float segmentPosition = (vertices[i].x / SegmentSet.SegmentLength) + 0.5f;
			
			// Because uv2s is newly allocated here, subInd is 0 and ind is the nearest knot: x = 3
			// with length 2.5 gives 1.7, which rounds to knot 2.
			float subInd = uv2s[i].x;
			// The clamp keeps ind + 1 inside the knot array for vertices that overhang either end.
			int ind = Mathf.Clamp(Mathf.RoundToInt(segmentPosition - subInd), 0, knotLength - 1);
			colors[i] = knots[ind].Color;
			uv2s[i].x = Mathf.Lerp(knots[ind].Speed, knots[ind + 1].Speed, subInd);
			uv2s[i].y = 1;
			tangents[i] = new Vector4(0, 1, 0, 1);

			// The upFrame now carries the position along the track, so x is zeroed before the
			// frame places the cross-section on the curve.
			vertices[i].x = 0;
			vertices[i] = upFrame.MultiplyPoint3x4(vertices[i]);
			normals[i] = upFrame.MultiplyVector(normals[i]);
		}

		filterMesh.vertices = vertices;
		filterMesh.normals = normals;
		filterMesh.uv2 = uv2s;
		filterMesh.colors = colors;
		filterMesh.tangents = tangents;

		filterMesh.RecalculateBounds();
		
		meshFilter.sharedMesh = filterMesh;
		meshRenderer.sharedMaterials = materials.ToArray();
	}

	private void UpdateColliderMesh()
	{
		// Builds the collider mesh from each segment's single collider mesh and stores track data
		// in the UVs. uv.x holds the negated cross-track z, uv.y holds the knot's acceleration,
		// and uv2 holds the original UV, with x forced to 1 under StickyOverride.
		if (colliderMesh == null) {
			colliderMesh = new Mesh();
			colliderMesh.name = "Collider Mesh";
		}

		TrackSegmentKnot[] knots = GetKnots();
		int knotLength = 1;
		if(Neighbors != null && Neighbors.Length >= 2)
			knotLength = knots.Length - ((Neighbors[1] == null)? 1:2);
		Matrix4x4 segmentMatrix = Matrix4x4.identity;

		CombineInstance combine = new CombineInstance();
		List<CombineInstance> combines = new List<CombineInstance>();
		for (int i = 0; i < knotLength; ++i)
		{
			if (SegmentSet == null)
				break;

			Mesh mesh = SegmentSet.GetSegment(knots[i].Type, knots[i + 1].Type).GetMesh();
			if (mesh == null)
				continue;

			CombineInstance c = combine;
			segmentMatrix.m03 = (i - 0.5f) * SegmentSet.SegmentLength;
			c.mesh = mesh;
			c.subMeshIndex = 0;
			c.transform = segmentMatrix;
			combines.Add(c);
		}

		if (combines.Count == 0) {
			if (meshCollider != null)
				meshCollider.sharedMesh = null;
			return;
		}

		// With useMatrices true the per-segment offsets are applied, and mergeSubMeshes gives a
		// single submesh.
		colliderMesh.CombineMeshes(combines.ToArray(), mergeSubMeshes: true, useMatrices: true);

		int vertexCount = colliderMesh.vertexCount;
		Vector3[] vertices = colliderMesh.vertices;
		Vector3[] normals = colliderMesh.normals;
		Vector2[] uvs = colliderMesh.uv;
        Vector2[] uv2s = new Vector2[vertices.Length];
		Vector4[] tangents = new Vector4[vertexCount];
		Color[] colors = colliderMesh.colors;
		for (int i = 0; i < vertexCount; ++i) {
			Matrix4x4 upFrame = EvaluateUpFrame(vertices[i].x);
			
			float segmentPosition = 0;
			if (SegmentSet != null)
			{
				segmentPosition = (vertices[i].x / SegmentSet.SegmentLength) + 0.5f;
			}
			
			float subInd = 0;
			int ind = Mathf.Clamp(Mathf.RoundToInt(segmentPosition - subInd), 0, knotLength - 1);
			Vector2 uvCorrect = uvs[i];
			uvs[i].x = -vertices[i].z;
			uvs[i].y = Mathf.Lerp(knots[ind].Acceleration, knots[ind + 1].Acceleration, subInd);
			uv2s[i] = uvCorrect;
			if (StickyOverride)
				uv2s[i].x = 1;

			vertices[i].x = 0;
			vertices[i] = upFrame.MultiplyPoint3x4(vertices[i]);
			// Normals and tangents are taken from the curve frame rather than the source mesh.
			normals[i] = upFrame.Normal();
			tangents[i] = upFrame.Tangent();
		}

		colliderMesh.vertices = vertices;
		colliderMesh.normals = normals;
		colliderMesh.tangents = tangents;
		colliderMesh.uv = uvs;
		colliderMesh.uv2 = uv2s;

		colliderMesh.RecalculateBounds();
		
		meshCollider.sharedMesh = colliderMesh;
	}

	private void UpdateFixtures()
	{
		// Destroys the fixtures left by the last rebuild, then spawns each segment's fixture
		// prefabs as children, using the same offset and curve frame as that segment's mesh.
		TrackSegmentKnot[]	knots = GetKnots();
		int	knotLength = knots.Length - ((Neighbors[1] == null)? 1:2);
		for (int i = 0; i < fixtures.Count; ++i) {
			Fixture fix = fixtures[i];
			if (fix == null)
				continue;
			Destroy(fix.gameObject);
		}
		fixtures.Clear();

		for (int i = 0; i < knotLength; i++) {
			foreach (Fixture prop in SegmentSet.GetSegment(knots[i].Type, knots[i + 1].Type).Fixtures) {
				if (prop == null)
					continue;
				// Nothing spawns without a LevelManager, and editor-only fixtures spawn only in
				// the level editor.
				if (!SingleSceneSingleton<LevelManager>.Exists || (!SingleSceneSingleton<LevelManager>.Instance.IsLevelEditor && prop.InEditorOnly))
					continue;
				
				Fixture propInstance = Instantiate(prop, transform, false);
				fixtures.Add(propInstance);
				Vector3 pos = propInstance.transform.localPosition;
				// The prefab's local x is moved into its segment's slot before the curve frame is
				// applied.
				pos.x += (i - 0.5f) * SegmentSet.SegmentLength;
				Matrix4x4 upFrame = EvaluateUpFrame(pos.x);
				pos.x = 0;
				propInstance.transform.localPosition = upFrame.MultiplyPoint3x4(pos);
				// The prefab's own rotation is combined with a rotation facing along the frame's
				// bitangent, with the frame normal as up.
				propInstance.transform.localRotation *= Quaternion.LookRotation(upFrame.Bitangent(), upFrame.Normal());
			}
		}
	}

	private Vector3 GetWorldNode(int index)
	{
		return transform.localToWorldMatrix.MultiplyPoint3x4(Nodes[index]);
	}

	private Vector3 GetSnapVector(TrackPiece other, bool start)
	{
		if (other != null) {
			int startIndex = (start)? 0:1;
			int endIndex = (start)? 1:0;
			Vector3 v = other.GetWorldNode(endIndex) - GetWorldNode(startIndex);
			v.z = 0;
			return v;
		}
		return Vector3.zero;
	}

	private void SnapToPiece(TrackPiece other, bool start)
	{
		// Moves this piece so that its chosen node lands exactly on the other piece's matching
		// node; rotation and scale stay as they are.
		int startIndex = (start)? 0:1;
		int endIndex = (start)? 1:0;
		Vector3 v = other.GetWorldNode(endIndex);
		transform.position = v - transform.localToWorldMatrix.MultiplyVector(Nodes[startIndex]);
	}

	// 0 is front, 1 is back
	private void SetNeighbor(TrackPiece other, bool start)
	{
		// Replaces the link on one side. The old neighbor loses its back link, then both pieces
		// store each other and their IDs, and every touched piece is marked dirty. Setting the
		// same piece again does nothing.
		int startIndex = (start)? 0:1;
		int endIndex = (start)? 1:0;
		if (Neighbors[startIndex] != other) {
			if (Neighbors[startIndex] != null) {
				Neighbors[startIndex].Neighbors[endIndex] = null;
				Neighbors[startIndex].Data.Neighbors[endIndex] = string.Empty;
				Neighbors[startIndex].IsDirty = true;
			}
			Neighbors[startIndex] = other;
			Data.Neighbors[startIndex] = (other == null)? string.Empty:other.Data.ID;
			IsDirty = true;
			if (Neighbors[startIndex] != null) {
				Neighbors[startIndex].Neighbors[endIndex] = this;
				Neighbors[startIndex].Data.Neighbors[endIndex] = Data.ID;
				Neighbors[startIndex].IsDirty = true;
			}
		}
	}

	void OnDestroy()
	{
		// The built meshes belong to this piece alone.
		if (filterMesh != null)
			DestroyImmediate(filterMesh);
		if (colliderMesh != null)
			DestroyImmediate(colliderMesh);
	}

	private void OnValidate()
	{
		// Keeps at least one world and one knot so Knots, FirstSegmentKnot and GetKnots can index
		// them; world names are rewritten from their position each time.
		if (WorldSettings.Count == 0)
			WorldSettings.Add(new WorldSpecificSettings());
		if (Knots.Count == 0)
			Knots.Add(TrackSegmentKnot.Default);
		for (int i = 0; i < WorldSettings.Count; ++i) {
			WorldSettings[i].Name = string.Format("World {0}", i + 1);
		}
	}
}
