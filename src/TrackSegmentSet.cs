/*
 * Holds the segment meshes for each pair of knot types: one render submesh per material, a
 * collider mesh and fixture prefabs. GetSegment looks up a start-end pair in a flat table.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackSegment
{
	public Mesh		ColliderMesh;
	public Mesh[]	SubMeshes;
	public Fixture[]	Fixtures;
	
	public Mesh GetMesh(int materialID = -1)
	{
		// A value of -1 selects the collider mesh; any other value indexes SubMeshes by material.
		if (materialID != -1)
			return SubMeshes[materialID];
		return ColliderMesh;
	}
}

[CreateAssetMenu(menuName = "Thrill Rush/Track Segment Set", fileName = "Track Segment Set")]
public class TrackSegmentSet : ScriptableObject
{	
	public static Mesh	EmptyMesh;
	public string	Name;
	public Material[]	Materials;
	public TrackSegment[]	Segments;
	public float SegmentLength = 2.5f;
	
	public void OnEnable()
	{
		if (EmptyMesh == null)
			EmptyMesh = new Mesh();
	}
	
	public TrackSegment GetSegment(KnotType start, KnotType end)
	{
		// The table is laid out by start type: start 2 and end 1 give index 9, so Segments needs
		// typeCount squared entries.
		int	index = (int)end + (int)start * TrackSegmentKnot.typeCount;
		return Segments[index];
	}
}
