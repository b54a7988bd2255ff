using UnityEngine;

namespace Topology
{
	/// <summary>
	/// Cubic Bezier through P0..P3 in the piece's local space, read at equal distances: t is a
	/// fraction of the length, not the Bezier parameter. Past 0 and 1 it goes on straight along
	/// its end tangents.
	/// </summary>
	public class Curve3D : ScriptableObject
	{
		// Chords in the arc-length table.
		const int Steps = 100;

		public Vector3 P0;
		public Vector3 P1;
		public Vector3 P2;
		public Vector3 P3;

		// Length along the curve at each of Steps + 1 evenly spaced parameters, and the points it
		// was built for.
		double[] lengths;
		Vector3[] built;

		public double Length { get { Build(); return lengths[Steps]; } }

		public Vector3 EvaluateED(double t)
		{
			Vector3 tangent;
			return Evaluate(t, out tangent);
		}

		/// <summary>
		/// Columns: tangent, normal (the tangent turned 90 degrees about Z), bitangent and point.
		/// </summary>
		public Matrix4x4 EvaluateUpFrameED(double t)
		{
			Vector3 tangent;
			Vector3 point = Evaluate(t, out tangent);
			Vector3 normal = new Vector3(-tangent.y, tangent.x, 0).normalized;
			Vector3 bitangent = Vector3.Cross(tangent, normal);
			return new Matrix4x4(tangent, normal, bitangent, new Vector4(point.x, point.y, point.z, 1));
		}

		Vector3 Evaluate(double t, out Vector3 tangent)
		{
			double clamped = (t < 0)? 0:((t > 1)? 1:t);
			double u = ToParameter(clamped);
			tangent = Derivative(u).normalized;
			// A handle on its end point gives no derivative there: head for the next point that differs.
			for (int i = 2; tangent == Vector3.zero && i < 4; ++i)
				tangent = ((u < 0.5)? built[i] - P0:P3 - built[3 - i]).normalized;
			return Bezier(u) + tangent * (float)((t - clamped) * Length);
		}

		// Bezier parameter at a fraction of the length, read from the table between two samples.
		double ToParameter(double t)
		{
			Build();
			double target = t * lengths[Steps];
			int i = 0;
			while (i < Steps - 1 && lengths[i + 1] < target)
				++i;
			double span = lengths[i + 1] - lengths[i];
			return (i + ((span > 0)? (target - lengths[i]) / span:0)) / Steps;
		}

		void Build()
		{
			if (lengths != null && built[0] == P0 && built[1] == P1 && built[2] == P2 && built[3] == P3)
				return;
			built = new Vector3[] { P0, P1, P2, P3 };
			lengths = new double[Steps + 1];
			for (int i = 1; i <= Steps; ++i)
				lengths[i] = lengths[i - 1] + (Bezier((double)i / Steps) - Bezier((double)(i - 1) / Steps)).magnitude;
		}

		Vector3 Bezier(double u)
		{
			float a = (float)u, b = 1 - a;
			return b * b * b * P0 + 3 * b * b * a * P1 + 3 * b * a * a * P2 + a * a * a * P3;
		}

		Vector3 Derivative(double u)
		{
			float a = (float)u, b = 1 - a;
			return 3 * b * b * (P1 - P0) + 6 * b * a * (P2 - P1) + 3 * a * a * (P3 - P2);
		}
	}
}
