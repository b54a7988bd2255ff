using System;
using UnityEngine;

/// <summary>
/// Base of the level's blocks. IsDirty starts set so a piece builds on its first Update.
/// </summary>
public class Piece : MonoBehaviour
{
	public PieceData Data;
	[NonSerialized]
	public bool IsDirty = true;

	protected virtual void Awake()
	{
		if (Data == null || string.IsNullOrEmpty(Data.ID))
			Data = new PieceData { ID = Guid.NewGuid().ToString() };
	}

	public virtual void OnEnable() { }
	public virtual void OnDisable() { }
	public virtual void Rebuild() { }
	public virtual void Disconnect() { }
	public virtual void Snap() { }
	protected virtual void UpdateCulling(bool Visible) { }

	// World bounds of the piece's mesh; only the position while it has none.
	protected Bounds UpdateBounds()
	{
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		Bounds bounds = new Bounds(transform.position, Vector3.zero);
		Vector3[] vertices = (mesh == null)? new Vector3[0]:mesh.vertices;
		for (int i = 0; i < vertices.Length; ++i) {
			Vector3 v = transform.localToWorldMatrix.MultiplyPoint3x4(vertices[i]);
			if (i == 0)
				bounds = new Bounds(v, Vector3.zero);
			bounds.Encapsulate(v);
		}
		return bounds;
	}
}
