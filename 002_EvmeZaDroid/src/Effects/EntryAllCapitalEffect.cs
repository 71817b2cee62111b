/*
 * Forces capital letters in the native EditText of an entry by setting a caps-characters keyboard
 * and adding an all-caps input filter. Controls that are not an EditText, and any error while
 * attaching, are ignored.
 */
using Android.Widget;
using Android.Text;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using System;
using System.Collections.Generic;

[assembly: Xamarin.Forms.ResolutionGroupName("WelbeRix")]
[assembly: Xamarin.Forms.ExportEffect(typeof(EvmeZa.Droid.Effects.EntryAllCapitalEffect), "EntryAllCapitalEffect")]
namespace EvmeZa.Droid.Effects
{
    public class EntryAllCapitalEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                if (!(Control is EditText editText))
                    return;

                editText.InputType = InputTypes.ClassText | InputTypes.TextFlagCapCharacters;

                // Existing filters, such as a maximum length, are kept, and the all-caps filter is
                // appended after them.
                var filters = new List<IInputFilter>(editText.GetFilters());
                filters.Add(new InputFilterAllCaps());
                editText.SetFilters(filters.ToArray());
            }
            catch (Exception)
            {

            }
        }

        protected override void OnDetached()
        {

        }
    }
}
