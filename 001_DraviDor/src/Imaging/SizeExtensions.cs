using System.Windows;

namespace DraviDor.Imaging
{
    public static class SizeExtensions
    {
        /// <summary>
        /// The largest size with the aspect of aspect that fits inside size: 640x480 shrunk to
        /// 16:9 gives 640x360.
        /// </summary>
        public static Size ShrinkToAspect(this Size size, Size aspect)
        {
            if (!HasArea(size) || !HasArea(aspect))
                return size;

            double ratio = aspect.Width / aspect.Height;
            if (size.Width / size.Height > ratio)
                return new Size(size.Height * ratio, size.Height);
            return new Size(size.Width, size.Width / ratio);
        }

        /// <summary>
        /// The smallest size with the aspect of aspect that covers size: 640x360 grown to 4:3
        /// gives 640x480.
        /// </summary>
        public static Size GrowToAspect(this Size size, Size aspect)
        {
            if (!HasArea(size) || !HasArea(aspect))
                return size;

            double ratio = aspect.Width / aspect.Height;
            if (size.Width / size.Height > ratio)
                return new Size(size.Width, size.Width / ratio);
            return new Size(size.Height * ratio, size.Height);
        }

        private static bool HasArea(Size size)
        {
            return !size.IsEmpty && size.Width > 0 && size.Height > 0;
        }
    }
}
