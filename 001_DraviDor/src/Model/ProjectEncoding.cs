/*
 * Converts aspect ratios to and from the lowercase names used when a project is encoded.
 */
namespace DraviDor.Model
{
    public static class ProjectEncoding
    {
        public static string EncodeAspect(AspectRatio aspectRatio)
        {
            switch(aspectRatio)
            {
                case AspectRatio.Standard:
                    return "standard";
                case AspectRatio.Wide:
                    return "wide";
                case AspectRatio.Cinema:
                    return "cinema";
                // Values outside the three named ones are written as standard.
                default:
                    return "standard";
            }
        }

        public static AspectRatio DecodeAspect(string aspectString)
        {
            switch (aspectString)
            {
                case "standard":
                    return AspectRatio.Standard;
                case "wide":
                    return AspectRatio.Wide;
                case "cinema":
                    return AspectRatio.Cinema;
                // Matching is case-sensitive, and unknown or null text reads as Standard.
                default:
                    return AspectRatio.Standard;
            }
        }
    }
}
