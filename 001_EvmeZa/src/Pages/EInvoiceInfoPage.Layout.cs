/*
 * Builds the e-invoice request page in code: a header, company/personal tabs, two scrollable field
 * sets and submit/skip buttons. Visibility bindings on
 * EInvoiceInfoModel.Instance.IsCurrentTabPersonal decide which tab's fields and indicator show.
 * Labels bind to ResourceLoader.Instance keys.
 */
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.SystemService;
using Xamarin.Forms;
using xForms = Xamarin.Forms;


namespace EvmeZa.Pages
{
    public partial class EInvoiceInfoPage : ContentPage
    {
        CustomGridMain GridMain;
        HeaderBarView HeaderBar;
        Grid EInvoiceTabLayout;
        StackLayout CompanyTab, PersonalTab, svPersonalEInvoiceFields, svRequestOption, svCompanyEInoviceFields;
        Label CompanyText, PersonalText;
        BoxView CompanyIndicator, PersonalIndicator;
        Grid GridOptionMyRequest, GridOptionRequestOnBehalf;
        /// <summary>
        /// Both radios share the group REQUESTOPTION through their style. They ignore input, so
        /// taps reach the enclosing grid's Option_Tapped handler.
        /// </summary>
        RadioButton RadioButtonMyRequest, RadioButtonRequestOnBehalf;
        CustomLabel OptionMyRequest, OptionRequestOnBehalf;
        CustomEntryView EntName, EntIdentityId, EntEmail, EntContact, EntAddress, EntAddress2, EntAddress3, EntPostcode, EntCity;
        CustomEntryView EntCompanyName, EntBusinessRegId, EntCompanyTIN, EntCompanyEmail, EntCompanyContact, EntCompanyAddress,
            EntCompanyAddress2, EntCompanyAddress3, EntCompanyPostcode, EntCompanyCity, EntSSTId;
        CustomPickerView PickerState, PickerCountry, PickerCompanyState, PickerCompanyCountry;
        ButtonBorder BtnSubmit, BtnSkip;

        private void InitializeComponent()
        {
            Binding Localized(string key) => new Binding("[" + key + "]", source: ResourceLoader.Instance);

            CustomEntryView CreateEntry(string labelKey, bool isNumeric = false)
            {
                var entry = new CustomEntryView();
                if (labelKey != null)
                    entry.SetBinding(CustomEntryView.LabelTextProperty, Localized(labelKey));
                entry.AlwaysDisplayEntry = true;
                if (isNumeric)
                    entry.IsNumeric = true;
                entry.IsPassword = false;
                return entry;
            }

            NavigationPage.SetHasNavigationBar(this, false);

            // Resources
            var boolToFontAttributeConverter = new BoolToFontAttributeConverter();
            var invertedBoolToFontAttributeConverter = new InvertedBoolToFontAttributeConverter();
            var invertedBoolConverter = new Xamarin.CommunityToolkit.Converters.InvertedBoolConverter();
            var radioButtonTemplate = new TTRadioButtonTemplate();
            Resources.Add("BoolToFontAttributeConverter", boolToFontAttributeConverter);
            Resources.Add("InvertedBoolToFontAttributeConverter", invertedBoolToFontAttributeConverter);
            Resources.Add("InvertedBoolConverter", invertedBoolConverter);
            Resources.Add("RadioButtonTemplate", radioButtonTemplate);

            var optionLabelStyle = new Style(typeof(Label));
            optionLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            optionLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            optionLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ColorExt.textDescColor });
            optionLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("OptionLabelStyle", optionLabelStyle);

