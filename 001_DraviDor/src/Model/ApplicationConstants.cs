/*
 * Gathers fixed values used across the application, such as trial limits, file extensions,
 * autosave timing and the single-instance mutex name, together with the edition settings chosen at
 * startup. SkuSettings stays null until Init is called, so Init must run before any code reads it,
 * including ApplicationModel's constructor.
 */
using DraviDor.Logging;
using System;
using System.Security.Cryptography;

namespace DraviDor.Model
{
    public static class ApplicationConstants
    {
        public static readonly TimeSpan TrialTime = TimeSpan.FromDays(14000);
        public const int MaxTrialFrames = 100000;
        public const String PackageExtension = ".ica2project";
        public const String V1Extension = ".ksica";
        public const int FramesToReview = 6;
        public const int MaxAutosaveFails = 3;
        public static readonly string RegisterProductExe = PathHelper.ExeRelative("RegisterProduct.exe");
        public static readonly TimeSpan AutosaveInterval = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan AutosaveRetryInterval = TimeSpan.FromSeconds(5);
        public const double WaveSummaryPixelsPerSecond = 1600;
        public const string SingleInstanceMutexId = "{AD397FA9-3C5E-4631-B56E-53F77354CCA7}";

        public static AppSkuSettings SkuSettings { get; private set; }
        public static void Init(AppSkuSettings skuSettings)
        {
            SkuSettings = skuSettings;
        }
    }
}
