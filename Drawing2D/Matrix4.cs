/*
 * A 4×4 float matrix for the Direct3D renderer's shaders. Mrc is the element in row r and column c;
 * a matrix maps a column vector, so translations sit in column 3 and in a * b, b applies first.
 * ToArray gives the elements row by row, as the shaders' row_major constants take them.
 */
namespace Drawing2D;

public struct Matrix4
{
    public float M00, M01, M02, M03;
    public float M10, M11, M12, M13;
    public float M20, M21, M22, M23;
    public float M30, M31, M32, M33;

    public static Matrix4 Identity
    {
        get { return Scale(1f, 1f, 1f); }
    }

    public static Matrix4 Translation(float x, float y, float z)
    {
        var result = Identity;
        result.M03 = x;
        result.M13 = y;
        result.M23 = z;
        return result;
    }

    public static Matrix4 Scale(float x, float y, float z)
    {
        return new Matrix4 { M00 = x, M11 = y, M22 = z, M33 = 1f };
    }

    /// <summary>
    /// Maps x from left to right and y from bottom to top onto -1 to 1, and z from zNear to zFar
    /// onto 0 to 1, as Direct3D's clip space has it.
    /// </summary>
    public static Matrix4 OrthoOffCenterLH(float left, float right, float bottom, float top, float zNear, float zFar)
    {
        var result = Scale(2f / (right - left), 2f / (top - bottom), 1f / (zFar - zNear));
        result.M03 = (left + right) / (left - right);
        result.M13 = (top + bottom) / (bottom - top);
        result.M23 = zNear / (zNear - zFar);
        return result;
    }

    public static Matrix4 operator *(Matrix4 a, Matrix4 b)
    {
        float[] x = a.ToArray();
        float[] y = b.ToArray();
        var r = new float[16];
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 4; col++)
            {
                for (int k = 0; k < 4; k++)
                {
                    r[row * 4 + col] += x[row * 4 + k] * y[k * 4 + col];
                }
            }
        }
        return new Matrix4
        {
            M00 = r[0], M01 = r[1], M02 = r[2], M03 = r[3],
            M10 = r[4], M11 = r[5], M12 = r[6], M13 = r[7],
            M20 = r[8], M21 = r[9], M22 = r[10], M23 = r[11],
            M30 = r[12], M31 = r[13], M32 = r[14], M33 = r[15]
        };
    }

    public float[] ToArray()
    {
        return new[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 };
    }
}
