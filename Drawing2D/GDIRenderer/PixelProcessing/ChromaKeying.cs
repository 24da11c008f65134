/*
 * Builds an alpha matte on the CPU. Each 32-bit pixel of source is converted to luma and two
 * chroma components, and the angle between its chroma direction and the key colour's chroma
 * direction decides how transparent it becomes in result. Pixels within the tolerance angle become
 * fully transparent, a band above that angle ramps linearly to opaque, and near-grey or dark
 * pixels are pushed back toward opaque. RGB is copied unchanged and only alpha is computed.
 * ChromaKey follows the same steps as ChromaKeySlow, but inlines the conversion and normalisation
 * and hoists the loop-invariant limits out of the pixel loop.
 */
using System;

namespace Drawing2D.GDIRenderer.PixelProcessing;

/// <summary>
/// Provides various facilities for client side chroma keying
/// </summary>
public static class ChromaKeying
{
    /// <summary>
    /// Luminance below which a pixel is fully treated as a foreground pixel
    /// and ignored the rest of the calculation
    /// </summary>
    const float MinLuma = 0.2f;

    /// <summary>
    /// Linear grayscale(grey) threshold lower bound for linear interpolation
    /// below which a pixel is considered grey if there is no chroma(hue,saturation) information.
    /// </summary>
    const float GreySmoothLow = 0.0784f;
    /// <summary>
    /// Linear grayscale(grey) threshold higher bound for linear interpolation; 
    /// above which a pixel is not considered grey if there is no chroma(hue,saturation) information.
    /// </summary>
    const float GreySmoothHigh = 0.1569f;
    /// <summary>
    /// The range(distance) between the foreground and back limits that defines the tolerable distance
    /// a hue vector might be to the key hue vector before the limits are saturated.
    /// Mapped between 0 and 2 radians.
    /// </summary>
    const float ToleranceRange = 2f;
    /// <summary>
    /// The range(distance) used for smoothing the object image.
    /// Mapped between 0 and pi/10 radians.
    /// </summary>
    const float SmoothingRange = 0.314f;

    /// <summary>
    /// Converts an RGB color into Ycc color space.
    /// It is a normalized color space and expected a range of [0,1] for RGB components
    /// and results in a Y range of [0,1] and C range of [-.5,.5].
    /// </summary>
    static void RgbToYcc(ref ColorBgra rgbCol,
        ref Vector3 ycc)
    {
        // Y is a weighted sum of the channels whose weights add to 1, so white (255,255,255) gives
        // Y = 1.0.
        ycc.x = (0.2989f * rgbCol.R) / 255f + (0.5866f * rgbCol.G) / 255f + (0.1145f * rgbCol.B) / 255f;
        // The Cb and Cr weights each add to about 0, so greys give chroma near 0, while pure blue
        // gives Cb = 0.5 and pure red gives Cr = 0.5.
        ycc.y = (-0.1687f * rgbCol.R) / 255f - (0.3312f * rgbCol.G) / 255f + (0.5f * rgbCol.B) / 255f;
        ycc.z = (0.5f * rgbCol.R) / 255f - (0.4183f * rgbCol.G) / 255f - (0.0816f * rgbCol.B) / 255f;
    }

    /// <summary>
    /// Clamps the specified value to a [0,1] range.
    /// </summary>
    /// <param name="x">An input value</param>
    static float Saturate(float x)
    {
        // Used only to clamp the grey ramp below into [0,1].
        if (x < 0f)
            return 0f;
        if (x > 1f)
            return 1f;
        return x;
    }

    /// <summary>
    /// Performs a slow chroma keying algorithm on source, and places the result in 
    /// result. This is a slow CPU path that doesn't use bit manipulations to perform
    /// chroma keying and testing.
    /// </summary>
    /// <param name="result">
    /// A buffer of the same dimensions as source of format [B,G,R,A] 
    /// one byte per channel, same as System.Drawing.Imaging.PixelFormat.Format32bppArgb
    /// </param>
    /// <param name="tolerance">The tolerance range of the key color</param>
    /// <param name="smoothing">Controls the smoothness of the matte returned</param>
    /// <param name="keyColor">The color to key out</param>
    public static unsafe void ChromaKeySlow(
        System.Drawing.Bitmap source,
        System.Drawing.Bitmap result,
        float tolerance,
        float smoothing,
        ColorBgra keyColor)
    {
        // All three checks run before LockBits, so a rejected call leaves both bitmaps unlocked.
        if (source.Width != result.Width || source.Height != result.Height)
        {
            throw new ArgumentException("Images must be the same dimensions");
        }

        if (source.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            throw new ArgumentException("source must have 32bit ARGB pixel format");
        }

        if (result.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            throw new ArgumentException("result must have 32bit ARGB pixel format");
        }

        // Source is locked read-only and result write-only, and both stay locked until the
        // UnlockBits calls after the loops.
        var srcBitmapData = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly,
            source.PixelFormat);
        var dstBitmapData = result.LockBits(new System.Drawing.Rectangle(0, 0, result.Width, result.Height),
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            result.PixelFormat);

