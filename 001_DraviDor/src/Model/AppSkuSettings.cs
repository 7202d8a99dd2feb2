/*
 * Holds the per-edition values the application uses to name itself, accept registration keys, and
 * locate its state, settings, registration, log and manual files. The private constructor and
 * private setters mean instances come only from the three static factories and cannot change once
 * returned. Each factory sets every property, building most paths through PathHelper under an
 * edition-specific subfolder. ApplicationConstants.Init takes one of these instances and exposes
 * it as SkuSettings.
 */
using System;

namespace DraviDor.Model
{
    public class AppSkuSettings
    {
        public String ApplicationTitle { get; private set; }
        /// <summary>
        /// An edition may accept several registration key GUIDs. The second factory lists two, and
        /// the first of them is the same value the first factory uses.
        /// </summary>
        public Guid[] RegistrationKeyGuids { get; private set; }
        public String DefaultDocumentsFolder { get; private set; }
        public String AppStateFile { get; private set; }
        public String LocalSettingsFile { get; private set; }
        public String LocalRegistrationFile { get; private set; }
        public String UpdateId { get; private set; }
        public String LogDirectory { get; private set; }
        public String LogPrefix { get; private set; }
        public String ErrorReportingAppName { get; private set; }
        public string ManualPath { get; private set; }

        public static AppSkuSettings ICA2Settings()
        {
            AppSkuSettings settings = new AppSkuSettings();

            settings.ApplicationTitle = "DraviDor";
            settings.RegistrationKeyGuids = new Guid[] {
                new Guid("{B19912E3-AB9D-4335-9EFA-7028906AA496}")
            };
            // Unlike the other paths, this one is not resolved here. It keeps a $(MyDocuments)
            // token to be expanded later.
            settings.DefaultDocumentsFolder = @"$(MyDocuments)\DraviDor Projects\";
            // Per-user state goes under the roaming ApplicationData folder. Settings and
            // registration go under CommonApplicationData, which all users of the machine share,
            // and logs go under LocalApplicationData.
            settings.AppStateFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.ApplicationData, @"TalnoRen\DraviDor\appstate.xml");
            settings.LocalSettingsFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\DraviDor\settings.xml");
            settings.LocalRegistrationFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\DraviDor\registration.xml");
            settings.UpdateId = "PC_ICA2";
            settings.LogDirectory = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.LocalApplicationData, @"TalnoRen\DraviDor\log");
            settings.LogPrefix = "ica2";
            settings.ErrorReportingAppName = "DraviDor";
            // Resolved to a file next to the executable.
            settings.ManualPath = PathHelper.ExeRelative("DraviDorManual.pdf");

            return settings;
        }

        public static AppSkuSettings AnimateItSettings()
        {
            AppSkuSettings settings = new AppSkuSettings();

            settings.ApplicationTitle = "Animate It";
            settings.RegistrationKeyGuids = new Guid[] {
                new Guid("{B19912E3-AB9D-4335-9EFA-7028906AA496}"),
                new Guid("{A8B48B42-096F-41F5-AE60-DD6ADDADFFCB}"),
            };
            settings.DefaultDocumentsFolder = @"$(MyDocuments)\Animate It Projects\";
            settings.AppStateFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.ApplicationData, @"TalnoRen\Animate It\appstate.xml");
            settings.LocalSettingsFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\Animate It\settings.xml");
            settings.LocalRegistrationFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\Animate It\registration.xml");
            settings.UpdateId = "PC_ANIMATEIT";
            settings.LogDirectory = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.LocalApplicationData, @"TalnoRen\Animate It\log");
            settings.LogPrefix = "animate-it";
            settings.ErrorReportingAppName = "AnimateIt";
            settings.ManualPath = PathHelper.ExeRelative("AnimateItManual.pdf");

            return settings;
        }

        public static AppSkuSettings FundaSettings()
        {
            AppSkuSettings settings = new AppSkuSettings();

            settings.ApplicationTitle = "FUNDAnimate";
            settings.RegistrationKeyGuids = new Guid[] {
                new Guid("{63545be9-c12b-4a40-b7ff-eeca24109fd4}"),
            };
            settings.DefaultDocumentsFolder = @"$(MyDocuments)\FUNDAnimate Projects\";
            settings.AppStateFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.ApplicationData, @"TalnoRen\FUNDAnimate\appstate.xml");
            settings.LocalSettingsFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\FUNDAnimate\settings.xml");
            settings.LocalRegistrationFile = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.CommonApplicationData, @"TalnoRen\FUNDAnimate\registration.xml");
            settings.UpdateId = "PC_FUNDAnimate";
            settings.LogDirectory = PathHelper.SpecialFolderRelative(Environment.SpecialFolder.LocalApplicationData, @"TalnoRen\FUNDAnimate\log");
            settings.LogPrefix = "fundanimate";
            settings.ErrorReportingAppName = "FUNDAnimate";
            // This edition sets its manual to a web address rather than a file beside the
            // executable, so anything reading ManualPath must handle either a local path or a URL.
            settings.ManualPath = "http://lorsarix.example/";

            return settings;
        }

        /// <summary>
        /// Private so the factories are the only way to create an instance.
        /// </summary>
        private AppSkuSettings() { }
    }
}
