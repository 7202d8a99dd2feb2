/*
 * When DetectDragStart reports a drag on the list view, starts a drag of a library audio item,
 * packing its index in the latest project's imported audio and its duration into the drag data.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DraviDor.ReactiveModel;
using DraviDor.ReactiveModelView;
using DraviDor.ViewModel.Pages;
using DraviDor.Model;
using DraviDor.View2;
using DraviDor.View2.Tracks;

namespace DraviDor.View.DataTemplates.Pages
{
    /// <summary>
    /// Interaction logic for AudioLibraryContainer.xaml
    /// </summary>
    public partial class AudioLibraryContainer : UserControl
    {
        public AudioLibraryContainer()
        {
            InitializeComponent();

            DetectDragStart.Subscribe(listView, () =>
            {
                // A drag starts only when the selected item is an FRPViewModel whose DragId is an
                // AudioProjectResource present in AudioPage.LatestProject's ImportedAudio;
                // otherwise nothing happens.
                if (listView.SelectedItem != null && listView.SelectedItem is FRPViewModel)
                {
                    AudioProjectResource resource = ((FRPViewModel)listView.SelectedItem).DragId as AudioProjectResource;
                    if (resource != null && AudioPage.LatestProject != null)
                    {
                        Project project = AudioPage.LatestProject;
                        if (project.ImportedAudio.Contains(resource))
                        {
                            TimeSpan? optionalDuration = resource.GetDuration();
                            // A resource whose GetDuration returns no value cannot be dragged.
                            if (optionalDuration.HasValue)
                            {
                                int libraryIndex = project.ImportedAudio.IndexOf(resource);

                                TimeSpan duration = optionalDuration.Value;

                                // The data is keyed by the AudioLibraryDragData type so a drop
                                // target can retrieve it by that type, and only Move is offered.
                                DataObject data = new DataObject(
                                    typeof(AudioLibraryDragData),
                                    new AudioLibraryDragData(libraryIndex, duration));

                                DragDrop.DoDragDrop(listView, data, DragDropEffects.Move);
                            }
                        }
                    }
                }
            });
        }
    }
}
