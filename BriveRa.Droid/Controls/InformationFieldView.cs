/*
 * Builds a labelled text field from an inflated layout holding a title, an error label and an edit
 * text, and restyles them by focus and validity. Properties store their values in fields and push
 * them to the inner views, and the attribute constructor reads title, enabled, single-line, input
 * type and field type from XML before the views are inflated. Focus changes switch between focused
 * and normal colors and raise OnFocusIn or OnFocusOut, while CheckValidityAndChangeStyle is the
 * only path to the error style. GenerateTitle rebuilds the title text and re-applies the stored
 * enabled state whenever a normal or focused style is applied.
 */
using System;
using Android.Content;
using System.Text.RegularExpressions;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using AndroidX.Core.Content;

namespace BriveRa.Droid.Controls
{
    public class InformationFieldView : LinearLayout
    {
        private string _title;
        private bool _required;
        private bool _singleLine;
        private InputTypes _inputType;
        private bool _enabled = true;
        private bool _isValid;

        private TextView _titleTextView;
        private TextView _errorTextView;
        private EditText _contentEditText;

        private Color _normalColor;
        private Color _focusColor;
        private Color _errorColor;

        public event EventHandler OnFocusOut;
        public event EventHandler OnFocusIn;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                // Until the title view exists the value is only stored; InitializeViews shows it
                // later through GenerateTitle.
                if (_titleTextView != null)
                {
                    GenerateTitle();
                }
            }
        }

        public bool Required
        {
            get => _required;
            set
            {
                _required = value;
                if (_titleTextView != null)
                {
                    GenerateTitle();
                }
            }
        }

        public bool SingleLine
        {
            get => _singleLine;
            set
            {
                _singleLine = value;
                // Unlike Title, this setter and InputType's use the edit text without a null
                // check, so they rely on InitializeViews having run, as every constructor does.
                _contentEditText.SetSingleLine(_singleLine);
                if (_singleLine)
                {
                    // Clears the multi-line flag whether or not it was set.
                    this.InputType = this.InputType & ~InputTypes.TextFlagMultiLine;
                }
                else
                {
                    // Assigning through the InputType property keeps _inputType and the edit text
                    // in step; e.g. ClassText becomes ClassText with TextFlagMultiLine.
                    this.InputType = this.InputType | InputTypes.TextFlagMultiLine;
                }
            }
        }

        public InputTypes InputType
        {
            get => _inputType;
            set
            {
                _inputType = value;
                _contentEditText.InputType = _inputType;
            }
        }

        public FieldValidation FieldType { get; set; }

        public string Content
        {
            // Returns an empty string until the edit text exists.
            get => _contentEditText == null ? string.Empty : _contentEditText.Text;
            set => _contentEditText.Text = value;
        }

        public override bool Enabled
        {
            get => _enabled;
            // Only the inner edit text is enabled or disabled; the layout's own enabled state
            // stays untouched and the getter reports the stored value.
            set
            {
                _enabled = value;
                if (_contentEditText != null)
                {
                    _contentEditText.Enabled = _enabled;
                    ApplyDisabledStyle(_enabled);
                }
            }
        }

        public bool IsValid => _isValid;

        public InformationFieldView(Context context) : base(context)
        {
            InitializeViews(context);
        }

        public InformationFieldView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.InformationFieldView);
            _title = a.GetString(Resource.Styleable.InformationFieldView_title);
            _enabled = a.GetBoolean(Resource.Styleable.InformationFieldView_enabled, true);
            _singleLine = a.GetBoolean(Resource.Styleable.InformationFieldView_singleLine, true);
            // A missing inputType attribute falls back to ClassText, and singleLine and enabled
            // default to true; Required is not read from XML.
            _inputType = (InputTypes)a.GetInt(Resource.Styleable.InformationFieldView_inputType, (int)InputTypes.ClassText);

            var fieldType = a.GetString(Resource.Styleable.InformationFieldView_fieldType);
            // Parsing ignores case, so "email" or "EMAIL" both give Email; a missing or unknown
            // name leaves FieldType unchanged.
            if (Enum.TryParse<FieldValidation>(fieldType, true, out FieldValidation result))
            {
                FieldType = result;
            }

            // All attribute values are read before Recycle releases the typed array, and the views
            // are inflated afterwards so InitializeViews applies them.
            a.Recycle();
            InitializeViews(context);
        }

        /// <summary>
        /// This constructor and the single-argument one skip attribute reading, so the fields keep
        /// their C# defaults, with enabled starting true.
        /// </summary>
        public InformationFieldView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitializeViews(context);
        }

        private void InitializeViews(Context context)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Passing this as root attaches the inflated children to this layout, which is why
            // FindViewById below finds them on this view.
            inflater.Inflate(Resource.Layout.InformationFieldView, this);

            _titleTextView = FindViewById<TextView>(Resource.Id.text_title);
            _errorTextView = FindViewById<TextView>(Resource.Id.text_error);
            _contentEditText = FindViewById<EditText>(Resource.Id.text_content);

            _normalColor = new Color(ContextCompat.GetColor(Context, Resource.Color.secondary_text));
            _focusColor = new Color(ContextCompat.GetColor(Context, Resource.Color.colorPrimary));
            _errorColor = new Color(ContextCompat.GetColor(Context, Resource.Color.error));

            GenerateTitle();
            _contentEditText.SetSingleLine(_singleLine);
            _contentEditText.InputType = _inputType;

            _contentEditText.FocusChange += OnFocusChanged;
            _contentEditText.Enabled = _enabled;
        }

        public void CheckValidity()
        {
            var isValid = true;
            switch (FieldType)
            {
                case FieldValidation.Email:
                    if (!new Regex("^[^@]+@[^@]+\\.[^@]+$").Match(Content).Success)
                    {
                        isValid = false;
                    }
                    break;
                // Phone and every other field type are always considered valid.
                case FieldValidation.Phone:
                    break;
            }

            _isValid = isValid;
        }

        public void CheckValidityAndChangeStyle()
        {
            CheckValidity();
            if (IsValid)
            {
                // HasFocus on this layout is true when the edit text inside it has focus, so a
                // valid field being edited keeps the focus color.
                if (HasFocus)
                {
                    ApplyFocusedStyle();
                }
                else
                {
                    ApplyNormalStyle();
                }
            }
            else
            {
                ApplyErrorStyle();
            }
        }

        private void OnFocusChanged(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ApplyFocusedStyle();
                OnFocusIn?.Invoke(this, e);
            }
            else
            {
                // Losing focus returns to the normal style even when the content is invalid,
                // hiding any error until validity is checked again.
                ApplyNormalStyle();
                OnFocusOut?.Invoke(this, e);
            }
        }

        private void ApplyNormalStyle()
        {
            if (_titleTextView == null || _errorTextView == null)
            {
                return;
            }

            _errorTextView.Visibility = ViewStates.Invisible;
            _titleTextView.SetTextColor(_normalColor);
            GenerateTitle();
        }

        private void ApplyFocusedStyle()
        {
            if (_titleTextView == null || _errorTextView == null)
            {
                return;
            }

            _errorTextView.Visibility = ViewStates.Invisible;
            _titleTextView.SetTextColor(_focusColor);
            GenerateTitle();
        }

        private void ApplyErrorStyle()
        {
            if (_titleTextView == null || _errorTextView == null)
            {
                return;
            }

            _errorTextView.Visibility = ViewStates.Visible;
            _titleTextView.SetTextColor(_errorColor);
            // The error title is the bare title, without the required suffix GenerateTitle adds.
            _titleTextView.Text = _title;
        }

        private void ApplyDisabledStyle(bool enabled)
        {
            // The normal style comes first so disabling also hides the error label and drops the
            // focus color.
            ApplyNormalStyle();

            if (!enabled)
            {
                _contentEditText.SetTextColor(Color.LightGray);
            }
            else
            {
                _contentEditText.SetTextColor(Color.Black);
            }
        }

        private void GenerateTitle()
        {
            if (_titleTextView == null)
            {
                return;
            }

            if (Required)
            {
                // The resource text is lowercased and appended in parentheses, e.g. title "Email"
                // with resource text "Required" reads "Email (required)".
                var required = _contentEditText.Resources.GetString(Resource.String.field_required).ToLower();
                _titleTextView.Text = $"{_title} ({required})";
            }
            else
            {
                _titleTextView.Text = _title;
            }
            // Re-applying the stored enabled state keeps the edit text in step with Enabled after
            // each restyle.
            _contentEditText.Enabled = _enabled;
        }
    }
}
