/*
 * Makes a tappable gradient panel whose child views show only when expanded, with an arrow image
 * at the end that flips between down and up. The constructor builds the arrow stack before the
 * markup loads, then appends it after a short delay. Each tap toggles IsExpand, whose setter
 * reruns UpdateView to set every non-arrow child's visibility, the arrow image and the top
 * padding.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using EvmeZa.Model;
using EvmeZa.SystemService;
using EvmeZa.Constant;


namespace EvmeZa
{
    public partial class ExpandableTextStack : GradientColorStack
    {
        private StackLayout StackToggle;
        private Image ImgToggle;

        bool _isExpand;
        public bool IsExpand
        {
            get { return _isExpand; }
            set {
                _isExpand = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Labels added later start hidden or shown to match the current state, because UpdateView
        /// only touches children present when it runs.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            if (child is Label label)
            {
                label.IsVisible = IsExpand;
            }
                
            base.OnChildAdded(child);

        }


        public ExpandableTextStack ()
		{
            SetupToggle();
            // SetupToggle runs first so ImgToggle exists whenever the IsExpand setter calls
            // UpdateView.
            InitializeComponent();
            AddStackToggle();
        }

        async void AddStackToggle()
        {
            // The arrow is added after 100 ms, on the main thread, then the state is applied, so
            // it lands after the children added by then.
            await Task.Delay(100);

            Device.BeginInvokeOnMainThread(() =>
            {
                this.Children.Add(StackToggle);
                UpdateView();
            });

        }

        void SetupToggle()
        {
            StackToggle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
            };

            ImgToggle = new Image()
            {
                Source = ImageExt.Icon_White_ArwDown,
                HeightRequest = 10,
                WidthRequest = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            StackToggle.Children.Add(ImgToggle);


        }

        void UpdateView()
        {
            if(IsExpand)
            {
                foreach (var child in Children)
                {
                    if(child != StackToggle)
                    {
                        child.IsVisible = true;
                    }
                }

                ImgToggle.Source = ImageExt.Icon_White_ArwUp;
                Padding = new Thickness(20, 10, 20, 0);
            }
            else
            {
                foreach (var child in Children)
                {
                    if (child != StackToggle)
                    {
                        child.IsVisible = false;
                    }
                }

                ImgToggle.Source = ImageExt.Icon_White_ArwDown;
                // Collapsing drops top padding from 10 to 0, so only the arrow row keeps its
                // space.
                Padding = new Thickness(20, 0, 20, 0);
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            IsExpand = !this.IsExpand;
        }


    }
}
