using UnityEngine;

namespace ExtensionMethods
{
	// Reads the columns of an up-frame (tangent, normal, bitangent, point).
	public static class MatrixExtension
	{
		public static Vector4 Tangent(this Matrix4x4 m)
		{
			Vector4 t = m.GetColumn(0);
			t.w = 1;
			return t;
		}

		public static Vector3 Normal(this Matrix4x4 m)
		{
			return m.GetColumn(1);
		}

		public static Vector3 Bitangent(this Matrix4x4 m)
		{
			return m.GetColumn(2);
		}
	}
}
