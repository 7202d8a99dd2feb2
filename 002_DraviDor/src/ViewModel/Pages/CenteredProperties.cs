/*
 * Binds the editable fields of one centered-title clip, picked by clipId, to named properties on
 * an FRPViewModel. Each property pairs an output stream, read from the track's CenteredTable row
 * with that id, with an input stream whose values go to the matching AppCommands setter. All
 * bindings are registered once in the constructor.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Relational2;
using DraviDor.ReactiveModelView;
using DraviDor.Model;
using System.Windows;
using System.Reactive.Linq;
using Microsoft.Win32;


namespace DraviDor.ViewModel.Pages
{
    public class CenteredProperties
    {
        /// <summary>
        /// Built at field initialization so the constructor can register on it; TempChildVM gives
        /// callers read-only access to it.
        /// </summary>
        FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM
        {
            get { return tempChildVm; }
        }
        public CenteredProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            // Every output filters the table to the row whose id equals clipId, then selects one
            // column; input names match the output names.
            tempChildVm.RegisterOutput<string>("Text", track.CenteredTable
                .Where(x => x.id == clipId)
                .Select("text"));
            tempChildVm.RegisterInput<string>("Text").Subscribe(x =>
                { commands.SetCenteredTitlesText(track, clipId, x); });

            tempChildVm.RegisterOutput<Color>("TextColor", track.CenteredTable
                .Where(x => x.id == clipId)
                .Select("textColor"));
            tempChildVm.RegisterInput<Color>("TextColor").Subscribe(x =>
                {
                    commands.SetCenteredTitlesTextColor(track, clipId, x);
                });
            // The table holds a TimeSpan, so a seconds column is computed for the view; the input
            // turns it back, for example 2.5 becomes TimeSpan.FromSeconds(2.5).
            tempChildVm.RegisterOutput<double>("Duration", track.CenteredTable
                .Where(x => x.id == clipId)
                .Calculate("durationSeconds", x => x.duration.TotalSeconds)
                .Select("durationSeconds"));
            tempChildVm.RegisterInput<double>("Duration").Subscribe(x =>
                { commands.SetCenteredTitlesDuration(track, clipId, TimeSpan.FromSeconds(x)); });
            tempChildVm.RegisterOutput<double>("TextSize", track.CenteredTable
                .Where(x => x.id == clipId)
                .Select("fontHeight"));
            tempChildVm.RegisterInput<double>("TextSize").Subscribe(x =>
                { commands.SetCenteredTitlesFontHeight(track, clipId, x); });
            // A stored family name that equals the Source of no font in PageFonts.AllFonts (a font
            // not installed here) gives null, so the picker shows no font.
            tempChildVm.RegisterOutput<FontFamily>("FontFamily", track.CenteredTable
                .Where(x => x.id == clipId)
                .Calculate("uiFontFamily", x => PageFonts.AllFonts.FirstOrDefault(y => y.Source == x.fontFamily))
                .Select("uiFontFamily"));
            // Null values are dropped, so the null shown for an unmatched font is never written
            // back as a family name.
            tempChildVm.RegisterInput<FontFamily>("FontFamily").Where(x=>x != null).Subscribe(x =>
                { commands.SetCenteredTitlesFontFamily(track, clipId, x.Source); });
            // Output only: the hint is Visible while the text is null or empty and Hidden
            // otherwise.
            tempChildVm.RegisterOutput<Visibility>("HintTextVisibility", track.CenteredTable
                .Where(x => x.id == clipId)
                .Calculate("vis", x => string.IsNullOrEmpty(x.text) ? Visibility.Visible : Visibility.Hidden)
                .Select("vis"));
        }
    }
}
