/*
 * Opens the manual at the configured path with explorer.exe from the Windows folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.Model;
using ICanAnimate2.WpfHelpers;
using System.IO;
using ICanAnimate2.Audio;
using System.ComponentModel;
using Rect = System.Windows.Rect;
using System.Windows.Threading;
using System.Diagnostics;

namespace ICanAnimate2.Controllers
{
    public static class SkuSpecificActions
    {
        public static void ShowManual()
        {
            try
            {
                // A Win32Exception from starting the process is swallowed, so a failed launch
                // leaves the app running without any message.
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
                                ApplicationConstants.SkuSettings.ManualPath);
            }
            catch (Win32Exception)
            { }
        }
    }
}
