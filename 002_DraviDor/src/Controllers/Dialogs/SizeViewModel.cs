namespace DraviDor.Controllers.Dialogs
{
    /// <summary>
    /// One export size in the setup list, shown as width x height.
    /// </summary>
    public class SizeViewModel
    {
        public SizeViewModel(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public override string ToString()
        {
            return Width + " x " + Height;
        }
    }
}
