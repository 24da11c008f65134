/*
 * What a render target fills with. WPF's brushes can't be subclassed, so Drawing2D has its own,
 * and each render target draws each kind in its own way.
 */
using System.Windows.Media;
using Rect = System.Windows.Rect;

namespace Drawing2D;

public abstract class Brush
{
}

/// <summary>Fills with Color; alpha is not used, so the fill is opaque.</summary>
public class SolidColorBrush : Brush
{
    public SolidColorBrush(Color color)
    {
        Color = color;
    }

    public Color Color { get; set; }
}

/// <summary>
/// Fills the bounds of the shape with HorizontalTiles × VerticalTiles squares, starting with
/// EvenColor at the top left; a count of 0 counts as 1.
/// </summary>
public class CheckerBrush : Brush
{
    public Color OddColor { get; set; }
    public Color EvenColor { get; set; }
    public int HorizontalTiles { get; set; }
    public int VerticalTiles { get; set; }
}

/// <summary>
/// Stretches Texture, or its SourceRect in texels, over the bounds of the shape. TextureTransform
/// maps the bounds, as coordinates from 0 to 1, to the texture's, as 0 to 1.
/// </summary>
public abstract class TextureBrushBase : Brush
{
    protected TextureBrushBase(IBitmap texture)
    {
        Texture = texture;
        TextureTransform = Matrix.Identity;
    }

    public IBitmap Texture { get; private set; }
    public Rect? SourceRect { get; set; }
    public Matrix TextureTransform { get; set; }
}

/// <summary>Draws the texture over what is there, its alpha scaled by Alpha.</summary>
public class TextureBrush : TextureBrushBase
{
    public TextureBrush(IBitmap texture) : base(texture)
    {
        Alpha = 1.0;
    }

    public double Alpha { get; set; }
}

/// <summary>
/// Draws the texture with KeyColor keyed out: pixels whose hue is within Tolerance of the key's
/// become transparent, and Smoothing widens the ramp to opaque (both from 0 to 1). Where Mask is
/// set, its alpha scales the result, so only the mask's opaque area is drawn.
/// </summary>
public class ChromaKeyBrush : TextureBrushBase
{
    public ChromaKeyBrush(IBitmap texture) : base(texture)
    {
    }

    public IBitmap Mask { get; set; }
    public double Tolerance { get; set; }
    public double Smoothing { get; set; }
    public Color KeyColor { get; set; }
}
