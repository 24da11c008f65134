/*
 * Lets the user pick an image, imports it into the project and returns a rectangle path object
 * filled with that image and drawn without outline, or null on cancel.
 */
using Microsoft.Win32;
using XamlTranslate;
using System.Windows;
using ICanAnimate2.Model;

namespace ICanAnimate2.ViewModel
{
	public static class ImageImportHelper
	{
		public static DrawingObject ImportImage(Project project)
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = TranslationManager.TranslateString("CaptureImageFiles") + "|" + "*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
			dialog.FilterIndex = 1;

			if (dialog.ShowDialog() == true)
			{
				var imageRes = project.ImportDrawingImage(dialog.FileName);

				var pathObj = PathObject.CreateRectangle();
				// At frame 0 the scale is 1.33 by 1.0 and the position is about minus half of each
				// (-0.67 ≈ -1.33/2, -0.5 = -1.0/2).
				pathObj.KeyFrames.Add(0,
					new DrawingKeyFrame(
						position: new Vector(-0.67, -0.5),
						scale: new Vector(1.33, 1.0),
						rotation: 0.0,
						skew: 0));
				pathObj.ImageResource.Current = imageRes;
				pathObj.FillType.Current = FillType.Image;
				pathObj.HasLine.Current = false;

				return pathObj;
			}

			return null;
		}
	}
}
