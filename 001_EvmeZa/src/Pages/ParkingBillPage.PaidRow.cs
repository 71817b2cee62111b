/*
 * Builds the parking bill page's view tree from its XAML markup and stores each named element in a
 * field. It also builds, in code, a row template for the bill lists. `__InitComponentRuntime`
 * loads the markup and then looks up every named element by name.
 * `BillItemTemplate.LoadDataTemplate` assembles one list cell whose controls bind to properties of
 * that row's item. `FindConverter` resolves converters for those bindings, first from the page
 * held in `root`, then from the application.
 */
namespace EvmeZa.Pages
{
    using EvmeZa;
    using EvmeZa.Constant;
    using EvmeZa.Model;
    using EvmeZa.SystemService;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class ParkingBillPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Loading has to happen before the lookups below, because the names only exist in the
            // page's name scope once the markup is loaded; run in the other order, every field
            // would stay unfilled.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ParkingBillPage));
            // Each string must match an `x:Name` in the markup exactly, or the matching field is
            // not filled and later uses of it fail.
            GridMain = global::Xamarin.Forms.NameScopeExtensions.FindByName<CustomGridMain>(this, "GridMain");
            HeaderBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<HeaderBarView>(this, "HeaderBar");
            BillTabLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BillTabLayout");
            UnpaidTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UnpaidTab");
            UnpaidText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "UnpaidText");
            UnpaidIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "UnpaidIndicator");
            PaidText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PaidText");
            PaidIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "PaidIndicator");
            StackContentViewPaid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "StackContentViewPaid");
            selectAllLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "selectAllLayout");
            cbSelectAll = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CheckBox>(this, "cbSelectAll");
            SelectAllDivider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "SelectAllDivider");
            lvParkingBillPaid = global::Xamarin.Forms.NameScopeExtensions.FindByName<CustomListView>(this, "lvParkingBillPaid");
            ExportBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<ButtonBorder>(this, "ExportBtn");
            StackPaidEmptyView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RefreshView>(this, "StackPaidEmptyView");
            StackContentViewUnpaid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "StackContentViewUnpaid");
            lvParkingBillUnpaid = global::Xamarin.Forms.NameScopeExtensions.FindByName<CustomListView>(this, "lvParkingBillUnpaid");
            RenewBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<ButtonBorder>(this, "RenewBtn");
            StackUnpaidEmptyView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RefreshView>(this, "StackUnpaidEmptyView");
            GridOfflineMode = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridOfflineMode");
            ImgBackground = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "ImgBackground");
            WifiBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "WifiBtn");
        }

        /// <summary>
        /// Produces the cells for the bill list views; `root` is the page whose resources are
        /// searched for converters.
        /// </summary>
        private sealed class BillItemTemplate
        {
            /// <summary>
            /// May be null; `FindConverter` then skips the page and looks only in the application's
            /// resources.
            /// </summary>
            internal ParkingBillPage root;

            /// <summary>
            /// Each call builds a completely new set of controls, so rows never share views; all
            /// bindings are by property name and resolve against the row item set as the cell's
            /// binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Input-transparent and disabled, so a tap cannot toggle it directly; its checked
                // state comes only from the bound `isChecked` value and it is shown only while
                // `isEditMode` is true.
                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Start,
                    InputTransparent = true,
                    IsEnabled = false,
                    WidthRequest = 30d,
                    Color = ColorExt.HeaderStartColor
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "isChecked");
                checkBox.SetBinding(VisualElement.IsVisibleProperty, "isEditMode");
                // The converter is fetched once, when the cell is built; if the key is in neither
                // the page's nor the application's resources, the application dictionary lookup
                // throws and the cell is not created.
                checkBox.SetBinding(VisualElement.OpacityProperty, new Binding("isEnable", converter: FindConverter("DisabledIfNullConverterKey")));

                // The wrapper is also input-transparent, so touches over the checkbox area pass
                // through to the row itself.
                var checkBoxGrid = new Grid { InputTransparent = true };
                checkBoxGrid.Children.Add(checkBox);

                var textGrid = new Grid
                {
                    Margin = new Thickness(10d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };
                // Three auto-sized rows hold header, description and date top to bottom; each row
                // takes only the height its wrapped text needs.
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var headerLabel = new CustomLabel
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15d,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ColorExt.titleTextColor
                };
                Grid.SetRow(headerLabel, 0);
                Grid.SetColumn(headerLabel, 0);
                headerLabel.SetBinding(Label.TextProperty, "strHeader");
                textGrid.Children.Add(headerLabel);

                var descLabel = new CustomLabel
                {
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ColorExt.titleTextColor
                };
                Grid.SetRow(descLabel, 1);
                Grid.SetColumn(descLabel, 0);
                descLabel.SetBinding(Label.TextProperty, "strDesc");
                textGrid.Children.Add(descLabel);

                var dateLabel = new CustomLabel
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ColorExt.AlertButton_Orange
                };
                Grid.SetRow(dateLabel, 2);
                Grid.SetColumn(dateLabel, 0);
                dateLabel.SetBinding(Label.TextProperty, "strDate");
                textGrid.Children.Add(dateLabel);

                // This layout pairs the checkbox with the text; its `StyleId` matches the name it
                // is registered under in the cell's name scope below.
                var billItemLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    StyleId = "svpBillItem"
                };
                billItemLayout.Children.Add(checkBoxGrid);
                billItemLayout.Children.Add(textGrid);

                // Shown only when the item's `isNeedShowEInvoiceBtn` is true; its icon comes from
                // the item's `invoiceImg`.
                var requestButton = new CustomImageButton
                {
                    HeightRequest = 30d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30d,
                    StyleId = "RequestButton"
                };
                requestButton.SetBinding(ImageButton.CommandProperty, "RequestInvoiceCommand");
                // Binding to "." passes the whole row item, not one property, as the command
                // parameter, so the command knows which bill was tapped.
                requestButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                requestButton.SetBinding(VisualElement.IsVisibleProperty, "isNeedShowEInvoiceBtn");
                requestButton.SetBinding(ImageButton.SourceProperty, "invoiceImg");

                // Outer row: the item layout expands to fill the width, while the request button
                // keeps its fixed 30x30 size at the end edge.
                var rowLayout = new StackLayout
                {
                    Padding = new Thickness(10d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                rowLayout.Children.Add(billItemLayout);
                rowLayout.Children.Add(requestButton);

                var cell = new CustomViewCell();
                // Each cell gets its own name scope, so "svpBillItem" and "RequestButton" can be
                // registered again in every row without clashing with each other or with the
                // page's names.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("svpBillItem", billItemLayout);
                ((INameScope)nameScope).RegisterName("RequestButton", requestButton);
                // Turns off the platform's highlight when a row is tapped.
                cell.SetValue(CustomViewCell.HideSelectionStyleProperty, true);
                cell.View = rowLayout;
                return cell;
            }

            /// <summary>
            /// Returns the resource cast to `IValueConverter`; a resource stored under the key with
            /// another type makes the cast throw.
            /// </summary>
            private IValueConverter FindConverter(string key)
            {
                // The checks short-circuit, so a null `root` or a page without resources falls
                // through to the application dictionary instead of failing; a key found on the
                // page takes priority over one with the same name in the application.
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out object value))
                {
                    return (IValueConverter)value;
                }
                return (IValueConverter)Application.Current.Resources[key];
            }
        }
    }
}
