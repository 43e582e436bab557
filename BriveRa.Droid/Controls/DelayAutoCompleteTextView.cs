/*
 * Turns an auto-complete text field into a debounced one with a clear button. Each
 * PerformFiltering call cancels any queued filter message and queues a new one, so base filtering
 * runs only once the text stays unchanged for AutoCompleteDelay milliseconds, 750 by default. A
 * touch on the right-hand drawable clears the text and asks for the soft keyboard.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using BriveRa.Droid.Adapters;
using Java.Lang;

namespace BriveRa.Droid.Controls
{
    public class DelayAutoCompleteTextView : AutoCompleteTextView
    {
        private const int MessageTextChanged = 100;
        private const int DefaultAutoCompleteDelay = 750;

        private bool _completionDisabled;
        private readonly Handler _handler;

        private readonly Android.Graphics.Drawables.Drawable _clearImage;

        /// <summary>
        /// Disables the completion.
        /// </summary>
        public bool CompletionDisabled
        {
            get => _completionDisabled;
            set
            {
                _completionDisabled = value;
                if (_completionDisabled)
                {
                    // Dropping queued messages means a filter scheduled before disabling never
                    // runs.
                    _handler.RemoveMessages(MessageTextChanged);
                }
            }
        }

        /// <summary>
        /// Gets or sets the auto complete delay.
        /// </summary>
        /// <value>
        /// The auto complete delay.
        /// </value>
        public int AutoCompleteDelay { get; set; } = DefaultAutoCompleteDelay;

        public DelayAutoCompleteTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // The handler runs base filtering with the queued text; the key code comes from Arg1,
            // which ObtainMessage(what, obj) leaves at 0.
            _handler = new Handler(msg => base.PerformFiltering((ICharSequence)msg.Obj, msg.Arg1));

            _clearImage = AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.close_white);

            SetCompoundDrawablesWithIntrinsicBounds(null, null, _clearImage, null);
            Touch += OnTouch;
        }

        /// <summary>
        /// Requires the adapter to be a GeoAutoCompleteAdapter.
        /// </summary>
        public void CancelCurrentFiltering()
        {
            ((GeoAutoCompleteAdapter)Adapter).CancelCurrentFiltering();
        }

        void OnTouch(object sender, View.TouchEventArgs e)
        {
            var x = (int)e.Event.GetX();
            var y = (int)e.Event.GetY();
            // The hit zone runs from the icon's left edge to the view's right edge; e.g. Width
            // 600, PaddingRight 20 and a 48-wide icon give x from 532 to 600.
            var left = Width - PaddingRight - _clearImage.IntrinsicWidth;
            var right = Width;

            if (x >= left && x <= right && y >= 0 && y <= (Bottom - Top))
            {
                // Every event inside the zone is consumed, but only the finger lift clears the
                // text.
                if (e.Event.Action == MotionEventActions.Up)
                {
                    Text = string.Empty;
                    ((InputMethodManager)Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(this, ShowFlags.Implicit);
                }

                e.Handled = true;
            }
            // Only a touch outside the clear icon is left to the text view.
            else
                e.Handled = false;
        }

        protected override void PerformFiltering(ICharSequence text, int keyCode)
        {
            _handler.RemoveMessages(MessageTextChanged);
            if (CompletionDisabled)
            {
                return;
            }

            var textString = text.ToString();
            var msg = _handler.ObtainMessage(MessageTextChanged, textString);
            _handler.SendMessageDelayed(msg, AutoCompleteDelay);
        }
    }
}
