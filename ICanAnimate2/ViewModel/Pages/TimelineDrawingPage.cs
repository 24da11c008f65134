/*
 * Backs the properties page of a drawing track at one frame, binding drawing tool toggles, image
 * import, frame duplication and reversal commands and a property panel onto a child FRPViewModel.
 * With a non-empty selection in DrawingState, the panel edits the selected objects. With nothing
 * selected and a shape or text tool active, it edits a ViewState template object instead. The
 * editing set is recomputed whenever the selection or the tool changes, and each non-empty result
 * yields a fresh DrawingObjectProperties bound to the frame given at construction.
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

namespace ICanAnimate2.ViewModel.Pages
{
    public class TimelineDrawingPage : ViewModelBase, IDisposable
    {
        AppCommands commands;
        AppQueries queries;

        Project project;
        Clip clip;
        DrawingTrack track;
        /// <summary>
        /// Set only in the constructor, so imports and the property panel always target this frame.
        /// </summary>
        int currentFrame;

        #region Temporary values
        FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM
        {
            get { return tempChildVm; }
        }
        #endregion

        public TimelineDrawingPage(int selectedIndex,
                                       DrawingTrack track,
                                       Project project,
                                       Clip clip,
                                       DrawingState drawingState,
                                       ViewModelMessaging messaging,
                                       AppCommands commands,
                                       AppQueries queries,
                                       ViewState viewState)
        {
            this.commands = commands;
            this.queries = queries;
            this.project = project;
            this.clip = clip;
            this.track = track;
            this.currentFrame = selectedIndex;

            tempChildVm.RegisterCommand("ImportImage").Subscribe(
                arg => {
                    var newObject = ImageImportHelper.ImportImage(project);
                    // A null result adds nothing.
                    if (newObject != null)
                    {
                        // The new object starts on this page's frame and is added to the track at
                        // that same frame.
                        newObject.StartFrame = currentFrame;
                        commands.AddDrawingObject(project, newObject, track, currentFrame);
                    }
                }
            );

            RegisterTool(tempChildVm, drawingState, "IsSelectChecked", DrawingMode.Select);
            RegisterTool(tempChildVm, drawingState, "IsVertexEditChecked", DrawingMode.VertexEdit);
            RegisterTool(tempChildVm, drawingState, "IsEllipseChecked", DrawingMode.Ellipse);
            RegisterTool(tempChildVm, drawingState, "IsRectangleChecked", DrawingMode.Rectangle);
            RegisterTool(tempChildVm, drawingState, "IsPolygonChecked", DrawingMode.Polygon);
            RegisterTool(tempChildVm, drawingState, "IsFreehandChecked", DrawingMode.Freehand);
            RegisterTool(tempChildVm, drawingState, "IsTextChecked", DrawingMode.Text);

            // Read lazily, so each recomputation sees the selection as it is at that moment, not
            // as it was at construction.
            Func<IEnumerable<DrawingObject>> getSelection =
                () => drawingState.SelectedDrawingObjects.Current;

            // Only the fact of a change matters here; the actual objects are read through
            // getSelection.
            var selectionChanged =
                drawingState.SelectedDrawingObjects.Select(x => true);

            tempChildVm.RegisterCommand("DuplicateAfterSelection").Subscribe(
                x => commands.DuplicateSelectedFramesAfterSelection(project, clip));
            tempChildVm.RegisterCommand("DuplicateAtEnd").Subscribe(
                x => commands.DuplicateSelectedFramesAtEnd(project, clip));
            tempChildVm.RegisterCommand("DuplicateAfterEach").Subscribe(
                x => commands.DuplicateSelectedFramesAfterEach(project, clip));
            tempChildVm.RegisterCommand("Reverse").Subscribe(
                x => commands.ReverseSelectedFrames(project));

            // Each combined emission asks GetEditingObjects for the current selection and the
            // latest tool, so either a selection change or a tool switch rebuilds the editing set.
            var objects = 
                selectionChanged.Prime(true)
                                .CombineLatest(drawingState.ChangeDrawingEditTool,
                                               (changed, mode) => GetEditingObjects(getSelection(), mode, viewState));

            // An empty editing set gives a null panel. Each emission builds a new
            // DrawingObjectProperties for the current objects and frame, and disposes the one
            // before it.
            tempChildVm.RegisterOutput<DrawingObjectProperties>("ObjectProperties",
                objects.Select(x => !x.Any()
                    ? null
                    : new DrawingObjectProperties(
                            commands,
                            queries,
                            project,
                            x.ToList(),
                            track,
                            drawingState,
                            currentFrame,
                            TemplateMode(x, viewState),
                            messaging)), true);

            // Uses the same Any test that decides between null and a new panel above, so the panel
            // is enabled exactly when one is built.
            tempChildVm.RegisterOutput<bool>("IsObjectPropertiesEnabled",
                   objects.Select(x => x.Any()));
        }

        /// <summary>
        /// Same toggle mapping as for mask tools but on ChangeDrawingEditTool: the output is true
        /// while that mode is current, checking selects it, and a false from unchecking is ignored.
        /// </summary>
        static void RegisterTool(FRPViewModel vm, DrawingState state, string property, DrawingMode value)
        {
            vm.RegisterOutput(property, state.ChangeDrawingEditTool.Select(x => x == value));
            vm.RegisterInput<bool>(property)
                .Where(x => x == true).Subscribe(x => state.ChangeDrawingEditTool.OnNext(value));
        }

        // Returns true if no selection is active but a template for text objects
        // or shapes is being designed.
        static bool TemplateMode(IEnumerable<DrawingObject> objects, ViewState viewState)
        {
            // Goes by the objects, not by the selection: true whenever any of them is the template
            // object or the template text object.
            return
                objects.Any(x => x == viewState.TemplateObject ||
                                 x == viewState.TemplateTextObject);
        }

        // Returns the selection if it is nonempty.
        // Otherwise, while a shape tool (Rectangle, Ellipse, Polygon or Freehand)
        // or the Text tool is active, returns the matching template object so
        // that the defaults for the next object can be edited.
        // For any other tool an empty list is returned.
        static IEnumerable<DrawingObject> GetEditingObjects(IEnumerable<DrawingObject> selection,
                                                            DrawingMode currentTool,
                                                            ViewState viewState)
        {
            if (selection.Any())
            {
                return selection;
            }
            else if (currentTool == DrawingMode.Ellipse ||
                currentTool == DrawingMode.Rectangle ||
                currentTool == DrawingMode.Polygon ||
                currentTool == DrawingMode.Freehand)
            {
                // All four shape tools share one template, wrapped in a one-item sequence so the
                // panel treats it like a single selected object.
                return Enumerable.Repeat(viewState.TemplateObject, 1);
            }
            else if (currentTool == DrawingMode.Text)
            {
                // The Text tool uses its own template text object instead of the shape template.
                return Enumerable.Repeat(viewState.TemplateTextObject, 1);
            }
            else
            {
                // Other tools such as Select and VertexEdit end here, so with nothing selected the
                // panel is null and disabled.
                return Enumerable.Empty<DrawingObject>();
            }
        }

        /// <summary>
        /// Disposal is handed to the child view model, where all of this page's bindings were
        /// registered.
        /// </summary>
        public void Dispose()
        {
            tempChildVm.Dispose();
        }
    }
}
