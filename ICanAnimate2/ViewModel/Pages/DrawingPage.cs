/*
 * Builds the properties panel view model for a selection of drawing objects on one track at one
 * frame. Displayed values for line, fill, colour and font are read from the first object, while
 * property edits are sent through AppCommands to the whole list. Tween commands check their
 * enabled state once at start and again after each tween change made here; group commands re-check
 * whenever the live selection or the drawing groups change. Colour picking goes out on the
 * messaging request subject and comes back on StoredColorPickChanged, tagged by a key.
 */
using AnimationApp;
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
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using XamlTranslate;

namespace ICanAnimate2.ViewModel.Pages
{
    public class DrawingObjectProperties : ViewModelBase, IDisposable
    {
        public FRPViewModel TempChildVM { get { return tempChildVM; } }
        private FRPViewModel tempChildVM = new FRPViewModel();

        /// <summary>
        /// drawingObjects must hold at least one object, because First() is called on it while
        /// outputs are registered and would throw on an empty list. isTemplate disables ordering
        /// and both tween commands.
        /// </summary>
        public DrawingObjectProperties(AppCommands commands,
            AppQueries queries,
            Project project,
            IList<DrawingObject> drawingObjects,
            DrawingTrack track,
            DrawingState drawingState,
            int currentFrame,
            bool isTemplate,
            ViewModelMessaging messaging)
        {
            this.commands = commands;
            this.queries = queries;
            this.currentFrame = currentFrame;
            this.project = project;
            this.drawingObjects = drawingObjects;
            this.track = track;
            this.isTemplate = isTemplate;

            tempChildVM.RegisterConstant("OrderEnabled", !isTemplate);

            tempChildVM.RegisterCommand("BringToFront").Subscribe(x =>
            {
                commands.DrawingBringToFront(project, drawingObjects, track);
            });
            tempChildVM.RegisterCommand("BringForward").Subscribe(x =>
            {
                commands.DrawingBringForward(project, drawingObjects, track);
            });
            tempChildVM.RegisterCommand("SendBackward").Subscribe(x =>
            {
                commands.DrawingSendBackward(project, drawingObjects, track);
            });
            tempChildVM.RegisterCommand("SendToBack").Subscribe(x =>
            {
                commands.DrawingSendToBack(project, drawingObjects, track);
            });

            // checkTweenSignal emits once right away, giving the tween commands an initial enabled
            // state, and then again after each start or end tween issued from this panel.
            Subject<bool> tweensChanged = new Subject<bool>();
            var checkTweenSignal = Observable.Merge(Observable.Repeat(true, 1), tweensChanged);
            // The query always uses the frame given at construction, because the frame is fixed
            // for the life of this panel.
            tempChildVM.RegisterCommand("StartTween", checkTweenSignal.Select(x => !isTemplate && queries.CanStartTweenOn(drawingObjects, currentFrame))).Subscribe(x =>
            {
                commands.DrawingStartTween(project, drawingObjects, currentFrame, track);
                // Signalled after the command runs, so both StartTween and EndTween re-query with
                // the new tween in place.
                tweensChanged.OnNext(true);
            });

            tempChildVM.RegisterCommand("EndTween", checkTweenSignal.Select(x => !isTemplate && queries.CanEndTweenOn(drawingObjects, currentFrame))).Subscribe(x =>
            {
                commands.DrawingEndTween(project, drawingObjects, currentFrame, track);
                tweensChanged.OnNext(true);
            });

            // drawingObjects is fixed at construction, but the grouping commands read the current
            // selection each time they are evaluated or run.
            Func<IEnumerable<DrawingObject>> getSelection = () => drawingState.SelectedDrawingObjects.Current;

            var groupingSignal = drawingState.SelectedDrawingObjects.Select(x=>true);
            // CombineLatest emits only after both streams have produced a value, and then again on
            // each later value of either. The tuple only triggers the can-group and can-ungroup
            // queries to run again.
            var checkGroupingSignal = drawingState.DrawingGroupsChanged.Prime(true).
                CombineLatest(groupingSignal, (x,y) => Tuple.Create(x,y));
            tempChildVM.RegisterCommand("Group", checkGroupingSignal.Select(x => queries.CanGroupDrawingObjects(getSelection(), track))).Subscribe(x =>
            {
                commands.GroupDrawingObjects(getSelection(), track);
            });

            tempChildVM.RegisterCommand("Ungroup", checkGroupingSignal.Select(x => queries.CanUngroupDrawingObjects(getSelection(), track))).Subscribe(x =>
            {
                commands.UngroupDrawingObjects(getSelection(), track);
            });

            // The line radio inputs act only on true. Checking one button unchecks the other, and
            // that uncheck sends no command.
            tempChildVM.RegisterOutput<bool>("IsLineNoneChecked", drawingObjects.First().HasLine.Select(x => !x));
            tempChildVM.RegisterInput<bool>("IsLineNoneChecked").Where(x => x).Subscribe(x =>
            {
                commands.DrawingSetHasLine(project, track, drawingObjects, false);
            });

            tempChildVM.RegisterOutput<bool>("IsLineSolidChecked", drawingObjects.First().HasLine.Select(x => x));
            tempChildVM.RegisterInput<bool>("IsLineSolidChecked").Where(x => x).Subscribe(x =>
            {
                commands.DrawingSetHasLine(project, track, drawingObjects, true);
            });

            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillNoneChecked", FillType.None);
            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillColorChecked", FillType.Color);
            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillImageChecked", FillType.Image);

            // Each set of controls is shown when the first object's fill type is Color or Image
            // respectively.
            tempChildVM.RegisterOutput<Visibility>("ColorControlsVisibility", drawingObjects.First().FillType.Select(x => x == FillType.Color).ToVisibility());
            tempChildVM.RegisterOutput<Visibility>("ImageControlsVisibility", drawingObjects.First().FillType.Select(x => x == FillType.Image).ToVisibility());

            tempChildVM.RegisterOutput<string>("LineWidth", drawingObjects.First().LineWidth.Select(x => x.ToString()));
            tempChildVM.RegisterInput<string>("LineWidth").ToDoubleWhereValid().Subscribe(x =>
            {
                commands.DrawingSetLineWidth(project, track, drawingObjects, x);
            });

            tempChildVM.RegisterOutput<Color>("LineColor", drawingObjects.First().LineColor);
            tempChildVM.RegisterInput<Color>("LineColor").Subscribe(x =>
            {
                commands.DrawingSetLineColor(project, track, drawingObjects, x);
            });

            tempChildVM.RegisterOutput<Color>("FillColor", drawingObjects.First().FillColor);
            tempChildVM.RegisterInput<Color>("FillColor").Subscribe(x =>
            {
                commands.DrawingSetFillColor(project, track, drawingObjects, x);
            });

            // Only the text objects in the list get the new font; the family's Source is the name
            // matched against in FontFamilyForSelection.
            tempChildVM.RegisterOutput<FontFamily>("FontFamily", FontFamilyForSelection(drawingObjects));
            tempChildVM.RegisterInput<FontFamily>("FontFamily").Select(x => x.Source).Subscribe(x =>
            {
                commands.DrawingTextSetFontFamily(project, track, drawingObjects.OfType<TextObject>(), x);
            });

            tempChildVM.RegisterCommand("ChooseImage").Subscribe(x =>
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                // A single filter entry covers common bitmap formats, and Multiselect stays at its
                // default of false, so exactly one file is chosen.
                dlg.Filter = TranslationManager.TranslateString("CaptureImageFiles") + "|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
                dlg.FilterIndex = 1;

                if (dlg.ShowDialog() == true)
                {
                    commands.DrawingSetFillImage(project, track, drawingObjects, dlg.FileName);
                }
            });

