/*
 * Mutable data for composing output: one or two frame locations and, while isInTransition is set,
 * a transition type and a value t.
 */
namespace DraviDor.Model
{
    public class FrameComposition
    {
        public FrameComposition() 
        { 
        
        }

        public bool isInTransition = false;
        public FrameLocation frame1 = null;
        public FrameLocation frame2 = null;
        public TransitionType transition = TransitionType.None;
        public double t = 0.0;

    }
}
