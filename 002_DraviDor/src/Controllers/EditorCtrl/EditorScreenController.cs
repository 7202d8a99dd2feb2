/*
 * Builds the clip editor screen. The constructor creates the sidebar tab, sidebar and main editor
 * controllers on the same view and lifetime token, then wires timeline zoom, playback, undo/redo
 * and the capture button. Every subscription and event hook takes that token, so cancelling it
 * ends the screen's wiring. The active track reaches the tab controller from three sources: the
 * view state's active-track stream, titles tracks added to the clip, and removal of the current
 * active track, which resets it to null. Delete and Backspace anywhere in the view delete the
 * timeline selection.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DraviDor.Controllers.EditorCtrl.Sidebar;
using DraviDor.Controllers.EditorCtrl.Timeline;
using DraviDor.Model;
using DraviDor.Playback;
using DraviDor.ReactiveModel;
using DraviDor.View;
using DraviDor.ViewModel.MainView;
using DraviDor.WpfHelpers;
using TimelineLib;
using Transitionals;

namespace DraviDor.Controllers.EditorCtrl
{
    public class EditorScreenController
    {
        /// <summary>
        /// Passed to every child controller and subscription, so one cancellation ends the whole
        /// screen.
        /// </summary>
        private readonly CancellationToken lifetime;
        private readonly ClipView view;
        private readonly int projectId;
        private readonly Project project;
        private readonly Clip clip;
        private readonly ApplicationModel appModel;
        private readonly AppCommands commands;
        private readonly AppQueries queries;


        public EditorScreenController(CancellationToken lifetime, ClipView clipView, int projectId, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = clipView;
            this.projectId = projectId;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            // These controllers are not stored in fields; they are created for what their
            // constructors wire up, and each gets the same lifetime token.
            new SidebarTabController(lifetime, view, project, clip, appModel, commands, queries);
            new SidebarController(lifetime, view, project, clip, appModel, commands, queries, viewState);
            new MainEditorController(lifetime, view, project, clip, appModel, commands, queries, viewState);
            
            InitTimeline();
            InitPlayback();
            // InitUndoRedo ends by pushing the buffer's current CanUndo and CanRedo into the view,
            // so the buttons start in the right state.
            InitUndoRedo(project);
            InitCapture();

            //Global key handling
            WpfEventObserver.KeyDown(lifetime, view, args =>
            {
                if(args.Key == Key.Delete || args.Key == Key.Back)
                {
                    args.Handled = true; //Don't let the control get with it
                    // Backspace passes true as the last argument and Delete passes false, so the
                    // command can tell the two keys apart.
                    commands.DeleteTimelineSelection(project, clip, args.Key == Key.Back);
                }
            });
            
            //Subscribe for changes to active track. When code changes the active track this is where that change comes in.
            viewState.GetActiveTrack()
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // Nulls are filtered out before this point, so this path never clears the
                    // active track; clearing happens only in the removal handler below.
                    appModel.ScreenState.TabController.ChangeActiveTrack(x);
                }, lifetime);

            //Subscribe to new titles tracks. When those come in change the active track.
            clip.Tracks.FutureChanges().OfType<ItemAdded<Track>>()
                .Where(x => x.Item is MyTitlesTrack)
                .Subscribe(x =>
                {
                    // Only added titles tracks pass the filter, and each one becomes the active
                    // track as soon as it is added.
                    appModel.ScreenState.TabController.ChangeActiveTrack(x.Item);
                }, lifetime);
            
            // The removed item is compared with the active track current at the moment of the
            // change; removing any other track leaves the active track alone.
            clip.Tracks.FutureChanges().Subscribe(change =>
            {
                //If we deleted the active track reset it.
                if(change is ItemRemoved<Track>   &&    ((ItemRemoved<Track>)change).Item == appModel.ScreenState.TabController.TabState.Current.ActiveTrack)
                {
                    appModel.ScreenState.TabController.ChangeActiveTrack(null);
                }
            }, lifetime);
        }



        private void InitCapture()
        {
            // The button has two roles: a click on another tab switches to Capture, and a click
            // while already on Capture captures one frame.
            view.captureButton.WhenClicked(lifetime, () =>
            {
                if (appModel.ScreenState.TabController.TabState.Current.SelectedTab == EditorTab.Capture)
                    commands.CaptureFrames(project, clip, 1);
                else
                {
                    appModel.ScreenState.TabController.ChangeTab(EditorTab.Capture);
                }
            });
        }



        private void InitTimeline()
        {
          

            //Set the zoom slider to the value of the timelineZoom that we're building up 
            var timelineZoom = new DraviDor.ReactiveModel.Value<double>(1.0);
            // Holds the previous slider value so the scroll offset can be rescaled when the zoom
            // changes.
            var lastZoom = timelineZoom.Current;
            view.ZoomSliderValue.Set(lastZoom);
            view.ZoomSliderValue.OnUserChange(() =>
            {
                // Read before timelineZoom is updated, so it is the offset at the old scale.
                var offsetToRestore = view.timelineControl.HorizontalOffset;
                var lastValue = lastZoom;
                var newValue = view.zoomSlider.Value;

                timelineZoom.Current = view.zoomSlider.Value;
                //restore view
                if (lastValue != 0)
                {
                    // Keeps the same timeline time at the left edge by scaling the offset with the
                    // zoom ratio. Example: offset 300 at zoom 1.0 moved to zoom 2.0 gives 300 * 2
                    // / 1 = 600.
                    var restoredOffset = (offsetToRestore * newValue) / lastValue;
                    view.TimelineHorizontalScroll.Set(restoredOffset);
                }

                // Updated even when the rescale was skipped for a zero previous value, so later
                // changes can rescale again.
                lastZoom = newValue;
            });

            // Its PixelsPerSecond and EffectiveFps streams follow the project, clip and
            // timelineZoom, and are pushed into the timeline view below.
            var clipSizes = new ClipSizes(lifetime, project, clip, timelineZoom);

            clipSizes.PixelsPerSecond.Subscribe(value =>
            {
                view.TimelinePixelsPerSecond.Set(value);
            }, lifetime);

            clipSizes.EffectiveFps.Subscribe(value =>
            {
                view.TimelineFramesPerSecond.Set(value);
            }, lifetime);

            TimelineTracksController.Build(lifetime, projectId, project, clip, view, appModel, clipSizes, commands);

            // DistinctUntilChanged means only a switch into Capture seeks, not repeated states on
            // the same tab; each captured frame then seeks again through the method without the
            // reset.
            appModel.ScreenState.TabController.TabState.Select(x => x.SelectedTab).DistinctUntilChanged().Where(x => x == EditorTab.Capture).Subscribe(a => SeekToEndOfStopMotion(clip), lifetime);
            appModel.ScreenState.ViewModelMessaging.FrameCaptured.Subscribe(a => SeekToEndOfStopMotionForwards(clip), lifetime);
        }

        private static void SeekToEndOfStopMotionForwards(Clip clip)
        {
            // Moves the thumb straight to the end of the stop-motion content.
            clip.ThumbPosition.Current = clip.GetDurationOfStopMotion();
        }

        private static void SeekToEndOfStopMotion(Clip clip)
        {
            TimeSpan endOfSMTrack = clip.GetDurationOfStopMotion();
            // Zero is set first and the end later through the dispatcher at Loaded priority, so
            // the final assignment always differs from the value just before it.
            clip.ThumbPosition.Current = TimeSpan.Zero;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                clip.ThumbPosition.Current = endOfSMTrack;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void InitPlayback()
        {
            // PlaybackController gets the same view, clip and lifetime as the other controllers.
            PlaybackController.Build(lifetime, view, project, clip, appModel);
            
            //Set up preview/playback images
            var playback = new PlaybackViewController(lifetime, view);
            // Each aspect ratio change rebuilds the playback bitmaps and the preview size.
            project.AspectRatio.Listen(lifetime, () =>
            {
                playback.UpdateAspectRatio(project.AspectRatio.Current.AsSize());
            });

            //When the clip position changes, update the timeline 
            clip.ThumbPosition.LatestValue(lifetime, position => view.timelineControl.ThumbPosition = position);

            //When the timeline position changes, update the clip position
            BindingListener.WhenChanged<TimeSpan>(lifetime, view.timelineControl, TimelineControl.ThumbPositionProperty, value => clip.ThumbPosition.Current = value);

            //Handles for seeking to start and end of clip
            view.skipToStart.WhenClicked(lifetime, () =>
            {
                // Zero first, then 0.05 of a frame's duration in, so the last assignment differs
                // from the one before it and the thumb sits just past the start.
                clip.ThumbPosition.Current = TimeSpan.Zero;
                clip.ThumbPosition.Current = clip.DurationOfFrames(0.05);
            });

            view.skipToEnd.WhenClicked(lifetime, () =>
            {
                // Aims half a frame before the end, clamped to no earlier than 0.05 frames in.
                // Example: a 10-frame clip gives the time of 9.5 frames.
                var time = clip.Duration() - clip.DurationOfFrames(0.5);
                if (time < clip.DurationOfFrames(0.05))
                    time = clip.DurationOfFrames(0.05);
                // Stepping to 1 ms before the target and then to it makes the final assignment a
                // change from the previous one.
                clip.ThumbPosition.Current = time - TimeSpan.FromMilliseconds(1);
                clip.ThumbPosition.Current = time;
            });
        }

        
        private void InitUndoRedo(Project project)
        {
            //If we get an undo, call into the model.
            WpfEventObserver.ButtonClick(lifetime, view.undoButton, () =>
            {
                project.CommandBuffer.Undo();
            });

            WpfEventObserver.ButtonClick(lifetime, view.redoButton, () =>
            {
                project.CommandBuffer.Redo();
            });

            //When the model changes, we need to enable / disable the undo and redo buttons as appropriate
            project.CommandBuffer.BufferChanged.Subscribe(a => UpdateUndoRedo(view, project.CommandBuffer), lifetime);

            //Set up initial state
            UpdateUndoRedo(view, project.CommandBuffer);
        }

        /// <summary>
        /// Mirrors the buffer's current flags into the view; called once at setup and on every
        /// BufferChanged.
        /// </summary>
        private static void UpdateUndoRedo(ClipView view, CommandBuffer buffer)
        {
            view.CanUndo.Set(buffer.CanUndo);
            view.CanRedo.Set(buffer.CanRedo);
        }

    }
}
