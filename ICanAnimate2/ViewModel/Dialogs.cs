/*
 * Shows open-file dialogs for one video (.wmv, opening in the user's documents folder) or one
 * image, returning the chosen path, or null on cancel.
 */
using System;
using Microsoft.Win32;

namespace ICanAnimate2.ViewModel
{
	public static class Dialogs
	{
		public static string ShowImportVideoDialog()
		{
			string extensions = "*.wmv";
			string name = "Video files";
			// With these values the filter reads "Video files (*.wmv)|*.wmv".
			var filter = string.Format("{0} ({1})|{1}", name, extensions);

			var dialog = new OpenFileDialog();
			dialog.Filter = filter;
			dialog.FilterIndex = 1;
			dialog.Multiselect = false;
			dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		
			// ShowDialog returns bool?, so comparing with true treats both false and null as
			// cancel.
			if (dialog.ShowDialog() == true)
			{
				return dialog.FileName;
			}

			return null;
		}

		public static string ShowImportImageDialog()
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "Image files" + "|" + "*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
			dialog.FilterIndex = 1;

			if (dialog.ShowDialog() == true)
			{
				return dialog.FileName;
			}

			return null;
		}
	}
}
