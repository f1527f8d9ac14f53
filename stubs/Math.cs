// Stand-in for Managed DirectX's vector and matrix types, which can't be had here: only the members
// that the converter calls, with the math handed to System.Numerics (row vectors, as there).
namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        private Vector3(System.Numerics.Vector3 value) : this(value.X, value.Y, value.Z)
        {
        }

        private System.Numerics.Vector3 ToNumerics()
        {
            return new System.Numerics.Vector3(X, Y, Z);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.ToNumerics() + right.ToNumerics());
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.ToNumerics() - right.ToNumerics());
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return new Vector3(System.Numerics.Vector3.Cross(left.ToNumerics(), right.ToNumerics()));
        }

        /// <summary>
        /// Scales this vector to length 1; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            if (ToNumerics().LengthSquared() > 0)
                this = new Vector3(System.Numerics.Vector3.Normalize(ToNumerics()));
        }

        /// <summary>
        /// Transforms each point as (x, y, z, 1) and divides the result by its w.
        /// </summary>
        public static Vector3[] TransformCoordinate(Vector3[] coordinates, Matrix transform)
        {
            Vector3[] result = new Vector3[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++)
            {
                System.Numerics.Vector4 point = System.Numerics.Vector4.Transform(coordinates[i].ToNumerics(), transform.Value);
                result[i] = new Vector3(point.X / point.W, point.Y / point.W, point.Z / point.W);
            }
            return result;
        }
    }

    public struct Matrix
    {
        internal System.Numerics.Matrix4x4 Value;

        /// <summary>
        /// Makes this matrix a translation by (x, y, z).
        /// </summary>
        public void Translate(float x, float y, float z)
        {
            Value = System.Numerics.Matrix4x4.CreateTranslation(x, y, z);
        }

        /// <summary>
        /// Makes this matrix a rotation by angle radians about axis, through the origin.
        /// </summary>
        public void RotateAxis(Vector3 axis, float angle)
        {
            Value = System.Numerics.Matrix4x4.CreateFromAxisAngle(System.Numerics.Vector3.Normalize(new System.Numerics.Vector3(axis.X, axis.Y, axis.Z)), angle);
        }
    }
}
