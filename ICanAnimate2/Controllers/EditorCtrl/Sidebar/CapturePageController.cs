/*
 * Binds the capture sidebar page to application state. Queries and view-state values fill and
 * select the camera, orientation, onion-skin, chroma-key and format controls, and user changes to
 * those controls go back through commands or view-state setters. Every subscription and event hook
 * is tied to the lifetime token given to the constructor. The two view-model classes wrap a format
 * or an orientation for the combo boxes. Their equality rules let a freshly built instance be
 * assigned as SelectedItem and still match an item already in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICanAnimate2.View3.Pages;
using ICanAnimate2.Model;
using ICanAnimate2.Capture;
using System.Threading;
using System.Reactive.Linq;
using ICanAnimate2.WpfHelpers;
using System.Windows;
using Microsoft.Win32;
using System.Globalization;
using XamlTranslate;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace ICanAnimate2.Controllers.EditorCtrl.Sidebar
{
    public class CapturePageController
    {
        /// <summary>
        /// Everything is wired here and nothing is kept in fields, so the controller's only effect
        /// is the subscriptions that live until the token is cancelled.
        /// </summary>
        public CapturePageController(CancellationToken lifetime,
            CapturePageView view,
            Project project,
            Clip clip,
            ApplicationModel appModel,
            AppCommands commands,
            AppQueries queries,
            ViewState viewState)
        {
            queries.NumVideoDevices().Subscribe(x =>
            {
                // The no-camera overlay shows only when the device count is exactly zero.
                if (x == 0)
                {
                    view.noCameraOverlay.Visibility = Visibility.Visible;
                }
                else
                {
                    view.noCameraOverlay.Visibility = Visibility.Collapsed;
                }

            }, lifetime);

            queries.GetCaptureDevices().Subscribe(x =>
            {

                // Each emission is a full device list, so the items are cleared first to replace
                // the list rather than append to it.
                view.cameraCombo.Items.Clear();

                foreach (var device in x)
                {
                    view.cameraCombo.Items.Add(device);
                }

            }, lifetime);

            queries.GetSelectedCaptureDevice().Subscribe(x =>
            {

                view.cameraCombo.SelectedItem = x;

            }, lifetime);

            WpfEventObserver.SelectionChanged(lifetime, view.cameraCombo, () =>
            {
                commands.SetCaptureStream((CaptureInput)view.cameraCombo.SelectedItem);
            }
            );

            appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, language =>
            {
                // On a language change the orientation items are rebuilt rather than relabelled.
                // The combo only re-reads each item's text through ToString when the item is added
                // again.
                view.orientationCombo.Items.Clear();

                foreach (var o in AllOrientationsForLanguage(language))
                {
                    view.orientationCombo.Items.Add(o);

                }

                // A new view model matches the rebuilt item because equality compares transform
                // and language. For example, with the language now French and LiveTransform at
                // FlipVertical, it equals the third item added above.
                view.orientationCombo.SelectedItem = new OrientationViewModel(viewState.LiveTransform.Current, language);
            });

            viewState.LiveTransform.LatestValue(lifetime, x =>
            {
                // Uses the current language so the new instance matches an item built by the
                // language handler above.
                view.orientationCombo.SelectedItem = new OrientationViewModel(x,
                    appModel.ScreenState.ViewState.CurUILanguage.Current);
            });

            WpfEventObserver.SelectionChanged(lifetime, view.orientationCombo, () =>
            {
                // Clearing the items on a language change raises SelectionChanged with nothing
                // selected, and skipping that keeps LiveTransform unchanged.
                if (view.orientationCombo.SelectedItem != null)
                {
                    viewState.LiveTransform.Current = ((OrientationViewModel)view.orientationCombo.SelectedItem).CaptureFeedTransform;
                }
            });

            view.cameraSettingsButton.WhenClicked(lifetime, () =>
            {
                appModel.CaptureModule.ShowPropertyPage();
            });

            view.importStillsButton.WhenClicked(lifetime, () =>
            {
                ImportStills(commands, project, clip);
            });

            view.timelapseButton.WhenClicked(lifetime, () =>
                {
                    appModel.ScreenState.ShowDialog(ModalDialog.Timelapse, null);
                });

            #region OnionSkinning
            viewState.OnionSkinLayers.LatestValue(lifetime, x =>
            {
                // The combo index is the layer count itself, so item n stands for n layers. For
                // example, 2 layers selects index 2 and shows the container, and 0 hides it.
                view.onionSkinCombo.SelectedIndex = x;
                view.onionSkinContainer.Visibility = (x > 0) ? Visibility.Visible : Visibility.Collapsed;
            });

            appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, x =>
            {
                // translate current selection
                view.onionSkinCombo.SelectedIndex = -1;
                // The selection is cleared before being set back, because assigning the same index
                // again would not change the property.
                view.onionSkinCombo.SelectedIndex = viewState.OnionSkinLayers.Current;
            });

            WpfEventObserver.SelectionChanged(lifetime, view.onionSkinCombo, () =>
            {
                // Clearing the selection on a language change raises SelectionChanged with no
                // selection. Skipping it keeps the layer count, which is selected again next.
                if (view.onionSkinCombo.SelectedIndex >= 0)
                {
                    viewState.OnionSkinLayers.Current = view.onionSkinCombo.SelectedIndex;
                }
            });

            viewState.OnionSkinBalance.LatestValue(lifetime, x =>
            {
                view.onionSkinBalance.Value = x;
            });

            view.onionSkinBalance.WhenValueChanged(lifetime, x =>
            {
                viewState.OnionSkinBalance.Current = x;
            });

            // This is a separate subscription from the one above, and it disables the balance
            // slider whenever there are no onion-skin layers.
            viewState.OnionSkinLayers.LatestValue(lifetime, x =>
            {
                view.onionSkinBalance.IsEnabled = x > 0;
            });
            
            #endregion

            #region ChromaKey
            viewState.CaptureChromaKeySettings.LatestValue(lifetime, x =>
                {
                    // On and off act as a pair of toggles, and both are set from the one Enabled
                    // flag.
                    view.chromaKeyOn.IsChecked = x.Enabled;
                    view.chromaKeyOff.IsChecked = !x.Enabled;
                    view.liveChromaContainer.Visibility = x.Enabled ? Visibility.Visible : Visibility.Collapsed;
                });

            BindingListener.WhenChanged<bool>(lifetime, view.chromaKeyOn, ToggleButton.IsCheckedProperty, x => viewState.SetChromaEnabled(x));
            // Each toggle reports only its own checked state, so the off button negates it.
            // Checking off gives true, which calls SetChromaEnabled(false).
            BindingListener.WhenChanged<bool>(lifetime, view.chromaKeyOff, ToggleButton.IsCheckedProperty, x => viewState.SetChromaEnabled(!x));

            viewState.CaptureChromaKeySettings.LatestValue(lifetime, x =>
            {
                view.chromaTolerance.Value = x.Tolerance;
                view.chromaSmoothing.Value = x.Smoothing;
                view.chromaColor.Fill = new SolidColorBrush(x.Color);
            });

            view.chromaTolerance.WhenValueChanged(lifetime, viewState.SetChromaTolerance);
            view.chromaSmoothing.WhenValueChanged(lifetime, viewState.SetChromaSmoothing);

            view.pickColorButton.WhenClicked(lifetime, () =>
                {
                    // Only asks for a pick; the chosen colour comes back later on LiveColorPicked,
                    // handled below.
                    appModel.ScreenState.ViewModelMessaging.RequestLivePickColor.OnNext(true);
                });


            appModel.ScreenState.ViewModelMessaging.LiveColorPicked.Subscribe(x =>
                {
                    // Picking a colour also switches chroma keying on, so a pick takes effect even
                    // when keying was off.
                    viewState.SetChromaColor(x);
                    viewState.SetChromaEnabled(true);
                }, lifetime);
            #endregion

            // Formats are wrapped in FormatViewModel so the combo shows their size text and can
            // match a selection by value.
            queries.GetFormats().Select(x => x.Select(y => new FormatViewModel(y))).Subscribe(x =>
                {
                    view.formatsCombo.Items.Clear();

                    foreach (var format in x)
                    {
                        view.formatsCombo.Items.Add(format);
                    }
                }, lifetime);

            queries.GetCurrentFormat().Subscribe(x =>
                {
                    // A missing current format clears the selection. Any other format is matched
                    // by compression and size through FormatViewModel.Equals.
                    view.formatsCombo.SelectedItem = x.HasValue ? new FormatViewModel(x.Value) : null;
                }, lifetime);

            WpfEventObserver.SelectionChanged(lifetime, view.formatsCombo, () =>
                {
                    // Unlike orientation, an empty selection is passed on as a null format rather
                    // than ignored.
                    if (view.formatsCombo.SelectedItem == null)
                    {
                        commands.SetCaptureStreamFormat(null);
                    }
                    else
                    {
                        commands.SetCaptureStreamFormat(((FormatViewModel)view.formatsCombo.SelectedItem).Format);
                    }
                });

            queries.CameraStatus().Subscribe(x =>
                {
                    // The format list and the camera settings button below are usable only while
                    // the camera status is On.
                    view.formatsCombo.IsEnabled = x == CameraStatus.On;
                }, lifetime);

            queries.CameraStatus().Subscribe(x =>
                {
                    view.cameraSettingsButton.IsEnabled = x == CameraStatus.On;
                }, lifetime);

        }

        /// <summary>
        /// Shows a multi-select file dialog and imports the chosen files as frames into the given
        /// clip of the project.
        /// </summary>
        private static void ImportStills(AppCommands commands, Project project, Clip clip)
        {
            var fileBrowser = new OpenFileDialog();

            // The filter is a single "label|patterns" pair, so index 1 (filter indexes start at 1)
            // selects it.
            fileBrowser.Filter = TranslationManager.TranslateString("CaptureImageFiles") + "|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            fileBrowser.FilterIndex = 1;
            fileBrowser.Multiselect = true;

            var success = fileBrowser.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true (OK) leads to an
            // import.
            if (success == true)
            {
                commands.ImportFrames(project, clip, fileBrowser.FileNames);
            }
        }



        private static IEnumerable<OrientationViewModel> AllOrientationsForLanguage(CultureInfo language)
        {
            // The list is materialised, so the four view models are built once for the given
            // language.
            return SortedTransforms().Select(x => new OrientationViewModel(x, language)).ToList();
        }

        /// <summary>
        /// The order of these yields is the order the orientation combo shows.
        /// </summary>
        private static IEnumerable<CaptureFeedTransform> SortedTransforms()
        {
            yield return CaptureFeedTransform.None;
            yield return CaptureFeedTransform.FlipHorizontal;
            yield return CaptureFeedTransform.FlipVertical;
            yield return CaptureFeedTransform.Rotate180;
        }

    }

    /// <summary>
    /// Wraps a capture format for the format combo, with value equality over compression, width and
    /// height.
    /// </summary>
    public class FormatViewModel
    {
        CaptureInputFormat format;
        public FormatViewModel(CaptureInputFormat format)
        {
            this.format = format;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FormatViewModel))
            {
                return false;
            }

            var rhs = (FormatViewModel)obj;

            // Fields other than compression, width and height are ignored. Two formats of 640 by
            // 480 with the same compression therefore count as the same item.
            return format.Compression == rhs.format.Compression &&
                format.Width == rhs.format.Width &&
                format.Height == rhs.format.Height;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal instances get equal hashes.
            return Format.Compression.GetHashCode() ^
                   Format.Width.GetHashCode() ^
                   Format.Height.GetHashCode();
        }

        public override string ToString()
        {
            // Shows only the size, for example "640 x 480". Formats that differ only by
            // compression look alike in the list.
            return format.Width + " x " + format.Height;
        }

        internal CaptureInputFormat Format
        {
            get { return format; }
        }
    }

    /// <summary>
    /// Wraps one orientation transform for the orientation combo, together with the UI language the
    /// item was built for.
    /// </summary>
    public class OrientationViewModel
    {
        public CaptureFeedTransform CaptureFeedTransform { get; private set; }
        private CultureInfo uiLanguage;
        public OrientationViewModel(CaptureFeedTransform transform, CultureInfo uiLanguage)
        {
            CaptureFeedTransform = transform;
            // The language is used only in Equals and GetHashCode. It makes items from before a
            // language change unequal to new ones; it is not used for display.
            this.uiLanguage = uiLanguage;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is OrientationViewModel))
            {
                return false;
            }

            var rhs = (OrientationViewModel)obj;

            var lhsLanguage = uiLanguage;
            var rhsLanguage = rhs.uiLanguage;
            // Object.Equals treats two null languages as equal and a null on one side only as
            // unequal.
            var languageEq = Object.Equals(rhsLanguage, lhsLanguage);

            return CaptureFeedTransform == rhs.CaptureFeedTransform && languageEq;
        }

        public override int GetHashCode()
        {
            // A null language hashes as 0, which keeps the hash in line with the null handling in
            // Equals.
            return (uiLanguage == null ? 0 : uiLanguage.GetHashCode()) ^
                CaptureFeedTransform.GetHashCode();
        }


        public override string ToString()
        {
            // The text is translated when ToString is called, using whatever language
            // TranslationManager is set to at that moment.
            return DisplayNameForTransform(CaptureFeedTransform);
        }

        private static string DisplayNameForTransform(CaptureFeedTransform transform)
        {
            switch (transform)
            {
                case CaptureFeedTransform.None:
                    return TranslationManager.TranslateString("CaptureTransformNone");
                case CaptureFeedTransform.FlipHorizontal:
                    return TranslationManager.TranslateString("CaptureTransformFlipHorizontal");
                case CaptureFeedTransform.FlipVertical:
                    return TranslationManager.TranslateString("CaptureTransformFlipVertical");
                case CaptureFeedTransform.Rotate180:
                    return TranslationManager.TranslateString("CaptureTransformRotate180");
                default:
                    // A transform with no case above shows its enum name untranslated.
                    return transform.ToString();
            }
        }
    }
}
