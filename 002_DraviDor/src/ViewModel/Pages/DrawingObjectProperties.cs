/*
 * Builds the property panel for a set of selected drawing objects on a drawing track, all inside
 * the constructor, by registering named commands, outputs and inputs on one FRPViewModel. Most
 * outputs mirror the first object's observable properties, and inputs or commands pass the user's
 * choice to an AppCommands call for the whole captured list. Tween availability is re-checked
 * through a local pulse, group and ungroup follow the live selection in DrawingState, and color
 * picking is a tagged request and reply over ViewModelMessaging. Dispose hands teardown to the
 * child view model, which owns the subscriptions added to its dispose list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using MvvmLib;
using XamlTranslate;

namespace DraviDor.ViewModel.Pages
{
    public class DrawingObjectProperties : ViewModelBase, IDisposable
    {
        #region Private Fields

        private AppCommands commands;
        private AppQueries queries;
        private Project project;
        private IList<DrawingObject> drawingObjects;
        private DrawingTrack track;
        private int currentFrame;
        private bool isTemplate;

        /// <summary>
        /// Receives every registration made in the constructor; the view binds through TempChildVM,
        /// and Dispose disposes it.
        /// </summary>
        private FRPViewModel tempChildVM = new FRPViewModel();

        #endregion Private Fields

        #region Public Constructors

        public DrawingObjectProperties(
            AppCommands commands,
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

            #region Commands

            // Computed once at construction, so a template selection gets false for the lifetime
            // of this object.
            tempChildVM.RegisterConstant("OrderEnabled", !isTemplate);
            tempChildVM.RegisterCommand("BringToFront").Subscribe(a => commands.DrawingBringToFront(project, drawingObjects, track));
            tempChildVM.RegisterCommand("BringForward").Subscribe(a => commands.DrawingBringForward(project, drawingObjects, track));
            tempChildVM.RegisterCommand("SendBackward").Subscribe(a => commands.DrawingSendBackward(project, drawingObjects, track));
            tempChildVM.RegisterCommand("SendToBack").Subscribe(a => commands.DrawingSendToBack(project, drawingObjects, track));

            // Pushed after each tween command so both tween commands re-evaluate whether they can
            // run.
            var tweensChanged = new Subject<bool>();
            // Repeat(true, 1) emits a single value and completes, so the merged pulse fires once
            // at start for the initial enabled state and then once per tweensChanged value.
            var tweenPulse = Observable.Repeat(true, 1).Merge(tweensChanged);
            tempChildVM.RegisterCommand(
                "StartTween",
                tweenPulse.Select(x => !isTemplate && queries.CanStartTweenOn(drawingObjects, currentFrame)))
                .Subscribe(a =>
                {
                    commands.DrawingStartTween(project, drawingObjects, currentFrame, track);
                    // Signals after the command has run, so the enabled checks below see the new
                    // tween state at currentFrame.
                    tweensChanged.OnNext(true);
                });

            tempChildVM.RegisterCommand(
                "EndTween",
                tweenPulse.Select(x => !isTemplate && queries.CanEndTweenOn(drawingObjects, currentFrame)))
                .Subscribe(a =>
                {
                    commands.DrawingEndTween(project, drawingObjects, currentFrame, track);
                    tweensChanged.OnNext(true);
                });

            // Evaluated at each call, so group and ungroup act on the selection current at that
            // moment rather than on the drawingObjects passed to the constructor.
            Func<IEnumerable<DrawingObject>> getSelection = () => drawingState.SelectedDrawingObjects.Current;

            var selectionChanged = drawingState.SelectedDrawingObjects.Select(x => true);
            var groupChanged = drawingState.DrawingGroupsChanged.Prime(true);
            // CombineLatest emits only after both sources have produced a value, then on every
            // change of either; the tuple is ignored and only serves as a trigger to re-run the
            // queries.
            var groupsPulse = groupChanged.CombineLatest(selectionChanged, (x, y) => Tuple.Create(x, y));

            tempChildVM.RegisterCommand(
                "Group",
                groupsPulse.Select(x => queries.CanGroupDrawingObjects(getSelection(), track))).Subscribe(a =>
                {
                    commands.GroupDrawingObjects(getSelection(), track);
                });

            tempChildVM.RegisterCommand(
                "Ungroup",
                groupsPulse.Select(x => queries.CanUngroupDrawingObjects(getSelection(), track))).Subscribe(a =>
                {
                    commands.UngroupDrawingObjects(getSelection(), track);
                });


            #endregion Commands

            #region Lines

            // Only the first object's state is shown, even when several objects are selected.
            tempChildVM.RegisterOutput(
                "IsLineNoneChecked",
                drawingObjects.First().HasLine.Select(x => !x));
            tempChildVM.RegisterInput<bool>("IsLineNoneChecked")
                .Where(x => x)
                .Subscribe(a =>
                {
                    commands.DrawingSetHasLine(project, track, drawingObjects, false);
                });

            tempChildVM.RegisterOutput(
                "IsLineSolidChecked",
                drawingObjects.First().HasLine.Select(x => x));
            tempChildVM.RegisterInput<bool>("IsLineSolidChecked")
                .Where(x => x)
                .Subscribe(a =>
                {
                    commands.DrawingSetHasLine(project, track, drawingObjects, true);
                });

            #endregion Lines

            #region Fills

            // Three radio buttons share the same output-and-input pattern, one per FillType value.
            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillNoneChecked", FillType.None);
            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillColorChecked", FillType.Color);
            RegisterFillMode(tempChildVM, project, track, drawingObjects, commands, "IsFillImageChecked", FillType.Image);

            // Color and image controls follow the first object's fill type, so switching fill mode
            // swaps which editors are shown.
            tempChildVM.RegisterOutput("ColorControlsVisibility",
                drawingObjects.First().FillType.Select(x => x == FillType.Color).ToVisibility());

            tempChildVM.RegisterOutput("ImageControlsVisibility",
                drawingObjects.First().FillType.Select(x => x == FillType.Image).ToVisibility());

            // The width is displayed as text, so the input is a string that is converted to a
            // double before being applied to all objects.
            tempChildVM.RegisterOutput("LineWidth",
                drawingObjects.First().LineWidth.Select(x => x.ToString()));
            tempChildVM.RegisterInput<string>("LineWidth")
                .ToDoubleWhereValid()
                .Subscribe(x =>
                {
                    commands.DrawingSetLineWidth(project, track, drawingObjects, x);
                });

            // Line and fill colors can be set here directly or through the picker handlers further
            // down, and both paths call the same command.
            tempChildVM.RegisterOutput("LineColor", drawingObjects.First().LineColor);
            tempChildVM.RegisterInput<Color>("LineColor")
                .Subscribe(x =>
                {
                    commands.DrawingSetLineColor(project, track, drawingObjects, x);
                });

            tempChildVM.RegisterOutput("FillColor", drawingObjects.First().FillColor);
            tempChildVM.RegisterInput<Color>("FillColor")
                .Subscribe(x =>
                {
                    commands.DrawingSetFillColor(project, track, drawingObjects, x);
                });

            #endregion Fills

            #region Font Properties

            tempChildVM.RegisterOutput("FontFamily", FontFamilyForSelection(drawingObjects));
            // The family is applied by its Source name to the text objects only. Null selections
            // are dropped, like those of the titles pages.
            tempChildVM.RegisterInput<FontFamily>("FontFamily")
                .Where(x => x != null)
                .Select(x => x.Source)
                .Subscribe(x =>
                {
                    // Only TextObject instances receive the family; other selected objects are
                    // left unchanged.
                    commands.DrawingTextSetFontFamily(project, track, drawingObjects.OfType<TextObject>(), x);
                });

            #endregion Font Properties

            #region Image Stuff

            tempChildVM.RegisterCommand("ChooseImage")
                .Subscribe(a =>
                {
                    // The filter is one label and pattern pair joined by a bar; FilterIndex is
                    // 1-based, so 1 selects that single entry.
                    var dialog = new Microsoft.Win32.OpenFileDialog
                    {
                        Filter = TranslationManager.TranslateString("CaptureImageFiles") +
                                 "|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff",
                        FilterIndex = 1
                    };

                    // ShowDialog returns a nullable bool, so comparing with true treats both
                    // cancel (false) and null as no selection.
                    if (dialog.ShowDialog() == true)
                    {
                        commands.DrawingSetFillImage(project, track, drawingObjects, dialog.FileName);
                    }
                });

            #endregion Image Stuff

            #region Text foo

            // Constant for this selection; Hidden keeps the font controls' layout space while
            // hiding them.
            tempChildVM.RegisterConstant("FontVisibility",
                drawingObjects.Any(x => x is TextObject) ? Visibility.Visible : Visibility.Hidden);

            #endregion Text foo

            #region Colors
            
            tempChildVM.RegisterCommand("PickLineColor")
                .Subscribe(a =>
                {
                    // The string tag is echoed back as Item2 of StoredColorPickChanged, which is
                    // how the reply below is matched to this request.
                    messaging.RequestStoredPickColor.OnNext(Tuple.Create((object)"lineColor", ColorPickType.Composited));
                });
            // StoredColorPickChanged is shared, so the subscription is added to the dispose list;
            // that way it stops when this view model is disposed.
            tempChildVM.AddToDisposeList(messaging.StoredColorPickChanged.Where(x => x.Item2.Equals("lineColor"))
                .Subscribe(x =>
                {
                    commands.DrawingSetLineColor(project, track, drawingObjects, x.Item1);
                }));
            
            tempChildVM.RegisterCommand("PickFillColor")
                .Subscribe(a =>
                {
                    messaging.RequestStoredPickColor.OnNext(Tuple.Create((object)"fillColor", ColorPickType.Composited));
                });
            tempChildVM.AddToDisposeList(messaging.StoredColorPickChanged.Where(x => x.Item2.Equals("fillColor"))
                .Subscribe(x =>
                {
                    commands.DrawingSetFillColor(project, track, drawingObjects, x.Item1);
                }));

            #endregion Colors
        }

        #endregion Public Constructors

        #region Public Properties

        public FRPViewModel TempChildVM { get { return tempChildVM; } }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// The output is true while the first object's fill type equals value, and checking the
        /// button sets that fill type on every object; unchecking does nothing.
        /// </summary>
        private static void RegisterFillMode(FRPViewModel vm, Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, AppCommands commands, string property, FillType value)
        {
            vm.RegisterOutput(property, objects.First().FillType.Select(x => x == value));
            vm.RegisterInput<bool>(property)
                .Where(x => x)
                .Subscribe(a =>
                {
                    commands.DrawingSetFillType(project, track, objects, value);
                });
        }

        /// <summary>
        /// Gives the font picker its current value: a single null when no text object is selected,
        /// otherwise the first text object's family name mapped to the matching entry in
        /// PageFonts.AllFonts. For example, a shape plus a text object using "Arial" yields the
        /// FontFamily whose Source is "Arial", and a name absent from the list yields null through
        /// FirstOrDefault.
        /// </summary>
        private static IObservable<FontFamily> FontFamilyForSelection(IEnumerable<DrawingObject> objects)
        {
            if (!objects.Any(x => x is TextObject))
                return Observable.Repeat<FontFamily>((FontFamily)null, 1);
            else
                return objects.OfType<TextObject>()
                    .First()
                    .FontFamily
                    .Select(familyName => PageFonts.AllFonts.FirstOrDefault(x => x.Source == familyName));
        }

        #endregion Private Methods

        /// <summary>
        /// Disposing the child view model also ends the subscriptions that were added to its
        /// dispose list.
        /// </summary>
        public void Dispose()
        {
            tempChildVM.Dispose();
        }
    }
}
