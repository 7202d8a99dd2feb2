/*
 * Sets up the main window's user control. After the XAML loads, it merges a style dictionary from
 * this assembly's resources and assigns background brushes looked up by key. It also gives the
 * navigation button a fixed black foreground. A small static class returns a black brush for menu
 * headers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DraviDor.Model;
using MvvmLib;
using System.Reactive;
using System.Reactive.Linq;
using DraviDor.Properties;
using DraviDor.ViewControllers;
using System.Drawing.Imaging;
using System.Windows.Threading;
using LorsaRix.Common;
using XamlTranslate;
using DraviDor.WpfHelpers;

namespace DraviDor.View3
{
    /// <summary>
    /// Interaction logic for MainWindowContent.xaml
    /// </summary>
    public partial class MainWindowContent : UserControl
    {
        public MainWindowContent()
        {
            // This must run first, because rootGrid, menuBorder and navButton are only assigned
            // once the XAML has loaded.
            InitializeComponent();

            AddDictionary("/View3/Style/DraviDor/NavButtonStyle.xaml");

            // The lookup runs after the dictionary is merged, so keys defined there can be found;
            // FindResource throws if neither this control nor its ancestors or application
            // resources hold the key.
            rootGrid.Background = (Brush)FindResource("ica2Background");
            menuBorder.Background = (Brush)FindResource("ica2MenuBackground");
            navButton.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void AddDictionary(String relativePath)
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = MakeRelativeUri(relativePath)
            });
        }

        private static Uri MakeRelativeUri(String relativePath)
        {
            // Builds a relative URI into this assembly's resources. For example, "/View3/x.xaml"
            // becomes "/DraviDor;component/View3/x.xaml", so the path must start with a
            // slash.
            return new Uri("/DraviDor;component" + relativePath, UriKind.Relative);
        }
    }

    public static class Skinning
    {
        public static Brush MenuHeaderForeground
        {
            // Each read builds a new brush, so callers never share or mutate a common instance.
            get { return new SolidColorBrush(Colors.Black); }
        }
    }
}
