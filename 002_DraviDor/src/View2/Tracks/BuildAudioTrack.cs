/*
 * Builds the WPF timeline view for one audio track and its clips. The track is a ListBox whose
 * template hosts items on a Canvas. Each clip's left edge and width come from its observable
 * StartTime and SourceLength multiplied by the current pixels per second, and the clip draws a
 * paged waveform filled from the audio summary cache. Dropping a clip from another track or from
 * the library, trimming an edge with a thumb, and dragging a clip off the timeline all go through
 * the project's CommandBuffer, so each can be undone. Selection flows both ways between the
 * ListBox and viewState, and a shared SuspendSelectionEvents flag stops the two directions from
 * feeding each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

using System.ComponentModel;

using DraviDor.Model;
using DraviDor.Controllers.EditorCtrl.Timeline;
using DraviDor.ReactiveModel;
using DraviDor.View;
using System.Reactive.Linq;

namespace DraviDor.View2.Tracks
{
	public static class BuildAudioTrack
	{
        /// <summary>
        /// Fixed horizontal scale for waveform bitmaps. It is independent of the zoom stream: page
        /// start times, waveform source width and the SourceStart offset are all computed with it.
        /// </summary>
        private const double RenderPixelsPerSecond = 804.0;

        /// <summary>
        /// Returns the view parts together with the MinWidth subscription, which the caller
        /// disposes. The lifetime token only bounds the selection watcher.
        /// </summary>
        public static Tuple<AudioTrackViewParts, IDisposable> BuildTrackView(System.Threading.CancellationToken lifetime, ApplicationModel appModel, Project project, Clip clip, AudioTrack track, IObservable<double> pixelsPerSecondStream, ViewState viewState)
        {
            var view = new ListBox();
            view.Height = 25;
            view.BorderThickness = new Thickness(0);
            view.Background = Brushes.Transparent;
            view.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The template swaps the ListBox chrome for a bare Canvas items host. Clip items are
            // then placed by Canvas.SetLeft in BuildAudioClipView rather than stacked.
            var templateContent = "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" TargetType=\"ListBox\"><Canvas Background=\"Transparent\" IsItemsHost=\"True\" /></ControlTemplate>";
            view.Template = (ControlTemplate)XamlReader.Parse(templateContent);
            // MinWidth tracks the track duration at the current zoom; for example, 10s at 50
            // pixels per second gives 500.
            var widthSubscription = AudioTrackWidth(pixelsPerSecondStream, track).Subscribe(x => view.MinWidth = x);

            var trackId = track.Id;


            var parts = new AudioTrackViewParts
            {
                ListBox = view,
                Adorner = null
            };

            // When the selection changes, apply that back to the view state
            {
                view.SelectionChanged += (a, b) =>
                    {
                        // The watcher below sets this flag while it writes into the ListBox. This
                        // handler then skips, so that programmatic selection is not pushed back
                        // into viewState a second time.
                        if (!parts.SuspendSelectionEvents)
                        {
                            // Each item's Tag holds a clip id, which is mapped back to the
                            // AudioClip in this track. First requires every selected tag to match
                            // a clip in track.AudioClips.
                            var items = view.SelectedItems.Cast<ListBoxItem>().Select(x => (int)x.Tag).Select(clipId => new SelectedTimelineObject(track, track.AudioClips.First(y => y.Id == clipId)));
                            // The query is lazy. It is enumerated only when ReplaceWith consumes
                            // it, while the ListBox selection is still the current one.
                            viewState.SelectedTimelineItems.ReplaceWith(items);
                        }
                    };
            }
            // After any changes in the selection, copy any changes back into the listbox itself
            {
                // The callback receives the added and removed AudioClips for this track. Selection
                // is mirrored through SelectedIndex and SelectedItem, so only one clip is
                // reflected in the ListBox at a time.
                SelectionHelpers.WatchChanges<AudioClip>(lifetime, viewState, track, (added, removed) =>
                         {
                             parts.SuspendSelectionEvents = true;

                             // The SelectedIndex check ensures SelectedItem is non-null before the
                             // cast. The selection is cleared only when the removed clip is the
                             // one currently shown.
                             if (view.SelectedIndex >= 0 && removed.Any(x => x.Id == (int)((FrameworkElement)view.SelectedItem).Tag))
                             {
                                 view.SelectedIndex = -1;
                             }

                             if (added.Any())
                             {
                                 // Only the first added clip is selected in the view.
                                 var addedId = added.First().Id;
                                 // An item whose Tag equals the added id must already be in
                                 // view.Items, or First throws.
                                 var item = view.Items.OfType<FrameworkElement>().First(y => (int)y.Tag == addedId);
                                 view.SelectedItem = item;
                             }

                             // The flag is cleared only after both updates, so neither assignment
                             // raises a write back to viewState.
                             parts.SuspendSelectionEvents = false;
                         });
            }


            // This is idempotent: repeated DragOver events reuse one adorner and only move its
            // rectangle. It starts empty and gets its area from the DragOver handler.
            parts.CreateAdorner = () =>
                {
                    if (parts.Adorner == null)
                    {
                        var newAdorner = new SolidRectAdorner(view)
                        {
                            AreaToFill = new Rect(0, 0, 0, 0),
                            Fill = Brushes.Yellow,
                        };

                        // The adorner layer is looked up from the view each time, so the view must
                        // be in a visual tree that has an adorner layer.
                        var layer = AdornerLayer.GetAdornerLayer(view);
                        layer.Add(newAdorner);
                        parts.Adorner = newAdorner;
                    }
                };
            // Safe to call twice. DragLeave and Drop both call it, and it does nothing when there
            // is no adorner.
            parts.RemoveAdorner = () =>
                {
                    if (parts.Adorner != null)
                    {
                        var layer = AdornerLayer.GetAdornerLayer(view);
                        layer.Remove(parts.Adorner);
                        parts.Adorner = null;
                    }
                };


            // Holds the latest zoom for the drag handlers, which need a synchronous value. It
            // stays 0 until the stream emits.
            var pps = 0.0;
            pixelsPerSecondStream.Subscribe(x => pps = x);

            view.AllowDrop = true;
            // Draws a preview of where a drop would land. Two payloads are recognised: a clip
            // dragged from a timeline, and an item from the audio library. Anything else is
            // refused.
            view.DragOver += (s, e) =>
                 {
                     if (e.Data.GetData(typeof(AudioClipDragData)) != null)
                     {
                         var dragData = (AudioClipDragData)e.Data.GetData(typeof(AudioClipDragData));
                         parts.CreateAdorner();
                         // The grab offset keeps the clip's left edge under the same point the
                         // user grabbed. For example, mouse X 300 minus offset 50 at 100 pixels
                         // per second gives 2.5s.
                         var desiredStartTime = TimeSpan.FromSeconds((e.GetPosition(view).X - dragData.DragMouseXOffset) / pps);
                         // Uses the same GetFirstFreeSpace arguments as DropAudioClipFromTimeline,
                         // so the preview sits exactly where the drop will place the clip.
                         var originalX = track.GetFirstFreeSpace(desiredStartTime, dragData.audioClipId).TotalSeconds * pps;
                         var originalWidth = dragData.Duration.TotalSeconds * pps;
                         // The preview width is the clip's length at the current zoom, and its
                         // height fills the track.
                         parts.Adorner.AreaToFill = new Rect(originalX, 0, originalWidth, view.ActualHeight);
                     }
                     else if (e.Data.GetData(typeof(AudioLibraryDragData)) != null)
                     {
                         var dragData = (AudioLibraryDragData)e.Data.GetData(typeof(AudioLibraryDragData));
                         parts.CreateAdorner();
                         // Library items have no grab offset, so the new clip's left edge is at
                         // the mouse position.
                         var desiredStartTime = TimeSpan.FromSeconds(e.GetPosition(view).X / pps);
                         var originalX = track.GetFirstFreeSpace(desiredStartTime, null).TotalSeconds * pps;
                         var originalWidth = dragData.Duration.TotalSeconds * pps;
                         parts.Adorner.AreaToFill = new Rect(originalX, 0, originalWidth, view.ActualHeight);
                     }
                     else
                     {
                         // Setting Effects to None shows the no-drop cursor for payloads this
                         // track cannot accept.
                         e.Effects = DragDropEffects.None;
                         e.Handled = true;
                     }
                 };
            view.DragLeave += (a, b) =>
                 {
                     parts.RemoveAdorner();
                 };
            view.Drop += (s, e) =>
                 {
                     // The preview is removed before the model changes, whichever payload arrived.
                     parts.RemoveAdorner();
                     if (e.Data.GetData(typeof(AudioClipDragData)) != null)
                     {
                         var dragData = (AudioClipDragData)e.Data.GetData(typeof(AudioClipDragData));
                         // The start time is recomputed exactly as in DragOver, so the clip lands
                         // where the preview showed it.
                         var desiredStartTime = TimeSpan.FromSeconds((e.GetPosition(view).X - dragData.DragMouseXOffset) / pps);
                         // Every audio track of the clip is searched for the dragged id, and the
                         // source may be this same track. When no track holds the id, the drop is
                         // ignored.
                         var sourceTrack = clip.Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.AudioClips.Any(y => y.Id == dragData.audioClipId));
                         if (sourceTrack != null)
                         {
                             DropAudioClipFromTimeline(project, sourceTrack, dragData.audioClipId, track, desiredStartTime);
                         }
                     }
                     else if (e.Data.GetData(typeof(AudioLibraryDragData)) != null)
                     {
                         var dragData = (AudioLibraryDragData)e.Data.GetData(typeof(AudioLibraryDragData));
                         var desiredStartTime = TimeSpan.FromSeconds((e.GetPosition(view).X) / pps);
                         // AudioSourceIndex indexes project.ImportedAudio.
                         DropClipFromLibrary(appModel, project, dragData.AudioSourceIndex, track, desiredStartTime);
                     }
                 };

            // Only the width subscription is handed back for disposal.
            return Tuple.Create(parts, widthSubscription);
        }

        // onto a new track/clip pair
        private static void DropAudioClipFromTimeline(
            Project project,
            AudioTrack sourceTrack,
            int audioClipId, 
            AudioTrack targetTrack, TimeSpan desiredStart)
        {
            // Find the audio clip in the old track
            var audioClip = sourceTrack.AudioClips.First(x => x.Id == audioClipId);

            // Find a free space to put it in the new track
            var actualStart = targetTrack.GetFirstFreeSpace(desiredStart, audioClipId);

            // Construct the remove/add commands
            project.CommandBuffer.BeginBlock();
            // The removal, the start change and the add form one block, so a single undo puts the
            // clip back on its old track at its old time. Removing first lets the same path work
            // when source and target are the same track.
            AudioCommands.RemoveAudioClip(project.CommandBuffer, sourceTrack, audioClip);
            // The start time is captured before Apply, so the undo action restores the value from
            // before the move.
            var originalStartTime = audioClip.StartTime.Current;
            project.CommandBuffer.Apply(
                () => audioClip.StartTime.Current = actualStart,
                () => audioClip.StartTime.Current = originalStartTime);
            AudioCommands.AddAudioClip(project.CommandBuffer, targetTrack, audioClip);
            project.CommandBuffer.EndBlock();
        }

        // onto this project/track pair
        private static void DropClipFromLibrary(ApplicationModel appModel, Project project, int audioResourceIndex, AudioTrack targetTrack, TimeSpan desiredStart)
        {
            // Nothing is added when the resource's duration is unknown. Otherwise the new clip
            // spans the whole source from time zero at full volume, as a single undoable add.
            var actualStart = targetTrack.GetFirstFreeSpace(desiredStart, null);
            var audioResource = project.ImportedAudio[audioResourceIndex];
            var duration = audioResource.GetDuration();
            if (duration != null)
            {
                var newClip = new AudioClip(AudioClip.AllocId())
                {
                    Source = audioResource,
                    StartTime = new Value<TimeSpan>(actualStart),
                    SourceStart = new Value<TimeSpan>(TimeSpan.Zero),
                    SourceLength = new Value<TimeSpan>(duration.Value),
                    Volume = 1f,
                };

                AudioCommands.AddAudioClip(project.CommandBuffer, targetTrack, newClip);
            }
        }

        private static IObservable<double> AudioTrackWidth(IObservable<double> pixelsPerSecond, AudioTrack track)
        {
            // CombineLatest emits only after both streams have produced a value, and then on every
            // change of either one.
            return pixelsPerSecond.CombineLatest(track.ObserveDuration(), (pps, duration) => duration.TotalSeconds * pps);
        }

        /// <summary>
        /// Builds one clip's ListBoxItem: a background, a waveform and two trim thumbs.
        /// audioFileId, the source's index in ImportedAudio, is the key used with projectId to read
        /// and filter the summary cache.
        /// </summary>
        public static AudioClipViewParts BuildAudioClipView(int audioClipId, AudioClip audioClip, IObservable<double> pixelsPerSecond, ApplicationModel appModel, int projectId, Project project, int audioTrackId, AudioTrack audioTrack)
        {
            var audioFileId = project.ImportedAudio.IndexOf(audioClip.Source);
            var container = new ListBoxItem();
            container.Margin = new Thickness(0);
            container.Padding = new Thickness(0);
            // The Tag is read back by the track's selection handlers and its watcher to identify
            // the clip.
            container.Tag = audioClipId;

            var containerGrid = new Grid();
            containerGrid.Height = 25;
            // ClipToBounds hides the waveform part that the negative SourceStart offset pushes
            // past the left edge.
            containerGrid.ClipToBounds = true;
            // The Canvas is the items host, so the container itself is positioned; for example, a
            // start of 2s at 100 pixels per second gives Left 200.
            AudioClipLeftOffset(pixelsPerSecond, audioClip).Subscribe(x => Canvas.SetLeft(container, x));
            AudioClipWidth(pixelsPerSecond, audioClip).Subscribe(x => containerGrid.Width = x);

            var waveformImage = new WindowedImage();
            waveformImage.PageWidth = 256;
            waveformImage.PageHeight = 26;
            appModel.MediaAudio.AudioSummaryCache.PokeFile(project, audioFileId);
            var imageProxy = new PagedImageProxy((buffer, xOffset, yOffset) =>
                {
                    // Each page is rendered from the time its x offset stands for at the fixed
                    // render scale; for example, xOffset 1608 maps to 2s.
                    var startTime = TimeSpan.FromSeconds(xOffset / RenderPixelsPerSecond);
                    DraviDor.NewAudio.WaveformRendering.FillWaveformBitmap(buffer, 0, buffer.Width, startTime, RenderPixelsPerSecond, index => appModel.MediaAudio.AudioSummaryCache.GetWaveSummaryEntry(projectId, audioFileId, index));
                });
            // The waveform's full width is the clip's length at render scale, truncated to whole
            // pixels.
            AudioWaveformWidth(audioClip).Subscribe(x => imageProxy.SourceWidth = x);
            imageProxy.SourceHeight = 25;
            waveformImage.Source = imageProxy;
            // Shifting the waveform left by SourceStart at render scale makes the visible part
            // begin at the clip's trimmed start. For example, a SourceStart of 0.5s gives an
            // offset of -402.
            audioClip.SourceStart.Select(x => new Vector(-x.TotalSeconds * RenderPixelsPerSecond, 0)).Subscribe(x => waveformImage.Offset = x);

            var callback = new AudioWaveformValidRangeDelegate((msgProjectId, msgAudioFileId, validRangeStartIndex, validRangeLength) =>
                {
                    // The cache event is shared by all clips, so only events for this clip's
                    // project and file invalidate its image.
                    if (msgProjectId == projectId && msgAudioFileId == audioFileId)
                    {
                        imageProxy.OnInvalidateImage();
                    }
                });
            // Subscribed at build time. Loaded and Unloaded then manage this subscription.
            appModel.MediaAudio.AudioSummaryCache.ValidRangeChanged += callback;

            var bgRect = BuildAudioClipBackground();

            var normalBorder = Brushes.Black;
            var selectedBorder = new SolidColorBrush(Color.FromRgb(255, 212, 86));
            // A property descriptor lets the IsSelected change be observed on a plain ListBoxItem.
            // The null-conditional calls cover a null descriptor.
            var isSelectedDescriptor = DependencyPropertyDescriptor
                .FromProperty(ListBoxItem.IsSelectedProperty, container.GetType());
            EventHandler isSelectedChanged = (a, b) =>
                {
                    bgRect.Stroke = container.IsSelected ? selectedBorder : normalBorder;
                };
            isSelectedDescriptor?.AddValueChanged(container, isSelectedChanged);

            // The cache and the descriptor outlive this item, so their handlers are dropped when
            // the item leaves the visual tree (clip removed, track or timeline rebuilt) and added
            // back, with what changed meanwhile, if it is loaded again.
            container.Unloaded += (a, b) =>
                {
                    appModel.MediaAudio.AudioSummaryCache.ValidRangeChanged -= callback;
                    isSelectedDescriptor?.RemoveValueChanged(container, isSelectedChanged);
                };
            // Both handlers are already attached at build time, so each is removed before it is
            // added to avoid a duplicate on the first load. Calling the handler and invalidating
            // the image then catches up on changes missed while unloaded.
            container.Loaded += (a, b) =>
                {
                    appModel.MediaAudio.AudioSummaryCache.ValidRangeChanged -= callback;
                    appModel.MediaAudio.AudioSummaryCache.ValidRangeChanged += callback;
                    isSelectedDescriptor?.RemoveValueChanged(container, isSelectedChanged);
                    isSelectedDescriptor?.AddValueChanged(container, isSelectedChanged);
                    isSelectedChanged(container, EventArgs.Empty);
                    imageProxy.OnInvalidateImage();
                };


            var pps = 0.0;
            // Holds the latest zoom for the thumb handlers. It stays 0 until the stream emits.
            pixelsPerSecond.Subscribe(x => pps = x);

            // Shared by both thumbs and by startDrag, so that grabbing a trim edge does not also
            // start moving the whole clip.
            bool isDragging = false;
            var rightThumb = new Thumb();
            rightThumb.Width = 8;
            rightThumb.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            rightThumb.DragDelta += (s, e) =>
            {
                // The pixel change becomes time at the current zoom; for example, 40 pixels at 100
                // pixels per second is 0.4s.
                var delta = TimeSpan.FromSeconds(e.HorizontalChange / pps);
                // Each delta becomes its own command. TrimAudioClipEnd joins consecutive ones for
                // the same clip into the previous undo entry.
                TrimAudioClipEnd(appModel, project, audioTrack, audioClip, delta);
                e.Handled = true;
            };
            rightThumb.DragStarted += (s, e) =>
                {
                    isDragging = true;
                    e.Handled = true;
                };
            rightThumb.DragCompleted += (s, e) =>
                {
                    isDragging = false;
                    e.Handled = true;
                };
            // At the end of the source the clip can only get shorter, so the cursor points west
            // only.
            AudioClipIsAtEndExtent(audioClip).Subscribe(x => rightThumb.Cursor = (x ? Cursors.ScrollW : Cursors.ScrollWE));

            var leftThumb = new Thumb();
            leftThumb.Width = 8;
            leftThumb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            leftThumb.DragDelta += (s, e) =>
            {
                var delta = TimeSpan.FromSeconds(e.HorizontalChange / pps);
                TrimAudioClipStart(appModel, project, audioTrack, audioClip, delta);
                e.Handled = true;
            };
            leftThumb.DragStarted += (s, e) =>
            {
                isDragging = true;
                e.Handled = true;
            };
            leftThumb.DragCompleted += (s, e) =>
            {
                isDragging = false;
                e.Handled = true;
            };
            // At the start of the source the start can only move right, so the cursor points east
            // only.
            AudioClipIsAtStartExtent(audioClip).Subscribe(x => leftThumb.Cursor = (x ? Cursors.ScrollE : Cursors.ScrollWE));

            // Child order sets z-order: the thumbs are added last, so they sit above the waveform
            // and receive the mouse.
            containerGrid.Children.Add(bgRect);
            containerGrid.Children.Add(waveformImage);
            containerGrid.Children.Add(leftThumb);
            containerGrid.Children.Add(rightThumb);
            container.Content = containerGrid;


            Action startDrag = () =>
            {
                if (!isDragging)
                {
                    var origin = Mouse.GetPosition(container);
                    // origin.X is where the clip was grabbed. It comes back as DragMouseXOffset on
                    // the target to keep the clip aligned under the cursor.
                    var data = new DataObject(typeof(AudioClipDragData), new AudioClipDragData(audioClipId, audioClip.SourceLength.Current, origin.X));
                    var options = DragDropEffects.Move;

                    // DoDragDrop blocks until the drag ends. Hiding the original meanwhile leaves
                    // the target's adorner as the only visible copy.
                    container.Visibility = Visibility.Hidden;
                    var dropEffect = DragDrop.DoDragDrop(container, data, options);
                    container.Visibility = Visibility.Visible;

                    // A drag that ends with no effect removes the clip from its track as an
                    // undoable command.
                    if (dropEffect == DragDropEffects.None)
                    {
                        // Delete this clip.
                        AudioCommands.RemoveAudioClip(project.CommandBuffer, audioTrack, audioClip);
                    }
                }
            };
            DetectDragStart.Subscribe(container, startDrag);


            return new AudioClipViewParts { ListBoxItem = container, ImageProxy = imageProxy };

        }

        /// <summary>
        /// TimeSpan helpers used for the trim clamps.
        /// </summary>
        private static TimeSpan Max(TimeSpan a, TimeSpan b)
        {
            return a < b ? b : a;
        }
        private static TimeSpan Min(TimeSpan a, TimeSpan b)
        {
            return a >= b ? b : a;
        }

        /// <summary>
        /// Clamps the delta so the start never moves before the source start and at least
        /// MinClipLength remains. For example, SourceStart 1s, length 3s and delta -2s clamp to
        /// -1s, which gives SourceStart 0 and length 4s; StartTime moves by the same amount.
        /// </summary>
        private static void TrimAudioClipStart(ApplicationModel appModel, Project project, AudioTrack track, AudioClip audioClip, TimeSpan delta)
        {
            var maxDelta = Max(delta, -audioClip.SourceStart.Current);
            var newDelta = Min(maxDelta, audioClip.SourceLength.Current - AudioSettings.MinClipLength);

            var origStartTime = audioClip.StartTime.Current;
            var origSourceStart = audioClip.SourceStart.Current;
            var origSourceLength = audioClip.SourceLength.Current;

            // The tag combines the operation name with this clip's hash. It identifies "start trim
            // of this clip" for merging.
            var tag = "TrimStart".GetHashCode() ^ audioClip.GetHashCode();
            var lastCommand = project.CommandBuffer.Peek();
            // When the newest command is the same trim of the same clip, the new command is
            // wrapped in AppendBlock and EndBlock instead of being applied as a fresh entry. A
            // whole drag therefore undoes as one step.
            var append = lastCommand is DelegateCommand && ((DelegateCommand)lastCommand).HashTag == tag;
            if (append)
            {
                project.CommandBuffer.AppendBlock();
            }

            project.CommandBuffer.Apply(new DelegateCommand(
                () =>
                {
                    // The do action is relative, adding the clamped delta to all three fields. The
                    // undo action restores absolute values captured before this step.
                    audioClip.StartTime.Current += newDelta;
                    audioClip.SourceStart.Current += newDelta;
                    audioClip.SourceLength.Current -= newDelta;
                },
                () =>
                {
                    audioClip.StartTime.Current = origStartTime;
                    audioClip.SourceStart.Current = origSourceStart;
                    audioClip.SourceLength.Current = origSourceLength;
                }) { HashTag = tag });

            if (append)
            {
                project.CommandBuffer.EndBlock();
            }
        }
        private static void TrimAudioClipEnd(ApplicationModel appModel, Project project, AudioTrack track, AudioClip audioClip, TimeSpan delta)
        {
            // The source duration must be known, because Value throws on a null nullable.
            var sourceDuration = audioClip.Source.GetDuration().Value;
            // The new length is held between MinClipLength and what the source has left after
            // SourceStart. With a 5s source, a 3.8s clip starting 1s in, dragged by +1s, ends at 5s.
            var desiredLength = Max(audioClip.SourceLength.Current + delta, AudioSettings.MinClipLength);
            desiredLength = Min(desiredLength, sourceDuration - audioClip.SourceStart.Current);

            // Merging works as in TrimAudioClipStart, under a separate tag, so start and end trims
            // never join each other.
            var tag = "TrimEnd".GetHashCode() ^ audioClip.GetHashCode();

            var origLength = audioClip.SourceLength.Current;

            var lastCommand = project.CommandBuffer.Peek();
            var append = lastCommand is DelegateCommand && ((DelegateCommand)lastCommand).HashTag == tag;
            if (append)
            {
                project.CommandBuffer.AppendBlock();
            }

            project.CommandBuffer.Apply(new DelegateCommand(
                () =>
                {
                    // Unlike the start trim, this sets an absolute length, and only SourceLength
                    // changes.
                    audioClip.SourceLength.Current = desiredLength;
                },
                () =>
                {
                    audioClip.SourceLength.Current = origLength;
                }) { HashTag = tag });

            if (append)
            {
                project.CommandBuffer.EndBlock();
            }
        }

        /// <summary>
        /// Builds the item for a recording in progress. It has a fixed start and a width that grows
        /// with the resource's Duration stream. It has no thumbs, no drag, no selection border and
        /// no cache subscription, and its Tag of -1 stands in place of a clip id.
        /// </summary>
        public static AudioClipViewParts BuildAudioRecordingView(IObservable<double> pixelsPerSecond, AudioRecordingState state)
        {
            var container = new ListBoxItem();
            container.Margin = new Thickness(0);
            container.Padding = new Thickness(0);
            container.Tag = -1;

            var containerGrid = new Grid();
            containerGrid.Height = 25;
            containerGrid.ClipToBounds = true;
            pixelsPerSecond.Select(pps => state.StartTime.TotalSeconds * pps).Subscribe(x => Canvas.SetLeft(container, x));
            state.Resource.Duration.CombineLatest(pixelsPerSecond, (duration, pps) => duration.TotalSeconds * pps).Subscribe(x => containerGrid.Width = x);

            var waveformImage = new WindowedImage();
            waveformImage.PageWidth = 256;
            waveformImage.PageHeight = 26;
            var imageProxy = new PagedImageProxy((buffer, xOffset, yOffset) =>
            {
                var startTime = TimeSpan.FromSeconds(xOffset / RenderPixelsPerSecond);
                // Summary indexes past the data recorded so far read as zero.
                DraviDor.NewAudio.WaveformRendering.FillWaveformBitmap(buffer, 0, buffer.Width, startTime, RenderPixelsPerSecond, index => (index < state.Resource.SummaryData.Count ? state.Resource.SummaryData[index] : (byte)0));
            });
            // The waveform source width grows with the recorded duration at render scale,
            // truncated to an int.
            state.Resource.Duration.Select(duration => duration.TotalSeconds * RenderPixelsPerSecond).Subscribe(x => imageProxy.SourceWidth = (int)x);
            imageProxy.SourceHeight = 25;
            waveformImage.Source = imageProxy;


            var bgRect = BuildAudioRecordingBackground();

            containerGrid.Children.Add(bgRect);
            containerGrid.Children.Add(waveformImage);
            container.Content = containerGrid;

            return new AudioClipViewParts { ListBoxItem = container, ImageProxy = imageProxy };
        }

        private static IObservable<bool> AudioClipIsAtStartExtent(AudioClip audioClip)
        {
            // True only when the clip starts exactly at the beginning of its source.
            return audioClip.SourceStart.Select(x => x == TimeSpan.Zero);
        }
        private static IObservable<bool> AudioClipIsAtEndExtent(AudioClip audioClip)
        {
            // The duration is read once when the stream is built, so later changes to it are not
            // seen.
            var duration = audioClip.Source.GetDuration();
            // This compares the clip's end in the source against the nullable duration, so it is
            // never true when the duration is unknown.
            return audioClip.SourceLength.CombineLatest(audioClip.SourceStart, (length, start) => start + length == duration);

        }

        /// <summary>
        /// The stroke starts black, and the selection handler in BuildAudioClipView swaps it.
        /// </summary>
        private static System.Windows.Shapes.Rectangle BuildAudioClipBackground()
        {
            var rect = new System.Windows.Shapes.Rectangle { Stroke = Brushes.Black, StrokeThickness = 1 };
            var fillBrush = new SolidColorBrush(Color.FromRgb(179, 165, 211));
            rect.Fill = fillBrush;
            return rect;
        }
        /// <summary>
        /// Same shape as the clip background, filled with a vertical gradient.
        /// </summary>
        private static System.Windows.Shapes.Rectangle BuildAudioRecordingBackground()
        {
            var rect = new System.Windows.Shapes.Rectangle { Stroke = Brushes.Black, StrokeThickness = 1 };
            var gradientBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops =
                    {
                        new GradientStop(Color.FromRgb(68, 215, 112), 0),
                        new GradientStop(Color.FromRgb(29, 218, 63), 0.45),
                        new GradientStop(Color.FromRgb(12, 211, 64), 0.55),
                        new GradientStop(Color.FromRgb(16, 215, 55), 1),
                    },
            };
            rect.Fill = gradientBrush;
            return rect;
        }
        private static IObservable<int> AudioWaveformWidth(AudioClip audioClip)
        {
            // The waveform width is the clip length at render scale, not at zoom scale, truncated
            // to whole pixels.
            return audioClip.SourceLength.Select(x => (int)(x.TotalSeconds * RenderPixelsPerSecond));
        }

        private static IObservable<double> AudioClipLeftOffset(IObservable<double> pixelsPerSecond, AudioClip audioClip)
        {
            // Left offset is start time times zoom, updated on changes to either.
            return audioClip.StartTime.CombineLatest(pixelsPerSecond, (startTime, pps) => startTime.TotalSeconds * pps);
        }
        private static IObservable<double> AudioClipWidth(IObservable<double> pixelsPerSecond, AudioClip audioClip)
        {
            // Clip width is length times zoom; for example, 3s at 100 pixels per second is 300.
            return audioClip.SourceLength.CombineLatest(pixelsPerSecond, (length, pps) => length.TotalSeconds * pps);
        }
	}
}
