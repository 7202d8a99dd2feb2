// Stand-in for the vendor WPF library's About window, built in code.
using System.Windows;
using System.Windows.Controls;

namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// Modal window listing the program, version, contacts and licence status; OK closes it.
    /// Empty texts are left out.
    /// </summary>
    public class AboutWindow : Window
    {
        public AboutWindow(AboutSettings settings)
        {
            settings = settings ?? new AboutSettings();
            Title = "About " + (settings.ProgramName ?? string.Empty);
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 280 };
            AddLine(panel, settings.ProgramName, null, FontWeights.Bold);
            AddLine(panel, settings.Version, null, FontWeights.Normal);
            AddLine(panel, settings.CompanyName, null, FontWeights.Normal);
            AddLine(panel, settings.WebSite, "Web site: ", FontWeights.Normal);
            AddLine(panel, settings.SalesEmail, "Sales: ", FontWeights.Normal);
            AddLine(panel, settings.SalesPhone, "Phone: ", FontWeights.Normal);
            AddLine(panel, settings.SupportEmail, "Support: ", FontWeights.Normal);
            AddLine(panel, settings.LicenseStatus, "Licence: ", FontWeights.Normal);

            // The window is shown with ShowDialog, where a cancel button closes it (also on Esc).
            var okButton = new Button
            {
                Content = "OK",
                IsDefault = true,
                IsCancel = true,
                MinWidth = 75,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            panel.Children.Add(okButton);

            Content = panel;
        }

        private static void AddLine(Panel panel, string text, string label, FontWeight weight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            panel.Children.Add(new TextBlock
            {
                Text = (label ?? string.Empty) + text,
                FontWeight = weight,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 480,
                Margin = new Thickness(0, 2, 0, 2)
            });
        }
    }
}
