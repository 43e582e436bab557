/*
 * Holds a fixed palette of opaque colours for use by subclasses, as a base set and a matching pale
 * set. It also holds two static settings, shared by the whole process, that name the chosen theme
 * colour and the colour for processed requests.
 */
using System.Drawing;

namespace BriveRa.Utils
{
    /// <summary>
    /// Every field is static, so the class is used through its type or through subclasses; creating
    /// an instance adds no state.
    /// </summary>
    public class ConstColors
    {
        public ConstColors()
        {

        }
        /// <summary>
        /// Each hex literal is written as 0xAARRGGBB with an opaque FF alpha byte, so every colour
        /// draws fully visible.
        /// </summary>
        protected static readonly Color red = Color.FromArgb(unchecked((int)0xFFD32F2F));
        /// <summary>
        /// Every literal here needs the unchecked cast. A value with an FF top byte exceeds
        /// int.MaxValue, so a checked constant conversion would not compile; unchecked reinterprets
        /// the bits as a negative int, which FromArgb reads back as the same channels.
        /// </summary>
        protected static readonly Color pink= Color.FromArgb(unchecked((int)0xFFC2185B));
        protected static readonly Color purple= Color.FromArgb(unchecked((int)0xFF7B1FA2));
        protected static readonly Color deepPurple= Color.FromArgb(unchecked((int)0xFF512DA8));
        protected static readonly Color indigo= Color.FromArgb(unchecked((int)0xFF303F9F));
        protected static readonly Color blue= Color.FromArgb(unchecked((int)0xFF1976D2));
        protected static readonly Color lightBlue= Color.FromArgb(unchecked((int)0xFF0288D1));
        protected static readonly Color cyan= Color.FromArgb(unchecked((int)0xFF0097A7));
        protected static readonly Color teal= Color.FromArgb(unchecked((int)0xFF00796B));
        protected static readonly Color green= Color.FromArgb(unchecked((int)0xFF388E3C));
        protected static readonly Color lightGreen= Color.FromArgb(unchecked((int)0xFF689F38));
        protected static readonly Color lime= Color.FromArgb(unchecked((int)0xFFAFB42B));
        protected static readonly Color yellow= Color.FromArgb(unchecked((int)0xFFFBC02D));
        protected static readonly Color amber= Color.FromArgb(unchecked((int)0xFFFFA000));
        protected static readonly Color orange= Color.FromArgb(unchecked((int)0xFFF57C00));
        protected static readonly Color deepOrange= Color.FromArgb(unchecked((int)0xFFE64A19));
        protected static readonly Color brown= Color.FromArgb(unchecked((int)0xFF5D4037));
        protected static readonly Color grey= Color.FromArgb(unchecked((int)0xFF616161));
        protected static readonly Color blueGrey= Color.FromArgb(unchecked((int)0xFF455A64));

        /// <summary>
        /// Black and white have no pale counterpart below.
        /// </summary>
        protected static readonly Color black= Color.FromArgb(unchecked((int)0xFF000000));
        protected static readonly Color white= Color.FromArgb(unchecked((int)0xFFFFFFFF));

        /// <summary>
        /// The pale set has the same 19 names as the base set above, in the same order, each
        /// prefixed with pale, so every base colour has a partner at the same position.
        /// </summary>
        protected static readonly Color paleRed= Color.FromArgb(unchecked((int)0xFFE57373));
        protected static readonly Color palePink= Color.FromArgb(unchecked((int)0xFFF06292));
        protected static readonly Color palePurple= Color.FromArgb(unchecked((int)0xFFBA68C8));
        protected static readonly Color paleDeepPurple= Color.FromArgb(unchecked((int)0xFF9575CD));
        protected static readonly Color paleIndigo= Color.FromArgb(unchecked((int)0xFF7986CB));
        protected static readonly Color paleBlue= Color.FromArgb(unchecked((int)0xFF64B5F6));
        protected static readonly Color paleLightBlue= Color.FromArgb(unchecked((int)0xFF4FC3F7));
        protected static readonly Color paleCyan= Color.FromArgb(unchecked((int)0xFF4DD0E1));
        protected static readonly Color paleTeal= Color.FromArgb(unchecked((int)0xFF4DB6AC));
        protected static readonly Color paleGreen= Color.FromArgb(unchecked((int)0xFF81C784));
        protected static readonly Color paleLightGreen= Color.FromArgb(unchecked((int)0xFFAED581));
        protected static readonly Color paleLime= Color.FromArgb(unchecked((int)0xFFDCE775));
        protected static readonly Color paleYellow= Color.FromArgb(unchecked((int)0xFFFFF176));
        protected static readonly Color paleAmber= Color.FromArgb(unchecked((int)0xFFFFD54F));
        protected static readonly Color paleOrange= Color.FromArgb(unchecked((int)0xFFFFB74D));
        protected static readonly Color paleDeepOrange= Color.FromArgb(unchecked((int)0xFFFF8A65));
        protected static readonly Color paleBrown= Color.FromArgb(unchecked((int)0xFFA1887F));
        protected static readonly Color paleGrey= Color.FromArgb(unchecked((int)0xFFE0E0E0));
        protected static readonly Color paleBlueGrey= Color.FromArgb(unchecked((int)0xFF90A4AE));


        /// <summary>
        /// Static and settable from anywhere, so there is one value per process. Nothing here
        /// assigns it, so it holds the type's default until it is set.
        /// </summary>
        public static ColorChoice ThemeColor { get; set; }

        /// <summary>
        /// Kept separately from ThemeColor, with the same process-wide sharing and default.
        /// </summary>
        public static ColorChoice ProcessedRequestsColor { get; set; }

    }
}