        Vector3 key = new();
        // The key's chroma direction is computed once, and only its angle matters, so it is
        // reduced to unit length.
        RgbToYcc(ref keyColor, ref key);
        Vector2 vk = new(key.y, key.z);
        Vector2.Normalize(ref vk);

        int w = srcBitmapData.Width;
        // h comes from source and w from the locked data; the dimension check above makes both
        // match result.
        int h = source.Height;
        int srcStride = srcBitmapData.Stride;
        int dstStride = dstBitmapData.Stride;
        byte* srcRow = (byte*)srcBitmapData.Scan0.ToPointer();
        byte* dstRow = (byte*)dstBitmapData.Scan0.ToPointer();

        for (int row = 0; row < h; row++)
        {
            // Rows are addressed by stride rather than width * 4 because a stride can include
            // padding bytes at the end of each row.
            ColorBgra* srcCol = (ColorBgra*)(srcRow + row * srcStride);
            ColorBgra* dstCol = (ColorBgra*)(dstRow + row * dstStride);
            for (int col = 0; col < w; col++)
            {
                var rgbCol = *srcCol;
                Vector3 ycc = new();
                RgbToYcc(ref rgbCol, ref ycc);
                Vector2 v = new(ycc.y, ycc.z);
                Vector2.Normalize(ref v);
                // kVd is the angle in radians, from 0 to π, between the pixel's chroma direction
                // and the key's; a pixel with the key's hue gives 0 whatever its saturation. Rounding
                // can carry the dot product of two unit vectors past 1, where Acos gives NaN, so it is
                // clamped.
                var kVd = (float)Math.Acos(Math.Min(1f, Vector2.Dot(ref vk, ref v)));

                // With tolerance 0.5 and smoothing 1, keyWidth is 1.0 rad and smootherStep is
                // 0.314 rad.
                float smootherStep = smoothing * SmoothingRange;
                float keyWidth = tolerance * ToleranceRange;
                float alpha = 1f;
                // With those values, kVd 0.8 gives alpha 0, kVd 1.157 gives (1.157 − 1.0) / 0.314
                // = 0.5, and kVd 1.5 gives 1. When smoothing is 0 the middle bound equals
                // keyWidth, so that branch is never reached and the division by zero can't happen.
                if (kVd <= keyWidth)
                {
                    alpha = 0.0f;
                }
                else if (kVd <= keyWidth + smootherStep)
                {
                    alpha = (kVd - keyWidth) / smootherStep;
                }
                else
                {
                    alpha = 1f;
                }

                Vector2 cc = new(ycc.y, ycc.z);
                float ccVecLength = Vector2.Length(ref cc);
                // Low-saturation pixels carry little hue, so their alpha is raised: a chroma
                // length of 0.0784 or less forces 1, and a length of 0.1176 gives at least 1 − 0.5
                // = 0.5. Because of Math.Max, this step only ever makes a pixel more opaque.
                if (ccVecLength < GreySmoothHigh)
                {
                    alpha = Math.Max(1 - Saturate((ccVecLength - GreySmoothLow) / (GreySmoothHigh - GreySmoothLow)), alpha);
                }

                //keep pixel opaque if its luminance is too low
                if (ycc.x < MinLuma)
                {
                    alpha = 1f;
                }

                //assign result and advance to next column
                ColorBgra c = new();
                c.R = rgbCol.R;
                c.G = rgbCol.G;
                c.B = rgbCol.B;
                // The cast truncates, so alpha 0.5 stores 127, not 128.
                c.A = (byte)(alpha * 255f);
                *dstCol = c;
                srcCol++;
                dstCol++;
            }//end column loop
        }//end row loop

