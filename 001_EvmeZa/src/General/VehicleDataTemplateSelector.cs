/*
 * Chooses between an editable vehicle form row and an add-button row for a list of vehicle info
 * items. An item whose displayType equals "ADD_ROW" gets the add row, and every other item,
 * including one with a null displayType, gets the form. The form binds description,
 * registrationNumber and type two-way, so user edits are written back to the item. Red
 * required-field alerts under the two text entries toggle as the user types. Both templates send
 * taps to the item's Action command, and only the delete button passes a parameter, the item's id.
 */
using System;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

using static EvmeZa.Constant.ColorExt;
using static EvmeZa.Constant.ImageExt;
using static EvmeZa.Object.Vehicles;

namespace EvmeZa.General
{
    public class VehicleDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FieldTemplate { get; }
        public DataTemplate AddDataTemplate { get; }

        /// <summary>
        /// Both templates are built once here, and the same two instances are returned by every
        /// OnSelectTemplate call.
        /// </summary>
        public VehicleDataTemplateSelector()
        {
            FieldTemplate = GetFieldTemplate();
            AddDataTemplate = GetAddDataTemplate();

        }

        /// <summary>
        /// The add row is one 50-unit-high grid row holding an orange add icon aligned to the right
        /// edge.
        /// </summary>
        private DataTemplate GetAddDataTemplate()
        {
            return
                new DataTemplate((System.Func<object>)(() =>
                {
                    //Container
                    var addContainer = new Grid()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        RowSpacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(0, 10, 0, 10)
                    };

                    addContainer.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height=50 }
                    };

                    var AddImage = new CustomImageButton()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Source = Icon_Orange_Add,
                        HeightRequest = 28,
                        Margin = new Thickness(20, 0, 20, 0),
                        Aspect = Aspect.AspectFit
                    };

                    // Tapping the icon runs the item's Action command; no CommandParameter is
                    // bound, so the command receives null.
                    AddImage.SetBinding(Button.CommandProperty, new Binding { Path = "Action" });

                    addContainer.Children.Add(AddImage, 0, 0);

