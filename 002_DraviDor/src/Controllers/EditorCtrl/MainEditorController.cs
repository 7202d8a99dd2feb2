/*
 * Swaps the two main editor areas as the tab state changes. Each new state disposes the previous
 * main-content and editor view models, builds fresh ones and maps them to views in the clip view's
 * containers. The main content is a live feed on the Capture tab and a stored image on any other
 * tab; an editor is built only on the Context tab and depends on the active track type and the
 * timeline selection. A lifetime registration disposes whatever is still shown, and thumb moves
 * hide the editor container when a drawing selection does not cover the current frame.
 */
using System;
using System.Linq;
using System.Threading;
using DraviDor.Model;
using DraviDor.View;
using DraviDor.View3.Pages;
using DraviDor.ViewModel.EditorOverlayDrawing;
using DraviDor.ViewModel.EditorOverlays;
using System.Windows;
using DraviDor.ViewModel.MainView;
using DraviDor.ReactiveModelView;

namespace DraviDor.Controllers.EditorCtrl
{
    public class MainEditorController
    {
        private readonly CancellationToken lifetime;
        private readonly ClipView view;
        private readonly Project project;
        private readonly Clip clip;
        private readonly ApplicationModel appModel;
        private readonly AppCommands commands;
        private readonly AppQueries queries;


        public MainEditorController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            
            // Captured by the lambdas below; they hold the view models currently on screen so the
            // next state or the end of the lifetime can dispose them.
            FRPViewModel lastContent = null;
            FRPViewModel lastEditor = null;
            
            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
            {
                //Update the content
                {
                    // Disposed before the replacement is built, so at most one content view model
                    // is live at a time.
                    if (lastContent != null)
                    {
                        lastContent.Dispose();
                        lastContent = null;
                    }
                    // A new content view model is built on every tab state, even when the selected
                    // tab did not change.
                    lastContent = MainContentForPage(state.SelectedTab == EditorTab.Capture, clip, project, appModel, queries);
                    view.mainContentContainer.Content = ViewMapping.ToView(lastContent);   
                }


                //Update the editor
                {
                    if (lastEditor != null)
                    {
                        lastEditor.Dispose();
                        lastEditor = null;
                    }

                    // Outside the Context tab the container is emptied and lastEditor stays null.
                    if (state.SelectedTab == EditorTab.Context)
                    {
                        lastEditor = EditorForPage(state.ActiveTrack, project, clip, appModel, commands, queries, viewState);
                        // EditorForPage can return null, in which case the container gets whatever
                        // ViewMapping makes of null.
                        view.editorContainer.Content = ViewMapping.ToView(lastEditor);
                    }
                    else
                        view.editorContainer.Content = null;
                }
                
            });

            // The last content and editor end with the screen.
            lifetime.Register(() =>
            {
                if (lastContent != null) lastContent.Dispose();
                if (lastEditor != null) lastEditor.Dispose();
            });

            // Runs on every thumb position; Hidden keeps the container's layout space, unlike
            // Collapsed.
            clip.ThumbPosition.LatestValue(lifetime, value =>
            {
                var show = DrawingSelectionContainsTimelineThumb(value, clip, viewState);
                view.editorContainer.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            });
            
        }

        //Only show the drawing editor controls if the timeline selection for drawings matches the current timeline thumb position
        private static bool DrawingSelectionContainsTimelineThumb(TimeSpan thumbPosition, Clip clip, ViewState viewState)
        {
            // An empty selection falls through to false and hides the editor; any non-drawing item
            // returns true at once, and a drawing item returns true only when its Index equals the
            // thumb's frame index. Example: thumb on frame 4 with drawing 4 selected shows the
            // editor.
            foreach (var sel in viewState.SelectedTimelineItems)
            {
                //No drawing track, so some other selection
                if (!(sel.Track is DrawingTrack))
                    return true;

                //See if the selected drawing is also the currently visible drawing
                var df = (DrawingFrame)sel.Object;
                var frameIndex = clip.GetFrameIndex(thumbPosition);
                
                if (df.Index == frameIndex)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Capture shows the live feed; every other tab shows the stored image for the thumb
        /// position.
        /// </summary>
        private static FRPViewModel MainContentForPage(bool isCapture, Clip clip, Project project, ApplicationModel appModel, AppQueries queries)
        {
            if (isCapture)
                return LiveFeedMainView.Construct(clip, project, appModel, queries);
            else
            {
                return DisplayStoredImage.Construct(queries, project, clip, appModel.ScreenState.ViewModelMessaging, appModel);
            }
        }



        //Nullable
        private static FRPViewModel EditorForPage(Track activeTrack, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            // An empty selection yields no editor.
            if (!viewState.SelectedTimelineItems.Any())
                return null;

            // Example: selected frames at track indices 5 and 2 give 2, and that frame is edited;
            // a frame missing from the track makes the minimum -1, so no editor is built.
            if (activeTrack is StopMotionTrack)
            {
                var track = (StopMotionTrack)activeTrack;



                // Lowest track index among the selected frames. IndexOf gives -1 for a frame not
                // in this track, as does a selection without frames, and the range check below
                // rejects that.
                var idx =
                    viewState.SelectedTimelineItems
                    .Select(x => x.Object).OfType<Frame>().ToList()
                    .Select(x => track.Frames.IndexOf(x)).DefaultIfEmpty(-1).Min();

                if(idx >= 0 && idx < track.Frames.Count)
                {
                    var item = track.Frames[idx];


                    // Edits the single frame at the lowest selected index, even when several
                    // frames are selected.
                    return StopMotionFrameEditor.Construct(commands, queries, appModel.ScreenState.DrawingState, item, track, project);
                }
            }

            // A stop-motion track that failed the range check also fails this test and ends at the
            // final null.
            if (activeTrack is DrawingTrack)
            {
                // Edits the earliest selected drawing; a selection without drawings yields no editor.
                var idx = viewState.SelectedTimelineItems.Select(x => x.Object).OfType<DrawingFrame>().Select(x => x.Index).DefaultIfEmpty(-1).Min();
                // -1 comes from DefaultIfEmpty when the selection holds no drawings.
                if (idx < 0)
                    return null;

                var track = (DrawingTrack)activeTrack;
                return DrawingFrameEditor.Construct(commands, queries, appModel.ScreenState.DrawingState, track, idx, project, clip, appModel.ScreenState);
            }


            // Titles and any other track types get no editor here.
            return null;
        }
    }
}
