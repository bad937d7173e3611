/*
 * Builds a dialog fragment that shows a message, an optional title and one or two buttons. The
 * caller constructs it and calls SetTitle, SetMessage, SetPositiveButton and optionally
 * SetNegativeButton before the view is created, because OnCreateView reads those fields to choose
 * and fill the layout. Each button click runs the caller's stored handler and then dismisses the
 * dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp;
using Android.Graphics;

namespace MyPayAndroid.Fragments.Dialogs
{
    class Messages : DialogFragment
    {
        private string _title;
        private string _message;
        private Activity _activity;
        private View _view;

        private string _posButtonLabel;
        private EventHandler _posButtonHandler;
        private Button _posButton;
        /// <summary>
        /// These two flags choose the layout in OnCreateView: positive alone gives the one-button
        /// template, and positive plus negative gives the two-button template.
        /// </summary>
        private bool _positiveSet = false;

        private string _negButtonLabel;
        private EventHandler _negButtonHandler;
        private bool _negativeSet = false;
        private Button _negButton;

        private Typeface _fontBold;
        private Typeface _font;

        /// <summary>
        /// Both typefaces are loaded from the application assets at construction, before any view
        /// exists.
        /// </summary>
        public Messages(Activity activity, string message = "")
        {
            _activity = activity;
            _message = message;
            _fontBold = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/SerranoPro-Semibold.otf");
            _font = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/SerranoPro-Regular.otf");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The one-button template names its button OkButton, while the two-button template
            // uses PositiveButton and NegativeButton, so the lookup id has to match the inflated
            // layout.
            if (_positiveSet && !_negativeSet)
            {
                _view = inflater.Inflate(Resource.Layout.DialogTemplateOneButton, container, false);
                _posButton = (Button)_view.FindViewById(Resource.Id.OkButton);
            }
            else if (_positiveSet && _negativeSet)
            {
                _view = inflater.Inflate(Resource.Layout.DialogTemplate, container, false);
                _posButton = (Button)_view.FindViewById(Resource.Id.PositiveButton);
                _negButton = (Button)_view.FindViewById(Resource.Id.NegativeButton);
            }

            _view.SetMinimumWidth(300);
            // A null or empty title hides the title view with Gone, so it takes no space instead
            // of leaving a blank line.
            if (!string.IsNullOrEmpty(_title))
            {
                TextView title = _view.FindViewById<TextView>(Resource.Id.Title);
                title.Text = _title;
                title.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            }
            else
            {
                _view.FindViewById<TextView>(Resource.Id.Title).Visibility = ViewStates.Gone;
            }

            TextView _text = _view.FindViewById<TextView>(Resource.Id.Message);
            _posButton.Text = _posButtonLabel;
            _posButton.SetTextColor(_activity.Resources.GetColor(ResourceManager.DialogButton));
            _posButton.Click += posButton_Click;
            if (_negativeSet)
            {
                _negButton.Text = _negButtonLabel;
                _negButton.SetTextColor(_activity.Resources.GetColor(ResourceManager.DialogButton));
                _negButton.Click += negButton_Click;
            }

            _text.Text = _message;

            return _view;
        }

        /// <summary>
        /// Runs the caller's handler while the dialog is still shown, then dismisses it. The
        /// handler is never null here, because SetPositiveButton stores a no-op lambda when none is
        /// given.
        /// </summary>
        private void posButton_Click(object sender, EventArgs e)
        {
            _posButtonHandler(sender, e);
            Dismiss();
        }

        private void negButton_Click(object sender, EventArgs e)
        {
            _negButtonHandler(sender, e);
            Dismiss();
        }

        /// <summary>
        /// The no-title feature is requested before the base call, because Android accepts
        /// RequestFeature only before the dialog's content view is set.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
        }

        public void SetTitle(string title)
        {
            _title = title;
        }

        public void SetMessage(string message)
        {
            _message = message;
        }

        /// <summary>
        /// Stores the label and handler and marks the positive button as set. Both layouts need a
        /// positive button, so this must be called before the dialog is shown.
        /// </summary>
        public void SetPositiveButton(string label, EventHandler handler = null)
        {
            _posButtonLabel = label;

            if (handler != null)
            {
                _posButtonHandler = handler;
            }
            else
            {
                _posButtonHandler = (sender, args) => { };
            }

            _positiveSet = true;
        }

        /// <summary>
        /// Works like SetPositiveButton; once this runs, OnCreateView switches to the two-button
        /// layout.
        /// </summary>
        public void SetNegativeButton(string label, EventHandler handler = null)
        {
            _negButtonLabel = label;

            if (handler != null)
            {
                _negButtonHandler = handler;
            }
            else
            {
                _negButtonHandler = (sender, args) => { };
            }

            _negativeSet = true;
        }
    }
}
