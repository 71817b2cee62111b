/*
 * Extends Editor with bindable settings for a border flag, horizontal text alignment, zero padding
 * and a return-key type. It also adds its own Completed event and a public way to request a new
 * measurement. The class itself only stores these values, with defaults set in each Create call.
 */
using System;
using System.ComponentModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
namespace EvmeZa
{
    public class EditorAutoExpand : Editor
    {
        /// <summary>
        /// Registered under the name IsBorder with default false; the wrapper below reads and
        /// writes the value through GetValue and SetValue.
        /// </summary>
        public static readonly BindableProperty IsBorderProperty = BindableProperty.Create("IsBorder", typeof(bool), typeof(EditorAutoExpand), false);
        public bool IsBorder
        {
            get { return (bool)GetValue(IsBorderProperty); }
            set { SetValue(IsBorderProperty, value); }
        }
        /// <summary>
        /// Within this class it is raised only from InvokeCompleted.
        /// </summary>
        public event EventHandler Completed;
        public void InvokeCompleted()
        {
            // With no subscribers this does nothing. Handlers receive null rather than an
            // EventArgs instance, so they must not dereference it.
            if (Completed != null)
                Completed.Invoke(this, null);
        }


        /// <summary>
        /// Defaults to Start, so text is start-aligned unless a value is set.
        /// </summary>
        public static readonly BindableProperty HorizontalFontAlignProperty =
            BindableProperty.Create(
                nameof(HorizontalFontAlign),
                typeof(TextAlignment),
                typeof(EditorAutoExpand),
                TextAlignment.Start,
                BindingMode.Default,
                null);

        public TextAlignment HorizontalFontAlign
        {
            get { return (TextAlignment)GetValue(HorizontalFontAlignProperty); }
            set
            {
                    SetValue(HorizontalFontAlignProperty, value);
            }
        }

        /// <summary>
        /// Two-way by default, so a binding without an explicit mode writes changes back to its
        /// source.
        /// </summary>
        public static readonly BindableProperty ZeroPaddingProperty =
            BindableProperty.Create(
                nameof(ZeroPadding),
                typeof(bool),
                typeof(EditorAutoExpand),
                false,
                BindingMode.TwoWay);

        public bool ZeroPadding
        {
            get { return (bool)GetValue(ZeroPaddingProperty); }
            set
            {
                    SetValue(ZeroPaddingProperty, value);
            }
        }

        /// <summary>
        /// Matches the wrapper property's name so that the registration and the CLR accessor refer
        /// to the same property.
        /// </summary>
        public const string ReturnKeyPropertyName = "ReturnKeyType";
        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(
            propertyName: ReturnKeyPropertyName,
            returnType: typeof(ReturnKeyTypes),
            declaringType: typeof(EditorAutoExpand),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: ReturnKeyTypes.Default);

        public ReturnKeyTypes ReturnKeyType
        {
            get { return (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty); }
            set { SetValue(ReturnKeyTypeProperty, value); }
        }
        public enum ReturnKeyTypes { Default, Go, Google, Join, Next, Route, Search, Send, Yahoo, Done, EmergencyCall, Continue }


        /// <summary>
        /// Exposes the protected InvalidateMeasure so that code outside the view can have it
        /// measured again.
        /// </summary>
        public void InvalidateLayout()
        {
            InvalidateMeasure();
        }


    }


}
