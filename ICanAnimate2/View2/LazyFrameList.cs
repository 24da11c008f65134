/*
 * A horizontal strip of fixed-width frames that draws only the frames in view. For each visible
 * frame it calls RenderFunc to fill one shared GDI bitmap, copies that into a pooled
 * WriteableBitmap and draws it. The control's Width is frameWidth × numFrames, so a surrounding
 * scroller can scroll it, while VirtualScrollHelper reports the part in view. Selection is a set
 * of indices plus a lastSelectedIndex anchor, both driven by mouse and keys. Changes go through
 * OnSelectedIndicesChanged, which raises the event, scrolls to the anchor and redraws.
 * DropHighlightIndex draws a line at a gap during drags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using MvvmLib;
using System.Drawing.Imaging;
using System.Windows.Input;
using Pen = System.Windows.Media.Pen;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ICanAnimate2.View2
{
	public class LazyFrameList : Control
	{
		int numFrames = 0;
		public int NumFrames {
			get {
				return numFrames;
			}
			set {
				numFrames = value;
				//Remove selected indices that are out of bounds of the new frame count
				selectedIndices.RemoveWhere(x => x >= numFrames);
				// No SelectedIndicesChanged is raised here, and lastSelectedIndex is left as is.
				// The key handlers treat an anchor outside 0..NumFrames-1 as no anchor.
				RefreshWidth();
			}
		}
		double frameWidth = 133;
		public double FrameWidth {
			get {
				return frameWidth;
			}
			set {
				frameWidth = value;
				RefreshWidth();
			}
		}

		int? dropHighlightIndex = null;
		public int? DropHighlightIndex {
			get {
				return dropHighlightIndex;
			}
			set {
				dropHighlightIndex = value;
				InvalidateVisual();
			}
		}

		private void RefreshWidth()
		{
			// For example, 10 frames at 133 give a width of 1330.
			this.Width = frameWidth * numFrames;
			this.InvalidateVisual();
		}

		public Action<int, Bitmap> RenderFunc { get; set; }

		/// <summary>
		/// -1 means no anchor. The key handlers then start from frame 0, and a Shift-click then
		/// selects from frame 0.
		/// </summary>
		int lastSelectedIndex = -1;

		HashSet<int> selectedIndices = new HashSet<int>();
		public IEnumerable<int> SelectedIndices
		{
			get {
				return selectedIndices;
			}
			set {
				this.selectedIndices.Clear();
				// Replaces the whole set but raises no event and leaves the anchor unchanged.
				value.ForEach(x => selectedIndices.Add(x));
				InvalidateVisual();
			}
		}

		public event EventHandler SelectedIndicesChanged;


		Bitmap frameBmp;
		WpfBitmapCache bmpCache = new WpfBitmapCache(System.Windows.Media.PixelFormats.Bgr32);

		VirtualScrollHelper scrollHelper;
		public LazyFrameList()
		{
			this.Focusable = true;
			scrollHelper = new VirtualScrollHelper(this);
		}

		protected void OnSelectedIndicesChanged()
		{
			if (SelectedIndicesChanged != null)
			{
				SelectedIndicesChanged(this, null);
			}
			// The anchor is scrolled into view only while it lies within the current frame count.
			if (lastSelectedIndex >= 0 && lastSelectedIndex < this.NumFrames)
			{
				this.BringIntoView(BoundsOfFrame(lastSelectedIndex));
			}
			this.InvalidateVisual();
		}

		public int GetClosestGap(double xOffset)
		{
			// Rounds to the nearest frame boundary. With width 133, x = 200 gives 1.50 + 0.5,
			// which truncates to 2, and x = 190 gives 1. The clamp allows numFrames itself, the
			// gap after the last frame.
			int i = (int)((xOffset / frameWidth) + 0.5);
			return Math.Max(0, Math.Min(numFrames, i));
		}

		private Rect BoundsOfFrame(int index)
		{
			return new Rect(index * this.FrameWidth, 0, this.FrameWidth, this.ActualHeight);
		}

		#region Input handling
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// Up and Down are swallowed here so they never reach the default key handling.
			if (e.Key == Key.Up || e.Key == Key.Down)
			{
				e.Handled = true;
				return;
			}
			if (e.Key == Key.A && ((Keyboard.Modifiers & ModifierKeys.Control) != 0))
			{
				// Ctrl+A adds every frame but leaves the anchor where it was.
				for (int i = 0; i < this.NumFrames; i ++)
				{
					selectedIndices.Add(i);
				}
				OnSelectedIndicesChanged();
				e.Handled = true;
			}
			if (e.Key == Key.Left)
			{
				if (this.NumFrames > 0)
				{
					// With no valid anchor, both Left and Right select frame 0 alone.
					if (lastSelectedIndex < 0 || lastSelectedIndex >= this.NumFrames)
					{
						selectedIndices.Clear();
						selectedIndices.Add(0);
						lastSelectedIndex = 0;
						OnSelectedIndicesChanged();
					}
					else
					{
						int newIndex = lastSelectedIndex - 1;
						// The clamp keeps the selection on frame 0 when Left is pressed on the
						// first frame.
						newIndex = Math.Max(0, Math.Min(NumFrames - 1, newIndex));
						selectedIndices.Clear();
						selectedIndices.Add(newIndex);
						lastSelectedIndex = newIndex;
						OnSelectedIndicesChanged();
					}
				}
				e.Handled = true;
			}
			if (e.Key == Key.Right)
			{
				if (this.NumFrames > 0)
				{
					if (lastSelectedIndex < 0 || lastSelectedIndex >= this.NumFrames)
					{
						selectedIndices.Clear();
						selectedIndices.Add(0);
						lastSelectedIndex = 0;
						OnSelectedIndicesChanged();
					}
					else
					{
						int newIndex = lastSelectedIndex + 1;
						newIndex = Math.Max(0, Math.Min(NumFrames - 1, newIndex));
						selectedIndices.Clear();
						selectedIndices.Add(newIndex);
						lastSelectedIndex = newIndex;
						OnSelectedIndicesChanged();
						Rect r = this.BoundsOfFrame(newIndex);
						this.BringIntoView(r);
					}
				}
				e.Handled = true;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			this.Focus();
			e.Handled = true;
			if (numFrames <= 0) return;
			double x = e.GetPosition(this).X;
			// Truncation maps a click inside a frame to that frame; clicks past the last frame are
			// ignored.
			int hitIndex = (int)(x / frameWidth);
			if (hitIndex < numFrames)
			{
				if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
				{
					// With no anchor (-1), the range starts at 0, so a Shift-click on frame 3 adds
					// frames 0 to 3. Shift-click only adds frames and never removes them.
					int rangeStart = Math.Max(0, Math.Min(hitIndex, lastSelectedIndex));
					int rangeEnd = Math.Min(numFrames - 1, Math.Max(hitIndex, lastSelectedIndex));
					bool changed = false;
					for (int i = rangeStart; i <= rangeEnd; i ++)
					{
						if (!selectedIndices.Contains(i)) {
							selectedIndices.Add(i);
							changed = true;
						}
					}

					lastSelectedIndex = hitIndex;
					if (changed) {
						OnSelectedIndicesChanged();
					}
				}
				else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
					if (selectedIndices.Contains(hitIndex))
					{
						selectedIndices.Remove(hitIndex);
						lastSelectedIndex = hitIndex;
						OnSelectedIndicesChanged();
					}
					else
					{
						selectedIndices.Add(hitIndex);
						lastSelectedIndex = hitIndex;
						OnSelectedIndicesChanged();
					}
				}
				else if (!selectedIndices.Contains(hitIndex))
				{
					// Reached only when the clicked frame is not yet selected. A plain click on a
					// selected frame keeps the whole selection, which the drag helper reads as its
					// payload.
					selectedIndices.Clear();
					selectedIndices.Add(hitIndex);
					lastSelectedIndex = hitIndex;
					OnSelectedIndicesChanged();
				}
			}
			this.InvalidateVisual();
		}
		#endregion

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Called before the zero-height return, so bitmaps from the previous render are always
			// returned to the pool.
			bmpCache.StartFrame();
			int height = (int)this.ActualHeight;
			int bmpWidth = (int)FrameWidth;
			// A collapsed row has no height, and a bitmap cannot be zero-sized.
			if (height == 0)
			{
				return;
			}
			// The single GDI bitmap is reused across renders and is only recreated when the frame
			// size changes.
			if (frameBmp == null || frameBmp.Width != bmpWidth || frameBmp.Height != height)
			{
				if (frameBmp != null) {
					frameBmp.Dispose();
				}
				frameBmp = new Bitmap(bmpWidth, height, PixelFormat.Format32bppRgb);
			}

			//Determine which frames we need to show.
			Rect region = scrollHelper.GetVisibleRegion();
			if (!region.IsEmpty)
			{
				int start = (int)(region.Left / frameWidth);
				// The end index is clamped to the last frame. If there are no frames, end is -1
				// and the loop does not run.
				int end = Math.Min((int)(region.Right / frameWidth) + 1, numFrames - 1);
				double borderSize = 0.5;
				Pen borderPen = new Pen(new SolidColorBrush(Color.FromRgb(40, 40, 40)), 1);
				double selectionBorderSize = 4;
				Pen selectionPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 212, 86)), selectionBorderSize);
				for (int i = start; i <= end; i ++) {
					Rect frameRect = new Rect(frameWidth * i, 0, frameWidth, height);
					if (RenderFunc != null)
					{
						RenderFunc(i, frameBmp);
						// Each frame needs its own WriteableBitmap, because frameBmp is
						// overwritten by the next frame's render. Alloc never hands out the same
						// bitmap twice within one render.
						WriteableBitmap wb = bmpCache.Alloc(bmpWidth, height);
						CopyPixels(frameBmp, wb);
						drawingContext.DrawImage(wb, frameRect);
					}

					if (selectedIndices.Contains(i))
					{
						// The 4-wide pen, inset by 2, keeps its stroke inside the frame. The dark
						// border sits 3.5 further in, just inside it.
						drawingContext.DrawRectangle(null, selectionPen, Rect.Inflate(frameRect, -selectionBorderSize / 2, -selectionBorderSize / 2));
						drawingContext.DrawRectangle(null, borderPen, Rect.Inflate(frameRect, -selectionBorderSize + 0.5, -selectionBorderSize + 0.5));
					}
					else
					{
						drawingContext.DrawRectangle(null, borderPen, Rect.Inflate(frameRect, -borderSize / 2, -borderSize / 2));
					}
				}

				if (dropHighlightIndex != null)
				{
					// The line is drawn on a frame boundary, so index 0 is the left edge and
					// numFrames is the right edge.
					double highlightX = (double)dropHighlightIndex * frameWidth;
					Pen highlightPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 228, 134)),6);
					drawingContext.DrawLine(highlightPen, new Point(highlightX, 0), new Point(highlightX, height));
				}
			}
		}

		static void CopyPixels(Bitmap source, WriteableBitmap target)
		{
			BitmapData bd = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
			target.Lock();
			// Format32bppRgb and Bgr32 both use 4 bytes per pixel, so stride × height bytes are
			// copied straight into the back buffer. AddDirtyRect has to run before Unlock for WPF
			// to show the new pixels.
			NativeMethods.CopyMemory(target.BackBuffer, bd.Scan0, (uint)(bd.Stride * bd.Height));
			target.AddDirtyRect(new Int32Rect(0, 0, source.Width, source.Height));
			target.Unlock();

			source.UnlockBits(bd);
		}

		static class NativeMethods
		{
			/// <summary>
			/// RtlMoveMemory performs the raw byte copy between the two pixel buffers.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
			public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
		}
	}
}
