// Stand-in for the vendor licensing library; it always refuses: no key is accepted and the user is never licensed.
namespace LorsaRix.Licensing
{
    /// <summary>
    /// Licence check for one product. This stand-in has no licence store and accepts no key, so
    /// every check fails and LicensedUser stays false.
    /// </summary>
    public class LicensingLibrary
    {
        private readonly string productName;

        /// <summary>
        /// productKey names the product and its major version (e.g. "DraviDor-V3-SD"). Only the
        /// product name is kept (for the status line); with no licence store, the key, the web
        /// site and the last two arguments (passed empty by the program) have no use here.
        /// </summary>
        public LicensingLibrary(string productKey, string productName, string webSite, string reserved1, string reserved2)
        {
            this.productName = productName ?? string.Empty;
            AdditionalInfo = "Unregistered copy.";
        }

        /// <summary>
        /// Length of the trial period in days.
        /// </summary>
        public int TrialDays { get; set; }

        /// <summary>
        /// Always false: this stand-in never finds a licence.
        /// </summary>
        public bool LicensedUser
        {
            get { return false; }
        }

        /// <summary>
        /// The licence text; null because there is never a licence.
        /// </summary>
        public string License
        {
            get { return null; }
        }

        /// <summary>
        /// Status line for the About window.
        /// </summary>
        public string AdditionalInfo { get; private set; }

        /// <summary>
        /// Checks the licence and refreshes AdditionalInfo. Always returns false (not licensed).
        /// </summary>
        public bool CheckLicense()
        {
            AdditionalInfo = productName.Length == 0
                ? "Unregistered copy."
                : productName + ": unregistered copy.";
            return false;
        }
    }
}
