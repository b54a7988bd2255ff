/*
 * Tests for track pieces that build a render mesh and collider from a curve, per-world knots and a
 * segment set, and that snap onto other pieces' free ends. They also cover fixture spawning,
 * segment lookup, vertex welding and mesh-bake helpers. Each piece comes from Piece, which fills
 * in a disabled GameObject and then activates it. Updates are driven through EngineHost.RunFrame,
 * and tests switch Application.isPlaying to choose between edit-mode and play-mode behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using Topology;
using UnityEngine;
using Xunit;

public class TrackTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so the static engine host is reset before every
	/// test.
	/// </summary>
	public TrackTests() { EngineHost.Reset(); }

	/// <summary>
	/// The corners span ±1 in x, along the segment, and ±1 in z, across it; Quad draws them as
	/// triangles 0,2,1 and 1,2,3.
	/// </summary>
	static readonly Vector3[] QuadVerts = { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1) };

	// A quad 2 long across the segment centre, with normals and uvs.
	static Mesh Quad()
	{
		Mesh m = new Mesh();
		m.vertices = QuadVerts;
		m.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
		m.uv = QuadVerts.Select(v => new Vector2(v.x, v.z)).ToArray();
		m.SetIndices(new[] { 0, 2, 1, 1, 2, 3 }, MeshTopology.Triangles, 0);
		return m;
	}

	/// <summary>
	/// Acceleration is ten times speed, so the two can be told apart in the mesh channels; for
	/// example, Knot(2, …) gives speed 2 and acceleration 20.
	/// </summary>
	static TrackSegmentKnot Knot(float speed, Color color) { return new TrackSegmentKnot(KnotType.Open, color, speed, speed * 10); }

	// Only Open-Open (index 5) segments have meshes and fixtures; the None ends build nothing.
	static TrackSegmentSet SegmentSet(Fixture[] fixtures)
	{
		TrackSegmentSet set = ScriptableObject.CreateInstance<TrackSegmentSet>();
		set.Materials = new[] { new Material((Shader)null) };
		// All 16 slots get a placeholder with one empty submesh, so any lookup returns a segment.
		set.Segments = Enumerable.Range(0, 16).Select(i => new TrackSegment { SubMeshes = new Mesh[1], Fixtures = new Fixture[0] }).ToArray();
		set.Segments[5] = new TrackSegment { ColliderMesh = Quad(), SubMeshes = new[] { Quad() }, Fixtures = fixtures };
		return set;
	}

	// A straight piece 10 long along X (4 segments of 2.5), set up as a scene would before it wakes.
	static TrackPiece Piece(float x, float y = 0, params Fixture[] fixtures)
	{
		GameObject go = new GameObject("Piece");
		// While the object is inactive, the component's wake callbacks wait until it is
		// reactivated below, after Curve, SegmentSet and WorldSettings are assigned.
		go.SetActive(false);
		go.transform.position = new Vector3(x, y, 0);
		TrackPiece p = go.AddComponent<TrackPiece>();
		p.Curve = ScriptableObject.CreateInstance<Curve3D>();
		// The control points sit at thirds of the length, and the checks below read curve
		// parameter t as distance / 10.
		p.Curve.P1 = new Vector3(10 / 3f, 0, 0);
		p.Curve.P2 = new Vector3(20 / 3f, 0, 0);
		p.Curve.P3 = new Vector3(10, 0, 0);
		p.SegmentSet = SegmentSet(fixtures);
		// One world with two knots: K0 (speed 1, red) and K1 (speed 2, white).
		p.WorldSettings.Add(new TrackPiece.WorldSpecificSettings { Knots = { Knot(1, Color.red), Knot(2, Color.white) } });
		go.SetActive(true);
		return p;
	}

	static Mesh MeshOf(TrackPiece p) { return p.GetComponent<MeshFilter>().sharedMesh; }

	static void Near(Vector3 a, Vector3 b) { Assert.True((a - b).magnitude < 1e-3f, a + " != " + b); }

	[Fact]
	public void PieceBuildsMeshAndColliderOnFirstUpdate()
	{
		TrackPiece p = Piece(0);
		// Bending the curve keeps vertex positions from matching the flat x axis by chance.
		p.Curve.P2 = new Vector3(8, 1, 0);
		p.Curve.P3 = new Vector3(10, 3, 0);
		EngineHost.RunFrame();
		Mesh mesh = MeshOf(p), col = p.GetComponent<MeshCollider>().sharedMesh;
		Assert.Equal(4, p.SegmentCount);
		Assert.False(p.IsDirty);
		// Knots None, K1, K0, K1, None: segments 1 to 3 are built, each from its first knot.
		Assert.Equal(12, mesh.vertexCount);
		Assert.Equal(12, col.vertexCount);
		for (int v = 0; v < 12; ++v) {
			// Quads for seg 1 to 3 are centred at (seg − 0.5) × 2.5, that is 1.25, 3.75 and 6.25.
			// For example, v = 5 gives seg 2, corner (1,0,−1) and knot K0. Its expected point is
			// the curve at t = 0.475 shifted −1 in z, with colour red, uv2 (1,1), collider uv
			// (1,10) and collider uv2 (1,−1).
			int seg = v / 4 + 1;
			Vector3 q = QuadVerts[v % 4];
			TrackSegmentKnot k = p.Knots[seg % 2];
			Near(p.Curve.EvaluateED(((seg - 0.5f) * 2.5f + q.x) / 10) + new Vector3(0, 0, q.z), mesh.vertices[v]);
			Near(mesh.vertices[v], col.vertices[v]);
			Assert.Equal(k.Color, mesh.colors[v]);
			Assert.Equal(new Vector2(k.Speed, 1), mesh.uv2[v]);
			Assert.Equal(new Vector2(-q.z, k.Acceleration), col.uv[v]);
			Assert.Equal(new Vector2(q.x, q.z), col.uv2[v]);
		}
		// A handle on its end point still gives the direction there.
		p.Curve.P1 = Vector3.zero;
		// Column 0 of the frame is checked against the direction to P2, since P1 no longer gives
		// one.
		Near(new Vector3(8, 1, 0).normalized, p.Curve.EvaluateUpFrameED(0).GetColumn(0));
	}

	[Fact]
	public void PieceRebuildsEveryFrameInEditModeButOnlyWhenDirtyInPlay()
	{
		TrackPiece p = Piece(0);
		EngineHost.RunFrame();
		// In play mode, changing the curve does not make the piece dirty, so the next frame keeps
		// the flat mesh with a maximum y of 0.
		p.Curve.P3 = new Vector3(10, 4, 0);
		EngineHost.RunFrame();
		Assert.Equal(0, MeshOf(p).vertices.Max(v => v.y));
		// In edit mode every frame rebuilds, so the raised end point shows up.
		Application.isPlaying = false;
		EngineHost.RunFrame();
		Assert.True(MeshOf(p).vertices.Max(v => v.y) > 0);
		// Without a curve nothing is built and the piece stays dirty.
		Application.isPlaying = true;
		p.Curve = null;
		p.IsDirty = true;
		EngineHost.RunFrame();
		Assert.True(p.IsDirty);
	}

	[Fact]
	public void FixturesSpawnAlongPieceInPlayModeOnlyWithLevelManager()
	{
		Fixture prop = new GameObject("Prop").AddComponent<Fixture>(), editorProp = new GameObject("Edit").AddComponent<Fixture>();
		prop.transform.localPosition = new Vector3(0, 2, 0);
		editorProp.InEditorOnly = true;
		TrackPiece p = Piece(0, 0, prop, editorProp);
		EngineHost.RunFrame();
		// Play mode without a LevelManager spawns nothing.
		Assert.Equal(0, p.transform.childCount);
		LevelManager level = new GameObject("Level").AddComponent<LevelManager>();
		Application.isPlaying = false;
		EngineHost.RunFrame();
		// A LevelManager in edit mode still spawns nothing.
		Assert.Equal(0, p.transform.childCount);
		Application.isPlaying = true;
		p.Rebuild();
		// Three children appear, one per built segment, and only the prop is spawned because
		// editorProp is editor-only. Each child sits at a segment centre plus the prop's local y
		// of 2.
		Assert.Equal(3, p.transform.childCount);
		Near(new Vector3(1.25f, 2, 0), p.transform.GetChild(0).localPosition);
		Near(new Vector3(6.25f, 2, 0), p.transform.GetChild(2).localPosition);
		level.IsLevelEditor = true;
		p.Rebuild();
		// In the level editor both fixtures spawn, and 3 segments × 2 = 6 rather than 9 shows that
		// a rebuild replaces the earlier children.
		Assert.Equal(6, p.transform.childCount);
	}

	[Fact]
	public void DroppedPieceSnapsOntoNearFreeEndAndDisconnects()
	{
		// a ends at (10,0,0), and b's start is 1.41 away from it. far's nearest free end is b's
		// end at 20, which is 10 away.
		TrackPiece a = Piece(0), b = Piece(11, 1), far = Piece(30);
		EngineHost.RunFrame();
		b.Snap();
		far.Snap();
		Assert.Equal(new Vector3(10, 0, 0), b.transform.position);
		Assert.Equal(new Vector3(30, 0, 0), far.transform.position);
		Assert.True(far.Neighbors.All(n => n == null));
		Assert.Same(b, a.Neighbors[1]);
		Assert.Same(a, b.Neighbors[0]);
		// The serialised data links pieces by ID as well as by reference.
		Assert.Equal(b.Data.ID, a.Data.Neighbors[1]);
		Assert.Equal(a.Data.ID, b.Data.Neighbors[0]);
		Assert.True(a.IsDirty && b.IsDirty);
		EngineHost.RunFrame();
		// b's front knot is now a's last knot (Open), so its first segment is built too.
		Assert.Equal(16, MeshOf(b).vertexCount);
		Assert.Equal(a.LastSegmentKnot.Color, MeshOf(b).colors[0]);
		b.Disconnect();
		Assert.Null(a.Neighbors[1]);
		Assert.Null(b.Neighbors[0]);
		// Both IDs are cleared to empty strings.
		Assert.Equal("", a.Data.Neighbors[1] + b.Data.Neighbors[0]);
		// Disconnect rebuilds at once, with no RunFrame in between.
		Assert.Equal(12, MeshOf(b).vertexCount);
		// A short piece dropped alone stays put; one dropped near two free ends takes the nearer.
		TrackPiece small = Piece(5, 5), high = Piece(30, 0.75f), c = Piece(40.05f, 0.7f);
		small.transform.localScale = new Vector3(0.2f, 1, 1);
		c.Snap();
		small.Snap();
		Assert.Equal(new Vector3(5, 5, 0), small.transform.position);
		Assert.Equal(new Vector3(40, 0.75f, 0), c.transform.position);
	}

	[Fact]
	public void PieceDroppedIntoGapSnapsBothEndsAtOnceAndDraggedAwayLetsGoOfBoth()
	{
		// b's start is 0.71 from a's end, and b's end is 0.71 from c's start.
		TrackPiece a = Piece(0), c = Piece(20), b = Piece(10.5f, 0.5f);
		b.Snap();
		Assert.Equal(new Vector3(10, 0, 0), b.transform.position);
		Assert.Equal(new[] { a, c }, b.Neighbors);
		Assert.Same(b, a.Neighbors[1]);
		Assert.Same(b, c.Neighbors[0]);
		// Once b is far from both ends, Snap drops both links on each side.
		b.transform.position = new Vector3(50, 20, 0);
		b.Snap();
		Assert.Equal(new TrackPiece[2], b.Neighbors);
		Assert.Null(a.Neighbors[1]);
		Assert.Null(c.Neighbors[0]);
	}

	[Fact]
	public void SegmentsAreLookedUpByKnotTypesAndKnotsWrap()
	{
		TrackPiece p = Piece(0);
		TrackSegmentSet set = p.SegmentSet;
		Assert.Same(set.Segments[4], set.GetSegment(KnotType.Open, KnotType.None));
		Assert.Same(set.Segments[5], set.GetSegment(KnotType.Open, KnotType.Open));
		p.Knots.Add(Knot(3, Color.black));
		// 17.5 / 2.5 = 7 segments, with three knots wrapping along them.
		p.Curve.P3 = new Vector3(17.5f, 0, 0);
		EngineHost.RunFrame();
		Assert.Equal(7, p.SegmentCount);
		Assert.Same(p.Knots[1], p.LastSegmentKnot);
		// A world index past the end reads the last world.
		p.WorldSettings.Add(new TrackPiece.WorldSpecificSettings { Knots = { Knot(9, Color.black) } });
		// There are only two worlds, so index 5 reads world 1, whose knot has speed 9.
		p.WorldIndex = 5;
		Assert.Equal(9, p.FirstSegmentKnot.Speed);
		// Added in the editor, a piece gets one world with the default knot.
		Application.isPlaying = false;
		TrackPiece added = new GameObject("Added").AddComponent<TrackPiece>();
		Assert.Equal(new[] { TrackSegmentKnot.Default }, added.Knots);
	}

	[Fact]
	public void MergeWeldsCloseVerticesOfSmallMesh()
	{
		// 1 and 3, 2 and 5 are duplicates; 6 sits on 0 but its uv is far off.
		Vector3[] v = { new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(0, 0.5f, 0), new Vector3(0.5f, 0.001f, 0),
			new Vector3(0.5f, 0.5f, 0), new Vector3(0, 0.5f, 0), new Vector3(0, 0, 0) };
		Vector2[] uv = v.Select(p => new Vector2(p.x, p.y)).ToArray();
		uv[6] = Vector2.one;
		Mesh m = new Mesh();
		m.vertices = v;
		m.normals = v.Select(p => Vector3.up).ToArray();
		m.uv = m.uv2 = uv;
		m.colors = v.Select(p => Color.white).ToArray();
		m.tangents = v.Select(p => new Vector4(1, 0, 0, 1)).ToArray();
		m.SetIndices(new[] { 0, 1, 2, 3, 4, 5, 6, 1, 2 }, MeshTopology.Triangles, 0);
		// The tolerances are 0.01 for position and 0.1 for uv. v3 is 0.001 from v1, so it welds to
		// it, and v5 equals v2. v6 shares v0's position, but its uv (1,1) is far from (0,0), so it
		// stays. The indices remap 3→1, 4→3, 5→2 and 6→4.
		Mesh r = TrackPiece.MergeVertices(m, 0.01f, 0.1f);
		Assert.Equal(new[] { v[0], v[1], v[2], v[4], v[6] }, r.vertices);
		Assert.Equal(Vector2.one, r.uv[4]);
		Assert.Equal(new[] { 0, 1, 2, 1, 3, 2, 4, 1, 2 }, r.GetIndices(0));
		// Channels that the mesh lacks stay empty.
		Mesh bare = new Mesh();
		bare.vertices = v;
		bare.uv = uv;
		bare.SetIndices(m.GetIndices(0), MeshTopology.Triangles, 0);
		r = TrackPiece.MergeVertices(bare, 0.01f, 0.1f);
		Assert.Equal(new[] { 0, 1, 2, 1, 3, 2, 4, 1, 2 }, r.GetIndices(0));
		// Channels the input lacks come back as empty arrays, not filled with defaults.
		Assert.Equal(0, r.normals.Length + r.colors.Length + r.uv2.Length + r.tangents.Length);
	}

	[Fact]
	public void BakeHelpers()
	{
		MeshBakeContext bake = new GameObject("Bake").AddComponent<MeshBakeContext>();
		bake.TargetNames.AddRange(new[] { "A", "B" });
		// Two names are joined with a hyphen plus a suffix, while seven names fall back to a
		// generic name.
		Assert.Equal("A-B (Baked)", bake.GetBakedObjectName());
		bake.TargetNames.AddRange(new[] { "C", "D", "E", "F", "G" });
		Assert.Equal("Merged Objects", bake.GetBakedObjectName());

		Texture2D t1 = new Texture2D(2, 2), t2 = new Texture2D(2, 2);
		MaterialInfo m1 = new MaterialInfo(), m2 = new MaterialInfo();
		m1.Textures[0] = m2.Textures[0] = t1;
		Assert.True(m1.Equals(m2));
		Assert.Equal(m1.GetHashCode(), m2.GetHashCode());
		m2.Textures[0] = null;
		m2.Textures[1] = t1;
		// The same texture in a different slot makes the two infos unequal, with different hashes.
		Assert.False(m1.Equals(m2) || m1.Equals(null) || m1.GetHashCode() == m2.GetHashCode());

		TextureMapData map = bake.TextureMaps[0], loaded = new TextureMapData();
		map.Textures.Add(t1, new TextureData { Texture = t1 });
		map.Textures.Add(t2, new TextureData { Texture = t2 });
		((ISerializationCallbackReceiver)map).OnBeforeSerialize();
		loaded.SerializedTextures = map.SerializedTextures;
		((ISerializationCallbackReceiver)loaded).OnAfterDeserialize();
		Assert.Equal(map.Textures, loaded.Textures);

		List<int> list = new List<int> { 1, 2, 3, 4, 5 };
		// Five items in chunks of 2 give sizes 2, 2 and 1, and an empty list still yields one
		// chunk.
		Assert.Equal(new[] { 2, 2, 1 }, list.ChunkBy(2).Select(c => c.Count));
		Assert.Single(new List<int>().ChunkBy(2));
		// IsInRange accepts 0 ≤ i < Count, so 4 passes, while 5 and −1 fail.
		Assert.True(list.IsInRange(4) && !list.IsInRange(5) && !list.IsInRange(-1));
	}
}
