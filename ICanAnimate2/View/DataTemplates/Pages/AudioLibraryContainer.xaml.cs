/*
 * Starts a drag of an imported audio item from the library list. When the pointer moves far enough
 * with the left button held, the selected item is resolved to an audio resource in the most recent
 * project. Its position in that project's imported audio and its duration are then packed into
 * drag data keyed by the AudioLibraryDragData type.
 */
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.View2;
using ICanAnimate2.View2.Tracks;
using ICanAnimate2.ViewModel.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Model;

namespace ICanAnimate2.View.DataTemplates.Pages
{
    public partial class AudioLibraryContainer : UserControl
    {
        public AudioLibraryContainer()
        {
            this.InitializeComponent();

            DetectDragStart.Subscribe(listView, () =>
            {
                if (listView.SelectedItem != null && listView.SelectedItem is FRPViewModel)
                {
                    var audio = ((FRPViewModel)listView.SelectedItem).DragId as AudioProjectResource;
                    if (audio != null && AudioPage.LatestProject != null)
                    {
                        var proj = AudioPage.LatestProject;
                        if (proj.ImportedAudio.Contains(audio))
                        {
                            // Items without a known duration can't be dragged, because the drag
                            // data needs a duration value.
                            var duration = audio.GetDuration();
                            if (duration != null)
                            {
                                var index = proj.ImportedAudio.IndexOf(audio);

                                var data = new DataObject(typeof(AudioLibraryDragData), new AudioLibraryDragData(index, duration.Value));
                                var effects = DragDropEffects.Move;
                                DragDrop.DoDragDrop(listView, data, effects);
                            }
                        }
                    }
                }
            });
        }
    }
}
