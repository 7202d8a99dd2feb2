/*
 * Signature reporting source track, dragged indices and the drop index after removal.
 */
using System.Collections.Generic;

namespace DraviDor.View2
{
    public delegate void FrameDragCompletedDelegate(int sourceTrackId, IEnumerable<int> sourceIndices, int dropIndexAfterRemove);
}