                    return new CustomViewCell
                    {
                        View = addContainer,
                        HideSelectionStyle = true,
                        SelectedBackgroundColor = Color.Transparent,
                    };
                }));
        }
        /// <summary>
        /// Builds the per-vehicle edit form; this lambda runs once per field cell created.
        /// </summary>
        private DataTemplate GetFieldTemplate()
        {
            return
                new DataTemplate((System.Func<object>)(() =>
                {
                    var mainCell = new CustomViewCell()
                    {
                        HideSelectionStyle = true,
                        SelectedBackgroundColor = Color.Transparent
                    };


                    var container = new Grid
                    {
                        VerticalOptions = LayoutOptions.Start,
                        RowSpacing = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(20, 20, 20, 40)
                    };

                    // Row map: 0 holds the delete button, 1 the description entry, 2 its alert, 3
                    // the registration entry, 4 its alert and 5 the type picker. Each 15-unit row
                    // exists only to hold an alert under the entry above it.
                    container.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = 40 },     //Delete button
                        new RowDefinition { Height = 47 },
                        new RowDefinition { Height = 15 },
                        new RowDefinition { Height = 47 },
                        new RowDefinition { Height = 15 },
                        new RowDefinition { Height = 47 },

                    };

                    var DeleteImage = new CustomImageButton()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Source = Icon_Delete_Orange,
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 35
                    };

                    // The delete icon shares the Action binding with the add row, but it also gets
                    // the item's id as its CommandParameter.
                    DeleteImage.SetBinding(Button.CommandProperty, new Binding { Path = "Action" });
                    DeleteImage.SetBinding(Button.CommandParameterProperty, new Binding { Path = "id" });

                    container.Children.Add(DeleteImage, 0, 0);

                    //Vehicle Desc
                    var lblVehicleDescAlert = new CustomLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = AlertRed,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 11,
                        Text = SystemService.ResourceLoader.Instance.GetString("msg_requiredfield")
                    };

                    // The alert's visibility starts from the item's isInvalidDesc. Because the
                    // binding is two-way, visibility changes made by the TextChanged handler are
                    // pushed back into isInvalidDesc.
                    lblVehicleDescAlert.SetBinding(VisualElement.IsVisibleProperty, new Binding() { Path = "isInvalidDesc", Mode = BindingMode.TwoWay });

                    container.Children.Add(lblVehicleDescAlert, 0, 2);

                    var entryVehicleDesc = new CustomEntryView2()
                    {
                        AlwaysDisplayEntry = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    // The floating label binds to the resource loader's indexer with the key
                    // description, not to the row item.
                    entryVehicleDesc.SetBinding(CustomEntryView2.LabelTextProperty, new Binding() { Path = "[description]", Source = SystemService.ResourceLoader.Instance });
                    // Two-way, so typing in the entry updates the item's description.
                    entryVehicleDesc.SetBinding(CustomEntryView2.TextProperty, new Binding() { Path = "description", Mode = BindingMode.TwoWay });

                    // Runs on every keystroke and reads the wrapper's Text property. The alert
                    // shows when that text is null or empty and hides otherwise; clearing the
                    // field, for example, makes it visible. It assigns IsVisible only when the
                    // value actually changes, which avoids redundant writes through the two-way
                    // binding.
                    entryVehicleDesc.EntryText.TextChanged += (s, e) => {
                        bool isNull = string.IsNullOrEmpty(entryVehicleDesc.Text);

                        if (lblVehicleDescAlert.IsVisible != isNull)
                        {
                            lblVehicleDescAlert.IsVisible = isNull;
                        }

                    };

                    container.Children.Add(entryVehicleDesc, 0, 1);

                    //RegNo
                    var lblVehicleRegNoAlert = new CustomLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = AlertRed,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 11,
                        Text = SystemService.ResourceLoader.Instance.GetString("msg_requiredfield")
                    };

                    // Same two-way link as the description alert, here between the registration
                    // alert and the item's isInvalidRegNo.
                    lblVehicleRegNoAlert.SetBinding(VisualElement.IsVisibleProperty, new Binding() { Path = "isInvalidRegNo", Mode = BindingMode.TwoWay });

                    container.Children.Add(lblVehicleRegNoAlert, 0, 4);

                    var entryVehicleNo = new CustomEntryView2()
                    {
                        AlwaysDisplayEntry = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };

                    entryVehicleNo.SetBinding(CustomEntryView2.LabelTextProperty, new Binding() { Path = "[reg_no]", Source = SystemService.ResourceLoader.Instance });
                    // Two-way, so typed text flows into the item's registrationNumber.
                    entryVehicleNo.SetBinding(CustomEntryView2.TextProperty, new Binding() { Path = "registrationNumber", Mode = BindingMode.TwoWay });

                    // Same empty-text check as the description entry, toggling the registration
                    // alert instead.
                    entryVehicleNo.EntryText.TextChanged += (s, e) => {
                        bool isNull = string.IsNullOrEmpty(entryVehicleNo.Text);

                        if (lblVehicleRegNoAlert.IsVisible != isNull)
                        {
                            lblVehicleRegNoAlert.IsVisible = isNull;
                        }
                    };
                    // The effect is attached to the inner EntryText of the wrapper, not to the
                    // wrapper itself.
                    entryVehicleNo.EntryText.Effects.Add(new Effect.EntryAllCapitalEffect());

                    container.Children.Add(entryVehicleNo, 0, 3);

                    //Vehicle Type
                    //========================================================================
                    var vehiclePicker = new CustomPickerView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };

                    // The picker title comes from the loader's indexer with the key type.
                    vehiclePicker.SetBinding(CustomPickerView.PickerTitleProperty, new Binding() { Path = "[type]", Source = SystemService.ResourceLoader.Instance });
                    // The list of choices is assigned directly once per cell, not bound, so it
                    // does not change with the item.
                    vehiclePicker.ItemSource = GetVehicleTypeItemSource();
                    // The selected choice is tracked by key and written back two-way to the item's
                    // type.
                    vehiclePicker.SetBinding(CustomPickerView.SelectedItemKeyProperty, new Binding() { Path = "type", Mode = BindingMode.TwoWay });

                    container.Children.Add(vehiclePicker, 0, 5);

                    mainCell.View = container;
                    return mainCell;
                }));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A hard cast: any item that is not a UserVehicleInfo throws InvalidCastException.
            var userVehicle = (Object.UserVehicleInfo)item;

            // The null check comes first so a missing displayType falls through to the field
            // template instead of throwing; the match is an exact, case-sensitive "ADD_ROW".
            if (userVehicle.displayType != null && userVehicle.displayType.Equals("ADD_ROW"))
            {
                return AddDataTemplate;
            }

            return FieldTemplate;
        }
    }
}
