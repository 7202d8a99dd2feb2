/*
 * Adds and removes timeline track rows as the clip's track list changes. Each added track gets a
 * view and controller chosen by its runtime type, plus a thumb. Both are tagged with the track Id
 * and inserted at the track's index, and a grid wraps the view with a bottom border. Removal finds
 * the row and the thumb by that Id tag. The per-type builders attach their own subscriptions to
 * the same lifetime, and most give the view a context menu whose single item deletes the track
 * through the project's command buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.View;
using DraviDor.View2.Tracks;
using DraviDor.View3.TimelineTracks;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public static class TimelineTracksController
    {
        public static void Build(CancellationToken lifetime, int projectId, Project project, Clip clip, ClipView clipView, ApplicationModel appModel, ClipSizes clipSizes, AppCommands commands)
        {
            // Only ItemAdded and ItemRemoved changes are acted on. Any other change kind is
            // ignored.
            clip.Tracks.Changes().Subscribe(change =>
                {
                    if (change is ItemAdded<Track>)
                    {
                        // Add to UI
                        var changeTyped = (ItemAdded<Track>)change;
                        var panel = ConstructTrackViewAndController(lifetime, changeTyped.Item, projectId, project, clip, appModel, clipSizes, commands);
                        var thumb = TrackThumbViews.ConstructTrackThumb(lifetime, changeTyped.Item, clipSizes.StopMotionHeight);

                        if (panel != null)
                        {
                            // The row and the thumb both carry the track Id, so the removal branch
                            // can find them again.
                            panel.Tag = changeTyped.Item.Id;
                            thumb.Tag = changeTyped.Item.Id;

                            var container = new Grid()
                            {
                                Children =
                                {
                                    new Border()
                                    {
                                        // A one-pixel bottom border under the panel separates the
                                        // rows. Both children share the grid's single cell, and
                                        // SnapsToDevicePixels keeps the line crisp.
                                        BorderThickness = new Thickness(0.0, 0.0, 0.0, 1.0),
                                        BorderBrush = new SolidColorBrush(Color.FromRgb(238,238,238)),
                                        SnapsToDevicePixels = true
                                    },
                                    panel
                                },
                                Tag = changeTyped.Item.Id
                            };

                            // Inserting at the change index keeps rows and thumbs in clip.Tracks
                            // order. This relies on both lists having one entry per track already
                            // built.
                            clipView.timelineControl.Tracks.Insert(changeTyped.Index, container);
                            clipView.timelineControl.TrackThumbs.Insert(changeTyped.Index, thumb);
                        }
                    }
                    else if (change is ItemRemoved<Track>)
                    {
                        // Find and remove UI elements
                        var removeChange = (ItemRemoved<Track>)change;
                        // Tags are cast to int, so every element in these lists must carry an int
                        // Id tag. A track with no row or no thumb is skipped.
                        var element = clipView.timelineControl.Tracks.OfType<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == removeChange.Item.Id);
                        if (element != null)
                        {
                            clipView.timelineControl.Tracks.Remove(element);
                        }

                        // Find and remove the thumb
                        var elementThumb = clipView.timelineControl.TrackThumbs.OfType<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == removeChange.Item.Id);
                        if (elementThumb != null)
                        {
                            clipView.timelineControl.TrackThumbs.Remove(elementThumb);
                        }
                    }
                }, lifetime);
        }

        /// <summary>
        /// Returns the view for one track after building its controller. A track type not listed
        /// here throws ApplicationException.
        /// </summary>
        private static FrameworkElement ConstructTrackViewAndController(CancellationToken lifetime, Track track, int projectId, Project project, Clip clip, ApplicationModel appModel, ClipSizes clipSizes, AppCommands commands)
        {
            if (track is StopMotionTrack)
            {
                // The stop-motion frame list gets no delete-track menu.
                var trackview = new View2.LazyFrameList();
                Timeline.StopMotionTrackController.Build(lifetime, (StopMotionTrack)track, trackview,
                    project, clip, appModel, clipSizes, appModel.ScreenState.ViewState);
                return trackview;
            }
            else if (track is DrawingTrack)
            {
                var parts = new DrawingTrackParts();
                parts.Attach(lifetime, appModel, project, clip, (DrawingTrack)track, clipSizes.PixelsPerFrame);
                parts.ContainerGrid.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);

                ((DrawingTrack)track).Length.LatestValue(lifetime, length =>
                {
                    parts.FrameList.NumFrames = length;
                });

                appModel.ScreenState.ViewModelMessaging.ThumbInvalidated.Subscribe(x =>
                {
                    if (x.Item1 == track)
                    {
                        appModel.MediaRendering.ThumbRenderer.InvalidateTrack(x.Item1);
                        parts.FrameList.InvalidateVisual();
                    }
                }, lifetime);

                return parts.ContainerGrid;
            }
            else if (track is AudioTrack)
            {
               var viewParts = BuildAudioTrack.BuildTrackView(lifetime, appModel, project, clip, (AudioTrack)track,
                  clipSizes.PixelsPerSecond, appModel.ScreenState.ViewState);
               // The second part of the builder's result is disposed when the lifetime is
               // cancelled.
               lifetime.Register(viewParts.Item2.Dispose);
               viewParts.Item1.ListBox.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);
               // AudioTrackController fills this ListBox with clip views and recording items.
               AudioTrackController.Build(lifetime, (AudioTrack)track, viewParts.Item1, projectId,
                   project, clip, appModel, clipSizes.PixelsPerSecond);
               return viewParts.Item1.ListBox;
            }
            else if (track is MyTitlesTrack)
            {
                var view = new TitlesTrackView();
                TitlesTrackViewController.Build(lifetime, (MyTitlesTrack) track, view, projectId, project, clip, appModel,
                    clipSizes.PixelsPerSecond, appModel.ScreenState.ViewState);
                view.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);
                return view;
            }
            else if (track is VideoTrack)
            {
                var view = new VideoTrackView();
                VideoTrackController.Build(lifetime, (VideoTrack) track, view, projectId, project, clip, appModel,
                    clipSizes.PixelsPerSecond);
                view.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);
                return view;
            }
            else throw new ApplicationException("Track type not implemented: " + track.GetType());
        }

        private static ContextMenu MakeDeleteTrackMenu(Project project, Clip clip, Track track, ApplicationModel appModel)
        {
            var deleteTrackButton = new MenuItem();
            // The header is translated once, when the menu is built, so it does not follow a later
            // language change.
            deleteTrackButton.Header = XamlTranslate.TranslationManager.TranslateString("TimelineDeleteTrack");
            deleteTrackButton.Click += (a, b) =>
            {
                // The row itself is removed only by the ItemRemoved branch above, once the track
                // leaves clip.Tracks.
                TrackCommands.DeleteTrack(project.CommandBuffer, clip, track, appModel);
            };

            return new ContextMenu()
            {
                Items = { deleteTrackButton }
            };
        }
    }
}
