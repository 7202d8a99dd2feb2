/*
 * Connects a timeline video track view to its reactive model. Build listens for changes to the
 * track's clips: it creates a list item for each added clip and removes the item for each deleted
 * clip. BuildItemController then ties each item's label, position and width to the
 * pixels-per-second scale and the clip's timing. Selection is kept in sync both ways. Changes in
 * the list are written to the shared view state, and view-state changes are written back to the
 * list, with a local flag stopping that write-back from re-entering the first handler.
 * Subscriptions are bound to the lifetime token.
 */
using DraviDor.Imaging;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.View3.TimelineTracks;
using DraviDor.WpfHelpers;
using Relational2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
	public static class VideoTrackController
	{
		public static void Build(CancellationToken lifetime, VideoTrack track, VideoTrackView view, int projectId, Project project, Clip clip, ApplicationModel appModel, IObservable<double> pixelsPerSecond)
        {
            WpfEventObserver.MouseLeftButtonDown(lifetime, view, () => appModel.ScreenState.ChangeToTrack(track, project));

            // The scale is 10 pixels per second until the observable emits a value.
            var pps = ValueBuilder.FromObservable<double>(lifetime, pixelsPerSecond, 10.0);
            var trackDuration = ValueBuilder.FromSingleRelation<TimeSpan>(lifetime, VideoFunc.TrackDuration(track), "duration", TimeSpan.Zero);
            // The track's minimum width is the scale times the total duration; for example, 10 pps
            // and a 30 s track give 300 pixels.
            ValueBuilder.Merge(lifetime, pps, trackDuration, (double ppsVal, TimeSpan dur) => ppsVal * dur.TotalSeconds)
                .LatestValue(lifetime, value => view.MinWidth = value);

            // One controller instance serves as both the drag handler and the drop handler, and it
            // reads the same scale value.
            var dragController = new VideoTrackDragController(track, appModel.ScreenState.ViewState, pps);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDragHandler(view.list, dragController);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(view.list, dragController);
            var viewState = appModel.ScreenState.ViewState;

            RelationObserver.RelationSubscribe(lifetime, track.Clips, change =>
            {
                foreach (RTuple itemTuple in change.ItemsAdded)
                {
                    var itemView = new VideoItemView();

                    var container = new ListBoxItem
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        Content = itemView
                    };

                    // Selected items get a highlighted outline and unselected ones a black
                    // outline, so the look follows the container's IsSelected state.
                    BindingListener.TrackValue<bool>(lifetime, container, ListBoxItem.IsSelectedProperty, isSelected =>
                    {
                        itemView.rectangle.Stroke = isSelected ? new SolidColorBrush(Color.FromRgb(255, 212, 86)) : Brushes.Black;
                    });

                    int itemId = (int)itemTuple.Get("id");

                    // The clip id stored in Tag is the only link back to the model; removal and
                    // both selection handlers look items up by it.
                    container.Tag = itemId;

                    // The clip's resource path is used to render frame 0 as the item's poster
                    // image.
                    string resourcePath = (track.Clips.Where(x => x.id == itemId).Tuples.First().Get("resource") as ProjectResource).AbsolutePath;

                    var bitmap = appModel.MediaRendering.VideoCache.GetFrame(resourcePath, 0);
                    itemView.posterFrame.Source = BitmapInterop.ToBitmapSource(bitmap);
                    bitmap.Dispose();

                    // Each value is filtered to this clip's id and holds a zero or empty default
                    // until the relation supplies a row.
                    var startTime = ValueBuilder.FromSingleRelation<TimeSpan>(lifetime, track.Clips.Where(x => x.id == itemId), "startTime", TimeSpan.Zero);
                    var duration = ValueBuilder.FromSingleRelation<TimeSpan>(lifetime, track.Clips.Where(x => x.id == itemId), "length", TimeSpan.Zero);
                    var name = ValueBuilder.FromSingleRelation<string>(lifetime, VideoFunc.ClipNames(track.Clips.Where(x => x.id == itemId)), "name", "");

                    BuildItemController(lifetime, container, itemView, itemId, pps,
                                         startTime,
                                         duration,
                                         name);

                    view.list.Items.Add(container);
                }
                foreach (RTuple itemTuple in change.ItemsRemoved)
                {
                    int itemId = (int)itemTuple.Get("id");
                    // The container is found by its Tag id; if no container matches, the list is
                    // left unchanged.
                    var element = view.list.Items.OfType<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == itemId);
                    if (element != null)
                    {
                        view.list.Items.Remove(element);
                    }
                }
            });

            // Set while view-state changes are being applied to the list, so the SelectionChanged
            // handler ignores the changes it causes.
            bool suspendSelectionEvents = false;

            WpfEventObserver.SelectionChanged(lifetime, view.list, () =>
            {
                if (!suspendSelectionEvents)
                {
                    // A negative index means nothing is selected, so the whole shared selection is
                    // cleared.
                    if (view.list.SelectedIndex < 0)
                    {
                        viewState.SelectedTimelineItems.Clear();
                    }
                    else
                    {
                        var selectedContainer = (ListBoxItem)view.list.SelectedItem;
                        var selectedTrackItem = new SelectedTimelineObject(track, RTuple.MakeSingle("id", (int)selectedContainer.Tag));
                        // Builds a delta from the current shared selection to this single clip,
                        // applied for this track.
                        viewState.ApplySelectionChange(new SetDelta(Enumerable.Repeat(selectedTrackItem, 1), viewState.SelectedTimelineItems), track);
                    }
                }
            });

            SelectionHelpers.WatchChanges<RTuple>(lifetime, viewState, track, (IEnumerable<RTuple> added, IEnumerable<RTuple> removed) =>
            {
                suspendSelectionEvents = true;

                var addedIds = added.Select(x => (int)x.Get("id"));
                var removedIds = removed.Select(x => (int)x.Get("id"));

                // A value of -1 stands for no current selection before it is checked against the
                // removed ids.
                int selectedId = view.list.SelectedIndex == -1 ? -1 : (int)((FrameworkElement)view.list.SelectedItem).Tag;
                if (removedIds.Contains(selectedId))
                {
                    view.list.SelectedIndex = -1;
                }

                // Added ids are mapped to their containers, and ids with no container are dropped;
                // the list shows only one selected item, so only the first match is selected.
                var addedElements = addedIds
                    .Select(x => view.list.Items.OfType<FrameworkElement>().Where(y => (int)y.Tag == x).FirstOrDefault())
                    .Where(x => x != null)
                    .ToList();
                if (addedElements.Any())
                {
                    view.list.SelectedItem = addedElements.First();
                }

                suspendSelectionEvents = false;
            });
		}

        #region Video Item

        /// <summary>
        /// Binds one clip item. The name goes to the label, the start time sets the canvas left
        /// offset, and the duration sets the width, each scaled by pixels per second. For example,
        /// at 10 pps a clip starting at 4 s that lasts 2 s is placed at 40 px and is 20 px wide.
        /// </summary>
        private static void BuildItemController(CancellationToken lifetime, ListBoxItem container, VideoItemView itemView, int videoClipId,
                                                Value<double> pixelsPerSecond, 
                                                Value<TimeSpan> startTime, 
                                                Value<TimeSpan> duration, 
                                                Value<string> name)
		{
            name.LatestValue(lifetime, value => itemView.name.Text = value);            
            var left = ValueBuilder.Merge(lifetime, pixelsPerSecond, startTime, (double pps, TimeSpan time) => pps * time.TotalSeconds);

            var width = ValueBuilder.Merge(lifetime, pixelsPerSecond, duration, (double pps, TimeSpan dur) => pps * dur.TotalSeconds);
			left.LatestValue(lifetime, value => Canvas.SetLeft(container, value));
			width.LatestValue(lifetime, value => itemView.Width = value);
        }

        #endregion
    }
}
