/*
 * Builds the reactive view model for the audio page. It binds the project's imported audio list,
 * an import command that opens a file dialog and imports each chosen file, and start and stop
 * recording commands gated by the recording state. It also binds the capture device list, the
 * selected device and the signal level. AudioDeviceViewModel wraps each capture device so that
 * wrappers built separately still compare equal when they hold the same device. All bindings are
 * registered on TempChildVM in the constructor.
 */
using AudioLib;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.ReactiveModelView;
using Microsoft.Win32;
using MvvmLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using TimelineLib;
using XamlTranslate;

namespace ICanAnimate2.ViewModel.Pages
{
    public class AudioDeviceViewModel
    {
        private AudioCaptureDevice device;
        public AudioCaptureDevice Device
        {
            get { return device; }
        }

        public AudioDeviceViewModel(AudioCaptureDevice device)
        {
            this.device = device;
        }

        public override string ToString()
        {
            return device.ProductName;
        }

        /// <summary>
        /// Two wrappers are equal when their devices are equal; any other type gives false, and so
        /// does null, because the is-check fails for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AudioDeviceViewModel))
                return false;
            AudioDeviceViewModel o = (AudioDeviceViewModel)obj;
            return device.Equals(o.device);
        }

        /// <summary>
        /// Hashes the device, so wrappers that are equal under Equals also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return device.GetHashCode();
        }
    }

    public class AudioPage : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Overwritten by every AudioPage constructed, so it holds the project of the most recently
        /// built page.
        /// </summary>
        public static Project LatestProject;
        public FRPViewModel TempChildVM { get { return tempChildVM; } }
        private FRPViewModel tempChildVM = new FRPViewModel();

        public AudioPage(Project project, Clip clip, AppCommands commands, AppQueries queries, ApplicationModel appModel)
        {
            LatestProject = project;

            tempChildVM.RegisterReadOnlyCollection<FRPViewModel>("ImportedClips",
                project.ImportedAudio.Changes().Transform(x =>
                    ImportedClipViewModelUtil.MakeImportedClipViewModel(x, project, appModel)));

            tempChildVM.RegisterCommand("ImportClip").Subscribe(x =>
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // The filter has a single entry covering both .wav and .mp3, and FilterIndex is
                // 1-based, so 1 selects it.
                dlg.Filter = TranslationManager.TranslateString("AudioImportDescription") + " (*.mp3, *.wav)|*.wav;*.mp3";
                dlg.FilterIndex = 1;
                dlg.Multiselect = true;

                // ShowDialog returns a nullable bool, so only true imports. Each selected file is
                // imported separately, and a failure shows a message and then moves on to the next
                // file.
                if (dlg.ShowDialog() == true)
                    foreach (var filename in dlg.FileNames)
                    {
                    Try<AudioProjectResource, string> ret = project.ImportAudioClip(filename);
                        if (!ret.Success)
                            MessageBox.Show(TranslationManager.TranslateString("AudioImportError") + ": " + ret.Error);

                    }
            });

            // StartRecording and StopRecording are enabled by opposite values of the same
            // IsRecording stream.
            tempChildVM.RegisterCommand("StartRecording", appModel.Recording.IsRecording.Select(x => !x)).Subscribe(x =>
            {
                appModel.Recording.StartRecording(project, clip);
            });

            tempChildVM.RegisterCommand("StopRecording", appModel.Recording.IsRecording).Subscribe(x =>
            {
                appModel.Recording.StopRecording();
            });

            // Each emission of the device list builds fresh wrappers, and the value-based Equals
            // lets the emitted selection match one of them.
            tempChildVM.RegisterOutput<IEnumerable<AudioDeviceViewModel>>("Devices", queries.GetAudioCaptureDevices().Select(x => x.Select(y => new AudioDeviceViewModel(y))));
            tempChildVM.RegisterOutput<AudioDeviceViewModel>("SelectedDevice", queries.GetSelectedAudioDevice().Select(x => new AudioDeviceViewModel(x)));
            tempChildVM.RegisterInput<AudioDeviceViewModel>("SelectedDevice").Select(x => x.Device).Subscribe(x =>
            {
                // Passes SetSelectedDevice the matching device taken from the capture module's
                // current list, or the default value when nothing matches.
                var device = appModel.MediaAudio.AudioCaptureModule.CurrentDevices().FirstOrDefault(y => x.Dev == y);
                appModel.MediaAudio.AudioCaptureModule.SetSelectedDevice(device);
            });
            tempChildVM.RegisterOutput<double>("SignalVolume", queries.GetAudioSignalVolume());
        }

        public void Dispose()
        {
        }
    }
}