            var optionContainerStyle = new Style(typeof(Grid));
            optionContainerStyle.Setters.Add(new Setter
            {
                Property = Grid.ColumnDefinitionsProperty,
                Value = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(25) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            });
            optionContainerStyle.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 5d });
            optionContainerStyle.Setters.Add(new Setter { Property = xForms.Layout.PaddingProperty, Value = new Thickness(0) });
            optionContainerStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 3d });
            optionContainerStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            optionContainerStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            optionContainerStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            optionContainerStyle.Setters.Add(new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 20d });
            Resources.Add("OptionContainerStyle", optionContainerStyle);

            var optionRadioStyle = new Style(typeof(RadioButton));
            var checkedTrigger = new Trigger(typeof(RadioButton)) { Property = RadioButton.IsCheckedProperty, Value = true };
            checkedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            optionRadioStyle.Triggers.Add(checkedTrigger);
            var uncheckedTrigger = new Trigger(typeof(RadioButton)) { Property = RadioButton.IsCheckedProperty, Value = false };
            uncheckedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
            optionRadioStyle.Triggers.Add(uncheckedTrigger);
            optionRadioStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            optionRadioStyle.Setters.Add(new Setter { Property = RadioButton.GroupNameProperty, Value = "REQUESTOPTION" });
            optionRadioStyle.Setters.Add(new Setter { Property = TemplatedView.ControlTemplateProperty, Value = radioButtonTemplate });
            Resources.Add("OptionRadioStyle", optionRadioStyle);

            // Main grid
            var gridMain = new CustomGridMain();
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            GridMain = gridMain;

            // Header
            var headerBar = new HeaderBarView();
            headerBar.SetBinding(HeaderBarView.TitleProperty, Localized("e_invoice_request_details"));
            Grid.SetRow(headerBar, 0);
            headerBar.LeftButtonType = HeaderButtonEnum.BackIcon;
            headerBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            gridMain.Children.Add(headerBar);
            HeaderBar = headerBar;

            // Tabs
            var tabContainer = new StackLayout();
            Grid.SetRow(tabContainer, 1);

            var tabLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            tabLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            EInvoiceTabLayout = tabLayout;

            var companyTab = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(companyTab, 0);
            var companyTap = new TapGestureRecognizer();
            companyTap.Tapped += CompanyTapCommand;
            companyTab.GestureRecognizers.Add(companyTap);
            CompanyTab = companyTab;

            var companyText = new Label { Padding = new Thickness(10, 20, 10, 10) };
            companyText.SetBinding(Label.FontAttributesProperty,
                new Binding("IsCurrentTabPersonal", converter: invertedBoolToFontAttributeConverter, source: EInvoiceInfoModel.Instance));
            companyText.FontSize = 15d;
            companyText.SetBinding(Label.TextProperty, Localized("company"));
            companyText.TextColor = ColorExt.titleTextColor;
            companyTab.Children.Add(companyText);
            CompanyText = companyText;

            var companyIndicator = new BoxView { HeightRequest = 1d };
            companyIndicator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", converter: invertedBoolConverter, source: EInvoiceInfoModel.Instance));
            companyIndicator.Color = ColorExt.HeaderEndColor;
            companyTab.Children.Add(companyIndicator);
            CompanyIndicator = companyIndicator;

            tabLayout.Children.Add(companyTab);

            var personalTab = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(personalTab, 1);
            var personalTap = new TapGestureRecognizer();
            personalTap.Tapped += PersonalTapCommand;
            personalTab.GestureRecognizers.Add(personalTap);
            PersonalTab = personalTab;

            var personalText = new Label { Padding = new Thickness(10, 20, 10, 10) };
            personalText.SetBinding(Label.FontAttributesProperty,
                new Binding("IsCurrentTabPersonal", converter: boolToFontAttributeConverter, source: EInvoiceInfoModel.Instance));
            personalText.FontSize = 15d;
            personalText.SetBinding(Label.TextProperty, Localized("personal"));
            personalText.TextColor = ColorExt.titleTextColor;
            personalTab.Children.Add(personalText);
            PersonalText = personalText;

            var personalIndicator = new BoxView { HeightRequest = 1d };
            personalIndicator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", source: EInvoiceInfoModel.Instance));
            personalIndicator.Color = ColorExt.HeaderEndColor;
            personalTab.Children.Add(personalIndicator);
            PersonalIndicator = personalIndicator;

            tabLayout.Children.Add(personalTab);
            tabContainer.Children.Add(tabLayout);
            gridMain.Children.Add(tabContainer);

            // Personal fields
            var personalScroll = new ScrollView { Margin = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(personalScroll, 2);
            personalScroll.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", source: EInvoiceInfoModel.Instance));

            var personalFields = new StackLayout { Padding = new Thickness(30, 0, 30, 20) };
            personalFields.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", source: EInvoiceInfoModel.Instance));
            personalFields.VerticalOptions = LayoutOptions.StartAndExpand;
            svPersonalEInvoiceFields = personalFields;

            var requestOption = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10d,
                Orientation = StackOrientation.Horizontal
            };
            svRequestOption = requestOption;

            var gridOptionMyRequest = new Grid { Style = optionContainerStyle };
            var myRequestTap = new TapGestureRecognizer();
            myRequestTap.Tapped += Option_Tapped;
            gridOptionMyRequest.GestureRecognizers.Add(myRequestTap);
            GridOptionMyRequest = gridOptionMyRequest;

            var radioButtonMyRequest = new RadioButton
            {
                IsChecked = true,
                InputTransparent = true,
                Style = optionRadioStyle
            };
            gridOptionMyRequest.Children.Add(radioButtonMyRequest);
            RadioButtonMyRequest = radioButtonMyRequest;

            var optionMyRequest = new CustomLabel();
            Grid.SetColumn(optionMyRequest, 1);
            optionMyRequest.Style = optionLabelStyle;
            optionMyRequest.SetBinding(Label.TextProperty, Localized("my_request"));
            gridOptionMyRequest.Children.Add(optionMyRequest);
            OptionMyRequest = optionMyRequest;

            requestOption.Children.Add(gridOptionMyRequest);

            var gridOptionRequestOnBehalf = new Grid { Style = optionContainerStyle };
            var requestOnBehalfTap = new TapGestureRecognizer();
            requestOnBehalfTap.Tapped += Option_Tapped;
            gridOptionRequestOnBehalf.GestureRecognizers.Add(requestOnBehalfTap);
            GridOptionRequestOnBehalf = gridOptionRequestOnBehalf;

            var radioButtonRequestOnBehalf = new RadioButton
            {
                InputTransparent = true,
                Style = optionRadioStyle
            };
            gridOptionRequestOnBehalf.Children.Add(radioButtonRequestOnBehalf);
            RadioButtonRequestOnBehalf = radioButtonRequestOnBehalf;

            var optionRequestOnBehalf = new CustomLabel();
            Grid.SetColumn(optionRequestOnBehalf, 1);
            optionRequestOnBehalf.Style = optionLabelStyle;
            optionRequestOnBehalf.SetBinding(Label.TextProperty, Localized("request_on_behalf"));
            gridOptionRequestOnBehalf.Children.Add(optionRequestOnBehalf);
            OptionRequestOnBehalf = optionRequestOnBehalf;

            requestOption.Children.Add(gridOptionRequestOnBehalf);
            personalFields.Children.Add(requestOption);

            EntName = CreateEntry("name");
            personalFields.Children.Add(EntName);
            EntIdentityId = CreateEntry("myKad_passportID");
            personalFields.Children.Add(EntIdentityId);
            EntEmail = CreateEntry("email");
            personalFields.Children.Add(EntEmail);
            EntContact = CreateEntry("contact_no", true);
            personalFields.Children.Add(EntContact);
            EntAddress = CreateEntry("address");
            personalFields.Children.Add(EntAddress);
            EntAddress2 = CreateEntry(null);
            personalFields.Children.Add(EntAddress2);
            EntAddress3 = CreateEntry(null);
            personalFields.Children.Add(EntAddress3);
            EntPostcode = CreateEntry("postcode", true);
            personalFields.Children.Add(EntPostcode);
            EntCity = CreateEntry("city");
            personalFields.Children.Add(EntCity);
            PickerState = new CustomPickerView();
            personalFields.Children.Add(PickerState);
            PickerCountry = new CustomPickerView();
            personalFields.Children.Add(PickerCountry);

            personalScroll.Content = personalFields;
            gridMain.Children.Add(personalScroll);

            // Company fields
            var companyScroll = new ScrollView { Margin = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(companyScroll, 2);
            companyScroll.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", converter: invertedBoolConverter, source: EInvoiceInfoModel.Instance));

            var companyFields = new StackLayout();
            Grid.SetRow(companyFields, 3);
            companyFields.Padding = new Thickness(30, 0, 30, 20);
            companyFields.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentTabPersonal", converter: invertedBoolConverter, source: EInvoiceInfoModel.Instance));
            companyFields.VerticalOptions = LayoutOptions.StartAndExpand;
            svCompanyEInoviceFields = companyFields;

            EntCompanyName = CreateEntry("company_name");
            companyFields.Children.Add(EntCompanyName);
            EntBusinessRegId = CreateEntry("business_reg_id");
            companyFields.Children.Add(EntBusinessRegId);
            EntCompanyTIN = CreateEntry(null);
            EntCompanyTIN.SetValue(CustomEntryView.LabelTextProperty, "TIN");
            companyFields.Children.Add(EntCompanyTIN);
            EntCompanyEmail = CreateEntry("email");
            companyFields.Children.Add(EntCompanyEmail);
            EntCompanyContact = CreateEntry("contact_no", true);
            companyFields.Children.Add(EntCompanyContact);
            EntCompanyAddress = CreateEntry("address");
            companyFields.Children.Add(EntCompanyAddress);
            EntCompanyAddress2 = CreateEntry(null);
            companyFields.Children.Add(EntCompanyAddress2);
            EntCompanyAddress3 = CreateEntry(null);
            companyFields.Children.Add(EntCompanyAddress3);
            EntCompanyPostcode = CreateEntry("postcode", true);
            companyFields.Children.Add(EntCompanyPostcode);
            EntCompanyCity = CreateEntry("city");
            companyFields.Children.Add(EntCompanyCity);
            PickerCompanyState = new CustomPickerView();
            companyFields.Children.Add(PickerCompanyState);
            PickerCompanyCountry = new CustomPickerView();
            companyFields.Children.Add(PickerCompanyCountry);
            EntSSTId = CreateEntry(null);
            EntSSTId.SetValue(CustomEntryView.LabelTextProperty, "SST ID");
            companyFields.Children.Add(EntSSTId);

            companyScroll.Content = companyFields;
            gridMain.Children.Add(companyScroll);

            // Buttons
            var buttonBar = new FlexLayout
            {
                JustifyContent = FlexJustify.SpaceEvenly,
                Direction = FlexDirection.Row,
                AlignItems = FlexAlignItems.End,
                AlignContent = FlexAlignContent.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };
            Grid.SetRow(buttonBar, 3);

            var btnSubmit = new ButtonBorder
            {
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = ColorExt.EditorFocusedColor
            };
            btnSubmit.Clicked += SubmitBtn_Clicked;
            btnSubmit.CornerRadius = 20;
            btnSubmit.HeightRequest = 40d;
            btnSubmit.HorizontalOptions = LayoutOptions.Center;
            btnSubmit.SetBinding(Button.TextProperty, Localized("submit"));
            btnSubmit.TextColor = Color.White;
            btnSubmit.VerticalOptions = LayoutOptions.End;
            buttonBar.Children.Add(btnSubmit);
            BtnSubmit = btnSubmit;

            var btnSkip = new ButtonBorder();
            btnSkip.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsNeedSkipBtn", source: EInvoiceInfoModel.Instance));
            btnSkip.Padding = new Thickness(20, 0, 20, 0);
            btnSkip.BackgroundColor = ColorExt.EditorFocusedColor;
            btnSkip.Clicked += SkipBtn_Clicked;
            btnSkip.CornerRadius = 20;
            btnSkip.HeightRequest = 40d;
            btnSkip.HorizontalOptions = LayoutOptions.Center;
            btnSkip.SetBinding(Button.TextProperty, Localized("skip"));
            btnSkip.TextColor = Color.White;
            btnSkip.VerticalOptions = LayoutOptions.End;
            buttonBar.Children.Add(btnSkip);
            BtnSkip = btnSkip;

            gridMain.Children.Add(buttonBar);

            Content = gridMain;
        }
    }
}
