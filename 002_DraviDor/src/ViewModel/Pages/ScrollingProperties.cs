/*
 * Binds the properties of one scroll-up title clip, identified by clipId, to a view model in both
 * directions. Each output is read from the track's ScrollUpTable rows whose id matches clipId.
 * Every property except the hint visibility also subscribes to an input that sends edits back
 * through AppCommands. Speed and text size are mapped between their stored ranges and 0..1 by
 * Normalize and Denormalize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using Relational2;

namespace DraviDor.ViewModel.Pages
{
    public class ScrollingProperties
    {
        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM => tempChildVm;

        /// <summary>
        /// Stored values outside these bounds give slider values outside 0..1, because Normalize
        /// does not clamp.
        /// </summary>
        private const double MinSpeed = 3;
        private const double MaxSpeed = 10;
        private const double MinLinesPerScreen = 10;
        private const double MaxLinesPerScreen = 30;

        public ScrollingProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            TempChildVM.RegisterOutput<string>("Text",
                track.ScrollUpTable.Where(x => x.id == clipId).Select("text"));
            TempChildVM.RegisterInput<string>("Text").Subscribe(x =>
            {
                commands.SetScrollUpTitlesText(track, clipId, x);
            });

            TempChildVM.RegisterOutput<Color>("TextColor",
                track.ScrollUpTable.Where(x => x.id == clipId).Select("textColor"));
            TempChildVM.RegisterInput<Color>("TextColor").Subscribe(x =>
            {
                commands.SetScrollUpTitlesTextColor(track, clipId, x);
            });

            // A computed column holds the 0..1 speed, and only that column is exposed.
            TempChildVM.RegisterOutput<double>("Speed",
                track.ScrollUpTable.Where(x => x.id == clipId).Calculate("normSpeed", x =>
                    Normalize(x.linesPerSecond, MinSpeed, MaxSpeed)).Select("normSpeed"));
            TempChildVM.RegisterInput<double>("Speed").Subscribe(x =>
            {
                commands.SetScrollUpTitlesLinesPerSecond(track, clipId,
                    Denormalize(x, MinSpeed, MaxSpeed));
            });

            // Inverted because more lines per screen means smaller text: 10 lines gives 1, 20
            // gives 0.5, and 30 gives 0.
            TempChildVM.RegisterOutput<double>("TextSize",
                track.ScrollUpTable.Where(x => x.id == clipId).Calculate("normSize", x =>
                    1 - Normalize(x.linesPerScreen, MinLinesPerScreen, MaxLinesPerScreen)).Select("normSize"));
            TempChildVM.RegisterInput<double>("TextSize").Subscribe(x =>
            {
                // The input is inverted back before scaling: x = 0.25 becomes 1 - 0.25 = 0.75,
                // then 0.75 * 20 + 10 = 25 lines per screen.
                commands.SetScrollUpTitlesLinesPerScreen(track, clipId,
                    Denormalize(1 - x,
                        MinLinesPerScreen, MaxLinesPerScreen));
            });

            // A stored name that matches no Source in PageFonts.AllFonts (a font not installed
            // here) gives null, so the picker shows no font.
            TempChildVM.RegisterOutput<FontFamily>("FontFamily",
                track.ScrollUpTable.Where(x => x.id == clipId).Calculate("uiFontFamily", x =>
                    PageFonts.AllFonts.FirstOrDefault(y => y.Source == x.fontFamily)).Select("uiFontFamily"));
            TempChildVM.RegisterInput<FontFamily>("FontFamily").Subscribe(x =>
            {
                // A null selection, such as the null output for a font that is not installed,
                // sends no command, so the stored name stays.
                if (x != null)
                {
                    commands.SetScrollUpTitlesFontFamily(track, clipId, x.Source);
                }
            });

            // Hidden rather than Collapsed, so the hint keeps its layout space.
            TempChildVM.RegisterOutput<Visibility>("HintTextVisibility",
                track.ScrollUpTable.Where(x => x.id == clipId).Calculate("vis", x =>
                    (System.String.IsNullOrEmpty(x.text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden)).Select("vis"));
        }

        /// <summary>
        /// Worked example for speed: (6.5 - 3) / (10 - 3) = 0.5.
        /// </summary>
        private static double Normalize(double value, double min, double max)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Inverse of Normalize: 0.5 * 7 + 3 = 6.5.
        /// </summary>
        private static double Denormalize(double normalized, double min, double max)
        {
            return normalized * (max - min) + min;
        }
    }
}
