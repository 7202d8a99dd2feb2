/*
 * Builds the reactive child view model behind a stop-motion frame page: mask-edit tool toggles,
 * chroma-key settings, commands that duplicate or reverse frames, and color picking. Outputs are
 * read from the selected frame that comes first in track order, while inputs apply each change
 * through AppCommands to every selected frame. Subscriptions to the messaging streams are added to
 * the child's dispose list, so Dispose releases them together with the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reactive.Linq;
using System.Windows.Media;
using MvvmLib;
using DraviDor.Model;
using DraviDor.ReactiveModelView;

namespace DraviDor.ViewModel.Pages
{
    public class TimelineCapturePage : ViewModelBase, IDisposable
    {
        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVm; } }

        /// <summary>
        /// Dispose of the view model and the execution of its commands
        /// </summary>
        public void Dispose()
        {
            // The null check lets Dispose run more than once; after the first call the field is
            // null, and TempChildVM returns null too.
            if (tempChildVm != null)
            {
                tempChildVm.Dispose();
                tempChildVm = null;
            }
        }

        public TimelineCapturePage(IList<Frame> selectedItems, StopMotionTrack track, Project project, Clip clip, DrawingState drawingState, ViewModelMessaging messaging, AppCommands commands, AppQueries queries)
        {
            // Takes the smallest track index among the selected frames. With frames at indices 4
            // and 2 this gives 2. A frame missing from the track gives -1, which becomes the
            // minimum. An empty selection makes Min throw.
            var index = selectedItems.Select(x => track.Frames.IndexOf(x)).Min();
            // On a missing frame the constructor stops before anything is registered, leaving an
            // empty child view model.
            if (index < 0) return;

            RegisterTool(tempChildVm, drawingState, "IsSelectChecked", MaskEditTool.Select);
            RegisterTool(tempChildVm, drawingState, "IsVertexChecked", MaskEditTool.Vertex);
            RegisterTool(tempChildVm, drawingState, "IsPolygonChecked", MaskEditTool.Polygon);

            var selected = track.Frames[index];

            tempChildVm.RegisterOutput("ChromaKeyEnabled", selected.ChromaKeySettings.Select(x => x.Enabled));
            // Only a true input acts, so this and InvChromaKeyEnabled behave like a pair of radio
            // buttons: checking this one passes true and enables the chroma key.
            tempChildVm.RegisterInput<bool>("ChromaKeyEnabled").Where(x => x).Subscribe(x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, x));
            tempChildVm.RegisterOutput("InvChromaKeyEnabled", selected.ChromaKeySettings.Select(x => !x.Enabled));
            // Checking the inverted option sends true, and !x turns it into false, which disables
            // the chroma key on the selected frames.
            tempChildVm.RegisterInput<bool>("InvChromaKeyEnabled").Where(x => x).Subscribe(x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, !x));
            tempChildVm.RegisterOutput("ChromaTolerance", selected.ChromaKeySettings.Select(x => x.Tolerance));
            tempChildVm.RegisterInput<double>("ChromaTolerance").Subscribe(x => commands.SetFrameChromaKeyTolerance(project, track, selectedItems, x));
            tempChildVm.RegisterOutput("ChromaSmoothing", selected.ChromaKeySettings.Select(x => x.Smoothing));
            tempChildVm.RegisterInput<double>("ChromaSmoothing").Subscribe(x => commands.SetFrameChromaKeySmoothing(project, track, selectedItems, x));
            tempChildVm.RegisterOutput("ChromaColor", selected.ChromaKeySettings.Select(x => x.Color));
            tempChildVm.RegisterInput<Color>("ChromaColor").Subscribe(x => commands.SetFrameChromaKeyColor(project, track, selectedItems, x));
            // Output only: the brush is rebuilt from the same settings stream each time the color
            // changes.
            tempChildVm.RegisterOutput("ChromaColorBrush", selected.ChromaKeySettings.Select(x => new SolidColorBrush(x.Color)));

            tempChildVm.RegisterCommand("DuplicateAfterSelection").Subscribe(a => commands.DuplicateSelectedFramesAfterSelection(project, clip));
            tempChildVm.RegisterCommand("DuplicateAtEnd").Subscribe(a => commands.DuplicateSelectedFramesAtEnd(project, clip));
            tempChildVm.RegisterCommand("DuplicateAfterEach").Subscribe(a => commands.DuplicateSelectedFramesAfterEach(project, clip));
            tempChildVm.RegisterCommand("Reverse").Subscribe(a => commands.ReverseSelectedFrames(project));

            // Starts a stored color pick for stop motion; the picked colors come back through the
            // two messaging streams handled below.
            tempChildVm.RegisterCommand("StartPickingColor").Subscribe(a => messaging.RequestStoredPickColor.OnNext(new Tuple<object, ColorPickType>(true, ColorPickType.StopMotion)));
            // Each intermediate pick is applied right away; Item1 carries the picked color.
            tempChildVm.AddToDisposeList(messaging.StoredColorPickChanged.Subscribe(x => commands.SetFrameChromaKeyColor(project, track, selectedItems, x.Item1)));
            // When picking finishes, the chroma key is switched on for the selected frames,
            // whatever its state was before.
            tempChildVm.AddToDisposeList(messaging.StoredColorPickFinished.Subscribe(x => commands.SetFrameChromaKeyEnabled(project, track, selectedItems, true)));
        }

        private static void RegisterTool(FRPViewModel vm, DrawingState drawingState, string property, MaskEditTool value)
        {
            // The property is true only while the current mask tool equals this button's tool.
            vm.RegisterOutput(property, drawingState.ChangeMaskEditTool.Select(x => (x == value)));
            // Unchecking is ignored. A button goes false when another tool is pushed into the
            // shared stream.
            vm.RegisterInput<bool>(property).Where(x => x).Subscribe(a => { drawingState.ChangeMaskEditTool.OnNext(value); });
        }
    }
}
