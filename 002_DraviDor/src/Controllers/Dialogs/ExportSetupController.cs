/*
 * Fills the export setup view with format, size and output-type choices and picks defaults; on
 * export it hands the selected output index, size and format to the caller's callback.
 */
using System;
using System.Windows;

namespace DraviDor.Controllers.Dialogs
{
    using System.Threading;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;
    using XamlTranslate;

    public static class ExportSetupController
    {
        public static void BuildSetup(
            CancellationToken lifetime,
            ExportSetup setupView,
            Project project,
            Action cancel,
            Action<int, SizeViewModel, VideoTypeViewModel> export)
        {
            setupView.formats.Items.Add(
                new VideoTypeViewModel(
                        ExportVideoFormat.Asf,
                        TranslationManager.TranslateString("ExportWmvDescription")));
            setupView.formats.Items.Add(
                new VideoTypeViewModel(
                        ExportVideoFormat.UncompressedAvi,
                        TranslationManager.TranslateString("ExportAviDescription")));

            setupView.formats.SelectedIndex = 0;

            // Sizes keep the project's current aspect ratio: width is height times the ratio, then
            // rounded up to a multiple of four. For a 16 by 9 size, height 480 gives 853 with
            // remainder 1, so 856; height 240 gives 426, raised to 428.
            Action<int> generateSize = (height) =>
            {
                var size = project.AspectRatio.Current.AsSize();
                int width = (int)(height * size.Width / size.Height);

                const int dividableBy = 4; 
                int remainder = width % dividableBy;
                width += remainder != 0 ? dividableBy - remainder : 0;

                setupView.sizes.Items.Add(
                    new SizeViewModel(
                        width,
                        height));
            };

            generateSize(240);
            generateSize(480);
            generateSize(720);
            generateSize(1080);

            // Index 1 is the 480 entry, the second size added.
            setupView.sizes.SelectedIndex = 1;

            setupView.outputTypes.Items.Add(TranslationManager.TranslateString("ExportTypeSingleVideo"));
            setupView.outputTypes.Items.Add(TranslationManager.TranslateString("ExportTypeSeparateClips"));
            setupView.outputTypes.SelectedIndex = 0;

            // The selections are read at click time, so the callback sees the user's latest
            // choices; the output index follows the order of the two entries added just above.
            setupView.exportButton.WhenClicked(lifetime,
                () =>
                {
                    export(
                        setupView.outputTypes.SelectedIndex,
                        (SizeViewModel)setupView.sizes.SelectedItem,
                        (VideoTypeViewModel)setupView.formats.SelectedItem);
                });

            setupView.cancelButton.WhenClicked(lifetime, cancel);
        }
    }
}
