using System;

// Saved data of a level block: its ID and the IDs of its front and back neighbours.
[Serializable]
public class PieceData
{
	public string ID;
	public string[] Neighbors = { string.Empty, string.Empty };
}
