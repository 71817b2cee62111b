/*
 * An Entry whose look the platform draws from a few flags: IsBorder for a frame around it,
 * IsTransparent for a clear background, IsUnderline for a line under it, IsPadding for the inner
 * space. ReturnKeyType picks the keyboard's return key and sets Entry.ReturnType to match.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class EntryBorderless : Entry
    {
        public static readonly BindableProperty IsBorderProperty =
            BindableProperty.Create(nameof(IsBorder), typeof(bool), typeof(EntryBorderless), false);
        public bool IsBorder
        {
            get { return (bool)GetValue(IsBorderProperty); }
            set { SetValue(IsBorderProperty, value); }
        }

        public bool IsTransparent { get; set; }

        public bool IsUnderline { get; set; }

        public Thickness IsPadding { get; set; }

        public static readonly BindableProperty ReturnKeyTypeProperty =
            BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnKeyTypes), typeof(EntryBorderless), ReturnKeyTypes.Default,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((EntryBorderless)bindable).ReturnType = (ReturnKeyTypes)newValue == ReturnKeyTypes.Done ? ReturnType.Done : ReturnType.Default);
        public ReturnKeyTypes ReturnKeyType
        {
            get { return (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty); }
            set { SetValue(ReturnKeyTypeProperty, value); }
        }
        public enum ReturnKeyTypes { Default, Done }
    }
}
