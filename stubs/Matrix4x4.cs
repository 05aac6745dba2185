// Stand-in for the Unity engine: 4x4 matrices (see README.md).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
		public Matrix4x4(Vector4 c0, Vector4 c1, Vector4 c2, Vector4 c3)
		{
			m00 = c0.x; m10 = c0.y; m20 = c0.z; m30 = c0.w;
			m01 = c1.x; m11 = c1.y; m21 = c1.z; m31 = c1.w;
			m02 = c2.x; m12 = c2.y; m22 = c2.z; m32 = c2.w;
			m03 = c3.x; m13 = c3.y; m23 = c3.z; m33 = c3.w;
		}
		public float this[int row, int col]
		{
			get => Unsafe.Add(ref m00, Index(row, col));
			set => Unsafe.Add(ref m00, Index(row, col)) = value;
		}
		static int Index(int row, int col) => (uint)row < 4 && (uint)col < 4 ? row + 4 * col : throw new IndexOutOfRangeException();
		public static Matrix4x4 zero => new Matrix4x4();
		public static Matrix4x4 identity => Scale(Vector3.one);
		public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
		public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4(new Vector4(v.x, 0, 0, 0), new Vector4(0, v.y, 0, 0), new Vector4(0, 0, v.z, 0), new Vector4(0, 0, 0, 1));
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return new Matrix4x4(q * new Vector3(s.x, 0, 0), q * new Vector3(0, s.y, 0), q * new Vector3(0, 0, s.z), new Vector4(pos.x, pos.y, pos.z, 1));
		}
		public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);
		public Vector3 MultiplyPoint3x4(Vector3 p) => this * new Vector4(p.x, p.y, p.z, 1);
		public Vector3 MultiplyVector(Vector3 v) => this * (Vector4)v;
		public Matrix4x4 transpose
		{
			get
			{
				var t = new Matrix4x4();
				for (int i = 0; i < 16; i++)
					t[i / 4, i % 4] = this[i % 4, i / 4];
				return t;
			}
		}
		public float determinant => Invert(out _);
		public Matrix4x4 inverse
		{
			get
			{
				Invert(out Matrix4x4 inv);
				return inv;
			}
		}
		float Invert(out Matrix4x4 inv)
		{
			var a = new double[4, 8];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					a[i, j] = this[i, j];
					a[i, j + 4] = i == j ? 1 : 0;
				}
			double det = 1;
			inv = zero;
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++)
					if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
						p = r;
				if (a[p, c] == 0)
					return 0;
				if (p != c)
				{
					det = -det;
					for (int j = 0; j < 8; j++)
						(a[p, j], a[c, j]) = (a[c, j], a[p, j]);
				}
				det *= a[c, c];
				for (int j = 7; j >= c; j--)
					a[c, j] /= a[c, c];
				for (int r = 0; r < 4; r++)
					for (int j = 7; r != c && j >= c; j--)
						a[r, j] -= a[r, c] * a[c, j];
			}
			for (int i = 0; i < 16; i++)
				inv[i % 4, i / 4] = (float)a[i % 4, i / 4 + 4];
			return (float)det;
		}
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var m = new Matrix4x4();
			for (int i = 0; i < 16; i++)
				for (int k = 0; k < 4; k++)
					m[i % 4, i / 4] += a[i % 4, k] * b[k, i / 4];
			return m;
		}
		public static Vector4 operator *(Matrix4x4 m, Vector4 v) => m.GetColumn(0) * v.x + m.GetColumn(1) * v.y + m.GetColumn(2) * v.z + m.GetColumn(3) * v.w;
	}
}
