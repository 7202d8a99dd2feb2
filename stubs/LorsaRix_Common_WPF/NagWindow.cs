// Stand-in for the vendor WPF library's unregistered-copy reminder window, built in code.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using LorsaRix.Licensing;

namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// Modal reminder that the copy is not registered. It shows the licensing library's status
    /// and trial length, offers Buy (opens the purchase address), Register (the registration
    /// window) and Continue.
    /// </summary>
    public class NagWindow : Window
    {
        private readonly LicensingLibrary library;
        private readonly string purchaseUrl;
        private readonly TextBlock statusText;

        public NagWindow(LicensingLibrary library, string purchaseUrl)
        {
            this.library = library;
            this.purchaseUrl = purchaseUrl;
            Title = "Unregistered copy";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 320 };
            statusText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
            panel.Children.Add(statusText);
            if (library != null && library.TrialDays > 0)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "The trial period is " + library.TrialDays + " days.",
                    Margin = new Thickness(0, 4, 0, 0)
                });
            }
            UpdateStatus();

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 12, 0, 0)
            };
            var buyButton = new Button { Content = "Buy", MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            buyButton.IsEnabled = !string.IsNullOrEmpty(purchaseUrl);
            buyButton.Click += (sender, e) => OpenPurchasePage();
            var registerButton = new Button { Content = "Register", MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            registerButton.IsEnabled = library != null;
            registerButton.Click += (sender, e) => Register();
            var continueButton = new Button { Content = "Continue", IsDefault = true, IsCancel = true, MinWidth = 75 };
            buttons.Children.Add(buyButton);
            buttons.Children.Add(registerButton);
            buttons.Children.Add(continueButton);
            panel.Children.Add(buttons);

            Content = panel;
        }

        private void UpdateStatus()
        {
            statusText.Text = library == null ? "This copy is not registered." : library.AdditionalInfo;
        }

        private void OpenPurchasePage()
        {
            try
            {
                Process.Start(new ProcessStartInfo(purchaseUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not open " + purchaseUrl + ": " + ex.Message, Title);
            }
        }

        private void Register()
        {
            var registrationWindow = new RegistrationWindow(library) { Owner = this };
            if (registrationWindow.ShowDialog() == true)
            {
                Close();
                return;
            }
            UpdateStatus();
        }
    }
}
