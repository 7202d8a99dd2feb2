using System;
using System.IO;
using System.Xml.Linq;
using DraviDor.Model;
using DraviDor.Utility;
using Xunit;

namespace DraviDor.Tests
{
    // Tests that set the edition settings run one at a time.
    [Collection("EditionSettings")]
    public class RegistrationTests
    {
        [Fact]
        public void WithoutKeyTheTrialRunsAndThenExpires()
        {
            var fresh = new RegistrationAppConfig(null, DateTime.UtcNow);
            Assert.Equal(RegistrationState.InTrial, fresh.CurrentRegistrationState.Current);
            Assert.False(fresh.IsRegistered());
            // A trial started just now reports its whole days minus one: a 30-day TrialTime would
            // report 29.
            Assert.Equal((int)ApplicationConstants.TrialTime.TotalDays - 1, RegistrationStatus.TrialDaysLeft(fresh));

            // This start is a full day past the end, so expiry does not hinge on rounding at the
            // boundary.
            var old = new RegistrationAppConfig(null, DateTime.UtcNow - ApplicationConstants.TrialTime - TimeSpan.FromDays(1));
            Assert.Equal(RegistrationState.TrialExpired, old.CurrentRegistrationState.Current);
            Assert.Equal(0, RegistrationStatus.TrialDaysLeft(old));
        }

        [Fact]
        public void AStartInTheFutureDoesNotLengthenTheTrial()
        {
            // A start 30 days ahead must not add days. The whole TrialTime is the cap.
            var config = new RegistrationAppConfig(null, DateTime.UtcNow + TimeSpan.FromDays(30));
            Assert.Equal((int)ApplicationConstants.TrialTime.TotalDays, RegistrationStatus.TrialDaysLeft(config));
        }

        [Fact]
        public void AMissingFileStartsTheTrialOnceAndAnUnreadableKeyDoesNotRegister()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(folder, "registration.xml");
            // AppSkuSettings has a non-public constructor, so reflection builds one.
            var settings = (AppSkuSettings)Activator.CreateInstance(typeof(AppSkuSettings), true);
            typeof(AppSkuSettings).GetProperty("LocalRegistrationFile").SetValue(settings, file);
            // A fresh random GUID is the only key GUID, so the edition accepts no key made for
            // another.
            typeof(AppSkuSettings).GetProperty("RegistrationKeyGuids").SetValue(settings, new[] { Guid.NewGuid() });
            // Init sets process-wide edition settings, which is why this class shares the
            // EditionSettings collection.
            ApplicationConstants.Init(settings);
            try
            {
                // The file does not exist yet. Loading starts the trial and writes trialStart to
                // it.
                var first = RegistrationIO.LoadRegistration();
                Assert.Equal(RegistrationState.InTrial, first.CurrentRegistrationState.Current);
                Assert.NotNull(XDocument.Load(file).Root.Element("trialStart"));

                var root = XDocument.Load(file).Root;
                // A productKey that cannot be read loads as null and does not throw.
                root.SetElementValue("productKey", "not a key");
                root.Save(file);
                var second = RegistrationIO.LoadRegistration();

                Assert.Null(second.CurrentProductKey.Current);
                Assert.False(second.IsRegistered());

                // A key of the right form that this edition does not accept leaves the trial running.
                second.CurrentProductKey.Current = new ProductKey(1, 2);
                Assert.Equal(RegistrationState.InTrial, second.CurrentRegistrationState.Current);
                // The trial start written on the first load is read back; it is not restarted.
                Assert.Equal(first.TrialStartUtc, second.TrialStartUtc);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
