/*
 * Fills the sidebar with the page for the selected editor tab. Each tab state cancels the previous
 * page's token source, starts a new one, picks a left or right slide transition from the tab
 * order, and builds the page: a capture view with its own controller, an edit or audio page, or a
 * context page chosen by the active track type. Pages that implement IDisposable are disposed when
 * their page token is cancelled, which happens on the next state or when the screen's lifetime
 * ends.
 */
using System;
using System.Linq;
using System.Threading;
using DraviDor.Controllers.EditorCtrl.Sidebar;
using DraviDor.Model;
using DraviDor.View;
using DraviDor.View3.Pages;
using DraviDor.ViewModel;
using DraviDor.ViewModel.Pages;
using Relational2;
using Transitionals;
using System.Windows;

namespace DraviDor.Controllers.EditorCtrl
{
    public class SidebarController
    {
        private readonly ClipView view;
        private readonly Project project;
        private readonly Clip clip;
        private readonly ApplicationModel appModel;
        private readonly AppCommands commands;
        private readonly AppQueries queries;
        private readonly ViewState viewState;
        private readonly CancellationToken lifetime;
        


        public SidebarController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;
            this.viewState = viewState;

            // Seeds the previous tab, so a first state on the same tab gets no transition.
            var lastTabSelection = appModel.ScreenState.TabController.TabState.Current.SelectedTab;

            var pageLifetime = new CancellationTokenSource();
            // The lambda captures the variable, so the screen's end cancels the current page.
            lifetime.Register(() => pageLifetime.Cancel());

            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
            {
                // Cancelled before replacement, so the old page's registrations, Dispose included,
                // run before the new page is built.
                pageLifetime.Cancel();
                pageLifetime = new CancellationTokenSource();

                // Compared against the previous tab, then updated for the next state.
                view.sidebarContainer.Transition = GetTransition(lastTabSelection, state.SelectedTab);
                lastTabSelection = state.SelectedTab;


                // The page gets the page token, not the screen token, so it ends when the tab
                // state next changes.
                var control = ViewModelForTab(pageLifetime.Token, state);
                // Pages that own subscriptions on shared streams end with the page.
                if (control is IDisposable)
                    pageLifetime.Token.Register(((IDisposable)control).Dispose);

                view.sidebarContainer.Content = control;

            });
        }

        /// <summary>
        /// A later tab in the enum order slides with start point (1, 0), an earlier one with (-1,
        /// 0), and the same tab gets no transition.
        /// </summary>
        static Transition GetTransition(EditorTab from, EditorTab to)
        {
            if (from == to)
                return null;

            var direction =
                to > from ?
                new Point(1, 0)
                : new Point(-1, 0);

            return new SlideTransition
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.25)),
                StartPoint = direction
            };
        }

        private Object ViewModelForTab(CancellationToken lifetime, TabState tabState)
        {
            switch (tabState.SelectedTab)
            {
                case EditorTab.Capture:
                    {
                        var capturePageView = new DraviDor.View3.Pages.CapturePageView();
                        // The controller is not stored; it receives the page token, so its wiring
                        // ends with this page.
                        new CapturePageController(lifetime, capturePageView, project, clip, appModel, commands, queries, viewState);

                        return capturePageView;
                    }

                case EditorTab.Timeline: return new EditPage(project, clip, commands, queries, appModel);

                case EditorTab.Audio: return new AudioPage(project, clip, commands, queries, appModel);

                case EditorTab.Context:
                    return ContextPageViewModel(tabState.ActiveTrack, project, clip, appModel, commands, queries, viewState);
            }

            // Any tab value not matched above throws.
            throw new ApplicationException("Unknown tab selection: " + tabState.SelectedTab);
        }
        


        /// <summary>
        /// Can return null, for a drawing or stop-motion track when no frame of that kind is
        /// selected, or for an unhandled track type. For drawing and stop-motion tracks it also
        /// moves the thumb to the earliest selected frame.
        /// </summary>
        private static Object ContextPageViewModel(Track activeTrack, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            // A drawing track with no drawing selected gives no page.
            if (activeTrack is DrawingTrack)
            {
                if (!viewState.SelectedTimelineItems.Select(x => x.Object).OfType<DrawingFrame>().Any())
                    return null;
                
                var frameIndex = viewState.SelectedTimelineItems.Select(x => x.Object).OfType<DrawingFrame>().Select(x => x.Index).Min();

                var track = (DrawingTrack)activeTrack;


                // Moves the thumb 0.05 frames into the earliest selected drawing. Example:
                // drawings 3 and 7 selected puts the thumb at DurationOfFrames(3.05).
                clip.ThumbPosition.Current = clip.DurationOfFrames(frameIndex + 0.05);


                return new TimelineDrawingPage(frameIndex, track, project, clip, appModel.ScreenState.DrawingState, appModel.ScreenState.ViewModelMessaging, commands, queries, appModel.ScreenState.ViewState);

            }

            else if (activeTrack is StopMotionTrack)
            {
                if (!viewState.SelectedTimelineItems.Select(x => x.Object).OfType<Frame>().Any())
                    return null;

                var track = (StopMotionTrack)activeTrack;
                var frames = viewState.SelectedTimelineItems.Select(x => x.Object).OfType<Frame>().ToList();
                // The Any check above keeps Min from running on an empty sequence.
                var idx = frames.Select(x => track.Frames.IndexOf(x)).Min();


                

                // A selected frame missing from this track gives -1, which leaves the thumb where it is.
                if (idx >= 0)
                    clip.ThumbPosition.Current = clip.DurationOfFrames(idx + 0.05);
                
                
                // Receives every selected frame, not only the earliest one.
                return new TimelineCapturePage(frames, track, project, clip, appModel.ScreenState.DrawingState, appModel.ScreenState.ViewModelMessaging, commands, queries);
            }

            else if (activeTrack is MyTitlesTrack)
            {
                var titlesTrack = (MyTitlesTrack)(activeTrack);
                // Only items on this titles track count; the first one's id is passed, or null
                // when none is selected.
                var titles = viewState.SelectedTimelineItems.Where(x => x.Track == titlesTrack).Select(x => x.Object).OfType<RTuple>();


                return new TimelineTitlesPage(project, clip, (MyTitlesTrack)activeTrack, titles.Any() ? (int?)titles.First().Get("id") : null, commands, queries, viewState);
            }

            // Track types not handled above leave the sidebar empty.
            return null;



        }
    }
}
