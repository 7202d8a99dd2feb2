/*
 * Creates and owns the application's long-lived services in dependency order. Rendering and audio
 * come first, then registration, then the project library rooted at the documents folder from
 * local settings, then screen state, recording, autosave and the live feed; the live feed's
 * capture module is also exposed directly. The constructor asks for registration when the product
 * is unregistered. Until the lifetime token is cancelled, it flushes the video, audio and waveform
 * caches whenever the projects screen is shown. LoadState and NewProject decide which project or
 * screen appears first.
 */
using DraviDor.Capture;
using DraviDor.Rendering;
using DraviDor.Logging;
using System;
using System.Threading;

namespace DraviDor.Model
{
    public class ApplicationModel
    {
        public MediaRendering MediaRendering { get; private set; }
        public MediaAudio MediaAudio { get; private set; }

        public RegistrationAppConfig RegistrationConfig { get; private set; }

        public ScreenState ScreenState { get; private set; }

        public ProjectsLibrary Library { get; private set; }

        public RecordingController Recording { get; private set; }
        public AutosaveController AutosaveController { get; private set; }
        public LiveFeedModel LiveFeedModel { get; private set; }
        public CaptureModule CaptureModule { get; private set; }
        
        public ApplicationModel(CancellationToken lifetime, bool forceSoftwareRendering, IntPtr renderWindowHandle, ILogger logger, string newProjectNameTemplate)
        {
            MediaRendering = new MediaRendering(renderWindowHandle, forceSoftwareRendering, logger);
            MediaAudio = new MediaAudio(logger);

            RegistrationConfig = RegistrationIO.LoadRegistration();

            // Reads ApplicationConstants.SkuSettings, so Init must have run first. The
            // DocumentsFolder from the settings file is made absolute before the library is
            // created on it.
            string rootFolder = DocumentPathParser.GetAbsolutePath(LocalSettings.FromFile(ApplicationConstants.SkuSettings.LocalSettingsFile).DocumentsFolder);
            Library = new ProjectsLibrary(rootFolder, this, newProjectNameTemplate, new ProjectPreviewRenderer(MediaRendering.RenderController));

            ScreenState = new ScreenState(Library, lifetime);
            Recording = new RecordingController(MediaAudio.AudioController, MediaAudio.AudioCaptureModule, ScreenState, lifetime);
            AutosaveController = new AutosaveController(ScreenState, Library);

            LiveFeedModel = new LiveFeedModel(ScreenState, logger, renderWindowHandle);
            CaptureModule = LiveFeedModel.CaptureModule;

            if (!RegistrationConfig.IsRegistered())
            {
                ScreenState.ShowDialog(ModalDialog.Registration);
            }

            ScreenState.ScreenType.Subscribe(x =>
            {
                if (x == AppScreenType.Projects)
                {
                    MediaRendering.VideoCache.Flush();
                    MediaAudio.AudioController.Flush();
                    MediaAudio.AudioSummaryCache.FlushCache();
                }
            }, lifetime);
        }

        public void LoadState(string fileToLoad)
        {
            ApplicationStateIO.LoadAppState(this, fileToLoad);
        }

        public void NewProject()
        {
            // Opens the project only if creation succeeds. On failure the Try's string side is
            // ignored and this method changes nothing.
            Try<ProjectPreview, string> newProject = Library.MakeNewProject(Library.MakeUniqueProjectName());
            if (newProject.Success)
            {
                ScreenState.OpenProject(newProject.Result);
            }
        }
    }
}
