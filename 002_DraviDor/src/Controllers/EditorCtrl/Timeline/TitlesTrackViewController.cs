/*
 * Builds and wires up the view of one titles track. It keeps the list's ListBoxItem containers in
 * step with the rows of track.Clips, storing each clip id in the container's Tag. Each container
 * is positioned and sized from the pixels-per-second value and the clip's start time and duration.
 * The list's selection and the shared viewState selection are kept in step both ways, with a local
 * flag stopping model-driven changes from feeding back as user changes. One
 * TitlesTrackDragController serves as both drag source and drop target of the list.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using Relational2;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.View3.TimelineTracks;
using DraviDor.WpfHelpers;
using System.Windows.Media;
using XamlTranslate;
using System.Linq;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public static class TitlesTrackViewController
    {
        public static void Build(CancellationToken lifetime,MyTitlesTrack track,TitlesTrackView view,
            int projectId, Project project,Clip clip,
            ApplicationModel appModel, IObservable<double> pixelsPerSecond,ViewState viewState)
        {
            WpfEventObserver.MouseLeftButtonDown(lifetime, view, () =>
            {
                appModel.ScreenState.ChangeToTrack(track, project);
            });

            //Value width and drag drop data
            var width = BuildWidth(lifetime, track, project, pixelsPerSecond);
            // The view's minimum width is pixels per second times the track duration, 10 px until
            // both sources report.
            width.LatestValue(lifetime, (value) => { view.MinWidth = value; });

            //Drag drop
            var pps = ValueBuilder.FromObservable(lifetime, pixelsPerSecond, 10.0);
            var trackDragController = new TitlesTrackDragController(track, project, pps, viewState);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDragHandler(view.list, trackDragController);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(view.list, trackDragController);

            RelationObserver.RelationSubscribe(lifetime, track.Clips, (change) =>
            {
                foreach (var itemTuple in change.ItemsAdded)
                {
                    //View setup
                    var itemView = new TitlesItemView();
                    var container = new ListBoxItem
                    {
                        Margin = new Thickness(0), Padding = new Thickness(0), Content = itemView
                    };
                    // The container's selection state drives the rectangle's stroke: the highlight
                    // colour when selected, black otherwise.
                    BindingListener.TrackValue<bool>(lifetime, container, ListBoxItem.IsSelectedProperty, (value)=>
                    {
                        itemView.rectangle.Stroke = value ? new SolidColorBrush(Color.FromRgb(255, 212, 86)) : Brushes.Black;
                    });

                    var itemId = (int)itemTuple.Get("id");
                    // The clip id in Tag is what the drag controller, the removal loop and the
                    // selection handlers read back to find a clip's container.
                    container.Tag = itemId;

                    var titlesType = (TitlesClipType)itemTuple.Get("type");

                    //ViewModel setup 
                    var startTime = ValueBuilder.FromSingleRelation(lifetime, track.Clips.Where(x => x.id == itemId), "startTime", TimeSpan.Zero);
                    var duration = ValueBuilder.FromSingleRelation(lifetime, TitlesFunctions.Durations(track, project).Where(x => x.id == itemId), "duration", TimeSpan.Zero);

                    BuildItemController(lifetime,
                        container,itemView,titlesType,itemId,
                        pps, startTime, duration
                        );


                    view.list.Items.Add(container);
                }

                foreach (var itemTuple in change.ItemsRemoved)
                {
                    var itemId = (int)itemTuple.Get("id");
                    // A removed clip with no matching container is ignored.
                    var container = view.list.Items.OfType<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == itemId);
                    if (container != null) view.list.Items.Remove(container);
                }
            });

            //Manage selection changes
            bool suspendSelectionEvents = false;
            // suspendSelectionEvents is true while the viewState watcher below changes the list
            // selection, so those changes are not written back into viewState.
            WpfEventObserver.SelectionChanged(lifetime, view.list, () =>
            {
                if (!suspendSelectionEvents)
                {
                    // An empty list selection clears every selected timeline item in viewState,
                    // not only this track's.
                    if (view.list.SelectedIndex < 0) 
                    {
                        viewState.SelectedTimelineItems.Clear();
                    }
                    else
                    {
                        var selectedItem = (ListBoxItem)view.list.SelectedItem;
                        var selection = new SelectedTimelineObject(track, RTuple.MakeSingle("id", (int)selectedItem.Tag));
                        // The delta is built from the single new selection and the current
                        // contents of SelectedTimelineItems.
                        viewState.ApplySelectionChange(new SetDelta(new[] { selection }, viewState.SelectedTimelineItems),track);
                    }
                }
            });


            SelectionHelpers.WatchChanges<RTuple>(lifetime, appModel.ScreenState.ViewState, track,
                (added, removed) => 
                {
                    suspendSelectionEvents = true;

                    var newSelectedItemIds = added.Select(x => (int)x.Get("id"));
                    var oldSelectedItemIds = removed.Select(x => (int)x.Get("id"));

                    // currentSelected is -1 when the list has no selection.
                    var currentSelected = view.list.SelectedIndex == -1 ? -1 : (int)((FrameworkElement)view.list.SelectedItem).Tag;
                    if(oldSelectedItemIds.Contains(currentSelected)) view.list.SelectedIndex = -1;

                    // Only the first added id that has a container is selected, since the list
                    // holds one SelectedItem; ids with no container are dropped.
                    var newItems = newSelectedItemIds.Select(x => view.list.Items.OfType<FrameworkElement>().Where(y => (int)y.Tag == x).FirstOrDefault()).Where(x => x != null).ToList();
                    if(newItems.Any())
                        view.list.SelectedItem = newItems.First();

                    suspendSelectionEvents = false;
                }
            );
        }

        private static Value<double> BuildWidth(CancellationToken lifetime, MyTitlesTrack track, Project project, IObservable<double> pixelsPerSecond)
        {
            // The start value 10.0 equals the defaults below, 10 pixels per second times 1 s.
            var result = new Value<double>(10.0);
            var lastPps = 10.0; var lastDuration = TimeSpan.FromSeconds(1);

            Action refresh = () =>
            {
                // With 20 pixels per second and a 30 s track the width is 20 × 30 = 600 px.
                result.Current = lastPps * lastDuration.TotalSeconds;
            };
            
            //Watch track duration changes
            RelationObserver.RelationSubscribe(lifetime, TitlesFunctions.TrackDuration(track, project), (change) => 
            {
                foreach (var durationTuple in change.ItemsAdded)
                {
                    // Only added rows are read, so a removed duration row leaves the last value in
                    // place.
                    lastDuration = (TimeSpan)durationTuple.Get("duration"); refresh();
                }
            });
            
            //If the pixels per second changes change the width of everything
            pixelsPerSecond.Subscribe((value) => {
                lastPps = value;
                refresh();
            }, lifetime);

            return result;
        }

        private static void BuildItemController(CancellationToken lifetime,ListBoxItem container,TitlesItemView itemView,
            TitlesClipType titlesType,int titlesClipId,  
            Value<double> pixelsPerSecond, Value<TimeSpan> startTime,Value<TimeSpan> duration)
        {
            //Set text
            itemView.text.Text = TextForTitlesType(titlesType);

            //Listen to pps and start time 
            var containerLeft = ValueBuilder.Merge(lifetime, pixelsPerSecond, startTime, (pps, time) => pps * time.TotalSeconds);
            // At 10 pixels per second a clip starting at 5 s with a 3 s duration sits at left 50
            // px and is 30 px wide.
            var viewWidth = ValueBuilder.Merge(lifetime,pixelsPerSecond, duration, (pps, dur) => pps * dur.TotalSeconds);

            //Viewmodel to view glue
            containerLeft.LatestValue(lifetime, (value) => { Canvas.SetLeft(container, value); });
            viewWidth.LatestValue(lifetime, (value) => { itemView.Width = value; });
        }

        private static string TextForTitlesType(TitlesClipType type)
        {
            switch (type)
            {
                case TitlesClipType.Centered: return TranslationManager.TranslateString("TitlesAddCentered");
                case TitlesClipType.ScrollUp: return TranslationManager.TranslateString("TitlesAddScrolling");
                case TitlesClipType.Subtitles: return TranslationManager.TranslateString("TitlesAddSubtitles");
                // An unlisted type gets an empty label.
                default: return "";
            }
        }

    }
}
