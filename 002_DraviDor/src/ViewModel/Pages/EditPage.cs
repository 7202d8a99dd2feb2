/*
 * Drives the clip edit page: it shows the effective frame rate text, two-way binds the clip's
 * frame multiplier and background color, and exposes commands that add audio, titles, drawing,
 * background image and video tracks. Those commands go through TrackCommands with the project's
 * CommandBuffer, and the image and video commands first ask for a file and do nothing when none is
 * chosen.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using MvvmLib;
using XamlTranslate;
using System.Windows.Media;
using System.Reactive.Subjects;
using System.Reactive;
using GongSolutions.Wpf.DragDrop;

namespace DraviDor.ViewModel.Pages
{
    public class EditPage : ViewModelBase
    {
        #region Fields

        private Project project;
        private Clip clip;

        private FRPViewModel tempChildVm;

        #endregion Fields

        #region Constructors

        public EditPage(Project project, Clip clip, AppCommands commands, AppQueries queries, ApplicationModel appModel)
        {
            tempChildVm = new FRPViewModel();

            this.project = project;
            this.clip = clip;

            // Emits once immediately and on each UI language change, so the translated label is
            // rebuilt when the language changes.
            var languageChanged = appModel.ScreenState.ViewState.CurUILanguage.Select(x => true)
                .Merge(Observable.Repeat(true, 1));
            // Keeps the fps value but re-emits it whenever the language pulse fires.
            var effectiveFps = project.Fps.CombineLatest(languageChanged, (left, right) => left);

            tempChildVm.RegisterOutput("EffectiveFps",
                effectiveFps.CombineLatest(clip.FrameMultiplier, (fps, mul) => FpsText(fps, mul)));
            tempChildVm.RegisterOutput("FrameMultiplierValue",
                clip.FrameMultiplier.Select(x => (double)x));
            tempChildVm.RegisterInput<double>("FrameMultiplierValue")
                .Subscribe(x =>
                {
                    // The binding carries a double, so the cast truncates: 2.7 becomes 2.
                    clip.SetFrameMultiplier((int)x);
                });

            tempChildVm.RegisterOutput("BackgroundColor", clip.BackgroundColor);

            tempChildVm.RegisterInput<Color>("BackgroundColor").Subscribe(clip.SetBackgroundColor);

            tempChildVm.RegisterCommand("InsertAudioTrack")
                .Subscribe(a => TrackCommands.AddAudioTrack(project.CommandBuffer, clip));

            tempChildVm.RegisterCommand("InsertTitlesTrack")
                .Subscribe(a => TrackCommands.AddTitlesTrack(project.CommandBuffer, clip, project));

            tempChildVm.RegisterCommand("InsertDrawingTrack")
                .Subscribe(a => TrackCommands.AddDrawingTrack(project.CommandBuffer, clip));

            tempChildVm.RegisterCommand("InsertBgImageTrack")
                .Subscribe(a =>
                {
                    var path = Dialogs.ShowImportImageDialog();
                    // A null path means the dialog was cancelled, and no track is added.
                    if (path != null)
                    {
                        // The image is first imported into the project, and the returned resource
                        // is used to build the background drawing object that the new track holds.
                        var drawingObject =
                            DrawingObject.BackgroundImageFromResource(project.ImportDrawingImage(path));
                        TrackCommands.AddBgImageTrack(project.CommandBuffer, clip, drawingObject);
                    }
                });

            tempChildVm.RegisterCommand("InsertVideoTrack")
                .Subscribe(a =>
                {
                    var path = Dialogs.ShowImportVideoDialog();
                    if (path != null)
                    {
                        TrackCommands.AddVideoTrack(project.CommandBuffer, project, clip, path, appModel);
                    }
                });
        }

        #endregion Constructors

        #region Properties

        public FRPViewModel TempChildVM { get { return tempChildVm; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The ######.## pattern prints at most two decimals and no trailing zeros, so 7.5 prints
        /// as 7.5 and 15 as 15.
        /// </summary>
        private static string FpsText(double projectFps, int clipFrameMultiplier)
        {
            var fps = projectFps / clipFrameMultiplier;
            return string.Format("({0}: {1:######.##})", TranslationManager.TranslateString("TimelineEffectiveFps"), fps);
        }

        #endregion Methods
    }
}