            // Hidden rather than Collapsed keeps the font controls' space in the layout when no
            // text object is selected.
            tempChildVM.RegisterConstant("FontVisibility", drawingObjects.Any(x => x is TextObject) ? Visibility.Visible : Visibility.Hidden);

            tempChildVM.RegisterCommand("PickLineColor").Subscribe(x =>
            {
                // The request carries a key, and the StoredColorPickChanged subscription below
                // filters on that same key, so a picked colour reaches the line and not the fill.
                messaging.RequestStoredPickColor.OnNext(Tuple.Create((object)"lineColor", ColorPickType.Composited));
            });

            // Kept in the dispose list so that Dispose ends it; Item1 is the picked colour and
            // Item2 is the key.
            tempChildVM.AddToDisposeList(messaging.StoredColorPickChanged.Where(x=>x.Item2.Equals("lineColor")).Subscribe(x =>
            {
                commands.DrawingSetLineColor(project, track, drawingObjects, x.Item1);
            }));

            tempChildVM.RegisterCommand("PickFillColor").Subscribe(x =>
            {
                messaging.RequestStoredPickColor.OnNext(Tuple.Create((object)"fillColor", ColorPickType.Composited));
            });

            tempChildVM.AddToDisposeList(messaging.StoredColorPickChanged.Where(x => x.Item2.Equals("fillColor")).Subscribe(x =>
            {
                commands.DrawingSetFillColor(project, track, drawingObjects, x.Item1);
            }));
        }
        /// <summary>
        /// Ends the panel's subscriptions, so it no longer recolours its objects on a pick.
        /// </summary>
        public void Dispose()
        {
            tempChildVM.Dispose();
        }

