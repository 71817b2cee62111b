/*
 * Builds a full-screen page grid with a busy spinner and optional notification and back buttons
 * layered over the page's own content. The constructor adds the spinner, which is bound to
 * IsLoading. Callers then add their rows, columns and children and set HasNotificationButton and
 * isNeedBtnBack. After that they call InitLoader, which adds the chosen buttons, stretches each
 * overlay across every row and column, and raises it to the top. While IsLoading is true, the grid
 * ignores touches, and the setter also makes a CustomTabbedPage main page ignore them.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Pages;
using EvmeZa.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Converters;

namespace EvmeZa {
    public class CustomGridMain : Grid {
        #region UI elements
        ActivityIndicator LoadingView;
        CustomImageButton BtnNotification;
        #endregion

        #region field
        double x = 0, y = 0;
        /// <summary>
        /// Read only by InitLoader, so it must be set before that call to get a back button.
        /// </summary>
        public bool isNeedBtnBack = false;
        #endregion

        bool isBtnNotEnable = true;

        #region Binding Property
        /// <summary>
        /// When the app's main page is a CustomTabbedPage, the setter also makes that whole page
        /// ignore input while the value is true, and restores input when it is false.
        /// </summary>
        public bool IsLoading {
            get => (bool)GetValue (IsLoadingProperty);
            set {
                SetValue (IsLoadingProperty, value);

                if (App.Instance.MainPage is CustomTabbedPage cp) {
                    cp.IsInputTransparent = value;
                }
            }
        }
        #endregion
        /// <summary>
        /// Defaults to false and binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty =
    BindableProperty.Create("IsLoading", typeof(bool), typeof(CustomGridMain), false, BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) => {
            if (App.Instance.MainPage is CustomTabbedPage cp) {
                cp.IsInputTransparent = (bool)newValue;
            }
        });

        #region Setup UI
        private NotificationButtonEnum _notificationButtonEnum = NotificationButtonEnum.None;
        /// <summary>
        /// Read only by InitLoader. None adds no button, Normal uses the normal icon pair, and any
        /// other value uses the inverted icon pair.
        /// </summary>
        public NotificationButtonEnum HasNotificationButton {
            get => _notificationButtonEnum;
            set => _notificationButtonEnum = value;
        }

        private bool _isNeedChatbotBtn = true;
        public bool IsNeedChatbotBtn {
            get => _isNeedChatbotBtn;
            set => _isNeedChatbotBtn = value;
        }




        protected override void OnParentSet() {
            base.OnParentSet();
        }


        public CustomGridMain () {
            SetupUI ();
        }
        void SetupUI () {
            BackgroundColor = ColorExt.DefaultBackgroundColor;

            // On Android the spinner is pushed down 40 units from the top.
            LoadingView = new ActivityIndicator {
                Margin = new Thickness(0, CommonService.IsAndroid ? 40 : 0, 0, 0),
                IsRunning = true,
                Color = ColorExt.HeaderStartColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // The spinner exists from construction but is shown only while IsLoading is true.
            LoadingView.SetBinding (IsVisibleProperty, new Binding ("IsLoading", source: this));

            // Added first, so children added later draw over it until InitLoader raises it.
            Children.Add (LoadingView);

            RowSpacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // While loading, touches on this grid and its children are ignored.
            SetBinding (InputTransparentProperty, new Binding ("IsLoading", source: this));

        }

        /// <summary>
        /// Call this after rows, columns and content are in place, because spans use the current
        /// counts. With three rows, for example, the spinner gets a row span of 3 from row 0. The
        /// order sets the stacking: the notification button, then the spinner above it, then the
        /// back button above both.
        /// </summary>
        public void InitLoader () {
            if (HasNotificationButton != NotificationButtonEnum.None) {
                SetupNotificationBtn (HasNotificationButton);
            }

            if (RowDefinitions.Count > 0) {
                Grid.SetRowSpan (LoadingView, RowDefinitions.Count);
            }
            if (ColumnDefinitions.Count > 0) {
                Grid.SetColumnSpan (LoadingView, ColumnDefinitions.Count);
            }
            RaiseChild (LoadingView);
            if (isNeedBtnBack) {
                SetupBackBtn ();
            }
        }

        void SetupNotificationBtn (NotificationButtonEnum notificationButtonEnum) {
            string img = ImageExt.Icon_Grey_User;

            BtnNotification = new CustomImageButton {
                HeightRequest = 50, WidthRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 25,
                Margin = new Thickness (20)
            };

            if (notificationButtonEnum == NotificationButtonEnum.Normal) {
                // The icon follows HasUnreadNotification: one image when unread notifications
                // exist, another when they do not.
                BtnNotification.SetBinding (ImageButton.SourceProperty,
                    new Binding ("HasUnreadNotification",
                    BindingMode.Default,
                    new BoolToObjectConverter<string> {
                        TrueObject = ImageExt.Icon_NormalNotBtn_Unread,
                        FalseObject = ImageExt.Icon_NormalNotBtn_Read,
                    })
                );
            }
            else {
                BtnNotification.SetBinding (ImageButton.SourceProperty,
        new Binding ("HasUnreadNotification",
        BindingMode.Default,
        new BoolToObjectConverter<string> {
            TrueObject = ImageExt.Icon_InvertNotBtn_Unread,
            FalseObject = ImageExt.Icon_InvertNotBtn_Read,
        })
    );
            }
                BtnNotification.Clicked += (s, e) => {
                    NotificationPage.ShowNotificationPage (true);
                };
                BtnNotification.Effects.Add (new ISafeAreaTopEffect ());
                // The binding path resolves against the shared notification model, not the page's
                // binding context.
                BtnNotification.BindingContext = NotificationModel.Instance;

                if (RowDefinitions.Count > 0) {
                    Grid.SetRowSpan (BtnNotification, RowDefinitions.Count);
                }
                if (ColumnDefinitions.Count > 0) {
                    Grid.SetColumnSpan (BtnNotification, ColumnDefinitions.Count);
                }

                Children.Add (BtnNotification);
                RaiseChild (BtnNotification);
            }

        void SetupBackBtn () {
            var iconBack = new CustomImageButton {
                HeightRequest = 20, WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness (20),
                Aspect = Aspect.AspectFit,
                Source = ImageExt.Icon_Header_Back
            };
            iconBack.Clicked += (s, e) => {
                // Matches only pages whose exact type is MoreOptionPage. ToList copies the
                // matches, so removing pages does not change the list being iterated.
                var moreoptionpage = Navigation.NavigationStack.Where (x => x.GetType () == typeof (MoreOptionPage))?.ToList ();
                if (moreoptionpage != null && moreoptionpage.Count () > 0) {
                    foreach (var item in moreoptionpage) {
                        Navigation.RemovePage (item);
                    }
                }
            };

            // Like the notification button, it is spanned across the whole grid and raised above
            // earlier children.
            iconBack.Effects.Add (new ISafeAreaTopEffect ());
            if (RowDefinitions.Count > 0) {
                Grid.SetRowSpan (iconBack, RowDefinitions.Count);
            }
            if (ColumnDefinitions.Count > 0) {
                Grid.SetColumnSpan (iconBack, ColumnDefinitions.Count);
            }
            Children.Add (iconBack);
            RaiseChild (iconBack);
        }
        #endregion


    }

    public class BackgroundStack : StackLayout {
        public BackgroundStack () {

        }
    }

}
