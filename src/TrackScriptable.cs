/*
 * Level asset holding a placement offset, an orientation and the list of piece data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Thrill Rush/Level", fileName = "Level")]
public class TrackScriptable : ScriptableObject
{
	public Vector3	Offset;
	public Vector3	Orientation;
	
	public List<PieceData>	Blocks;
}
