using UnityEngine;

// The level's track, made of the enabled TrackPieces.
public class TrackManager : SingleSceneSingleton<TrackManager>
{
	/// <summary>
	/// World start node of the piece; with null, of the piece that begins the track (no front
	/// neighbour).
	/// </summary>
	public Vector3 GetStartingPosition(TrackPiece piece)
	{
		if (piece == null)
			piece = TrackPiece.Pieces.Find(p => p.Neighbors[0] == null);
		return piece.transform.localToWorldMatrix.MultiplyPoint3x4(piece.Nodes[0]);
	}
}
