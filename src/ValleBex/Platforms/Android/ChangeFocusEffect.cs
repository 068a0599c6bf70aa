/*
 * Android effect that keeps an EditText focused. Attaching subscribes to its focus changes, and
 * whenever the field loses focus the handler waits 600 ms and takes the focus back. Detaching
 * removes the handler.
 */
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Controls.Platform;
using System;
using System.Threading.Tasks;

namespace ValleBex.Platforms.Android
{
    public class ChangeFocusEffect : PlatformEffect
    {
        public ChangeFocusEffect()
        {
        }

        protected override void OnAttached()
        {
            ((EditText)Control).FocusChange += EditText_FocusChange;
        }

        protected override void OnDetached()
        {
            ((EditText)Control).FocusChange -= EditText_FocusChange;
        }

        /// <summary>
        /// Declared async void because it is an event handler. Any exception other than
        /// ObjectDisposedException escapes it.
        /// </summary>
        private async void EditText_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            try
            {
                if (!e.HasFocus)
                {
                    EditText edittext = sender as EditText;
                    await Task.Delay(600);
                    // The view can be disposed during the delay; the catch below covers that case.
                    edittext.RequestFocus();
                }
            }
            catch (ObjectDisposedException o)
            {
                Console.WriteLine(o);
            }

        }
    }
}
