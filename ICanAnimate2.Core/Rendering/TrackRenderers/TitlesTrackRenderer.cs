/*
 * Draws the titles of a titles track that are active at a given frame onto a render target. Render
 * picks the clips whose time window covers the frame's offset, splits them by type and joins each
 * group with its type's table. It then passes each joined row to the scroll-up or centered drawing
 * routine. Each routine draws the text with GDI+ into a pooled bitmap the size of the target,
 * copies it into a bitmap from the render factory, paints that as a texture over the whole target,
 * and frees both bitmaps. Only centered titles fade; subtitles and scrolling text are drawn at
 * full opacity.
 */
using System;
using System.Linq;
using Drawing2D;
using System.Drawing;
using ICanAnimate2.Model;
using Relational2;

namespace ICanAnimate2.Rendering.TrackRenderers
{
  public class TitlesTrackRenderer : IDisposable
  {
    IRenderFactory factory;
    LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool;

    public TitlesTrackRenderer(IRenderFactory factory, LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool)
    {      
      this.factory = factory;
      this.gdiBitmapPool = gdiBitmapPool;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Returns the requested style if the family has it. Otherwise it returns the first available
    /// of Regular, Bold, Italic, Underline and Strikeout, in that order, or null if none is
    /// available, in which case callers use the generic sans-serif family.
    /// </summary>
    static FontStyle? GetValidStyle(FontFamily family, FontStyle style)
    {
      if (family.IsStyleAvailable(style)) return style;

      foreach (var s in new FontStyle[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Underline, FontStyle.Strikeout })
      {
        if (family.IsStyleAvailable(s)) return s;
      }
      return null;
    }

    public void Render(IRenderTarget target, Project project, Clip clip, MyTitlesTrack titlesTrack, int frame)
    {
      var clipOffset = clip.DurationOfFrames(frame);
      // A title is active when it starts at or before the offset and ends after it, so it is not
      // drawn on the frame that lands exactly on its end time.
      var activeTitles = from x in titlesTrack.EndTimes(project).Join(titlesTrack.Clips)
                         where x.startTime <= clipOffset && x.endTime > clipOffset
                         select x;

      var activeScrollUp = (from x in activeTitles
                            where x.type == TitlesClipType.ScrollUp
                            select x).Join(titlesTrack.ScrollUpTable).Tuples;

      foreach (var o in activeScrollUp)
      {
        RenderScrollUp(target, project, clip, o, frame);
      }

      var activeCentered = (from x in activeTitles
                            where x.type == TitlesClipType.Centered
                            select x).Join(titlesTrack.CenteredTable).Tuples;

      foreach (var o in activeCentered)
      {
        RenderCentered(target, project, clip, o, frame, true, StringAlignment.Center);
      }

      var activeScrollSubtitles = (from x in activeTitles
                                   where x.type == TitlesClipType.Subtitles
                                   select x).Join(titlesTrack.SubtitlesTable).Tuples;

      foreach (var o in activeScrollSubtitles)
      {
        RenderCentered(target, project, clip, o, frame, false, StringAlignment.Far);
      }
    }

    /// <summary>
    /// No unit is given, so the Font constructor treats lineHeight as points, unlike
    /// RenderScrollUp, which passes GraphicsUnit.Pixel.
    /// </summary>
    static Font GetValidFont(string fontFamily, double lineHeight)
    {
      var family = MeasureString.GetFontFamilyOrDefault(fontFamily);

      var style = GetValidStyle(family, FontStyle.Regular);

      Font res = null;
      if (style != null)
      {
        res = new Font(family, (float)lineHeight, style.Value);
      }
      else
      {
        res = new Font(FontFamily.GenericSansSerif, (float)lineHeight);
      }
      return res;
    }

    /// <summary>
    /// Null or empty text becomes a fixed placeholder, so a clip without text still draws something
    /// visible.
    /// </summary>
    static string GetText(string userText)
    {
      if (string.IsNullOrEmpty(userText))
        return "Titles will appear here";
      else
        return userText;
    }

    void RenderCentered(IRenderTarget target, Project project, Clip clip, dynamic tuple, int frame, bool fade, StringAlignment valign)
    {
      var bmp = gdiBitmapPool.Alloc(new BufferSizeKey(target.PixelWidth, target.PixelHeight));
      var sz = new System.Drawing.Size(bmp.Width, bmp.Height);
      // Scales the stored height as if it were set for a 480-pixel-high frame; for example,
      // fontHeight 24 on a 1080-pixel target gives 24 * 1080 / 480 = 54.
      double textHeightPx = tuple.fontHeight * sz.Height / 480.0;

      using (var gfx = Graphics.FromImage(bmp))
      {
        // A pooled bitmap may still hold an earlier frame's pixels, so it is cleared in copy mode
        // to replace them with transparency. Blending is then restored so the text composites
        // normally.
        gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
        gfx.Clear(System.Drawing.Color.Transparent);
        gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

        Font font = GetValidFont(tuple.fontFamily, textHeightPx);
        
        var format = StringFormat.GenericTypographic;
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = valign;
        var col = tuple.textColor;
        var brush = new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B));
        gfx.DrawString(GetText(tuple.text), font, brush, new Rectangle(0, 0, sz.Width, sz.Height), format);
      }

