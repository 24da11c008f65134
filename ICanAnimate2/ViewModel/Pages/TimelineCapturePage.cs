/*
 * Backs the properties page for a selection of stop motion frames, binding mask edit tool toggles,
 * chroma key settings, frame duplication and reversal commands and a color picker flow onto a
 * child FRPViewModel. Displayed values come from the earliest selected frame in track order. Each
 * chroma edit goes through AppCommands with the whole selectedItems list. Picking a color sends a
 * request through ViewModelMessaging; each pick change sets the chroma key color, and a finished
 * pick turns chroma keying on. Dispose disposes the child view model, whose dispose list holds the
 * messaging subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MvvmLib;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModelView;
using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.ViewModel.Pages
{
	public class TimelineCapturePage : ViewModelBase, IDisposable
	{
        #region Temporary values
        FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM
        {
            get { return tempChildVm; }
        }
        #endregion

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (tempChildVm != null)
            {
                tempChildVm.Dispose();
                tempChildVm = null;
            }
        }

        public TimelineCapturePage(IList<Frame> selectedItems,
                                       StopMotionTrack track,
                                       Project project,
                                       Clip clip,
                                       DrawingState drawingState,
                                       ViewModelMessaging messaging,
                                       AppCommands commands,
                                       AppQueries queries)
        {
            // Takes the earliest track position among the selected frames. IndexOf gives -1 for a
            // frame not in the track, so Min is then -1 and construction returns with nothing
            // registered. An empty selection makes Min throw.
            int first = selectedItems.Select(x => track.Frames.IndexOf(x)).Min();
            if (first < 0)
                return;

            // RegisterTool maps the maskEditTool changes from DrawingState into a simple boolean setting for the
            // checkbutton.
            RegisterTool(tempChildVm, drawingState, "IsSelectChecked", MaskEditTool.Select);
            RegisterTool(tempChildVm, drawingState, "IsVertexChecked", MaskEditTool.Vertex);
            RegisterTool(tempChildVm, drawingState, "IsPolygonChecked", MaskEditTool.Polygon);

            // Only this frame's settings feed the outputs, so with a mixed selection the view
            // shows the first frame's values.
            Frame firstFrame = track.Frames[first];

            // Now map the chroma key properties.  The getter returns the values of the first selected frame.
            // The setter applies the same value to all the selected frames.

            tempChildVm.RegisterOutput("ChromaKeyEnabled", firstFrame.ChromaKeySettings.Select(x => x.Enabled));
            // Only true passes; the false from unchecking is dropped, so turning keying off goes
            // through InvChromaKeyEnabled below.
            tempChildVm.RegisterInput<bool>("ChromaKeyEnabled").Where(x => x).Subscribe(
                x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, x));

            tempChildVm.RegisterOutput("InvChromaKeyEnabled", firstFrame.ChromaKeySettings.Select(x => !x.Enabled));
            // Checking this inverted toggle sends !true, which disables keying on every selected
            // frame.
            tempChildVm.RegisterInput<bool>("InvChromaKeyEnabled").Where(x => x).Subscribe(
                x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, !x));

            tempChildVm.RegisterOutput("ChromaTolerance", firstFrame.ChromaKeySettings.Select(x => x.Tolerance));
            tempChildVm.RegisterInput<double>("ChromaTolerance").Subscribe(
                x => commands.SetFrameChromaKeyTolerance(project, track, selectedItems, x));

            tempChildVm.RegisterOutput("ChromaSmoothing", firstFrame.ChromaKeySettings.Select(x => x.Smoothing));
            tempChildVm.RegisterInput<double>("ChromaSmoothing").Subscribe(
                x => commands.SetFrameChromaKeySmoothing(project, track, selectedItems, x));

            tempChildVm.RegisterOutput("ChromaColor", firstFrame.ChromaKeySettings.Select(x => x.Color));
            tempChildVm.RegisterInput<System.Windows.Media.Color>("ChromaColor").Subscribe(
                x => commands.SetFrameChromaKeyColor(project, track, selectedItems, x));

            // A new brush is built for each settings change so the view paints the current key
            // color.
            tempChildVm.RegisterOutput("ChromaColorBrush",
                                       firstFrame.ChromaKeySettings.Select(x => new System.Windows.Media.SolidColorBrush(x.Color)));


            // And also dispatch the frame editing commands.

            tempChildVm.RegisterCommand("DuplicateAfterSelection").Subscribe(
                x => commands.DuplicateSelectedFramesAfterSelection(project, clip));
            // Unlike the chroma setters, these commands are not given selectedItems; they receive
            // only the project and clip.
            tempChildVm.RegisterCommand("DuplicateAtEnd").Subscribe(
                x => commands.DuplicateSelectedFramesAtEnd(project, clip));
            tempChildVm.RegisterCommand("DuplicateAfterEach").Subscribe(
                x => commands.DuplicateSelectedFramesAfterEach(project, clip));
            tempChildVm.RegisterCommand("Reverse").Subscribe(
                x => commands.ReverseSelectedFrames(project));


            // And the color picker commands.

            tempChildVm.RegisterCommand("StartPickingColor").Subscribe(
                x => messaging.RequestStoredPickColor.OnNext(new System.Tuple<object, ColorPickType>(true, ColorPickType.StopMotion)));

            // Each color reported while picking is written to all selected frames; the
            // subscription is added to the child view model's dispose list, tying it to that
            // object's disposal.
            tempChildVm.AddToDisposeList(
                    messaging.StoredColorPickChanged.Subscribe(
                        x => commands.SetFrameChromaKeyColor(project, track, selectedItems, x.Item1)));
                        
            // When picking finishes, keying is switched on for the selection so the picked color
            // takes effect.
            tempChildVm.AddToDisposeList(
                    messaging.StoredColorPickFinished.Subscribe(
                        x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, true)));
        }

        /// <summary>
        /// Maps one mask edit tool to a bool property. The output is true while that tool is the
        /// latest value of ChangeMaskEditTool, and checking the toggle pushes the tool into it.
        /// Unchecking sends nothing, since choosing another tool already turns this output false.
        /// </summary>
        static void RegisterTool(FRPViewModel vm, DrawingState drawingState, string property, MaskEditTool value)
        {
            vm.RegisterOutput(property, drawingState.ChangeMaskEditTool.Select(x => x == value));
            vm.RegisterInput<bool>(property).Where(x => x == true).Subscribe(x => drawingState.ChangeMaskEditTool.OnNext(value));
        }
    }
}
