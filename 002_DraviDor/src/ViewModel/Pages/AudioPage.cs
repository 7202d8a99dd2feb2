/*
 * Builds the audio page's bindings: a live list of imported clips, an import command, start and
 * stop recording, capture device selection and the input signal level. Clip rows are mapped from
 * the project's imported-audio changes. The recording commands are enabled from IsRecording, so
 * start is available only while not recording and stop only while recording. A device chosen in
 * the view is matched against the capture module's current devices before it is set. The
 * constructor also stores the project in the static LatestProject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using System.Reactive.Linq;
using DraviDor.ReactiveModelView;
using MvvmLib;

namespace DraviDor.ViewModel.Pages
{
    public class AudioPage : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Static, so it holds the project passed to whichever AudioPage was constructed last.
        /// </summary>
        public static Model.Project LatestProject;

        private FRPViewModel tempChildVM = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVM; } }

        public AudioPage(Model.Project project, Model.Clip clip,
            Model.AppCommands commands, Model.AppQueries queries,
            Model.ApplicationModel appModel)
        {
            LatestProject = project;
            
            //ImportedClips
            tempChildVM.RegisterReadOnlyCollection<FRPViewModel>("ImportedClips",
                                                                 project.ImportedAudio.Changes()
                .Transform(x => ImportedClipViewModelUtil.MakeImportedClipViewModel(x, project, appModel)));

            //Import Clip
            tempChildVM.RegisterCommand("ImportClip")
                .Subscribe(a => {
                    //Show dialog
                    var dialog = new Microsoft.Win32.OpenFileDialog();
                    // Multiselect is on, so each chosen file is imported in turn.
                    dialog.Filter = XamlTranslate.TranslationManager.TranslateString("AudioImportDescription") +
                        " (*.mp3, *.wav)|*.wav;*.mp3";
                    dialog.FilterIndex = 1;
                    dialog.Multiselect = true;
                    if (dialog.ShowDialog() == true) {
                        //Import
                        var filenames = dialog.FileNames;
                        foreach (var filename in filenames) {
                            var res = project.ImportAudioClip(filename);
                            // A failed import shows one message per file, and the loop continues
                            // with the next file.
                            if (!res.Success) {
                                System.Windows.MessageBox.Show(XamlTranslate.TranslationManager.TranslateString("AudioImportError") + ": " + res.Error);
                            }
                        }
                    }
                });

            //Start Recording
            tempChildVM.RegisterCommand("StartRecording",
                    appModel.Recording.IsRecording.Select(x => !x))
                .Subscribe(a => {
                    appModel.Recording.StartRecording(project, clip);
                });

            //Stop Recording
            tempChildVM.RegisterCommand("StopRecording", appModel.Recording.IsRecording)
                .Subscribe(a => {
                    appModel.Recording.StopRecording();
                });

            //AudioDevices
            tempChildVM.RegisterOutput<IEnumerable<AudioDeviceViewModel>>("Devices",
                                                                          queries.GetAudioCaptureDevices()
                .Select(x => x.Select(y => new AudioDeviceViewModel(y))));

            // Each value wraps a new AudioDeviceViewModel; equality by device lets the view find
            // it among the Devices entries.
            tempChildVM.RegisterOutput<AudioDeviceViewModel>("SelectedDevice",
                                                             queries.GetSelectedAudioDevice()
                .Select(x => new AudioDeviceViewModel(x)));
            tempChildVM.RegisterInput<AudioDeviceViewModel>("SelectedDevice")
                .Select(x => x.Device)
                .Subscribe(x => {
                    // Matches by reference on Dev against the current devices; when nothing
                    // matches, dev is null and null is passed to SetSelectedDevice.
                    var dev = appModel.MediaAudio.AudioCaptureModule.CurrentDevices()
                    .FirstOrDefault(y => ((object)x.Dev == (object)y));
                    appModel.MediaAudio.AudioCaptureModule.SetSelectedDevice(dev);
                });

            tempChildVM.RegisterOutput<double>("SignalVolume", queries.GetAudioSignalVolume());
        }

        public void Dispose()
        {
        }
    }
}
