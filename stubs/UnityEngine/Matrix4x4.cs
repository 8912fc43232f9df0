// Stand-in for Unity's Matrix4x4: a 4x4 transform (GUI.matrix uses Scale and MultiplyPoint3x4).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Matrix4x4, this stub defines no == or != operator, so matrices compare only
    /// through Equals, which matches each of the 16 elements exactly; Unity's == compares columns
    /// as Vector4 values, with a small tolerance.
    /// </summary>
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        // mRC: row R, column C.
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 zero => new Matrix4x4();

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        // Column-major index, as Unity.
        public float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30,
                4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32,
                12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException("Invalid matrix index!")
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        /// <summary>
        /// This is private in this stub, while Unity exposes the determinant publicly, both as the
        /// static Matrix4x4.Determinant and as the determinant property.
        /// </summary>
        private static float Determinant(Matrix4x4 m)
        {
            float det = 0f;
            for (int c = 0; c < 4; c++)
                det += (c % 2 == 0 ? 1f : -1f) * m[0, c] * Minor(m, 0, c);
            return det;
        }

        private static float Minor(Matrix4x4 m, int row, int col)
        {
            var s = new float[3, 3];
            for (int r = 0, rr = 0; r < 4; r++)
            {
                if (r == row)
                    continue;
                for (int c = 0, cc = 0; c < 4; c++)
                {
                    if (c == col)
                        continue;
                    s[rr, cc++] = m[r, c];
                }
                rr++;
            }
            return s[0, 0] * (s[1, 1] * s[2, 2] - s[1, 2] * s[2, 1])
                 - s[0, 1] * (s[1, 0] * s[2, 2] - s[1, 2] * s[2, 0])
                 + s[0, 2] * (s[1, 0] * s[2, 1] - s[1, 1] * s[2, 0]);
        }

        // The inverse by cofactors; a singular matrix gives the zero matrix, as in Unity.
        public Matrix4x4 inverse
        {
            get
            {
                float det = Determinant(this);
                if (det == 0f)
                    return zero;
                var r = new Matrix4x4();
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                        r[col, row] = ((row + col) % 2 == 0 ? 1f : -1f) * Minor(this, row, col) / det;
                return r;
            }
        }

        public bool Equals(Matrix4x4 o)
        {
            for (int i = 0; i < 16; i++)
                if (!this[i].Equals(o[i]))
                    return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix4x4 other && Equals(other);

        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < 16; i++)
                h = h * 31 + this[i].GetHashCode();
            return h;
        }
    }
}
