// The stand-in device's dialog builder (no Android counterpart): what the two AlertDialog.Builder
// stand-ins (Android.App and AndroidX.AppCompat.App) share; each builds its own AlertDialog.
namespace AndroidStandIn
{
    using System;
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;

    /// <summary>
    /// Each setter is kept as a step and replayed in order on a new dialog at Create; of
    /// AlertDialog.Builder's setters only title, message, positive and negative buttons and
    /// cancelable exist here.
    /// </summary>
    public abstract class DialogBuilder<TDialog, TBuilder> : Java.Lang.Object
        where TDialog : Dialog
        where TBuilder : DialogBuilder<TDialog, TBuilder>
    {
        private readonly List<Action<TDialog>> steps = new List<Action<TDialog>>();

        protected DialogBuilder(Context context) => Context = context;

        public Context Context { get; }

        public TBuilder SetTitle(int titleId) => Step(d => d.SetTitle(titleId));
        public TBuilder SetTitle(string title) => Step(d => d.SetTitle(title));
        public TBuilder SetMessage(int messageId) => Step(d => d.MessageText = Context.GetString(messageId));
        public TBuilder SetMessage(string message) => Step(d => d.MessageText = message);
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.Buttons[Dialog.ButtonPositive] = Button(textId, handler));
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.Buttons[Dialog.ButtonNegative] = Button(textId, handler));
        public TBuilder SetCancelable(bool cancelable) => Step(d => d.Cancelable = cancelable);

        public TDialog Create()
        {
            var dialog = NewDialog();
            steps.ForEach(step => step(dialog));
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }

        protected abstract TDialog NewDialog();

        protected TBuilder Step(Action<TDialog> step)
        {
            steps.Add(step);
            return (TBuilder)this;
        }

        private KeyValuePair<string, EventHandler<DialogClickEventArgs>> Button(int textId, EventHandler<DialogClickEventArgs> handler) =>
            new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(Context.GetString(textId), handler);
    }
}
