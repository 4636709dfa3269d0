// Stand-in for Managed DirectX (Microsoft.DirectX): the vector and matrix types PIX's mesh view uses, with their real arithmetic.
using System;

namespace Microsoft.DirectX
{
	/// <summary>
	/// Supplies a three-component vector and a 4x4 matrix with builders for X and Y rotations, a
	/// left-handed look-at view and a left-handed perspective projection, plus the matrix product;
	/// the look-at builder relies on the private cross, dot and normalize helpers.
	/// </summary>
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float valueX, float valueY, float valueZ)
		{
			X = valueX; Y = valueY; Z = valueZ;
		}
	}

	// Row-vector convention as in Direct3D: a point is transformed as p * M, so M41..M43 hold the translation.
	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		/// <summary>
		/// Identity is internal in this stub, whereas Managed DirectX exposes Matrix.Identity as a
		/// public static property, so code outside this assembly cannot reach it here.
		/// </summary>
		internal static Matrix Identity
		{
			get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1; return m; }
		}

		public static Matrix RotationX(float angle)
		{
			Matrix m = Identity;
			m.M22 = m.M33 = (float)Math.Cos(angle);
			m.M23 = (float)Math.Sin(angle);
			m.M32 = -m.M23;
			return m;
		}

		public static Matrix RotationY(float angle)
		{
			Matrix m = Identity;
			m.M11 = m.M33 = (float)Math.Cos(angle);
			m.M31 = (float)Math.Sin(angle);
			m.M13 = -m.M31;
			return m;
		}

		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 z = Normalize(new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z));
			Vector3 x = Normalize(Cross(cameraUpVector, z));
			Vector3 y = Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M21 = x.Y; m.M31 = x.Z;
			m.M12 = y.X; m.M22 = y.Y; m.M32 = y.Z;
			m.M13 = z.X; m.M23 = z.Y; m.M33 = z.Z;
			m.M41 = -Dot(x, cameraPosition);
			m.M42 = -Dot(y, cameraPosition);
			m.M43 = -Dot(z, cameraPosition);
			return m;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfarPlane / (zfarPlane - znearPlane);
			m.M34 = 1;
			m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
			return m;
		}

		private static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		private static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		private static Vector3 Normalize(Vector3 v)
		{
			float length = (float)Math.Sqrt(Dot(v, v));
			return length == 0 ? v : new Vector3(v.X / length, v.Y / length, v.Z / length);
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix m;
			m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return m;
		}
	}
}
