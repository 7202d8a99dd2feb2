/*
 * Shows modal open-file dialogs for choosing a single video or image file and returns the chosen
 * path, or null when the user cancels.
 */
using System;
using Microsoft.Win32;

namespace DraviDor.ViewModel
{
    public static class Dialogs
    {
        public static string ShowImportVideoDialog()
        {
            //Show dialog
            string filter = "*.wmv";
            var description = "Video files";
            // With the values above this yields "Video files (*.wmv)|*.wmv": a display label, then
            // the pattern that is applied.
            string dialogFilter = String.Format("{0} ({1})|{1}", description, filter);

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = dialogFilter;
            dialog.FilterIndex = 1;
            dialog.Multiselect = false;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() == true) {
                return dialog.FileName;
            } else {
                return null;
            }
        }

        public static string ShowImportImageDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image files|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            dialog.FilterIndex = 1;
            if (dialog.ShowDialog() == true) {
                return dialog.FileName;
            }
            return null;
        }
    }
}
