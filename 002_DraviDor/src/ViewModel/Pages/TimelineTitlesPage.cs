/*
 * Builds the child view model for the titles-track page. It offers three commands that insert a
 * new titles clip at the playhead, plus a constant editor for the clip that was selected when the
 * page was made. Each insert command opens a command-buffer block, makes room on the track and
 * allocates an id. It then applies the creation with a matching Delete, closes the block, selects
 * the new clip and moves the playhead six frames ahead. The editor and its visibility are
 * constants, so showing a different clip needs a new page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Reactive.Linq;
using LorsaRix.Common;
using MvvmLib;
using Relational2;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.ReactiveModelView;

namespace DraviDor.ViewModel.Pages
{
    public class TimelineTitlesPage : ViewModelBase
    {
        private readonly ViewState viewState;

        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVm; } }

        public TimelineTitlesPage(Project project, Clip clip, MyTitlesTrack track, int? selectedClipId, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.viewState = viewState;

            tempChildVm.RegisterCommand("AddScrollingTitles").Subscribe(a =>
            {
                // The insert point is the playhead position read when the command runs, not when
                // the page was built.
                var insertTime = clip.ThumbPosition.Current;
                // Uses the same lines per screen, lines per second, font and empty text as the CreateScrollUp
                // call below. If they differ, the space made will not match the clip's length.
                var duration = TitlesFunctions.ScrollUpDuration(project, new RTuple(new
                { 
                    linesPerScreen = 20.0, 
                    linesPerSecond = 5.0,
                    fontFamily = TitlesDefaults.DefaultFontFamily,
                    text = ""
                }));

                // Making space and creating the clip are grouped into one command-buffer block.
                project.CommandBuffer.BeginBlock();

                // Space is opened first, so the new clip gets an empty span of the computed
                // duration starting at insertTime.
                track.CreateSpace(insertTime, duration);

                int newId = MyTitlesTrack.AllocID();

                // The first action creates the clip. The second deletes the same id and is the
                // inverse registered with the buffer.
                project.CommandBuffer.Apply(
                    () => TitlesFunctions.CreateScrollUp(newId, 20.0, 5.0, TitlesDefaults.DefaultFontFamily, "", insertTime, track, TitlesDefaults.DefaultTextColor),
                    () => TitlesFunctions.Delete(newId, track));

                project.CommandBuffer.EndBlock();

                // Selecting and moving the playhead happen after EndBlock, outside the recorded
                // block.
                SelectClip(project, track, newId);
                SkipForward(project, clip, 6);
            });

            tempChildVm.RegisterCommand("AddCenteredTitles").Subscribe((a) =>
            {
                TimeSpan insertTime = clip.ThumbPosition.Current;
                // Centered titles and subtitles both take their length from the centered-titles
                // default.
                TimeSpan duration = CenteredTitlesDefaults.DefaultDuration; 

                project.CommandBuffer.BeginBlock();

                track.CreateSpace(insertTime, duration);

                int newId = MyTitlesTrack.AllocID();

                project.CommandBuffer.Apply(
                    () => TitlesFunctions.CreateCentered(newId, insertTime, track),
                    () => TitlesFunctions.Delete(newId, track));

                project.CommandBuffer.EndBlock();

                SelectClip(project, track, newId);
                SkipForward(project, clip, 6);
            });

            tempChildVm.RegisterCommand("AddSubtitles").Subscribe((a) =>
            {
                TimeSpan insertTime = clip.ThumbPosition.Current;
                TimeSpan duration = CenteredTitlesDefaults.DefaultDuration;
                
                project.CommandBuffer.BeginBlock();

                track.CreateSpace(insertTime, duration);

                int newId = MyTitlesTrack.AllocID();

                project.CommandBuffer.Apply(
                    () => TitlesFunctions.CreateSubtitles(newId, insertTime, track),
                    () => TitlesFunctions.Delete(newId, track));

                project.CommandBuffer.EndBlock();

                SelectClip(project, track, newId);

                SkipForward(project, clip, 6);
            });

            // Stays null when no clip id is given or its type matches none of the three cases.
            object editor = null;

            if (selectedClipId != null)
            {
                // Finds the row with the selected id and reads its type column to pick the editor.
                switch (track.Clips.Where(x => x.id == selectedClipId.Value).Select("type").FirstCellOrDefault<TitlesClipType>())
                {
                    case TitlesClipType.ScrollUp:
                        editor = new ScrollingProperties(track, selectedClipId.Value, commands);
                        break;
                    case TitlesClipType.Centered:
                        editor = new CenteredProperties(track, selectedClipId.Value, commands);
                        break;
                    case TitlesClipType.Subtitles:
                        editor = new SubtitlesProperties(track, selectedClipId.Value, commands);
                        break;
                }
            }

            // The section is collapsed only when no clip id was passed in.
            tempChildVm.RegisterConstant("SelectedClipVisibility", selectedClipId == null ? Visibility.Collapsed : Visibility.Visible);

            tempChildVm.RegisterConstant("ClipEditor", editor);
        }

        private void SkipForward(Project project, Clip clip, int nFrames)
        {
            // Turns a frame count into a time span using the clip's own frame timing.
            var duration = clip.DurationOfFrames(nFrames);

            // Moving the playhead this way happens outside any command-buffer block.
            clip.ThumbPosition.Current += duration;
        }

        private void SelectClip(Project project, Track track, int id)
        {
            // The selection entry identifies the clip by a single-field tuple holding its id.
            var newItem = new SelectedTimelineObject(track, RTuple.MakeSingle("id", id));

            // The new item and the current selection are both passed to SetDelta, so the change is
            // worked out against what is selected now.
            viewState.ApplySelectionChange(new SetDelta(Enumerable.Repeat(newItem, 1), viewState.SelectedTimelineItems), track);
        }
    }
}
