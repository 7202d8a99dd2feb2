/*
 * Wraps the licensing library for the application, building a new library instance, keyed by the
 * major version, on each call. CheckLicense clears trial mode for a licensed user; otherwise it
 * shows the nag dialog, requests shutdown if a second check still fails, and keeps the library's
 * licence string. Register clears trial mode when the registration dialog returns true, and
 * GetLicenseInfo returns the extra text from a fresh check.
 */
using System;
using System.Windows;
using LorsaRix_Common_WPF;
using LorsaRix.Licensing;
using System.Reflection;

namespace WpfApp1
{
    static class LicenseManager
    {
        #region public API

        /// <summary>
        /// Set only on the unlicensed path of CheckLicense; it stays null when the first check
        /// finds a licensed user.
        /// </summary>
        private static string _license;
        public static string License
        {
            get { return _license; }
        }

        public static void Register(Window parentWindow)
        {
            var registrationWindow = new RegistrationWindow(CreateLicensingLibrary());
            registrationWindow.Owner = parentWindow;
            bool? didRegister = registrationWindow.ShowDialog();

            // ShowDialog returns a nullable bool and only an explicit true counts; false,
            // including a dialog closed without a result, leaves trial mode as it was.
            if (didRegister == true)
            {
                ApplicationSettings.Instance.IsTrialMode = false;
            }
        }

        public static void CheckLicense(Window parentWindow)
        {
            var licensingLibrary = CreateLicensingLibrary();

            licensingLibrary.CheckLicense();

            if (licensingLibrary.LicensedUser)
            {
                ApplicationSettings.Instance.IsTrialMode = false;
            }
            else
            {
                var nagger = new NagWindow(licensingLibrary, "http://www.vendor.example");
                nagger.Owner = parentWindow;
                nagger.ShowDialog();

                if (licensingLibrary.CheckLicense() == false)
                {
                    // Shutdown neither throws nor returns early, so the lines below still run
                    // before the application exits.
                    Application.Current.Shutdown();
                }

                if (licensingLibrary.LicensedUser)
                {
                    ApplicationSettings.Instance.IsTrialMode = false;
                }

                _license = licensingLibrary.License;
            }
        }

        public static string GetLicenseInfo()
        {
            var licensingLibrary = CreateLicensingLibrary();
            licensingLibrary.CheckLicense();
            return licensingLibrary.AdditionalInfo;
        }

        #endregion

        #region implementation

        private static LicensingLibrary CreateLicensingLibrary()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // The product key carries only the major version, so version 3.1 gives
            // "DraviDor-V3-SD" and minor releases share a licence.
            return new LicensingLibrary(string.Format(
                            "DraviDor-V{0}-SD", version.Major.ToString()),
                            "DraviDor", "http://www.vendor.example", string.Empty, string.Empty)
            {
                TrialDays = int.Parse("30")
            };
        }

        #endregion
    }
}
