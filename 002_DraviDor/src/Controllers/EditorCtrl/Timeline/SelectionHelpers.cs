/*
 * Filters changes to the shared timeline selection down to a single track and passes the added and
 * removed objects, cast to T, to a callback until the lifetime ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DraviDor.Model;
using System.Windows.Controls;
using System.Threading;
using DraviDor.ReactiveModel;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public static class SelectionHelpers
    {
        public static void WatchChanges<T>(CancellationToken lifetime, ViewState viewState, Track track, Action<IEnumerable<T>, IEnumerable<T>> changes)
        {
            viewState.SelectedTimelineItems.ChangesOut.Subscribe(delta =>
                {
                    var deltaForTrack = delta.Where(x => ((SelectedTimelineObject)x).Track == track);

                    // The cast to T throws if this track's selection holds other object types.
                    // Note that the callback receives the added items first, then the removed
                    // ones.
                    var removedItemsOfType = deltaForTrack.RemovedItems.OfType<SelectedTimelineObject>().Select(x => (T)x.Object);
                    var addedItemsOfType = deltaForTrack.AddedItems.OfType<SelectedTimelineObject>().Select(x => (T)x.Object);

                    changes(addedItemsOfType, removedItemsOfType);
                }, lifetime);
        }
    }
}