        source.UnlockBits(srcBitmapData);
        result.UnlockBits(dstBitmapData);
    }

    /// <summary>
    /// Performs a chroma keying algorithm on source, and places the result in 
    /// result.
    /// </summary>
    /// <param name="result">
    /// A buffer of the same dimensions as source of format [B,G,R,A] 
    /// one byte per channel, same as System.Drawing.Imaging.PixelFormat.Format32bppArgb
    /// </param>
    /// <param name="tolerance">The tolerance range of the key color</param>
    /// <param name="smoothing">Controls the smoothness of the matte returned</param>
    public static unsafe void ChromaKey(
        System.Drawing.Bitmap source,
        System.Drawing.Bitmap result,
        float tolerance,
        float smoothing,
        ColorBgra keyColor)
    {
        // Validation, locking and the matte rules are the same as in ChromaKeySlow.
        if (source.Width != result.Width || source.Height != result.Height)
        {
            throw new ArgumentException("Images must be the same dimensions");
        }

        if (source.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            throw new ArgumentException("source must have 32bit ARGB pixel format");
        }

        if (result.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            throw new ArgumentException("result must have 32bit ARGB pixel format");
        }

        var srcBitmapData = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly,
            source.PixelFormat);
        var dstBitmapData = result.LockBits(new System.Drawing.Rectangle(0, 0, result.Width, result.Height),
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            result.PixelFormat);

        Vector3 key = new();
        RgbToYcc(ref keyColor, ref key);
        Vector2 vk = new(key.y, key.z);
        Vector2.Normalize(ref vk);

        int w = srcBitmapData.Width;
        int h = source.Height;
        int srcStride = srcBitmapData.Stride;
        int dstStride = dstBitmapData.Stride;
        byte* srcRow = (byte*)srcBitmapData.Scan0.ToPointer();
        byte* dstRow = (byte*)dstBitmapData.Scan0.ToPointer();

        // keyWidth and smootherStep depend only on the arguments, so they are computed once here
        // rather than once per pixel.
        float smootherStep = smoothing * SmoothingRange;
        float keyWidth = tolerance * ToleranceRange;
        for (int row = 0; row < h; row++)
        {
            ColorBgra* srcCol = (ColorBgra*)(srcRow + row * srcStride);
            ColorBgra* dstCol = (ColorBgra*)(dstRow + row * dstStride);
            for (int col = 0; col < w; col++)
            {
                
                var rgbCol = *srcCol;
                Vector3 ycc = new();
                //convert to normalized rgb
                var r = rgbCol.R / 255f;
                var g = rgbCol.G / 255f;
                var b = rgbCol.B / 255f;
                ycc.x = (0.2989f * r) + (0.5866f * g) + (0.1145f * b);
                ycc.y = (-0.1687f * r) - (0.3312f * g) + (0.5f * b);
                ycc.z = (0.5f * r) - (0.4183f * g) - (0.0816f * b);

                Vector2 v = new Vector2 {
                    x = ycc.y, 
                    y = ycc.z
                };
                var vlen = (float)Math.Sqrt(v.x * v.x + v.y * v.y);
                // A zero-length chroma vector, as for black, is divided by 1 and stays (0,0), so
                // the dot product is 0 and kVd is π/2. The grey check below then sets alpha to 1,
                // because that length is below GreySmoothLow.
                var divisor = vlen == 0f ? 1f : vlen;
                v.x = v.x / divisor;
                v.y = v.y / divisor;
                var kVd = (float)Math.Acos(Math.Min(1f, (vk.x * v.x) + (vk.y * v.y)));
              
                float alpha = 1f;
                if (kVd <= keyWidth)
                {
                    alpha = 0.0f;
                }
                else if (kVd <= keyWidth + smootherStep)
                {
                    alpha = (kVd - keyWidth) / smootherStep;
                }
                else
                {
                    alpha = 1f;
                }

                Vector2 cc = new(ycc.y, ycc.z);
                var ccVecLength = (float)Math.Sqrt(cc.x * cc.x + cc.y * cc.y);
                if (ccVecLength < GreySmoothHigh)
                {
                    alpha = Math.Max(1 - Saturate((ccVecLength - GreySmoothLow) / (GreySmoothHigh - GreySmoothLow)), alpha);
                }

                //keep pixel opaque if its luminance is too low
                if (ycc.x < MinLuma)
                {
                    alpha = 1f;
                }
                //assign result and advance to next column
                ColorBgra c = new();
                c.R = rgbCol.R;
                c.G = rgbCol.G;
                c.B = rgbCol.B;
                c.A = (byte)(alpha * 255f);
                *dstCol = c;
                srcCol++;
                dstCol++;
            }
        }

        source.UnlockBits(srcBitmapData);
        result.UnlockBits(dstBitmapData);
    }
}
