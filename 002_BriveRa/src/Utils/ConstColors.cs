using System.Drawing;

namespace BriveRa.Utils
{
    /// <summary>
    /// Colour constants for the app's palette, exposed only to subclasses, plus two app-wide colour
    /// choices. Each value is a strong shade, with a matching "pale" variant further down.
    /// </summary>
    public class ConstColors
    {
        public ConstColors()
        {

        }
        /// <summary>
        /// Each hex literal holds only the red, green and blue bytes, written as 0xRRGGBB; the top
        /// byte passed to FromArgb is zero.
        /// </summary>
        protected static readonly Color red = Color.FromArgb(0xD32F2F);
        protected static readonly Color pink= Color.FromArgb(0xC2185B);
        protected static readonly Color purple= Color.FromArgb(0x7B1FA2);
        protected static readonly Color deepPurple= Color.FromArgb(0x512DA8);
        protected static readonly Color indigo= Color.FromArgb(0x303F9F);
        protected static readonly Color blue= Color.FromArgb(0x1976D2);
        protected static readonly Color lightBlue= Color.FromArgb(0x0288D1);
        protected static readonly Color cyan= Color.FromArgb(0x0097A7);
        protected static readonly Color teal= Color.FromArgb(0x00796B);
        protected static readonly Color green= Color.FromArgb(0x388E3C);
        protected static readonly Color lightGreen= Color.FromArgb(0x689F38);
        protected static readonly Color lime= Color.FromArgb(0xAFB42B);
        protected static readonly Color yellow= Color.FromArgb(0xFBC02D);
        protected static readonly Color amber= Color.FromArgb(0xFFA000);
        protected static readonly Color orange= Color.FromArgb(0xF57C00);
        protected static readonly Color deepOrange= Color.FromArgb(0xE64A19);
        protected static readonly Color brown= Color.FromArgb(0x5D4037);
        protected static readonly Color grey= Color.FromArgb(0x616161);
        protected static readonly Color blueGrey= Color.FromArgb(0x455A64);

        /// <summary>
        /// Black and white sit apart from the paired strong and pale shades.
        /// </summary>
        protected static readonly Color black= Color.FromArgb(0x000000);
        protected static readonly Color white= Color.FromArgb(0xFFFFFF);

        /// <summary>
        /// Lighter counterparts, in the same order as the strong shades above, so the two lists can
        /// be paired by position.
        /// </summary>
        protected static readonly Color paleRed= Color.FromArgb(0xE57373);
        protected static readonly Color palePink= Color.FromArgb(0xF06292);
        protected static readonly Color palePurple= Color.FromArgb(0xBA68C8);
        protected static readonly Color paleDeepPurple= Color.FromArgb(0x9575CD);
        protected static readonly Color paleIndigo= Color.FromArgb(0x7986CB);
        protected static readonly Color paleBlue= Color.FromArgb(0x64B5F6);
        protected static readonly Color paleLightBlue= Color.FromArgb(0x4FC3F7);
        protected static readonly Color paleCyan= Color.FromArgb(0x4DD0E1);
        protected static readonly Color paleTeal= Color.FromArgb(0x4DB6AC);
        protected static readonly Color paleGreen= Color.FromArgb(0x81C784);
        protected static readonly Color paleLightGreen= Color.FromArgb(0xAED581);
        protected static readonly Color paleLime= Color.FromArgb(0xDCE775);
        protected static readonly Color paleYellow= Color.FromArgb(0xFFF176);
        protected static readonly Color paleAmber= Color.FromArgb(0xFFD54F);
        protected static readonly Color paleOrange= Color.FromArgb(0xFFB74D);
        protected static readonly Color paleDeepOrange= Color.FromArgb(0xFF8A65);
        protected static readonly Color paleBrown= Color.FromArgb(0xA1887F);
        protected static readonly Color paleGrey= Color.FromArgb(0xE0E0E0);
        protected static readonly Color paleBlueGrey= Color.FromArgb(0x90A4AE);


        /// <summary>
        /// Static and settable, so one assignment changes the choice for every reader in the
        /// process.
        /// </summary>
        public static ColorChoice ThemeColor { get; set; }

        public static ColorChoice ProcessedRequestsColor { get; set; }

    }
}
