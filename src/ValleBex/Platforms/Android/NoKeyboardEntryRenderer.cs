/*
 * Android Entry renderer that keeps the field focused for scanning without opening the soft
 * keyboard. When the native control loses focus, it waits 500 ms, requests focus back and sets a
 * prompting hint. When it gains focus, it waits 500 ms and sets a ready hint.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;

namespace ValleBex.Platforms.Android
{
    class NoKeyboardEntryRenderer : EntryRenderer
    {
        public NoKeyboardEntryRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                base.OnElementChanged(e);
                var control = Control as FormsEditText;
                // Zero is Android's null input type, so focusing the field opens no keyboard while
                // the text stays selectable.
                control.InputType = 0;
                control.SetTextIsSelectable(true);
                control.FocusChange += EditText_FocusChange;
            }

            Control.RequestFocus();
        }

        private async void EditText_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            try
            {
                EditText edittext = sender as EditText;
                if (!e.HasFocus)
                {
                    // The control may be disposed during the wait. The catch below logs that
                    // exception rather than letting it escape this async void handler.
                    await Task.Delay(500);
                    edittext.RequestFocus();
                    edittext.Hint = "Klik her for at skanne stregkoden";
                }
                else
                {
                    await Task.Delay(500);
                    edittext.Hint = "Klar til skanning!";
                }
            }
            catch (ObjectDisposedException o)
            {
                Console.WriteLine(o);
            }

        }
    }
}
