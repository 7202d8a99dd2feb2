// Stand-in for the vendor licensing library's application settings; the program starts and stays in trial mode.
namespace LorsaRix.Licensing
{
    /// <summary>
    /// One shared instance holding whether the program runs in trial mode. It starts true; only
    /// a successful licence check or registration would clear it, and the stand-in licensing
    /// never grants one.
    /// </summary>
    public class ApplicationSettings
    {
        private static readonly ApplicationSettings instance = new ApplicationSettings();

        private ApplicationSettings()
        {
            IsTrialMode = true;
        }

        public static ApplicationSettings Instance
        {
            get { return instance; }
        }

        public bool IsTrialMode { get; set; }
    }
}
