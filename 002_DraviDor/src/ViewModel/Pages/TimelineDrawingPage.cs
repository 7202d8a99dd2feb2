/*
 * Builds the child view model for a drawing-track page: drawing tool toggles, image import,
 * commands that duplicate or reverse frames, and a properties editor for the objects being edited.
 * The set of objects to edit is recomputed whenever the selection or the drawing tool changes. A
 * non-empty selection is used as it is. With nothing selected, a shape tool or the text tool falls
 * back to a template object from the view state, and the editor is then flagged as a template. The
 * frame index is fixed when the page is built, and both image import and the editor use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reactive.Linq;
using LorsaRix.Common;
using MvvmLib;
using DraviDor.Model;
using DraviDor.ReactiveModelView;

namespace DraviDor.ViewModel.Pages
{
    public class TimelineDrawingPage : ViewModelBase, IDisposable
    {
        private readonly AppCommands commands;
        private readonly AppQueries queries;
        private readonly Project project;
        private readonly Clip clip;
        private readonly DrawingTrack track;
        /// <summary>
        /// Set once from selectedIndex and never changed in this class.
        /// </summary>
        private int currentFrame;

        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVm; } }

        public TimelineDrawingPage(
                    int selectedIndex, 
                    DrawingTrack track,
                    Project project,
                    Clip clip,
                    DrawingState drawingState,
                    ViewModelMessaging messaging,
                    AppCommands commands, 
                    AppQueries queries, 
                    ViewState viewState
                    )
        {
            this.commands = commands;
            this.queries = queries;
            this.project = project;
            this.clip = clip;
            this.track = track;

            currentFrame = selectedIndex;

            tempChildVm.RegisterCommand("ImportImage").Subscribe(a =>
            {
                // A null result is ignored, so nothing is added to the track.
                DrawingObject obj = ImageImportHelper.ImportImage(project);

                if (obj != null)
                {
                    // The new object starts on the page's frame, the same frame passed to
                    // AddDrawingObject.
                    obj.StartFrame = currentFrame;
                    commands.AddDrawingObject(project, obj, track, currentFrame);
                }
            });

            RegisterTool(tempChildVm, drawingState, "IsSelectChecked", DrawingMode.Select);
            RegisterTool(tempChildVm, drawingState, "IsVertexEditChecked", DrawingMode.VertexEdit);
            RegisterTool(tempChildVm, drawingState, "IsEllipseChecked", DrawingMode.Ellipse);
            RegisterTool(tempChildVm, drawingState, "IsRectangleChecked", DrawingMode.Rectangle);
            RegisterTool(tempChildVm, drawingState, "IsPolygonChecked", DrawingMode.Polygon);
            RegisterTool(tempChildVm, drawingState, "IsFreehandChecked", DrawingMode.Freehand);
            RegisterTool(tempChildVm, drawingState, "IsTextChecked", DrawingMode.Text);

            // Reads the selection when it is called, not when the page is built, so each event
            // sees the current objects.
            Func<IEnumerable<DrawingObject>> getSelection = () => drawingState.SelectedDrawingObjects.Current;

            var selectionChanged = drawingState.SelectedDrawingObjects.Select(x => true); // use only selection-changed events

            tempChildVm.RegisterCommand("DuplicateAfterSelection").Subscribe(a => commands.DuplicateSelectedFramesAfterSelection(project, clip));
            tempChildVm.RegisterCommand("DuplicateAtEnd").Subscribe(a => commands.DuplicateSelectedFramesAtEnd(project, clip));
            tempChildVm.RegisterCommand("DuplicateAfterEach").Subscribe(a => commands.DuplicateSelectedFramesAfterEach(project, clip));
            tempChildVm.RegisterCommand("Reverse").Subscribe(a => commands.ReverseSelectedFrames(project));

            // CombineLatest emits only after both streams have produced a value. Both values are
            // ignored except the tool, and the selection is re-read through getSelection.
            var editingObjects = selectionChanged.Prime(true).CombineLatest(drawingState.ChangeDrawingEditTool, 
                    (changed, mode) => GetEditingObjects(getSelection(), mode, viewState));

            // Gives null when there is nothing to edit. Otherwise it builds a new properties
            // editor for each change of selection or tool; the one it replaces is disposed.
            tempChildVm.RegisterOutput("ObjectProperties", editingObjects.Select(x =>
                    !x.Any() ? null
                    : new DrawingObjectProperties(
                            commands,
                            queries, 
                            project,
                            x.ToList(),
                            track,
                            drawingState,
                            currentFrame,
                            isTemplate: TemplateMode(x, viewState),
                            messaging: messaging
                            )
                ), disposeOldItems: true);

            // True also when a template stands in for an empty selection, so the editor stays
            // enabled while a shape or text tool is active.
            tempChildVm.RegisterOutput("IsObjectPropertiesEnabled", editingObjects.Select(x => x.Any()));
        }

        private static void RegisterTool(FRPViewModel vm, DrawingState state, string property, DrawingMode value)
        {
            // True only while the active drawing mode equals this button's mode.
            vm.RegisterOutput(property, state.ChangeDrawingEditTool.Select(x => (x == value)));
            // Only checking acts; a button turns off when another mode is pushed into the shared
            // stream.
            vm.RegisterInput<bool>(property).Where(x => x).Subscribe(a => { state.ChangeDrawingEditTool.OnNext(value); });
        }

        private static bool TemplateMode(IEnumerable<DrawingObject> objects, ViewState viewState)
        {
            // True if any one object is either template, so the whole editor is created in
            // template mode.
            return objects.Any(x => x == viewState.TemplateObject || x == viewState.TemplateTextObject);
        }

        private static IEnumerable<DrawingObject> GetEditingObjects(IEnumerable<DrawingObject> selection, DrawingMode currentTool, ViewState viewState)
        {
            // A selection wins over the tool. With the Ellipse tool and nothing selected, the
            // result is the single TemplateObject. With the Select tool and nothing selected, it
            // is empty, which gives a null editor and disables it.
            if (selection.Any()) return selection;

            switch (currentTool)
            {
                case DrawingMode.Ellipse:
                case DrawingMode.Rectangle:
                case DrawingMode.Polygon:
                case DrawingMode.Freehand:
                    // The four shape tools share one template; the text tool has its own.
                    return Enumerable.Repeat(viewState.TemplateObject, 1);
                case DrawingMode.Text:
                    return Enumerable.Repeat(viewState.TemplateTextObject, 1);
                default:
                    // Select, VertexEdit and any other mode have no template, so there is nothing
                    // to edit.
                    return Enumerable.Empty<DrawingObject>();
            }
        }

        /// <summary>
        /// Dispose of the view model and the execution of its commands
        /// </summary>
        public void Dispose()
        {
            // There is no null check here; the field stays set after disposal.
            tempChildVm.Dispose();
        }

    }
}
