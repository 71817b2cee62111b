// Stand-in for the Xamarin.CommunityToolkit package (not served here): Expander, a header that is always
// shown and a content shown only while IsExpanded. Tapping the header toggles IsExpanded, then runs Command.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header), typeof(View), typeof(Expander), null, propertyChanged: OnHeaderChanged);

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
            nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(Expander));

        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            headerTap.Tapped += (s, e) => Toggle();
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        void Toggle()
        {
            IsExpanded = !IsExpanded;
            // Command gets null as its parameter; the toolkit's Expander passes its
            // CommandParameter.
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }

        static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            (oldValue as View)?.GestureRecognizers.Remove(expander.headerTap);
            (newValue as View)?.GestureRecognizers.Add(expander.headerTap);
            expander.Arrange();
        }

        // The children are the header, then the content while expanded.
        void Arrange()
        {
            // Content is added or removed at once, with no animation; the toolkit's Expander
            // animates the content open and closed.
            Children.Clear();
            if (Header != null)
                Children.Add(Header);
            if (IsExpanded && Content != null)
                Children.Add(Content);
        }
    }
}
