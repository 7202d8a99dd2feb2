using DraviDor.ReactiveModel;
using DraviDor.Utility;
using System;

namespace DraviDor.Model
{
    /// <summary>
    /// The registration of this installation: the product key (null when none) and the start of the
    /// trial. The registration state is computed from both on every read, so it also follows the
    /// clock into an expired trial.
    /// </summary>
    public class RegistrationAppConfig
    {
        /// <summary>
        /// Null means no key. The registration dialog sets it after the key has been installed.
        /// </summary>
        public Value<ProductKey> CurrentProductKey { get; private set; }

        /// <summary>
        /// Listeners are told when the product key changes; Current is recomputed on each read.
        /// </summary>
        public IValueRead<RegistrationState> CurrentRegistrationState { get; private set; }

        /// <summary>
        /// When the trial began, in UTC.
        /// </summary>
        public DateTime TrialStartUtc { get; private set; }

        public RegistrationAppConfig(ProductKey productKey, DateTime trialStartUtc)
        {
            CurrentProductKey = new Value<ProductKey>(productKey);
            TrialStartUtc = trialStartUtc.ToUniversalTime();
            CurrentRegistrationState = new AnonymousValue<RegistrationState>(
                () => RegistrationStatus.GetState(this, CurrentProductKey.Current),
                (lifetime, handler) => CurrentProductKey.Listen(lifetime, handler));
        }

        public bool IsRegistered()
        {
            return RegistrationStatus.GetState(this, CurrentProductKey.Current) == RegistrationState.Registered;
        }
    }
}
