// Stand-in for the Unity engine (UnityEngine.Matrix4x4): a 4x4 transform matrix (column vectors, as Unity).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        // m[row, column]
        readonly float[,] m;

        Matrix4x4(float[,] values) { m = values; }

        /// <summary>
        /// Read-only here, unlike Unity's settable indexer; a default matrix reads all zeros, as
        /// Unity's default matrix does.
        /// </summary>
        public float this[int row, int column] => m == null ? 0f : m[row, column];

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4(new float[,]
            {
                { x.x, y.x, z.x, pos.x },
                { x.y, y.y, z.y, pos.y },
                { x.z, y.z, z.z, pos.z },
                { 0f, 0f, 0f, 1f }
            });
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
            this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
            this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new float[4, 4];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    for (int k = 0; k < 4; k++) r[row, col] += a[row, k] * b[k, col];
            return new Matrix4x4(r);
        }
    }
}
