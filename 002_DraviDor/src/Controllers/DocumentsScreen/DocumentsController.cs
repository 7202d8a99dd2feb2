/*
 * Drives the project documents screen. It builds one list item and item controller per library
 * preview, rebuilds them whenever the library reports a change, and keeps the project buttons
 * enabled only while an item is selected. Buttons, double-click and keys all act on the selected
 * item, which is recovered from the Tag of its list container. Opening, importing, sharing and
 * exporting go through the screen state, while delete goes straight to the library after a
 * confirmation prompt.
 */
namespace DraviDor.Controllers.DocumentsScreen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using DraviDor.Model;
    using DraviDor.View3;
    using DraviDor.WpfHelpers;
    using Microsoft.Win32;
    using XamlTranslate;
    using MessageBox = System.Windows.MessageBox;

    public class DocumentsController
    {
        private readonly CancellationToken lifetime;
        private readonly ApplicationModel appModel;
        private readonly AppQueries queries;
        private readonly DocumentsView view;

        public DocumentsController(
            CancellationToken lifetime, 
            ApplicationModel appModel,
            AppCommands commands,
            AppQueries queries,
            DocumentsView view)
        {
            this.lifetime = lifetime;
            this.appModel = appModel;
            this.queries = queries;
            this.view = view; 

            // These two are shared by the refresh action and the handlers below; the source is
            // replaced on each refresh, and the closure always reads its current value.
            var documentControllers = new List<DocumentItemController>();
            var docItemLifetimes = new CancellationTokenSource();

            System.Action refreshPreviews = () =>
            {
                // Cancelling the old token ends the subscriptions the previous item controllers
                // made with it, before they are dropped and new ones are built.
                docItemLifetimes.Cancel();
                docItemLifetimes = new CancellationTokenSource();
                documentControllers.Clear();

                view.documentList.Items.Clear();

                foreach (var preview in appModel.Library.Previews)
                {
                    // The preview is stored in the Tag so SelectedProject can map a selected
                    // container back to its project.
                    var itemContainer = new ListViewItem {Tag = preview};
                    var itemView = new DocumentItemView();

                    itemContainer.Content = itemView;

                    var itemController = new DocumentItemController(
                        docItemLifetimes.Token,
                        preview,
                        itemContainer,
                        itemView,
                        appModel,
                        queries);

                    documentControllers.Add(itemController);
                    view.documentList.Items.Add(itemContainer);
                }
            };

            appModel.Library.PreviewsChanged.Subscribe(
                _ => refreshPreviews(),
                lifetime);

            // Fills the list once now so it shows the library's current previews when the screen
            // opens.
            refreshPreviews();

            var projectButtons = new FrameworkElement[]
            {
                view.openProjectButton,
                view.shareProjectButton,
                view.exportButton,
                view.renameButton,
                view.deleteButton
            };

            // SelectedIndex is -1 when nothing is selected, which disables all five project
            // buttons.
            BindingListener.TrackValue(lifetime, view.documentList, Selector.SelectedIndexProperty, (int selection) =>
            {
                var isSomethingSelected = selection >= 0;
                foreach (var button in projectButtons)
                {
                    button.IsEnabled = isSomethingSelected;
                }
            });

            view.newProjectButton.WhenClicked(lifetime, () =>
            {
                appModel.NewProject();
            });

            view.importProjectButton.WhenClicked(lifetime, () =>
            {
                var importFileDialog = GetImportFileDialog();

                // ShowDialog returns true only when a file was chosen, and that path becomes the
                // Import dialog's argument.
                if (importFileDialog.ShowDialog() == true)
                {
                    appModel.ScreenState.ShowDialog(ModalDialog.Import, importFileDialog.FileName);
                }
            });

            view.openProjectButton.WhenClicked(lifetime, () =>
            {
                OpenSelected();
            });

            view.shareProjectButton.WhenClicked(lifetime, () =>
            {
                if (SelectedProject != null)
                {
                    var saveFileDialog = GetShareDialog(SelectedProject.ProjectName);

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // The value SavePackage returns is passed as the Share dialog's argument.
                        var future = SelectedProject.SavePackage(saveFileDialog.FileName);
                        appModel.ScreenState.ShowDialog(ModalDialog.Share, future);
                    }
                }
            });

            view.exportButton.WhenClicked(lifetime, () =>
            {
                if (SelectedProject != null)
                {
                    Clip currentClip;

                    // The selected project is opened through the library to get a Project, which
                    // the Export dialog takes as its argument; the current clip it returns is not
                    // used here.
                    var project = appModel.Library.OpenProject(SelectedProject, out currentClip);

                    appModel.ScreenState.ShowDialog(ModalDialog.Export, project);
                }
            });

            view.renameButton.WhenClicked(lifetime, () =>
            {
                RenameSelected(documentControllers);
            });

            view.deleteButton.WhenClicked(lifetime, () =>
            {
                ShowDeletePrompt();
            });

            WpfEventObserver.MouseDoubleClick(lifetime, view.documentList, (MouseEventArgs args) =>
            {
                OpenSelected();
            });

            // Delete and Backspace both prompt for deletion, Enter opens and F2 renames; handled
            // keys are marked so later handlers treat them as done.
            WpfEventObserver.KeyDown(lifetime, view, (KeyEventArgs args) =>
            {
                if (args.Key == Key.Delete || args.Key == Key.Back)
                {
                    ShowDeletePrompt();
                    args.Handled = true;
                }
                else if (args.Key == Key.Return)
                {
                    OpenSelected();
                    args.Handled = true;
                }
                else if (args.Key == Key.F2)
                {
                    RenameSelected(documentControllers);
                    args.Handled = true;
                }
            });
        }

        /// <summary>
        /// Null when nothing is selected or when the selected item's Tag is not a ProjectPreview.
        /// </summary>
        private ProjectPreview SelectedProject
        {
            get
            {
                if (view.documentList.SelectedItem == null)
                {
                    return null;
                }

                return ((FrameworkElement)view.documentList.SelectedItem).Tag as ProjectPreview;
            }
        }

        private void OpenSelected()
        {
            if (SelectedProject != null)
            {
                appModel.ScreenState.OpenProject(SelectedProject);
            }
        }

        /// <summary>
        /// Finds the item controller built for the selected preview and starts its rename; nothing
        /// happens if no item matches.
        /// </summary>
        public void RenameSelected(IEnumerable<DocumentItemController> documentControllers)
        {
            if (SelectedProject != null)
            {
                var itemController = documentControllers.FirstOrDefault(x => x.ProjectPreview == SelectedProject);
                if (itemController != null)
                {
                    itemController.StartRename();
                }
            }
        }

        private void ShowDeletePrompt()
        {
            // The prompt comes first, and the selection is checked only after Yes, so answering No
            // never touches the library.
            if (MessageBox.Show(
                    "Are you sure you want to delete this project?",
                    "Confirm delete",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (SelectedProject != null)
                {
                    appModel.Library.DeleteProject(SelectedProject);
                }
            }
        }

        private static OpenFileDialog GetImportFileDialog()
        {
            // The filter has one entry, translated text followed by "|*.ica2project;*.ksica", so
            // both extensions show together, and FilterIndex 1 picks that first entry.
            return new OpenFileDialog
                   {
                       Filter = string.Format(TranslationManager.TranslateString("ProjectsImportDescription") +
                                              "|*{0};*{1}",
                                              ".ica2project",
                                              ".ksica"),
                       FilterIndex = 1
                   };
        }

        private static SaveFileDialog GetShareDialog(string defaultName)
        {
            // Pre-fills the project's name and defaults to the .ica2project extension, the first
            // of the two the import dialog accepts.
            return new SaveFileDialog
                   {
                       FileName = defaultName,
                       DefaultExt = ".ica2project",
                       Filter =
                           ApplicationConstants.SkuSettings.ApplicationTitle + " " +
                           TranslationManager.TranslateString("ProjectsShareDescription") + "|*" +
                           ".ica2project"
                   };
        }
    }
}
