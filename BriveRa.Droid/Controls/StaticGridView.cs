/*
 * Grid view that measures to the full height of its content instead of scrolling inside a bounded
 * height, and writes that height into its layout parameters.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace BriveRa.Droid.Controls
{
    public class StaticGridView : GridView
    {
        public StaticGridView(Context context) : base(context)
        {
        }

        public StaticGridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public StaticGridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // A large AtMost height lets every row be measured.
            base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(
              0xFFFFFF, MeasureSpecMode.AtMost));
            this.LayoutParameters.Height = this.MeasuredHeight;
        }
    }
}