      TimeSpan showTime = clip.DurationOfFrames(frame) - tuple.startTime;
      TimeSpan titleDuration = tuple.duration;

      // Opacity ramps linearly over the first and last third of a second. For a 2 s title at 0.1
      // s, the fade-in is 0.3 and the fade-out is min(1, 1.9 * 3) = 1, giving 0.3; at 1.9 s, the
      // fade-out gives 0.3.
      var fadeInStrength = Math.Min(1.0, showTime.TotalSeconds * 3);
      var fadeOutStrength = Math.Min(1.0, (titleDuration.TotalSeconds - showTime.TotalSeconds) * 3);
      var fadeStrength = Math.Min(fadeInStrength, fadeOutStrength);
      // Subtitles are passed fade = false and always draw fully opaque.
      if (fade == false)
        fadeStrength = 1.0;

      // The GDI pixels are copied into a factory bitmap because the target draws only through
      // factory bitmaps wrapped in a TextureBrush.
      var d2dBmp = factory.AllocBitmap(bmp.Width, bmp.Height);
      GDIInterop.CopyFromGDI(bmp, d2dBmp);
      
      var wpfBrush = new Drawing2D.TextureBrush(d2dBmp);
      wpfBrush.Alpha = fadeStrength;
      target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), wpfBrush);
      
      factory.Free(d2dBmp);
      gdiBitmapPool.Free(bmp);
    }

    void RenderScrollUp(IRenderTarget target, Project project, Clip clip, dynamic tuple, int frame)
    {
      // Render the text into a memory gdi bitmap
      var bmp = gdiBitmapPool.Alloc(new BufferSizeKey(target.PixelWidth, target.PixelHeight));
      var sz = new System.Drawing.Size(bmp.Width, bmp.Height);

      using (var gfx = Graphics.FromImage(bmp))
      {
        gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
        gfx.Clear(System.Drawing.Color.Transparent);
        gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

        // The pixel height per line is the target height divided by linesPerScreen; for example,
        // 1080 / 20 = 54 px.
        double fontHeight = sz.Height / tuple.linesPerScreen;

        var family = ICanAnimate2.Model.MeasureString.GetFontFamilyOrDefault((string)tuple.fontFamily);
        var style = GetValidStyle(family, FontStyle.Regular);
        
        Font font = null;
        if (style != null)
        {
          font = new Font(family, (float)fontHeight, style.Value, GraphicsUnit.Pixel);
        }
        else
        {
          font = new Font(FontFamily.GenericSansSerif, (float)fontHeight, GraphicsUnit.Pixel);
        }

        var format = StringFormat.GenericTypographic;
        format.Alignment = StringAlignment.Center;
        // Measuring with the bitmap width as the wrap limit gives the height of the whole wrapped
        // block, which sizes the drawing rectangle below.
        var strSz = gfx.MeasureString((string)tuple.text, font, sz.Width, format);
          
        TimeSpan showTime = clip.DurationOfFrames(frame) - tuple.startTime;
        // The text starts at the bottom edge and rises by linesPerSecond times the elapsed
        // seconds. At 0.5 lines/s after 4 s it has risen 2 lines, which is 108 px with 54-px
        // lines, so the top sits at 1080 - 108 = 972.
        double linesMoveUp = tuple.linesPerSecond * showTime.TotalSeconds;
        double offset = linesMoveUp * fontHeight;
        gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

        Rectangle rect = new Rectangle(0, sz.Height - (int)offset, sz.Width, (int)Math.Ceiling(strSz.Height));
        var col = tuple.textColor;
        var brush = new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B));
        gfx.DrawString((string)GetText(tuple.text), font, brush, rect, format);
      }

      // Transfer to a bitmap from the render factory
      var d2dBmp = factory.AllocBitmap(bmp.Width, bmp.Height);
      GDIInterop.CopyFromGDI(bmp, d2dBmp);

      // Render the bitmap onto the render target
      var wpfBrush = new Drawing2D.TextureBrush(d2dBmp);
      target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), wpfBrush);
      // Release the temporary bitmaps
      factory.Free(d2dBmp);
      // The GDI bitmap goes back to the pool only after its pixels have been copied and drawn, so
      // a later Alloc with the same size can reuse it.
      gdiBitmapPool.Free(bmp);
    }
  }  
}
