/*
 * Keeps an audio track's ListBox in step with the track's clips and with a live recording on that
 * track. Build adds a view for each existing clip. It then watches the clip collection, adding
 * views for new clips and removing views whose Tag matches a removed clip's Id. A recording-state
 * subscription adds a recording item while this track is being recorded, and removes items tagged
 * -1 otherwise. Both watchers stop when the lifetime token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DraviDor.Model;
using DraviDor.View2;
using DraviDor.View2.Tracks;
using System.Reactive.Linq;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public static class AudioTrackController
    {
        public static void Build(CancellationToken lifetime, AudioTrack track, AudioTrackViewParts viewParts, int projectId,
            Project project, Clip clip, ApplicationModel appModel, IObservable<double> timelinePixelsPerSecond)
        {
            // The initial pass and the Add handler both use this, so both build clip views the
            // same way.
            Action<AudioClip> addClip = audioClip =>
            {
                // Build Audio Clip View
                var clipViewParts = BuildAudioTrack.BuildAudioClipView(audioClip.Id, audioClip, timelinePixelsPerSecond, appModel,
                    projectId, project, track.Id, track);

                // Add to ListBox
                viewParts.ListBox.Items.Add(clipViewParts.ListBoxItem);
            };

            // Check initial Audio Clips
            foreach (var existingClip in track.AudioClips)
            {
                addClip(existingClip);
            };

            // Watch for changes
            CollectionObserver.Watch(track.AudioClips, lifetime, change =>
            {
                // Only Add and Remove are handled. Replace, Move or Reset changes leave the
                // ListBox as it is.
                if (change.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // Check changes
                    foreach (var addedClip in change.NewItems)
                    {
                        addClip((AudioClip)addedClip);
                    }
                }
                else if (change.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    foreach (AudioClip audioClip in change.OldItems)
                    {
                        // Clip views are found by their Tag, compared as an int against the clip
                        // Id. A removed clip that has no view is skipped.
                        var elementToRemove = viewParts.ListBox.Items.Cast<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == audioClip.Id);
                        if (elementToRemove != null)
                        {
                            viewParts.ListBox.Items.Remove(elementToRemove);
                        }
                    }
                }
            });


            // Watch for Audio Recording
            appModel.Recording.RecordingState.Subscribe(state =>
            {
                // Any other state, whether no recording or a recording on another track, goes to
                // the else branch, which clears this track's recording items.
                if (state.HasValue && state.Value.Track.Id == track.Id)
                {
                    // Build Audio Clip View
                    var clipViewParts = BuildAudioTrack.BuildAudioRecordingView(timelinePixelsPerSecond, state.Value);
                    viewParts.ListBox.Items.Add(clipViewParts.ListBoxItem);
                }
                else
                {
                    // Recording items are recognised by Tag -1. ToList copies them first, so the
                    // ListBox is not changed while it is being enumerated.
                    foreach (var x in viewParts.ListBox.Items.OfType<ListBoxItem>().Where(x => (int)x.Tag == -1)
                            .ToList())
                    {
                        viewParts.ListBox.Items.Remove(x);
                    }
                }
            }, lifetime);
        }
    }
}
