/*
 * Saves and restores the state kept between sessions, namely the open project's folder and the UI
 * language, through ApplicationStateSettings and the edition's AppStateFile. On load it picks the
 * first screen in this order: an importable package file passed in, then the last active project
 * if the library still lists it, then the project list, and finally a new project if the library
 * is empty.
 */
using System;
using System.IO;
using System.Linq;

namespace DraviDor.Model
{
    public static class ApplicationStateIO
    {
        public static void SaveAppState(ScreenState screenState)
        {
            // Stays null when no project is open, so no activeProject element is written.
            string activeProject = null;
            if (screenState.CurrentProject != null)
            {
                activeProject = screenState.CurrentProject.Folder;
            }

            ApplicationStateSettings.SaveUserSettings(
                new UserSettings(activeProject, screenState.ViewState.CurUILanguage.Current),
                ApplicationConstants.SkuSettings.AppStateFile);
        }

        public static void LoadAppState(ApplicationModel model, string fileToLoad)
        {
            var appStateOption = ApplicationStateSettings.LoadUserSettings(ApplicationConstants.SkuSettings.AppStateFile);
            ScreenState screenState = model.ScreenState;

            // Set UI Language
            if (appStateOption.IsSome) screenState.ViewState.CurUILanguage.Current = appStateOption.Value.UILanguage;

            // Open up and add assets to a project
            if (CanImportFile(fileToLoad))
            {
                // Clears the active track and switches to the project list so the import dialog
                // opens there with no track active.
                screenState.TabController.ChangeActiveTrack(null);
                screenState.ProjectsScreen();
                screenState.ShowDialog(ModalDialog.Import, fileToLoad);
            }
            // Open up the last opened project if it's valid
            else if (appStateOption.IsNone || !CanOpenProject(appStateOption.Value.ActiveProjectFolder, model))
            {
                if (model.Library.Previews.Any())
                {
                    model.ScreenState.ProjectsScreen();
                } else {
                    model.NewProject();
                }
            }
            else
            {
                // CanOpenProject has just confirmed that a preview with this folder exists, so
                // FirstOrDefault finds it.
                ProjectPreview toOpen = model.Library.Previews.FirstOrDefault(x => x.ProjectFolder == appStateOption.Value.ActiveProjectFolder);
                model.ScreenState.OpenProject(toOpen);
            }
        }

        private static Boolean CanImportFile(string filename)
        {
            // EndsWith compares case-sensitively with the current culture, so the extension must
            // match exactly, including case.
            return filename != null && filename.EndsWith(ApplicationConstants.PackageExtension) && File.Exists(filename);
        }

        private static Boolean CanOpenProject(string projectFolder, ApplicationModel model)
        {
            return projectFolder != null && model.Library.Previews.Any(x => x.ProjectFolder == projectFolder);
        }
    }
}
