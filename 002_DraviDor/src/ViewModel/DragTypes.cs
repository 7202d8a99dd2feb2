/*
 * Kinds of drag payload; ImportedAudioClip is the only member defined.
 */
namespace DraviDor.ViewModel
{
    public enum DragTypes
    {
        ImportedAudioClip
    }
}
