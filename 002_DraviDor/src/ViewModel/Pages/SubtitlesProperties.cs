/*
 * Binds the editable properties of one subtitle clip to a reactive view model. For each property,
 * an output stream, filtered to the clip's row in the track's subtitles table, feeds the view. A
 * matching input stream under the same name sends edits back through the app commands. Values are
 * converted on the way in and out, such as seconds to TimeSpan and font name to FontFamily.
 */
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using System;
using System.Linq;
using Transitionals;
using System.Reactive.Linq;
using Relational2;
using System.Windows;
using System.Windows.Media;
using TimelineLib;
using Transitionals.Controls;

namespace DraviDor.ViewModel.Pages
{
    public class SubtitlesProperties
    {
        /// <summary>
        /// Holds every output and input registered in the constructor; the view reaches it through
        /// TempChildVM.
        /// </summary>
        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVm; } }
        public SubtitlesProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            // Each output reads only the row whose id equals clipId, so edits to other clips in
            // the table do not reach this view model.
            tempChildVm.RegisterOutput<string>("Text", track.SubtitlesTable.Where(x => x.id == clipId).Select("text"));
            tempChildVm.RegisterInput<string>("Text").Subscribe(x => commands.SetSubtitlesText(track, clipId, x));

            tempChildVm.RegisterOutput<Color>("TextColor", track.SubtitlesTable.Where(x => x.id == clipId).Select("textColor"));
            tempChildVm.RegisterInput<Color>("TextColor").Subscribe(x => commands.SetSubtitlesTextColor(track, clipId, x));

            // Duration is shown as a double of seconds: a duration of 2.5 s shows as 2.5, and an
            // edit of 4 is sent back as TimeSpan.FromSeconds(4).
            tempChildVm.RegisterOutput<double>("Duration", track.SubtitlesTable.Where(x => x.id == clipId).Calculate("durationSeconds", x => x.duration.TotalSeconds).Select("durationSeconds"));
            tempChildVm.RegisterInput<double>("Duration").Subscribe(x => commands.SetSubtitlesDuration(track, clipId, TimeSpan.FromSeconds(x)));

            tempChildVm.RegisterOutput<double>("TextSize", track.SubtitlesTable.Where(x => x.id == clipId).Select("fontHeight"));
            tempChildVm.RegisterInput<double>("TextSize").Subscribe(x => commands.SetSubtitlesFontHeight(track, clipId, x));

            // A stored font name that matches no entry in PageFonts.AllFonts (a font not installed
            // here) gives null. Mapping to the shared instance lets the font picker find its
            // selected item; null selections are dropped.
            tempChildVm.RegisterOutput<FontFamily>("FontFamily", track.SubtitlesTable.Where(x => x.id == clipId).Calculate<FontFamily>("uiFontFamily", x => PageFonts.AllFonts.FirstOrDefault(y => y.Source == x.fontFamily)).Select("uiFontFamily"));
            tempChildVm.RegisterInput<FontFamily>("FontFamily").Where(x => x != null).Subscribe(x => commands.SetSubtitlesFontFamily(track, clipId, x.Source));

            // The hint is visible only while the text is null or empty, and hidden otherwise; it
            // is output-only, with no input registered.
            tempChildVm.RegisterOutput<Visibility>("HintTextVisibility", track.SubtitlesTable.Where(x => x.id == clipId).Calculate<Visibility>("vis", x => (string.IsNullOrEmpty(x.text)) ? Visibility.Visible : Visibility.Hidden).Select("vis"));
        }
    }
}
