// Stand-in for the vendor WPF library's About window settings.
namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// The texts the About window shows.
    /// </summary>
    public class AboutSettings
    {
        public string CompanyName { get; set; }

        public string ProgramName { get; set; }

        public string Version { get; set; }

        public string SalesEmail { get; set; }

        public string SalesPhone { get; set; }

        public string SupportEmail { get; set; }

        public string WebSite { get; set; }

        public string LicenseStatus { get; set; }
    }
}
