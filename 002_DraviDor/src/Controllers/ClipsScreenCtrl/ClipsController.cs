/*
 * Runs the clips screen around one shared timeline position, `timelineThumbPosition`. The scrub
 * slider, the preview frame, the play button and the clip selection all read or write that
 * position. Playback is driven by the wall clock in `PlaybackModel`, which a 30 ms timer polls,
 * and project audio starts alongside it. The clip list mirrors `project.Clips`;
 * `ClipsDragController` reorders it by drag and drop. Selecting a clip moves the position to the
 * clip's start and shows its intro transition. Every subscription is tied to the `lifetime` token.
 */
namespace DraviDor.Controllers.ClipsScreenCtrl {
    using Model;
    using ReactiveModel;
    using View;
    using ViewModel;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls.Primitives;
    using WpfHelpers;
    using System.Windows.Input;
    using System.Windows;

    public class ClipsController {
        CancellationToken lifetime;
        ProjectClipsView view;
        Project project;
        ApplicationModel appModel;
        AppCommands commands;
        AppQueries queries;

        /// <summary>
        /// Read fresh from the list's selection on each access, so it always follows what the user
        /// has currently selected.
        /// </summary>
        Clip SelectedClip {
            get {
                if (view.clipsList.SelectedItem != null) {
                    return (view.clipsList.SelectedItem as ClipThumbViewModel).Clip;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Position in the whole project timeline. It decides which frame is rendered, where the
        /// slider sits and where playback starts.
        /// </summary>
        Value<TimeSpan> timelineThumbPosition = new Value<TimeSpan>(TimeSpan.Zero);


        public ClipsController(CancellationToken lifetime, ProjectClipsView view, Project project, ApplicationModel appModel, AppCommands commands, AppQueries queries) {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            var playback = new PlaybackModel();

            // An outside stop request goes through `PlaybackModel.Stop`, which runs the session's
            // continuation and so also unchecks the play button.
            appModel.ScreenState.ViewModelMessaging.StopPlayback.Subscribe(_ => {
                playback.Stop();
            }, lifetime);


            // Setting the list as both drag source and drop target lets clips be dragged within
            // the same list, so drops only reorder clips.
            var clipDragController = new ClipsDragController(project);

            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(
                view.clipsList, clipDragController
            );

            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(
                view.clipsList, true
            );

            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(
                view.clipsList, true
            );


            // Delete and Backspace both go through the same confirmation as the delete button.
            WpfEventObserver.KeyDown(lifetime, view, args => {
                if (args.Key == Key.Delete || args.Key == Key.Back) {
                    DeleteSelected();
                }
            });


            // The slider holds a fraction from 0 to 1: position ticks divided by total ticks. For
            // example, 5 s of a 20 s project gives 0.25. `Math.Max(1, …)` keeps an empty project
            // from dividing by zero.
            timelineThumbPosition.LatestValue(lifetime, value => {
                view.scrubSlider.Value =
                    (double)value.Ticks / Math.Max(1, project.GetTotalDuration().Ticks);
            });

            // This is the reverse mapping: 0.25 of a 20 s project gives 5 s. Setting the slider
            // from the handler above also fires this handler, which writes back nearly the same
            // position; the cast to `long` truncates the ticks.
            BindingListener.WhenChanged<double>(lifetime, view.scrubSlider, RangeBase.ValueProperty,
                value => timelineThumbPosition.Current = TimeSpan.FromTicks((long)(project.GetTotalDuration().Ticks * value)));


            // Update the thumb's position if we're playing back
            SimpleTimers.Every(lifetime, TimeSpan.FromMilliseconds(30), false, () => {
                // Null when no session is running, so this timer does nothing while playback is
                // stopped.
                var playbackOffset = playback.GetCurrentOffset();

                // Don't change the thumb position if we're not actually playing something
                if (playbackOffset != null) {
                    var offset = playbackOffset.Value;

                    // Don't start rendering the thumb until the playback cursor actually starts at the clip's start timep
                    if (offset > TimeSpan.Zero) {
                        timelineThumbPosition.Current = offset;
                    }

                    // Stop playback after the clip's duration
                    if (offset >= project.GetTotalDuration()) {
                        // Stopping runs the continuation set up in the play-button handler, which
                        // resets the button and the thumb.
                        playback.Stop();
                    }
                }
            });

            // The start offset is captured once, so the continuation can put the thumb back where
            // playback began. When the continuation unchecks the button, this handler runs again
            // with `false`. `Stop` then finds no session, because `PlaybackModel` clears it before
            // running the continuation, so nothing runs twice.
            BindingListener.WhenChanged<bool>(lifetime, view.playButton, ToggleButton.IsCheckedProperty, isChecked => {
                if (isChecked) {
                    var startOffset = timelineThumbPosition.Current;
                    var audioHandle = AudioPlayback.PlayProjectAudio(project, timelineThumbPosition.Current);

                    playback.Play(startOffset, () => {
                        audioHandle.Dispose();
                        view.playButton.IsChecked = false;
                        timelineThumbPosition.Current = startOffset;
                    });
                } else {
                    // A user uncheck also goes through `Stop`, which disposes the audio handle
                    // through the continuation.
                    playback.Stop();
                }
            });

            WpfEventObserver.ButtonClick(lifetime, view.skipToStartButton, () => {
                timelineThumbPosition.Current = TimeSpan.Zero;
            });

            WpfEventObserver.ButtonClick(lifetime, view.skipToEndButton, () => {
                timelineThumbPosition.Current = project.GetTotalDuration();
            });


            // Frames are drawn only when the view asks for them, at the position current at that
            // moment and at raw quality. Each position change raises `Invalidate` so the view asks
            // again.
            var lazyFrameProvider = new ConcreteLazyFrameProvider(buffer => {
                appModel.MediaRendering.RenderController.RenderProjectFrame(
                    buffer, project, timelineThumbPosition.Current, FrameQuality.Raw, false
                );
            });
            timelineThumbPosition.Listen(lifetime, lazyFrameProvider.Invalidate);
            view.frameView.Source = lazyFrameProvider;


            // A new container that is equal by value to a combo item selects that item, through
            // the `Equals` override. Selecting it fires the transition handler below, which writes
            // back the same transition.
            Action refreshTransition = () => {
                if (SelectedClip != null) {
                    view.clipTransition.SelectedItem =
                        new TransitionContainer(SelectedClip.IntroTransition.Current, appModel.ScreenState.ViewState.CurUILanguage.Current);
                }
            };


            // Each clip in the project is shown through its own `ClipThumbViewModel`, and the list
            // items follow changes to `project.Clips`.
            ObservableCollectionBinding.Bind(lifetime, project.Clips, view.clipsList.Items, clip => new ClipThumbViewModel(clip, project, queries, appModel));
            // The clip controls are hidden while nothing is selected. A new selection jumps the
            // timeline to that clip's start.
            BindingListener.TrackValue<ClipThumbViewModel>(lifetime, view.clipsList, Selector.SelectedItemProperty, (ClipThumbViewModel a) => {
                view.clipControlsContainer.Visibility = view.clipsList.SelectedItem == null ? Visibility.Hidden : Visibility.Visible;

                if (SelectedClip != null) {
                    timelineThumbPosition.Current = project.GetClipStartTime(SelectedClip);
                    refreshTransition();
                }
            });

            // The combo items are rebuilt whenever the language changes, because their display
            // text and their equality both depend on it. Clearing the items drops the selection,
            // so `refreshTransition` restores it.
            appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, _ => {
                view.clipTransition.Items.Clear();

                foreach (var transitionType in Enum.GetValues(typeof(TransitionType))) {
                    view.clipTransition.Items.Add(
                        new TransitionContainer((TransitionType)transitionType, appModel.ScreenState.ViewState.CurUILanguage.Current)
                    );
                }

                refreshTransition();
            });

            // The value is null while the combo is being cleared or has no selection. The guard
            // keeps that from changing the clip.
            BindingListener.TrackValue<TransitionContainer>(lifetime, view.clipTransition, Selector.SelectedItemProperty, (TransitionContainer value) => {
                if (SelectedClip != null && value != null) {
                    SelectedClip.SetIntroTransition(value.TransitionType);
                }
            });


            view.newClipButton.WhenClicked(lifetime, () => {
                var newClip = project.CreateClip();
                // The new clip is found through its view model in the list. If it is not there,
                // `FirstOrDefault` gives null and nothing is selected.
                view.clipsList.SelectedItem = view.clipsList.Items.Cast<ClipThumbViewModel>().FirstOrDefault(x => x.Clip == newClip);
            });

            view.editClipButton.WhenClicked(lifetime, () => {
                if (SelectedClip != null) {
                    appModel.ScreenState.OpenClip(SelectedClip);
                }
            });

            view.renameClipButton.WhenClicked(lifetime, () => {
                if (view.clipsList.SelectedItem != null) {
                    (view.clipsList.SelectedItem as ClipThumbViewModel).StartEditing();
                }
            });

            view.deleteClipButton.WhenClicked(lifetime, DeleteSelected);
        }

        /// <summary>
        /// Nothing is deleted without a selected clip and a Yes answer. Afterwards the first
        /// remaining clip is selected, which also moves the thumb; with no clips left, the position
        /// goes back to zero.
        /// </summary>
        void DeleteSelected() {
            if (SelectedClip != null && MessageBox.Show("Are you sure you want to delete this clip?", "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                project.DeleteClip(SelectedClip);

                if (view.clipsList.Items.Count > 0) {
                    view.clipsList.SelectedItem = view.clipsList.Items[0];
                } else {
                    timelineThumbPosition.Current = TimeSpan.Zero;
                }
            }
        }
    }
}
