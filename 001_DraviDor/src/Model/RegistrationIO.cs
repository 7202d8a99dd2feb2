using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace DraviDor.Model
{
    /// <summary>
    /// Reads the registration file named by ApplicationConstants.SkuSettings.LocalRegistrationFile.
    /// The file is written by the elevated registration helper; the program adds the trial start
    /// when the file has none:
    /// <code>
    /// &lt;registration&gt;
    ///   &lt;productKey&gt;XXXX-XXXX-XXXX-XXXX&lt;/productKey&gt;
    ///   &lt;trialStart&gt;2024-01-31T12:00:00Z&lt;/trialStart&gt;
    /// &lt;/registration&gt;
    /// </code>
    /// Both elements are optional. The key is read as ProductKey.TryParse reads it; the trial start
    /// is an XML (ISO 8601) date and time.
    /// </summary>
    public static class RegistrationIO
    {
        /// <summary>
        /// A missing or unreadable file gives no key and a trial starting now. A missing, unreadable
        /// or future trial start also gives now, and that start is written to the file so that the
        /// trial does not begin again at the next run.
        /// </summary>
        public static RegistrationAppConfig LoadRegistration()
        {
            string file = ApplicationConstants.SkuSettings.LocalRegistrationFile;
            DateTime now = DateTime.UtcNow;
            ProductKey productKey = null;
            DateTime trialStart = now;
            bool trialStartStored = false;

            if (File.Exists(file))
            {
                try
                {
                    XElement root = XDocument.Load(file).Element("registration");

                    XElement keyElement = root.Element("productKey");
                    ProductKey parsedKey;
                    if (keyElement != null && ProductKey.TryParse(keyElement.Value.Trim(), out parsedKey))
                    {
                        productKey = parsedKey;
                    }

                    XElement trialStartElement = root.Element("trialStart");
                    if (trialStartElement != null)
                    {
                        DateTime storedStart = XmlConvert.ToDateTime(trialStartElement.Value.Trim(), XmlDateTimeSerializationMode.Utc);
                        // A start in the future would lengthen the trial, so it counts as now.
                        if (storedStart < now)
                        {
                            trialStart = storedStart;
                            trialStartStored = true;
                        }
                    }
                }
                catch (Exception)
                {
                    productKey = null;
                    trialStart = now;
                }
            }

            if (!trialStartStored)
            {
                StoreTrialStart(file, trialStart);
            }

            return new RegistrationAppConfig(productKey, trialStart);
        }

        /// <summary>
        /// Keeps the file's other elements; a file that cannot be read or written is left as it is.
        /// </summary>
        private static void StoreTrialStart(string file, DateTime trialStart)
        {
            try
            {
                XElement root = File.Exists(file) ? XDocument.Load(file).Element("registration") : new XElement("registration");
                root.SetElementValue("trialStart", XmlConvert.ToString(trialStart, XmlDateTimeSerializationMode.Utc));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                root.Save(file);
            }
            catch (Exception)
            {
            }
        }
    }
}
