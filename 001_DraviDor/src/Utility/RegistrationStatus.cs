using DraviDor.Model;
using System;
using System.Linq;

namespace DraviDor.Utility
{
    /// <summary>
    /// Decides the registration state: a key valid for one of this edition's GUIDs registers the
    /// product; otherwise the trial runs for ApplicationConstants.TrialTime from its start.
    /// </summary>
    public static class RegistrationStatus
    {
        public static RegistrationState GetState(RegistrationAppConfig config, ProductKey key)
        {
            if (key != null && ApplicationConstants.SkuSettings.RegistrationKeyGuids.Any(key.IsValid))
            {
                return RegistrationState.Registered;
            }

            if (TimeInTrial(config) < ApplicationConstants.TrialTime)
            {
                return RegistrationState.InTrial;
            }

            return RegistrationState.TrialExpired;
        }

        /// <summary>
        /// Whole days left in the trial, rounded down; 0 once it has run out.
        /// </summary>
        public static int TrialDaysLeft(RegistrationAppConfig config)
        {
            TimeSpan left = ApplicationConstants.TrialTime - TimeInTrial(config);
            if (left <= TimeSpan.Zero)
            {
                return 0;
            }
            return (int)Math.Floor(left.TotalDays);
        }

        /// <summary>
        /// Never negative, so a clock set back can't make the trial longer than TrialTime.
        /// </summary>
        private static TimeSpan TimeInTrial(RegistrationAppConfig config)
        {
            TimeSpan elapsed = DateTime.UtcNow - config.TrialStartUtc;
            return elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed;
        }
    }
}
