/*
 * Holds the mass properties of a solid: mass, volume, center of mass and an inertia tensor in the
 * upper 3x3 of a Matrix4x4. Values come from a closed triangle mesh or a capsule and are moved
 * into a shared frame with Transform. Sum merges them through the parallel axis theorem.
 * ApplyToRigidbody writes them to a Rigidbody after rotating the tensor to its principal axes.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct MassDistribution
{
	[SerializeField]
	private float _mass;
	public float volume;
	public Vector3 centerOfMass;
	public Matrix4x4 inertiaTensor;

	/// <summary>
	/// Changing mass rescales the tensor by new over old mass, so going from 2 to 4 doubles it.
	/// While mass is zero the tensor is left as is, which lets constructors set mass before the
	/// tensor.
	/// </summary>
	public float mass
	{
		get
		{
			return _mass;
		}
		set
		{
			if (_mass != 0)
			{
				inertiaTensor = Multiply(inertiaTensor, value / _mass);
			}
			_mass = value;
		}
	}

	public void SetDensity (float density)
	{
		mass = density * volume;
	}

	public static MassDistribution FromMesh (Vector3[] vertices, int[] tris, float density = 1)
	{
		MassDistribution m;
		m = new MassDistribution();

		m.volume = Mathf.Abs(Volume(vertices, tris)); // We should not rely on correct winding order...
		m.mass = density * m.volume;
		m.centerOfMass = CenterOfMass(vertices, tris);
		// InertialTensor returns inertia per unit mass, so it is scaled by mass here.
		m.inertiaTensor = Multiply( InertialTensor(vertices, tris, m.centerOfMass), m.mass );

		return m;
	}

	public static MassDistribution FromCapsule(int direction, Vector3 center, float radius, float height, float density = 1)
	{
		MassDistribution m;
		m = new MassDistribution();

		// The two hemispherical caps are counted together as one sphere; radius 0.5 and height 2
		// give a cylinder of height 1.
		float cylinderHeight = height - 2 * radius;

		float cylinderMass = Mathf.PI * radius * radius * cylinderHeight * density;
		float sphereMass = 4 / 3f * Mathf.PI * radius * radius * radius * density;

		m.mass = cylinderMass + sphereMass;
		m.volume = m.mass / density;
		m.centerOfMass = center;

		// The transverse axes get the cylinder term plus the caps shifted along the axis. The axis
		// picked by direction (0, 1 or 2) is overwritten with ll.
		float mInertia = cylinderMass * (0.25f * radius * radius + (1 / 12f) * cylinderHeight * cylinderHeight) + sphereMass * (2 / 5f * radius * radius + 0.375f * radius * cylinderHeight + 0.25f * cylinderHeight * cylinderHeight);
		float ll = (cylinderMass / 2 + sphereMass * 2 / 5f) * radius * radius;

		m.inertiaTensor[0,0] = mInertia;
		m.inertiaTensor[1,1] = mInertia;
		m.inertiaTensor[2,2] = mInertia;
		m.inertiaTensor[direction, direction] = ll;

		return m;
	}

	public void Translate(Vector3 translation)
	{
		centerOfMass = centerOfMass + translation;
	}

	public void Rotate(Quaternion rotation)
	{
		Rotate(Matrix4x4.Rotate(rotation));
	}

	public void Rotate(Matrix4x4 rotation)
	{
		centerOfMass = rotation.MultiplyPoint3x4(centerOfMass);
		inertiaTensor = rotation * inertiaTensor * rotation.transpose;
	}

	public void Transform(Matrix4x4 m)
	{
		centerOfMass = m.MultiplyPoint3x4(centerOfMass);
		// Column lengths are the scale factors; dividing them out leaves a rotation, so neither
		// scale nor translation reaches the tensor.
		var s = new Vector3(m.GetColumn(0).magnitude, m.GetColumn(1).magnitude, m.GetColumn(2).magnitude);
		var n = new Matrix4x4(m.GetColumn(0) / s[0], m.GetColumn(1) / s[1], m.GetColumn(2) / s[2], new Vector4(0,0,0,1));
		inertiaTensor = n * inertiaTensor * n.transpose;
	}

	public static MassDistribution Transform(MassDistribution distribution, Matrix4x4 m)
	{
		// The struct parameter is a copy, so the caller's value is unchanged.
		distribution.Transform(m);
		return distribution;
	}

	public static MassDistribution Sum(IEnumerable<MassDistribution> massDistributions)
	{
		float summedMass = 0, summedVolume = 0;
		Vector3 averageCoM = Vector3.zero;

		foreach (var distribution in massDistributions)
		{
			summedMass += distribution.mass;
			summedVolume += distribution.volume;
			averageCoM += distribution.centerOfMass * distribution.mass;
		}

		averageCoM /= summedMass;
		Matrix4x4 totalInertia = Matrix4x4.zero;

		foreach (var distribution in massDistributions)
		{
			var r = distribution.centerOfMass - averageCoM;
			// The parallel axis term is mass times (|r|² I − r rᵀ). Scale and Outer both hold 1 at
			// [3,3], so the subtraction zeroes that slot.
			totalInertia = Add( totalInertia, Add(distribution.inertiaTensor, Multiply(Subtract( Matrix4x4.Scale( Vector3.one * Vector3.Dot(r,r) ), Outer(r,r)), distribution.mass)));
		}

		// Mass is assigned before inertiaTensor, and with _mass still zero the setter leaves the
		// summed tensor untouched.
		return new MassDistribution { mass = summedMass, volume = summedVolume, centerOfMass = averageCoM, inertiaTensor = totalInertia };
	}

	public void ApplyToRigidbody(Rigidbody body)
	{
		body.mass = mass; // Set this before everything else!
		body.centerOfMass = centerOfMass;
		// Diagonalizer returns a q whose rotation R makes Rᵀ A R nearly diagonal, and that
		// diagonal holds the principal moments.
		var rot = Diagonalizer(inertiaTensor);
		var m = Matrix4x4.Rotate(rot);
		var diagonal = Diagonal(m.transpose * inertiaTensor * m);
		// If any principal moment is not positive, the body keeps its previous tensor and
		// rotation.
		if (diagonal.x > 0 && diagonal.y > 0 && diagonal.z > 0)
		{
			body.inertiaTensorRotation = rot; // Apply the orientation to the inertiaTensorRotation
			body.inertiaTensor = diagonal; // Apply the eigenvalues to the inertiaTensor
		}
	}

	public static Matrix4x4 Outer(Vector3 a, Vector3 b)
	{
		// Column k is a[k] times b, so entry [i, j] is b[i] * a[j]; the fourth column is
		// (0,0,0,1).
		return MatFromVec3(a.x * b, a.y * b, a.z * b);
	}

	public static Matrix4x4 Add(Matrix4x4 a, Matrix4x4 b)
	{
		for (int i = 0; i < 4; ++i)
		{
			for (int j = 0; j < 4; ++j)
			{
				a[i, j] += b[i, j];
			}
		}

		return a;
	}

	public static Matrix4x4 Subtract(Matrix4x4 a, Matrix4x4 b)
	{
		for (int i = 0; i < 4; ++i)
		{
			for (int j = 0; j < 4; ++j)
			{
				a[i, j] -= b[i, j];
			}
		}

		return a;
	}

	static Matrix4x4 Multiply(Matrix4x4 m, float s)
	{
		for (int i = 0; i < 4; ++i)
		{
			for (int j = 0; j < 4; ++j)
			{
				m[i, j] *= s;
			}
		}

		return m;
	}

	static Matrix4x4 MatFromVec3(Vector3 a, Vector3 b, Vector3 c)
	{
		// The vectors become the first three columns with w zero, and the 1 at [3,3] makes the
		// determinant equal the 3x3 one.
		return new Matrix4x4(a, b, c, new Vector4(0,0,0,1));
	}

	public static float Volume(Vector3[] vertices, int[] tris)
	{
		float v = 0;
		for (int i = 0; i < tris.Length; i += 3)
		{
			var m = MatFromVec3(vertices[tris[i]], vertices[tris[i + 1]], vertices[tris[i + 2]]);
			// Each determinant is six times the signed volume of the tetrahedron from the origin
			// to the triangle. Over a closed mesh these sum to the enclosed volume, and reversed
			// winding flips the sign.
			v += m.determinant;
		}
		return v / 6;
	}

	public static Vector3 CenterOfMass(Vector3[] vertices, int[] tris)
	{
		Vector3 com = Vector3.zero;
		float denom = 0;
		for (int i = 0; i < tris.Length; i += 3)
		{
			var m = MatFromVec3(vertices[tris[i]], vertices[tris[i + 1]], vertices[tris[i + 2]]);
			var d = m.determinant;
			// A tetrahedron's centroid is its four vertices over 4, one of them the origin.
			// Weighting by d and dividing by the sum of d cancels both the factor 6 and the
			// winding sign.
			com += d * (vertices[tris[i]] + vertices[tris[i + 1]] + vertices[tris[i + 2]]);
			denom += d;
		}
		com /= denom * 4;
		return com;
	}

	public static Matrix4x4 InertialTensor(Vector3[] vertices, int[] tris, Vector3 com)
	{
		float volume = 0;
		Vector3 diags = Vector3.zero;
		Vector3 offDiags = Vector3.zero;

		for (int i = 0; i < tris.Length; i += 3)
		{
			// Shifting vertices by com makes the moments central.
			var m = MatFromVec3(vertices[tris[i]] - com, vertices[tris[i + 1]] - com, vertices[tris[i + 2]] - com);
			var d = m.determinant;

			volume += d;

			for (int c = 0; c < 3; ++c)
			{
				int row1 = (c + 1) % 3;
				int row2 = (c + 2) % 3;

				// diags[c] gathers d times the second moment along axis c of the tetrahedron,
				// where m[c, k] is component c of vertex k.
				diags[c] += (m[c, 0] * m[c, 1] + m[c, 1] * m[c, 2] + m[c, 2] * m[c, 0] + m[c, 0] * m[c, 0] + m[c, 1] * m[c, 1] + m[c, 2] * m[c, 2]) * d;
				// offDiags[c] covers the product of the two other axes, so offDiags[2] is the xy
				// moment.
				offDiags[c] += (m[row1, 0] * m[row2, 1] + m[row1, 1] * m[row2, 2] + m[row1, 2] * m[row2, 0] + m[row1, 0] * m[row2, 2] + m[row1, 1] * m[row2, 0] + m[row1, 2] * m[row2, 1]
					+ m[row1, 0] * m[row2, 0] * 2 + m[row1, 1] * m[row2, 1] * 2 + m[row1, 2] * m[row2, 2] * 2) * d;
			}
		}

		// The volume sum here is six times the true volume, so dividing by 10 and 20 supplies the
		// tetrahedron factors 1/60 and 1/120. This leaves moments averaged over the volume.
		diags /= volume * 10;
		offDiags /= volume * 20;

		// Diagonal entries pair the two other axes, such as yy + zz for x, and the products of
		// inertia enter negated.
		return MatFromVec3(new Vector3(diags.y + diags.z, -offDiags[2], -offDiags[1]), new Vector3(-offDiags[2], diags.x + diags.z, -offDiags[0]), new Vector3(-offDiags[1], -offDiags[0], diags.x + diags.y));
	}

	public static Vector3 Diagonal(Matrix4x4 m)
    {
		return new Vector3(m.m00, m.m11, m.m22);
    }

	public static Quaternion Diagonalizer(Matrix4x4 A)
	{
		int maxIterations = 4 * 6; // https://pdfs.semanticscholar.org/05b3/b6e185f0081a66adea4129ced3b5764f3f71.pdf

		Quaternion q = Quaternion.identity;
		// Jacobi iteration: each pass rotates away the largest off-diagonal element of the current
		// B.
		for (int i = 0; i < maxIterations; ++i)
		{
			var R = Matrix4x4.Rotate(q);
			var B = R.transpose * A * R;

			// Pick the biggest off-diagonal element
			var m = new Vector3(B[1, 2], B[0, 2], B[0, 1]);
			var absM = new Vector3(Mathf.Abs(m.x), Mathf.Abs(m.y), Mathf.Abs(m.z));

			// row is the rotation axis: m.x = B[1,2] couples axes 1 and 2, so zeroing it needs a
			// rotation about axis 0.
			int row = (absM.x > absM.y && absM.x > absM.z) ? 0 : (absM.y > absM.z) ? 1 : 2;
			int row1 = (row + 1) % 3;
			int row2 = (row + 2) % 3;

			// Exit if off-diagonal element is already zero, to prevent division by zero later
			if (m[row] == 0)
			{
				break;
			}

			// g is the cotangent of twice the angle and t the tangent of the smaller root. From
			// 1e6 up, sqrt(g*g + 1) is replaced by g. For example, B[1,1] = B[2,2] with B[1,2] = 1
			// gives g = 0, t = -1 and a 45-degree turn.
			var g = (B[row2, row2] - B[row1, row1]) / (2 * m[row]);
			var s = g > 0 ? 1f : -1f;

			// Compute rotation angle
			g *= s;
			var t = s / (g + (g < 1e6 ? Mathf.Sqrt(g * g + 1) : g));
			var cosAngle = 1 / Mathf.Sqrt(t * t + 1);

			if (cosAngle == 1)
			{
				break;
			}

			var quat = new Quaternion(0,0,0,0);
			quat[row] = s * Mathf.Sqrt((1 - cosAngle) / 2); // We cannot rotate 180 degrees around an axis, so this is fine
			quat[row] = -quat[row]; // R transpose = -R of this rotation
			// w completes the unit quaternion.
			quat.w = Mathf.Sqrt(1 - quat[row] * quat[row]);

			// The rotation is too small to change q.
			if (quat.w == 1)
			{
				break;
			}

			q *= quat;
			// q is renormalized each pass so rounding errors do not accumulate in its length.
			var n = new Vector4(q.x, q.y, q.z, q.w).normalized;
			q = new Quaternion(n.x, n.y, n.z, n.w);
		}

		return q;
	}
}
