/*
 * One knot between track segments: its type picks the segment mesh, while its color, speed and
 * acceleration are written into the built render and collider meshes. Copy returns a separate knot
 * with the same values.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackSegmentKnot
{
	/// <summary>
	/// TrackSegmentSet.GetSegment indexes its table by start * typeCount + end.
	/// </summary>
	public const int typeCount = 4;

	public static Color Gray4 = new Color(0.5f, 0.5f, 0.5f, 0.5f);

	public static TrackSegmentKnot Default = new TrackSegmentKnot(KnotType.Open, Gray4, 0, 0);

	public float Speed;
	public float Acceleration;

	public KnotType Type = KnotType.Open;
	public Color Color = Gray4;

	/// <summary>
	/// With this overload, acceleration is set equal to speed.
	/// </summary>
	public TrackSegmentKnot(KnotType type, Color color, float speed)
	{
		Type = type;
		Color = color;

		Speed = speed;
		Acceleration = speed;
	}

	public TrackSegmentKnot(KnotType type, Color color, float speed, float acceleration)
	{
		Type = type;
		Color = color;

		Speed = speed;
		Acceleration = acceleration;
	}

	public TrackSegmentKnot Copy()
	{
		return new TrackSegmentKnot(Type, Color, Speed, Acceleration);
	}
}