        /// <summary>
        /// These fields store the constructor arguments, while the lambdas above capture the
        /// parameters directly.
        /// </summary>
        AppCommands commands;
        AppQueries queries;
        Project project;
        IList<DrawingObject> drawingObjects;
        DrawingTrack track;
        int currentFrame;
        bool isTemplate;

        /// <summary>
        /// Wires one fill radio button. It shows as checked when the first object's fill type
        /// equals value, and checking it sets that type on all objects; unchecks are ignored. For
        /// example, for IsFillImageChecked with a first object using Color fill, the output is
        /// false, and checking the button sends FillType.Image.
        /// </summary>
        private static void RegisterFillMode(FRPViewModel vm, Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, AppCommands commands, string property, FillType value)
        {
            vm.RegisterOutput<bool>(property, objects.First().FillType.Select(x => x == value));
            vm.RegisterInput<bool>(property).Where(x => x).Subscribe(x =>
            {
                commands.DrawingSetFillType(project, track, objects, value);
            });
        }

        private static IObservable<FontFamily> FontFamilyForSelection(IEnumerable<DrawingObject> objects)
        {
            // When no text object is selected, the output emits a single null and then completes.
            if (!objects.Any(x => x is TextObject))
                return Observable.Repeat((FontFamily)null, 1);

            // The family comes from the first text object only. A name not found in AllFonts, e.g.
            // a font not installed here, gives null.
            return objects.OfType<TextObject>().First().FontFamily.Select(familyName => PageFonts.AllFonts.FirstOrDefault(x => x.Source == familyName));
        }
    }

    /// <summary>
    /// The static constructor runs once and reads the installed GDI+ families. AllFonts holds a
    /// lazy query, so each enumeration runs the Select and OrderBy again and creates new FontFamily
    /// objects, which is why lookups match by Source.
    /// </summary>
    public static class PageFonts
    {
        static IEnumerable<System.Windows.Media.FontFamily> allFonts;
        static PageFonts()
        {
            allFonts = System.Drawing.FontFamily.Families.Select(x => new System.Windows.Media.FontFamily(x.Name)).OrderBy(x => x.Source);
        }

        public static IEnumerable<System.Windows.Media.FontFamily> AllFonts
        {
            get { return allFonts; }
        }
    }
}
