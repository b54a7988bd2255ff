// Kind of a track knot; TrackSegmentSet looks segments up by the types at both ends.
public enum KnotType
{
	None = 0,
	Open
}
