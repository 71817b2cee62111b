/*
 * Builds the list-row UI for a dynamic application form, where each row is a
 * PassApplicationFormObj whose DataField carries a numeric field type, a display name, the value
 * and a validation message. The constructor creates one DataTemplate per kind of field.
 * OnSelectTemplate picks a template from DataField.fieldType, and two field ids are routed to
 * their own cells: the parking bay id for text fields and the phone id for number fields. Each
 * template's factory builds a fresh cell whose controls bind to the row's DataField, mostly
 * ValueStr, name, AlertMsg and isRequired. Change handlers in the editable cells write validation
 * results into DataField.AlertMsg, and a red label bound to that property shows them. Several
 * cells detach their handler while a new item is bound, so values loaded through the binding are
 * not validated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EvmeZa.Constant.ColorExt;
using static EvmeZa.Constant.ImageExt;

namespace EvmeZa.General
{
    /// <summary>
    /// Template selector for the form list. Each nested cell class reads and writes the row's
    /// PassApplicationFormObj only through its BindingContext, so a cell holds no item of its own
    /// and can be reused for another row.
    /// </summary>
    public class AppFormDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is built once in the constructor and returned by reference from
        /// OnSelectTemplate. Every row of a kind shares one DataTemplate, while the template's
        /// factory creates a new cell for each realized row.
        /// </summary>
        public DataTemplate TextTemplate { get; }
        public DataTemplate TextAreaTemplate { get; }
        public DataTemplate CheckBoxTemplate { get; }
        public DataTemplate DateTemplate { get; }
        public DataTemplate DateTimeTemplate { get; }
        public DataTemplate EmailTemplate { get; }
        public DataTemplate NumberTemplate { get; }
        public DataTemplate PhoneNumberTemplate { get; }
        public DataTemplate PickListTemplate { get; }
        public DataTemplate URLTemplate { get; }
        public DataTemplate LabelTemplate { get; }
        public DataTemplate AttachmentTemplate { get; }
        public DataTemplate ParkingBayIdTemplate { get; }

        /// <summary>
        /// Fills every template property up front, so OnSelectTemplate never returns an unset
        /// template for any case it handles.
        /// </summary>
        public AppFormDataTemplateSelector()
        {
            TextTemplate = GetTextTemplate();
            TextAreaTemplate = GetTextAreaTemplate();
            CheckBoxTemplate = GetCheckBoxTemplate();
            DateTemplate = GetDateTemplate();
            DateTimeTemplate = GetDateTimeTemplate();
            EmailTemplate = GetEmailTemplate();
            NumberTemplate = GetNumberTemplate();
            PhoneNumberTemplate = GetPhoneNumberTemplate();
            PickListTemplate = GetPickListTemplate();
            URLTemplate = GetURLTemplate();
            LabelTemplate = GetLabelTemplate();
            AttachmentTemplate = GetAttachmentTemplate();
            ParkingBayIdTemplate = GetParkingBayIdTemplate();
        }

        private DataTemplate GetAccessCardIDTemplate()
        {
            var template = new DataTemplate(() =>
            {
                var cell = new AppFormTextEntryCell()
                {
                    HideSelectionStyle = true,
                    SelectedBackgroundColor = Color.Transparent,
                };
                return cell;
            });

            return template;
        }

        /// <summary>
        /// Each factory below sets HideSelectionStyle and SelectedBackgroundColor to the same
        /// values on its cell. Keep a new template in step with them so selection looks the same
        /// across field kinds.
        /// </summary>
        private DataTemplate GetTextTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormTextEntryCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Used only for Text fields whose id is PARKING_BAY_ID, as chosen in OnSelectTemplate.
        /// </summary>
        private DataTemplate GetParkingBayIdTemplate()
        {
            var template = new DataTemplate(() =>
            {
                var cell = new AppFormParkingBayIdCell()
                {
                    HideSelectionStyle = true,
                    SelectedBackgroundColor = Color.Transparent,
                };
                return cell;
            });

            return template;
        }

        /// <summary>
        /// Multi-line text cell that auto-sizes with its content and shows a character counter.
        /// </summary>
        private DataTemplate GetTextAreaTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormTextAreaCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Cell for boolean fields, bound to DataField.ValueBool rather than ValueStr.
        /// </summary>
        private DataTemplate GetCheckBoxTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormCheckboxCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Date-only cell that stores the value in ValueStr as a yyyy-MM-dd string.
        /// </summary>
        private DataTemplate GetDateTemplate()
        {
            var template = new DataTemplate(() =>
            {
                var cell = new AppFormDateCell
                {
                    HideSelectionStyle = true,
                    SelectedBackgroundColor = Color.Transparent,
                };
                return cell;
            });

            return template;
        }

        /// <summary>
        /// Date-and-time cell that stores the value in ValueStr as a yyyy-MM-ddTHH:mm:ss string.
        /// </summary>
        private DataTemplate GetDateTimeTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormDateTimeCell
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Text cell that checks the value against Constants.EmailRegex on each change.
        /// </summary>
        private DataTemplate GetEmailTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormEmailEntryCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Numeric cell that enforces both lengthOfDigit and maxLength.
        /// </summary>
        private DataTemplate GetNumberTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormNumberEntryCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Used only for Number fields whose id is PHONE; the cell pairs a country prefix picker
        /// with the number entry.
        /// </summary>
        private DataTemplate GetPhoneNumberTemplate()
        {
            var template = new DataTemplate(() =>
            {
                var cell = new AppFormPhoneNumberCell()
                {
                    HideSelectionStyle = true,
                    SelectedBackgroundColor = Color.Transparent,
                };
                return cell;
            });

            return template;
        }

        /// <summary>
        /// Pick-list row built inline instead of as a nested cell class. Its label is read-only,
        /// and a tap opens an ItemPickerPopup that writes the chosen option back into DataField.
        /// </summary>
        private DataTemplate GetPickListTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 // Plain CustomViewCell; the Grid built below is assigned to its View at the end
                 // of the factory.
                 var cell = new CustomViewCell
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 // Same four-row layout as the text cells: header row of auto height, 23 for the
                 // value, 1 for the underline and 17 for the alert text.
                 var grid = new Grid
                 {
                     VerticalOptions = LayoutOptions.Start,
                     RowSpacing = 0,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                     Padding = new Thickness(20, 5, 20, 5),
                     RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                 };

                 // Shows the current choice. It is a label, so the user cannot type into it; the
                 // value changes only through the popup.
                 var entry = new CustomLabel
                 {
                     FontSize = 13,
                     HeightRequest = 20,
                     HorizontalTextAlignment = TextAlignment.Start,
                     TextColor = Color.Black,
                     VerticalOptions = LayoutOptions.End,
                     VerticalTextAlignment = TextAlignment.End,
                 };
                 // One-way binding to ValueStr, which the popup callback sets to the chosen
                 // option's name, so the label updates after each pick.
                 entry.SetBinding(CustomLabel.TextProperty, new Binding("DataField.ValueStr"));

                 // Down-arrow hint in the 30-wide right column of pickListLayout.
                 var icon = new Image
                 {
                     HeightRequest = 10,
                     HorizontalOptions = LayoutOptions.End,
                     Source = Icon_Grey_ArwDown,
                     VerticalOptions = LayoutOptions.Center,
                     WidthRequest = 10,
                 };

                 // Two columns: the star column holds the value label and the fixed 30 column
                 // holds the arrow. The tap recognizer is on this grid, so a tap on either opens
                 // the picker.
                 var pickListLayout = new Grid
                 {
                     VerticalOptions = LayoutOptions.Start,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                     Padding = 0,
                     HeightRequest = 20,
                     Margin = new Thickness(0, 0, 0, 3),
                     ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Star},
                        new ColumnDefinition{Width = 30 },
                    }
                 };
                 pickListLayout.Children.Add(entry, 0, 0);
                 pickListLayout.Children.Add(icon, 1, 0);
                 // The recognizer passes the grid itself as CommandParameter. The handler then
                 // reads the row from the grid's inherited BindingContext at tap time, so a reused
                 // cell always acts on its current item rather than one captured when the cell was
                 // built.
                 pickListLayout.GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        CommandParameter = pickListLayout,
                        Command = new Command(
                         (e) =>
                         {
                             // The grid inherits its BindingContext from the cell, which is the
                             // PassApplicationFormObj of this row.
                             PassApplicationFormObj data = (PassApplicationFormObj)((Grid)e).BindingContext;
                             // A new list is built on every tap, so changes to DataField.options
                             // show up the next time the picker opens.
                             List<Item> ItemSource = new List<Item>();
                             Item selectedItem = null;
                             // Optional fields get a leading blank entry keyed -1 that lets the
                             // user clear the choice. Required fields get no such entry, so index
                             // 0 is then the first real option.
                             if (!data.isRequired)
                             {
                                 ItemSource.Add(new Item(-1, "", null));
                             }
                             // Copies each option into an Item. selectedItem ends up as the last
                             // option whose id equals ValueInt; with ValueInt 5 and option ids 3
                             // and 5, the item for 5 is preselected. A null ValueInt matches no
                             // option.
                             foreach (var item in data.DataField.options)
                             {
                                 var i = new Item(item.id, item.name, null);
                                 ItemSource.Add(i);
                                 if (data.DataField.ValueInt == item.id)
                                 {
                                     selectedItem = i;
                                 }
                             }
                             // When nothing matched, the popup preselects ItemSource[0]: the blank
                             // entry for an optional field, or the first option for a required
                             // one.
                             var popup = new ItemPickerPopup(data.DataField.name, ItemSource, selectedItem ?? ItemSource[0])
                             {
                                 ItemSelectedAction = new Action<int>(
                                 (index) =>
                                 {
                                     // index points into the same ItemSource list shown in the
                                     // popup. The -1 sentinel turns into a null ValueInt, which is
                                     // how a cleared choice is stored.
                                     if (ItemSource[index].intKey == -1)
                                     {
                                         data.DataField.ValueInt = null;
                                     }
                                     else
                                     {
                                         data.DataField.ValueInt = ItemSource[index].intKey;
                                     }
                                     // ValueStr takes the display name, so choosing the blank
                                     // entry sets ValueStr to an empty string and the label goes
                                     // blank. Picking does not touch AlertMsg.
                                     data.DataField.ValueStr = ItemSource[index].name;
                                 }),
                             };

                             // Shows the popup on every tap; the selection callback above is the
                             // only path by which this template changes the row's data.
                             popup.Show();
                         })
                    });

                 // Header row holding the field name and, for required fields, a red asterisk.
                 var infoStackLayout = new StackLayout
                 {
                     HorizontalOptions = LayoutOptions.Fill,
                     Padding = new Thickness(0, 0, 0, 3),
                     Orientation = StackOrientation.Horizontal,
                 };

                 var name = new CustomLabel()
                 {
                     HorizontalTextAlignment = TextAlignment.Start,
                     VerticalTextAlignment = TextAlignment.End,
                     VerticalOptions = LayoutOptions.Center,
                     FontSize = 13,
                     TextColor = EditorDefaultColor,
                 };
                 name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                 var isRequired = new CustomLabel()
                 {
                     HorizontalTextAlignment = TextAlignment.Start,
                     VerticalTextAlignment = TextAlignment.Start,
                     VerticalOptions = LayoutOptions.Center,
                     TextColor = AlertRed,
                     Text = "*",
                     FontSize = 13,
                 };
                 // The asterisk shows only while the row's isRequired is true.
                 isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                 infoStackLayout.Children.Add(name);
                 infoStackLayout.Children.Add(isRequired);

                 // Unlike the text cells, this underline and the name label keep
                 // EditorDefaultColor, since there is no entry whose focus they could follow.
                 var line = new BoxView
                 {
                     HeightRequest = 1,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                     Color = EditorDefaultColor,
                 };

                 var alertMsg = new CustomLabel()
                 {
                     HorizontalTextAlignment = TextAlignment.Start,
                     TextColor = AlertRed,
                     VerticalOptions = LayoutOptions.Start,
                     FontSize = 11
                 };
                 // The alert label is visible only while DataField.AlertMsg is non-empty; its text
                 // comes from the same property.
                 alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                 alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                 // Rows 0 to 3 match the RowDefinitions above: header, value, underline, alert.
                 grid.Children.Add(infoStackLayout, 0, 0);
                 grid.Children.Add(pickListLayout, 0, 1);
                 grid.Children.Add(line, 0, 2);
                 grid.Children.Add(alertMsg, 0, 3);
                 // The grid becomes the cell's content; the factory returns a new cell each time
                 // the list needs one.
                 cell.View = grid;

                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Text cell that checks the value against Constants.UrlRegex on each change.
        /// </summary>
        private DataTemplate GetURLTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormUrlEntryCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Read-only heading row that shows only the field name and the required star.
        /// </summary>
        private DataTemplate GetLabelTemplate()
        {
            var template = new DataTemplate(() =>
            {
                var cell = new AppFormLabelCell()
                {
                    HideSelectionStyle = true,
                    SelectedBackgroundColor = Color.Transparent,
                };
                return cell;
            });

            return template;
        }

        /// <summary>
        /// Row for a single file attachment, with upload and delete actions.
        /// </summary>
        private DataTemplate GetAttachmentTemplate()
        {
            var template = new DataTemplate(() =>
             {
                 var cell = new AppFormAttachmentCell()
                 {
                     HideSelectionStyle = true,
                     SelectedBackgroundColor = Color.Transparent,
                 };
                 return cell;
             });

            return template;
        }

        /// <summary>
        /// Chooses the template for one row. Items must be PassApplicationFormObj, and the cast
        /// throws InvalidCastException for anything else. Because fieldType is an int compared with
        /// enum casts, any value outside the listed cases falls through to TextTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item here would fail at data.DataField, so the list must hold no null
            // entries.
            PassApplicationFormObj data = (PassApplicationFormObj)item;

            switch (data.DataField.fieldType)
            {
                // Text fields go to the plain text cell, except the parking bay id field, which
                // has its own cell with a floor-plan button.
                case (int)FieldType.Text:
                    if (data.DataField.id == (int)PASS_APPLICATION_FIELD_ID.PARKING_BAY_ID)
                    {
                        return ParkingBayIdTemplate;
                    }

                    return TextTemplate;
                case (int)FieldType.TextArea:
                    return TextAreaTemplate;
                case (int)FieldType.CheckBox:
                    return CheckBoxTemplate;
                case (int)FieldType.Date:
                    return DateTemplate;
                case (int)FieldType.DateTime:
                    return DateTimeTemplate;
                case (int)FieldType.Email:
                    return EmailTemplate;
                case (int)FieldType.Number:
                    // Number fields go to the numeric cell, except the PHONE field, which gets the
                    // prefix-plus-number cell. For example, a Number field with id PHONE gets
                    // PhoneNumberTemplate.
                    if (data.DataField.id == (int)PASS_APPLICATION_FIELD_ID.PHONE)
                    {
                        return PhoneNumberTemplate;
                    }
                    return NumberTemplate;
                case (int)FieldType.PickList:
                    return PickListTemplate;
                case (int)FieldType.URL:
                    return URLTemplate;
                case (int)FieldType.Label:
                    return LabelTemplate;
                case (int)FieldType.Attachment:
                    return AttachmentTemplate;
                // Unrecognized field types still render as editable text rather than failing.
                default:
                    return TextTemplate;
            }
        }
        /// <summary>
        /// Single-line text cell. It binds the entry two-way to ValueStr and sets AlertMsg for
        /// required fields and for the ICNO field's length rule. It also rolls back edits that go
        /// past maxLength.
        /// </summary>
        public class AppFormTextEntryCell : CustomViewCell
        {
            /// <summary>
            /// Kept as a field so that OnBindingContextChanged can detach and reattach the
            /// TextChanged handler on the same entry.
            /// </summary>
            private EntryBorderless textEntry;
            public AppFormTextEntryCell()
            {
                // Rows: header of auto height, 23 for the entry, 1 for the underline, 17 for the
                // alert message.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                };

                // Borderless entry; the underline BoxView in row 2 takes the place of the entry's
                // own border.
                textEntry = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Plain,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // TwoWay binding means each keystroke writes DataField.ValueStr, and a value set
                // on the item from elsewhere replaces the entry's text.
                textEntry.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                // Attached here for the first binding as well; OnBindingContextChanged below
                // suspends it only while a context change is in progress.
                textEntry.TextChanged += TextEntry_TextChanged;

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                // The name label turns EditorFocusedColor while the entry has focus and
                // EditorDefaultColor otherwise, through BoolToObjectConverter on the entry's
                // IsFocused.
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: textEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // The underline follows the same focus state as the name label, so the two always
                // change color together.
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: textEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));
                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                // Visibility and text both come from AlertMsg, so setting AlertMsg to null hides
                // the label and frees the 17-high row.
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                // Places header, entry, underline and alert into rows 0 to 3.
                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(textEntry, 0, 1);
                grid.Children.Add(line, 0, 2);
                grid.Children.Add(alertMsg, 0, 3);
                this.View = grid;
            }

            /// <summary>
            /// Runs on every text change. It first applies the required rule, then the ICNO rule,
            /// which overrides it for that field, and finally rolls back text longer than
            /// maxLength.
            /// </summary>
            private void TextEntry_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                // A cell without a bound row has nothing to validate, so the handler exits.
                if (data == null)
                {
                    return;
                }

                // For required fields, empty or whitespace-only text shows msg_requiredfield and
                // anything else clears AlertMsg. Optional fields leave AlertMsg as it was here.
                if (data.isRequired)
                {
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                    }
                    else
                    {
                        data.DataField.AlertMsg = null;
                    }
                }

                // ICNO runs after the required rule and replaces whatever it set. Non-empty text
                // must be exactly 10 characters with no space. For example, "12345 6789" is 10
                // long but has a space, so it fails.
                if (data.DataField.id == (int)PASS_APPLICATION_FIELD_ID.ICNO)
                {
                    // Empty here means null or "", not whitespace. Three spaces go to the else
                    // branch and fail the length test, showing the length message rather than the
                    // required one.
                    if (string.IsNullOrEmpty(e.NewTextValue))
                    {
                        if (data.isRequired)
                        {
                            data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                        }
                        else
                        {
                            data.DataField.AlertMsg = null;
                        }
                    }
                    else
                    {
                        // The Length > 0 test is always true in this branch; the outcome depends
                        // on the length being other than 10 or on a space being present. "123"
                        // gives length 3, which fails.
                        if ((e.NewTextValue.Length > 0 && e.NewTextValue.Length != 10) || e.NewTextValue.Contains(" "))
                        {
                            // msg_invalid_entry_length is a format string; its {0} is filled with
                            // "10".
                            data.DataField.AlertMsg = string.Format(ResourceLoader.Instance.GetString("msg_invalid_entry_length"), "10");
                        }
                        else
                        {
                            data.DataField.AlertMsg = null;
                        }
                    }
                }
                // A maxLength of null or 0 or below means no limit. With maxLength 5, typing a
                // sixth character restores the five-character OldTextValue. The restored text then
                // flows back into ValueStr through the two-way binding.
                if (data.DataField.maxLength != null && e.NewTextValue != null && data.DataField.maxLength > 0 && e.NewTextValue.Length > data.DataField.maxLength)
                {
                    // Detaching first keeps the rollback from re-entering this handler; the
                    // handler is reattached right after.
                    entry.TextChanged -= TextEntry_TextChanged;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += TextEntry_TextChanged;
                }
            }

            /// <summary>
            /// Detaches the handler around base.OnBindingContextChanged. The base call hands the
            /// new row to the View and its bindings push the row's ValueStr into the entry, so
            /// without this a loaded value would be validated as if typed. AlertMsg is then changed
            /// only by user edits.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                textEntry.TextChanged -= TextEntry_TextChanged;
                base.OnBindingContextChanged();
                textEntry.TextChanged += TextEntry_TextChanged;
            }
        }
        /// <summary>
        /// Text cell for the parking bay id field. It matches AppFormTextEntryCell, plus a
        /// floor-plan button in the header bound to DataField.AttachmentCommand, and it has no ICNO
        /// rule.
        /// </summary>
        public class AppFormParkingBayIdCell : CustomViewCell
        {
            private EntryBorderless textEntry;
            /// <summary>
            /// Builds the same four-row grid as the plain text cell; only the header row differs.
            /// </summary>
            public AppFormParkingBayIdCell()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                };

                textEntry = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Plain,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                textEntry.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                // This cell does not override OnBindingContextChanged, so any TextChanged raised
                // while a new row is bound also runs the handler.
                textEntry.TextChanged += TextEntry_TextChanged;

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: textEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));
                // EndAndExpand lets this grid take the remaining width of the horizontal header
                // stack and push the button to the right edge.
                var floor_plan_grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Padding = 0,
                };
                var floor_plan = new ButtonBorder
                {
                    HorizontalOptions = LayoutOptions.End,
                    CornerRadius = 3,
                    HeightRequest = 20,
                    Padding = new Thickness(3, 1, 3, 1),
                    FontSize = 13,
                    TextColor = Color.White,
                    BackgroundColor = AlertButton_Gray,
                };
                // The button text comes from ResourceLoader's indexer with key floor_plan, not
                // from the row.
                floor_plan.SetBinding(Button.TextProperty, new Binding("[floor_plan]", source: ResourceLoader.Instance));
                // The command comes from the row's DataField. Unlike the attachment cell, no
                // CommandParameter is set here.
                floor_plan.SetBinding(Button.CommandProperty, new Binding("DataField.AttachmentCommand"));
                floor_plan_grid.Children.Add(floor_plan);

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);
                infoStackLayout.Children.Add(floor_plan_grid);
                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: textEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));
                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(textEntry, 0, 1);
                grid.Children.Add(line, 0, 2);
                grid.Children.Add(alertMsg, 0, 3);
                this.View = grid;
            }

            /// <summary>
            /// Same steps as the plain text cell without the ICNO rule: the required check first,
            /// then the maxLength rollback.
            /// </summary>
            private void TextEntry_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }

                if (data.isRequired)
                {
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                    }
                    else
                    {
                        data.DataField.AlertMsg = null;
                    }
                }

                // Null or non-positive maxLength means no limit; otherwise text longer than the
                // limit is replaced by OldTextValue while the handler is detached.
                if (data.DataField.maxLength != null && e.NewTextValue != null && data.DataField.maxLength > 0 && e.NewTextValue.Length > data.DataField.maxLength)
                {
                    entry.TextChanged -= TextEntry_TextChanged;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += TextEntry_TextChanged;
                }
            }
        }

        /// <summary>
        /// Multi-line cell. An auto-expanding editor sits inside a rounded Frame, and a counter
        /// shows the current length against maxLength, with the same required and maxLength rules
        /// as the text cell.
        /// </summary>
        public class AppFormTextAreaCell : CustomViewCell
        {
            private EditorAutoExpand textEditor;
            public AppFormTextAreaCell()
            {
                // Three rows: header of auto height, editor of auto height so it can grow, and a
                // 17-high row shared by the alert and the counter.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 17},
                    },
                };

                // AutoSize TextChanges makes the editor grow as lines are added;
                // MinimumHeightRequest 60 keeps a short field visible when empty.
                textEditor = new EditorAutoExpand()
                {
                    FontSize = 13,
                    Keyboard = Keyboard.Plain,
                    ReturnKeyType = EditorAutoExpand.ReturnKeyTypes.Default,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    AutoSize = EditorAutoSizeOption.TextChanges,
                    Margin = new Thickness(0, 0, 0, 3),
                    MinimumHeightRequest = 60,
                };
                textEditor.SetBinding(Editor.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                textEditor.TextChanged += TextEditor_TextChanged;


                // The Frame draws the border around the editor; IsClippedToBounds keeps the
                // content inside the rounded corners.
                Frame m_frame = new Frame
                {
                    CornerRadius = 5,
                    Padding = new Thickness(3, 3, 3, 3),
                    VerticalOptions = LayoutOptions.End,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Content = textEditor
                };
                // Border color follows the editor's focus, like the underline in the single-line
                // cells.
                m_frame.SetBinding(Frame.BorderColorProperty, new Binding("IsFocused", source: textEditor, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor,
                }));

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: textEditor, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                var characterCounterLabel = new CustomLabel()
                {
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = EditorDefaultColor,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11,
                    WidthRequest = 60
                };
                // Counter text is "{0} / {1}": the editor's text length and the row's maxLength.
                // With 12 characters and maxLength 100 it reads "12 / 100". A null maxLength shows
                // "250", but TextEditor_TextChanged enforces no limit in that case. Empty or null
                // text shows 0.
                MultiBinding mb = new MultiBinding
                {
                    Bindings =
                    {
                        new Binding("Text.Length", source: textEditor) { TargetNullValue = "0", FallbackValue = "0" },
                        new Binding("DataField.maxLength") { TargetNullValue = "250" }
                    },
                    StringFormat = "{0} / {1}"
                };
                characterCounterLabel.SetBinding(CustomLabel.TextProperty, mb);

                // Header in row 0 and the framed editor in row 1.
                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(m_frame, 0, 1);
                grid.Children.Add(alertMsg, 0, 2);
                // Counter and alert share row 2. The counter is right-aligned with width 60, while
                // the alert starts at the left.
                grid.Children.Add(characterCounterLabel, 0, 2);
                this.View = grid;
            }

            /// <summary>
            /// Required check on empty or whitespace text, then the maxLength rollback, as in the
            /// single-line text cell.
            /// </summary>
            private void TextEditor_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EditorAutoExpand)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }
                //Required part
                if (data.isRequired)
                {
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                    }
                    else
                    {
                        data.DataField.AlertMsg = null;
                    }
                }

                // With maxLength 250, pasting text that would make 260 characters restores the
                // previous text in one step.
                if (data.DataField.maxLength != null && e.NewTextValue != null && data.DataField.maxLength > 0 && e.NewTextValue.Length > data.DataField.maxLength)
                {
                    entry.TextChanged -= TextEditor_TextChanged;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += TextEditor_TextChanged;
                }
            }

            /// <summary>
            /// Detaches the handler while the new row's text comes in through the binding, for the
            /// same reason as in AppFormTextEntryCell.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                textEditor.TextChanged -= TextEditor_TextChanged;
                base.OnBindingContextChanged();
                textEditor.TextChanged += TextEditor_TextChanged;
            }
        }

        /// <summary>
        /// Email cell. It validates format with Constants.EmailRegex on each change and has no
        /// maxLength rollback.
        /// </summary>
        public class AppFormEmailEntryCell : CustomViewCell
        {
            private EntryBorderless textEmail;
            public AppFormEmailEntryCell()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                };

                textEmail = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Plain,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // Two-way binding to ValueStr, as in the text cell.
                textEmail.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                textEmail.TextChanged += TextEmail_TextChanged;

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };
                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: textEmail, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: textEmail, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));
                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(textEmail, 0, 1);
                grid.Children.Add(line, 0, 2);
                grid.Children.Add(alertMsg, 0, 3);
                this.View = grid;
            }
            /// <summary>
            /// Sets AlertMsg from the new text. Empty text is checked against the required rule,
            /// and non-empty text must match the email pattern. Each branch returns, so exactly one
            /// outcome applies.
            /// </summary>
            private void TextEmail_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }

                // Empty or whitespace text shows msg_requiredfield for required fields and clears
                // the message otherwise; the format check is skipped either way.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (data.isRequired)
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                        return;
                    }
                    data.DataField.AlertMsg = null;
                    return;
                }
                else if (Constants.EmailRegex.IsMatch(entry.Text))
                {
                    // The regex is run against entry.Text, which already holds the new value when
                    // TextChanged is raised; a match clears the message.
                    data.DataField.AlertMsg = null;
                    return;
                }

                // Any non-empty text that fails the pattern shows msg_invalid_email.
                data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_invalid_email");
            }

            /// <summary>
            /// Detaches the handler while a new row binds, so an existing invalid value gets no
            /// message until it is edited.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                textEmail.TextChanged -= TextEmail_TextChanged;
                base.OnBindingContextChanged();
                textEmail.TextChanged += TextEmail_TextChanged;
            }
        }

        /// <summary>
        /// Checkbox cell bound two-way to DataField.ValueBool. For required fields it shows
        /// msg_requiredfield while the box is unticked.
        /// </summary>
        public class AppFormCheckboxCell : CustomViewCell
        {
            private CheckBox checkBox;
            public AppFormCheckboxCell()
            {
                // Two rows: header of auto height and a 20-high row for the box and its alert. The
                // bottom padding is 10, unlike the 5 of the other cells.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 10),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 20},
                    },
                };

                // The negative left margin pulls the box 7 units left of the grid padding.
                checkBox = new CheckBox
                {
                    Color = EditorFocusedColor,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(-7, 0, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                };
                // A null or unresolvable ValueBool displays as unticked.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("DataField.ValueBool") { Mode = BindingMode.TwoWay, TargetNullValue = false, FallbackValue = false });
                // Attached at construction; OnBindingContextChanged suspends it while a new row is
                // bound.
                checkBox.CheckedChanged += CheckBox_CheckedChanged;

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                StackLayout check_stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 20,
                    Padding = 0,
                    Orientation = StackOrientation.Horizontal,
                };
                // Tapping anywhere in the row flips IsChecked. That goes through the same binding
                // and CheckedChanged path as ticking the box itself.
                check_stackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        checkBox.IsChecked = !checkBox.IsChecked;
                    }),
                });
                check_stackLayout.Children.Add(checkBox);
                check_stackLayout.Children.Add(alertMsg);

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    TextColor = EditorDefaultColor,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(check_stackLayout, 0, 1);
                this.View = grid;
            }

            /// <summary>
            /// Reads DataField.ValueBool from the bound row rather than the event's value. A
            /// required field left unticked gets the required message, and every other case clears
            /// AlertMsg.
            /// </summary>
            private void CheckBox_CheckedChanged(object s, CheckedChangedEventArgs e)
            {
                var checkbox = (CheckBox)s;
                PassApplicationFormObj data = (PassApplicationFormObj)checkbox.BindingContext;
                if (data == null)
                {
                    return;
                }

                // For example, a required box that is unticked shows the message; ticking it
                // clears the message through the next branch.
                if (data.isRequired && !data.DataField.ValueBool)
                {
                    data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                    return;
                }
                data.DataField.AlertMsg = null;
            }

            /// <summary>
            /// Prevents the checked state loaded from the row from running the required check when
            /// a new item is bound.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                checkBox.CheckedChanged -= CheckBox_CheckedChanged;
                base.OnBindingContextChanged();
                checkBox.CheckedChanged += CheckBox_CheckedChanged;
            }
        }

        /// <summary>
        /// Numeric cell. The entry uses a numeric keyboard and NumericEntryBehavior, and the
        /// handler enforces the required rule, lengthOfDigit and maxLength.
        /// </summary>
        public class AppFormNumberEntryCell : CustomViewCell
        {
            private EntryBorderless numberEntry;

            public AppFormNumberEntryCell()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                };

                numberEntry = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Numeric,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // NumericEntryBehavior is added before the binding and the handler, on the same
                // entry.
                numberEntry.Behaviors.Add(new NumericEntryBehavior());
                numberEntry.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                numberEntry.TextChanged += TextNumber_TextChanged;

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: numberEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: numberEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(numberEntry, 0, 1);
                grid.Children.Add(line, 0, 2);
                grid.Children.Add(alertMsg, 0, 3);
                this.View = grid;
            }

            /// <summary>
            /// Sets AlertMsg from the required rule, then rolls back text longer than lengthOfDigit
            /// and then text longer than maxLength. Each rollback restores OldTextValue while the
            /// handler is detached.
            /// </summary>
            private void TextNumber_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }

                // Empty or whitespace text shows msg_requiredfield when required and clears it
                // otherwise; the lengthOfDigit check runs only for non-empty text.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (data.isRequired)
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                    }
                    else
                    {
                        data.DataField.AlertMsg = null;
                    }
                }
                else
                {
                    // Any non-empty text clears AlertMsg before the length checks, which only roll
                    // text back and set no message.
                    data.DataField.AlertMsg = null;

                    // With lengthOfDigit 4, typing a fifth digit restores the four-digit text.
                    // Null or non-positive lengthOfDigit means no limit.
                    if (data.DataField.lengthOfDigit != null && e.NewTextValue != null && data.DataField.lengthOfDigit > 0 && e.NewTextValue.Length > data.DataField.lengthOfDigit)
                    {
                        entry.TextChanged -= TextNumber_TextChanged;
                        entry.Text = e.OldTextValue;
                        entry.TextChanged += TextNumber_TextChanged;
                    }
                }

                // Runs after the lengthOfDigit check, on the same e.NewTextValue. If both limits
                // are exceeded, Text is restored to the same OldTextValue twice.
                if (data.DataField.maxLength != null && e.NewTextValue != null && data.DataField.maxLength > 0 && e.NewTextValue.Length > data.DataField.maxLength)
                {
                    entry.TextChanged -= TextNumber_TextChanged;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += TextNumber_TextChanged;
                }
            }

            /// <summary>
            /// Detaches the handler while the row's stored number comes in through the binding.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                numberEntry.TextChanged -= TextNumber_TextChanged;
                base.OnBindingContextChanged();
                numberEntry.TextChanged += TextNumber_TextChanged;
            }
        }

        /// <summary>
        /// Phone number cell with a country prefix picker in a 60-wide left column and the number
        /// entry in the right column. The header text comes from ResourceLoader rather than
        /// DataField.name.
        /// </summary>
        public class AppFormPhoneNumberCell : CustomViewCell
        {
            private EntryBorderless numberEntry;
            public AppFormPhoneNumberCell()
            {
                // Rows: header of 19, entry row of 23, underline of 1 and alert of 17. Columns: 60
                // for the prefix and star for the number, 10 apart.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = 19},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = 60 },
                        new ColumnDefinition{Width = GridLength.Star},
                    }
                };

                // Read-only label showing the chosen prefix; only the popup changes it.
                var prefix = new CustomLabel
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                };
                // Bound to PhoneValueStr, which the popup writes; the number itself stays in
                // ValueStr.
                prefix.SetBinding(CustomLabel.TextProperty, new Binding("DataField.PhoneValueStr"));

                var icon = new Image
                {
                    HeightRequest = 10,
                    HorizontalOptions = LayoutOptions.End,
                    Source = Icon_Grey_ArwDown,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 10,
                };

                // Prefix label and a 13-wide arrow column. A tap on this grid opens the country
                // picker.
                var phoneCode = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    HeightRequest = 20,
                    Margin = new Thickness(0, 0, 0, 3),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Star},
                        new ColumnDefinition{Width = 13},
                    }
                };
                phoneCode.Children.Add(prefix, 0, 0);
                phoneCode.Children.Add(icon, 1, 0);
                // The tap reads the row from the grid's BindingContext at tap time, as in the
                // pick-list template, so reused cells act on their current item.
                phoneCode.GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        CommandParameter = phoneCode,
                        Command = new Command(
                         (e) =>
                         {
                             // CommandParameter is phoneCode, so e is that grid and its inherited
                             // BindingContext is the row.
                             PassApplicationFormObj data = (PassApplicationFormObj)((Grid)e).BindingContext;
                             Item selectedItem = null;
                             // CommonService.countryData supplies the prefix list, and the text
                             // handler takes its min and max from it too.
                             CountryListObj countryListObj = CommonService.countryData;
                             // Without country data, a new CountryListObj is created on each tap,
                             // holding only its DefaultCountryPhone, which is also preselected.
                             if (countryListObj == null)
                             {
                                 countryListObj = new CountryListObj();
                                 countryListObj.CountryPhoneList.Add(countryListObj.DefaultCountryPhone);
                                 selectedItem = countryListObj.DefaultCountryPhone;
                             }
                             else
                             {
                                 // Preselects the last item whose itemKey equals PhoneValueStr. An
                                 // empty PhoneValueStr or no match leaves selectedItem null.
                                 foreach (Item i in countryListObj.CountryPhoneList)
                                 {
                                     if (!string.IsNullOrEmpty(data.DataField.PhoneValueStr) && i.itemKey.Equals(data.DataField.PhoneValueStr))
                                     {
                                         selectedItem = i;
                                     }
                                 }
                             }

                             // The popup title is the localized user_mobile_number string, and its
                             // items are the same CountryPhoneList that the callback indexes.
                             var popup = new ItemPickerPopup(ResourceLoader.Instance.GetString("user_mobile_number"), countryListObj.CountryPhoneList, selectedItem)
                             {
                                 ItemSelectedAction = new Action<int>(
                                 (index) =>
                                 {
                                     // Writes the chosen item's itemKey into PhoneValueStr, which
                                     // the prefix label shows. The number in ValueStr and AlertMsg
                                     // are left unchanged.
                                     data.DataField.PhoneValueStr = countryListObj.CountryPhoneList[index].itemKey;
                                 }),
                             };

                             popup.Show();
                         })
                    });
                // When DataField._IsDisabled is true, the prefix stops taking taps and fades to
                // opacity 0.4; otherwise it stays at opacity 1.
                phoneCode.SetBinding(VisualElement.InputTransparentProperty, new Binding("DataField._IsDisabled"));
                phoneCode.SetBinding(VisualElement.OpacityProperty, new Binding("DataField._IsDisabled", converter: new BoolToObjectConverter
                {
                    TrueObject = 0.4,
                    FalseObject = 1d
                }));

                // Number part of the phone; it uses the same numeric keyboard and behavior as
                // AppFormNumberEntryCell.
                numberEntry = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Numeric,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3),
                };
                numberEntry.Behaviors.Add(new NumericEntryBehavior());
                numberEntry.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                numberEntry.TextChanged += TextPhoneNumber_TextChanged;
                numberEntry.SetBinding(VisualElement.InputTransparentProperty, new Binding("DataField._IsDisabled"));
                numberEntry.SetBinding(VisualElement.OpacityProperty, new Binding("DataField._IsDisabled", converter: new BoolToObjectConverter
                {
                    TrueObject = 0.4,
                    FalseObject = 1d
                }));

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 19,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    HeightRequest = 16
                };
                // The header text comes from ResourceLoader's indexer with key user_mobile_number,
                // so DataField.name is not shown in this cell.
                name.SetBinding(CustomLabel.TextProperty, new Binding("[user_mobile_number]", source: ResourceLoader.Instance));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: numberEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                    HeightRequest = 16
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));
                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // Underline under the prefix column. It follows the number entry's focus, since
                // the prefix is a label and cannot take focus.
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: numberEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));
                // Underline under the number column, following the same focus state so both halves
                // change color together.
                var line2 = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                line2.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: numberEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                // Children.Add with left, right, top and bottom: header and alert span both
                // columns, while prefix and number, and their two underlines, sit in columns 0 and
                // 1.
                grid.Children.Add(infoStackLayout, 0, 2, 0, 1);
                grid.Children.Add(phoneCode, 0, 1, 1, 2);
                grid.Children.Add(numberEntry, 1, 2, 1, 2);
                grid.Children.Add(line, 0, 1, 2, 3);
                grid.Children.Add(line2, 1, 2, 2, 3);
                grid.Children.Add(alertMsg, 0, 2, 3, 4);

                this.View = grid;
            }

            /// <summary>
            /// Sets AlertMsg only and never rolls text back: the required rule for empty text,
            /// otherwise a length check between the country data's min and max.
            /// </summary>
            private void TextPhoneNumber_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }

                // Empty or whitespace text shows msg_requiredfield when required and clears it
                // otherwise.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (data.isRequired)
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                        return;
                    }
                    data.DataField.AlertMsg = null;
                    return;
                }
                else
                {
                    // Limits fall back to 4 to 11 digits when no country data is loaded. The same
                    // min and max apply whatever prefix is selected.
                    int maxLength = CommonService.countryData != null ? CommonService.countryData.max : 11;
                    int minLength = CommonService.countryData != null ? CommonService.countryData.min : 4;

                    // With the defaults, "123" (3 digits) and a 12-digit number both show
                    // msg_invalid_phone, while 4 to 11 digits clear the message.
                    if (e.NewTextValue.Length > maxLength || e.NewTextValue.Length < minLength)
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_invalid_phone");
                        return;
                    }
                    data.DataField.AlertMsg = null;
                    return;
                }
            }

            /// <summary>
            /// Detaches the handler while the stored number comes in through the binding.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                numberEntry.TextChanged -= TextPhoneNumber_TextChanged;
                base.OnBindingContextChanged();
                numberEntry.TextChanged += TextPhoneNumber_TextChanged;
            }
        }

        /// <summary>
        /// URL cell, built like the email cell but checking Constants.UrlRegex.
        /// </summary>
        public class AppFormUrlEntryCell : CustomViewCell
        {
            private EntryBorderless textUrlEntry;
            public AppFormUrlEntryCell()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                };

                textUrlEntry = new EntryBorderless
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Plain,
                    ReturnKeyType = EntryBorderless.ReturnKeyTypes.Done,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // Two-way binding to ValueStr; the handler below sets only AlertMsg and never
                // rolls text back.
                textUrlEntry.SetBinding(Entry.TextProperty, new Binding("DataField.ValueStr") { Mode = BindingMode.TwoWay });
                textUrlEntry.TextChanged += TextUrlEntry_TextChanged;

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };

                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));
                name.SetBinding(CustomLabel.TextColorProperty, new Binding("IsFocused", source: textUrlEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                line.SetBinding(BoxView.ColorProperty, new Binding("IsFocused", source: textUrlEntry, converter: new BoolToObjectConverter
                {
                    TrueObject = EditorFocusedColor,
                    FalseObject = EditorDefaultColor
                }));

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(textUrlEntry, 0, 1);
                grid.Children.Add(line, 0, 2);
                grid.Children.Add(alertMsg, 0, 3);
                this.View = grid;
            }

            /// <summary>
            /// Each branch returns. Empty text is checked against the required rule, non-empty text
            /// must match the URL pattern, and anything else shows msg_invalid_url.
            /// </summary>
            private void TextUrlEntry_TextChanged(object s, TextChangedEventArgs e)
            {
                var entry = ((EntryBorderless)s);
                PassApplicationFormObj data = (PassApplicationFormObj)entry.BindingContext;
                if (data == null)
                {
                    return;
                }

                // Empty or whitespace text shows msg_requiredfield when required and clears
                // AlertMsg otherwise.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (data.isRequired)
                    {
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                        return;
                    }
                    data.DataField.AlertMsg = null;
                    return;
                }
                else if (Constants.UrlRegex.IsMatch(e.NewTextValue))
                {
                    // Here the regex is tested on e.NewTextValue directly; a match clears the
                    // message.
                    data.DataField.AlertMsg = null;
                    return;
                }

                // Reached only by non-empty text that fails the URL pattern.
                data.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_invalid_url");
            }

            /// <summary>
            /// Detaches the handler while a new row's URL comes in through the binding.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                textUrlEntry.TextChanged -= TextUrlEntry_TextChanged;
                base.OnBindingContextChanged();
                textUrlEntry.TextChanged += TextUrlEntry_TextChanged;
            }
        }
        /// <summary>
        /// Date cell. A label shows the stored value. An invisible date picker in the same row is
        /// opened by Focus when the row is tapped, and its done event writes the chosen date back
        /// as a yyyy-MM-dd string.
        /// </summary>
        public class AppFormDateCell : CustomViewCell
        {
            public AppFormDateCell()
            {
                // Local rather than a field; the done handler and the tap command capture it, and
                // no OnBindingContextChanged override is needed.
                CustomDatePicker datePicker;
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Auto},
                        new ColumnDefinition{Width = GridLength.Star},
                    }
                };



                // Opacity 0, width 1 and InputTransparent keep the picker out of sight and away
                // from taps; it is opened only through Focus from the row's tap command.
                datePicker = new CustomDatePicker
                {
                    HeightRequest = 20,
                    WidthRequest = 1,
                    Opacity = 0,
                    InputTransparent = true,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // Keeps only the picker's year, month and day and formats them as yyyy-MM-dd in
                // ValueStr, the same pattern the tap command parses. The picker is used only to
                // find the row through its BindingContext.
                datePicker.onDoneClicked += (s, e) =>
                {
                    var picker = (DatePicker)s;
                    PassApplicationFormObj data = (PassApplicationFormObj)picker.BindingContext;
                    string _value;
                    // Building a new DateTime from the three parts drops any time-of-day left on
                    // the picker's Date.
                    DateTime _date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day);
                    _value = _date.ToString("yyyy-MM-dd");
                    data.DataField.ValueStr = _value;
                };

                // Clear button shown next to the date; its visibility binding below decides when
                // it appears.
                var clearButton = new CustomImageButton
                {
                    Aspect = Aspect.AspectFit,
                    Source = Icon_Cancel_Gray,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 15,
                    WidthRequest = 15,
                    Margin = new Thickness(0, 0, 25, 0)
                };
                // Visible only when ValueStr is non-empty and the field is not required; both
                // conditions must hold. A required date that is already set cannot be cleared
                // here.
                clearButton.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding("DataField.ValueStr", converter: new IsNotNullOrEmptyConverter()),
                        new Binding("isRequired", converter: new InvertedBoolConverter())
                    },
                    Converter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All }
                });
                // Clearing sets ValueStr to null, so the label falls back to "-" and the clear
                // button hides again.
                clearButton.Clicked += (s, e) =>
                {
                    var button = (CustomImageButton)s;
                    PassApplicationFormObj data = (PassApplicationFormObj)button.BindingContext;
                    data.DataField.ValueStr = null;
                };

                // Display label for the stored date; StartAndExpand lets it take the free width
                // before the picker, the clear button and the arrow.
                var entry = new CustomLabel
                {
                    FontSize = 13,
                    HeightRequest = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // DateAPIToUserFormatConverter turns the stored string into the shown text; a null
                // value shows "-".
                entry.SetBinding(CustomLabel.TextProperty, new Binding("DataField.ValueStr", converter: new DateAPIToUserFormatConverter()) { FallbackValue = "-", TargetNullValue = "-" });

                var icon = new Image
                {
                    HeightRequest = 10,
                    HorizontalOptions = LayoutOptions.End,
                    Source = Icon_Grey_ArwDown,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 10,
                };

                // Row container for the label, the hidden picker, the clear button and the arrow;
                // its tap recognizer opens the picker.
                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 23,
                    Padding = 0,
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                };
                stackLayout.Children.Add(entry);
                stackLayout.Children.Add(datePicker);
                stackLayout.Children.Add(clearButton);
                stackLayout.Children.Add(icon);
                // Each tap reads the row from the stack's BindingContext, seeds the picker and
                // then focuses it.
                stackLayout.GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        CommandParameter = stackLayout,
                        Command = new Command(
                        (param) =>
                        {
                            var stack = (StackLayout)param;
                            PassApplicationFormObj data = (PassApplicationFormObj)stack.BindingContext;
                            // An empty value starts the picker at the current date and time.
                            // Otherwise ValueStr must be exactly yyyy-MM-dd, parsed with
                            // TTDateTime.ci, or ParseExact throws.
                            DateTime _date = string.IsNullOrEmpty(data.DataField.ValueStr) ? DateTime.Now : DateTime.ParseExact(data.DataField.ValueStr, "yyyy-MM-dd", TTDateTime.ci);
                            // Seeding happens before Focus so the picker opens on the stored date
                            // rather than the one it last showed.
                            datePicker.Date = _date;
                            // Focus is what opens the hidden picker, since it takes no taps
                            // itself.
                            datePicker.Focus();
                        })
                    });

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };


                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    TextColor = EditorDefaultColor,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                // This underline keeps EditorDefaultColor, because the visible part of the cell is
                // a label that never takes focus.
                var line = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = EditorDefaultColor,
                };

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                // Every row spans both columns, so the Auto and Star column widths affect nothing
                // here.
                grid.Children.Add(infoStackLayout, 0, 2, 0, 1);
                grid.Children.Add(stackLayout, 0, 2, 1, 2);
                grid.Children.Add(line, 0, 2, 2, 3);
                grid.Children.Add(alertMsg, 0, 2, 3, 4);

                this.View = grid;
            }
        }

        /// <summary>
        /// Date-and-time cell. A row tap opens a hidden date picker, its done event writes the
        /// value and then opens a hidden time picker, and the time done event writes again. Values
        /// use the pattern yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public class AppFormDateTimeCell : CustomViewCell
        {
            public AppFormDateTimeCell()
            {
                {
                    var grid = new Grid
                    {
                        VerticalOptions = LayoutOptions.Start,
                        RowSpacing = 0,
                        ColumnSpacing = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(20, 5, 20, 5),
                        RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 23},
                        new RowDefinition{Height = 1},
                        new RowDefinition{Height = 17},
                    },
                        ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Auto},
                        new ColumnDefinition{Width = GridLength.Star},
                    }
                    };

                    // Both pickers are locals captured by the handlers below, so each handler
                    // reads the other picker's current value.
                    CustomDatePicker datePicker;
                    CustomTimePicker timePicker;
                    // Same invisible, non-tappable setup as in AppFormDateCell; the time picker
                    // below is hidden the same way.
                    datePicker = new CustomDatePicker
                    {
                        HeightRequest = 20,
                        WidthRequest = 1,
                        Opacity = 0,
                        InputTransparent = true,
                        Margin = new Thickness(0, 0, 0, 3)
                    };
                    timePicker = new CustomTimePicker
                    {
                        HeightRequest = 20,
                        WidthRequest = 1,
                        Opacity = 0,
                        InputTransparent = true,
                        Margin = new Thickness(0, 0, 0, 3)
                    };
                    // Writes the date together with whatever time the time picker holds, then
                    // opens the time picker. The value is saved even if the user never confirms a
                    // time.
                    datePicker.onDoneClicked += (s, e) =>
                    {
                        var picker = (DatePicker)s;
                        PassApplicationFormObj data = (PassApplicationFormObj)picker.BindingContext;
                        // Right after a tap the time picker holds the stored time, or the current
                        // time of day for an empty field, so that time is kept until the user
                        // changes it.
                        string _value = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, timePicker.Time.Hours, timePicker.Time.Minutes, timePicker.Time.Seconds).ToString("yyyy-MM-ddTHH:mm:ss");
                        data.DataField.ValueStr = _value;
                        // Chains to the time picker, so one tap walks the user through both date
                        // and time.
                        timePicker.Focus();
                    };
                    // Rebuilds the full value from both pickers, replacing the one written when
                    // the date was confirmed.
                    timePicker.onDoneClicked += (s, e) =>
                    {
                        var picker = (TimePicker)s;
                        PassApplicationFormObj data = (PassApplicationFormObj)picker.BindingContext;
                        string _value = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, timePicker.Time.Hours, timePicker.Time.Minutes, timePicker.Time.Seconds).ToString("yyyy-MM-ddTHH:mm:ss");
                        data.DataField.ValueStr = _value;
                    };
                    var clearButton = new CustomImageButton
                    {
                        Aspect = Aspect.AspectFit,
                        Source = Icon_Cancel_Gray,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 15,
                        WidthRequest = 15,
                        Margin = new Thickness(0, 0, 25, 0)
                    };
                    // Same rule as the date cell: shown only for a non-empty value on an optional
                    // field.
                    clearButton.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
                    {
                        Bindings =
                        {
                            new Binding("DataField.ValueStr", converter: new IsNotNullOrEmptyConverter()),
                            new Binding("isRequired", converter: new InvertedBoolConverter())
                        },
                        Converter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All }
                    });
                    clearButton.Clicked += (s, e) =>
                    {
                        var button = (CustomImageButton)s;
                        PassApplicationFormObj data = (PassApplicationFormObj)button.BindingContext;
                        data.DataField.ValueStr = null;
                    };

                    var entry = new CustomLabel
                    {
                        FontSize = 13,
                        HeightRequest = 20,
                        HorizontalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        TextColor = Color.Black,
                        VerticalOptions = LayoutOptions.End,
                        VerticalTextAlignment = TextAlignment.End,
                        Margin = new Thickness(0, 0, 0, 3)
                    };
                    // DateTimeAPIToUserFormatConverter formats the stored string for display; null
                    // shows "-".
                    entry.SetBinding(CustomLabel.TextProperty, new Binding("DataField.ValueStr", converter: new DateTimeAPIToUserFormatConverter()) { FallbackValue = "-", TargetNullValue = "-" });

                    var icon = new Image
                    {
                        HeightRequest = 10,
                        HorizontalOptions = LayoutOptions.End,
                        Source = Icon_Grey_ArwDown,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 10,
                    };

                    var stackLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 23,
                        Padding = 0,
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                    };
                    stackLayout.Children.Add(entry);
                    stackLayout.Children.Add(datePicker);
                    stackLayout.Children.Add(timePicker);
                    stackLayout.Children.Add(clearButton);
                    stackLayout.Children.Add(icon);
                    // The tap seeds both pickers from the stored value, then opens the date picker
                    // first.
                    stackLayout.GestureRecognizers.Add(
                        new TapGestureRecognizer()
                        {
                            CommandParameter = stackLayout,
                            Command = new Command(
                            (param) =>
                            {
                                var stack = (StackLayout)param;
                                PassApplicationFormObj data = (PassApplicationFormObj)stack.BindingContext;
                                // An empty value uses the current date and time. Otherwise
                                // ValueStr must match yyyy-MM-ddTHH:mm:ss exactly, parsed with
                                // TTDateTime.ci, or ParseExact throws.
                                DateTime _date = string.IsNullOrEmpty(data.DataField.ValueStr) ? DateTime.Now : DateTime.ParseExact(data.DataField.ValueStr, "yyyy-MM-ddTHH:mm:ss", TTDateTime.ci);
                                datePicker.Date = _date;
                                // TimeOfDay may carry fractions of a second from DateTime.Now, but
                                // the done handlers keep only hours, minutes and seconds.
                                timePicker.Time = _date.TimeOfDay;
                                datePicker.Focus();
                            })
                        });

                    var infoStackLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 3),
                        Orientation = StackOrientation.Horizontal,
                    };


                    var name = new CustomLabel()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.End,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 13,
                        TextColor = EditorDefaultColor,
                    };
                    name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                    var isRequired = new CustomLabel()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = AlertRed,
                        Text = "*",
                        FontSize = 13,
                    };
                    isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                    infoStackLayout.Children.Add(name);
                    infoStackLayout.Children.Add(isRequired);

                    var line = new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = EditorDefaultColor,
                    };

                    var alertMsg = new CustomLabel()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = AlertRed,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 11
                    };
                    alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                    alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                    grid.Children.Add(infoStackLayout, 0, 2, 0, 1);
                    grid.Children.Add(stackLayout, 0, 2, 1, 2);
                    grid.Children.Add(line, 0, 2, 2, 3);
                    grid.Children.Add(alertMsg, 0, 2, 3, 4);

                    this.View = grid;
                }
            }
        }

        /// <summary>
        /// Heading row. It shows the field name in bold with the required star and has no input,
        /// value binding or validation.
        /// </summary>
        public class AppFormLabelCell : CustomViewCell
        {
            public AppFormLabelCell()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                };

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Orientation = StackOrientation.Horizontal,
                };

                // Bold 15 with black33 sets headings apart from the 13-size field names of the
                // input cells.
                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = black33
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                grid.Children.Add(infoStackLayout, 0, 0);
                this.View = grid;
            }
        }

        /// <summary>
        /// Attachment cell. Row 1 shows either an upload button, while ValueStr is empty, or the
        /// file name with a delete button, while ValueStr is set. Complementary converters on the
        /// same binding switch between them.
        /// </summary>
        public class AppFormAttachmentCell : CustomViewCell
        {
            public AppFormAttachmentCell()
            {
                // Rows: header of auto height, 33 for the upload or file row, and 15 for the
                // alert. The bottom padding is 2.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 5, 20, 2),
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = 33},
                        new RowDefinition{Height = 15},
                    },
                };

                // CommandParameter is the cell's grid, so the row's AttachmentCommand receives the
                // grid, and through its BindingContext the row.
                var uploadButton = new CustomImageButton
                {
                    Aspect = Aspect.AspectFit,
                    Source = Icon_Attachment,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Margin = new Thickness(0, 0, 0, 3),
                    CommandParameter = grid,
                };
                // The upload command comes from the row's DataField.
                uploadButton.SetBinding(Button.CommandProperty, new Binding("DataField.AttachmentCommand"));
                // IsNullOrEmptyConverter shows the upload button only while no file name is
                // stored.
                uploadButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.ValueStr", converter: new IsNullOrEmptyConverter()));

                var pdfEntry = new CustomLabel
                {
                    FontSize = 13,
                    HeightRequest = 30,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // The stored file name is shown as is, cut at the tail when too long; null shows
                // "-".
                pdfEntry.SetBinding(CustomLabel.TextProperty, new Binding("DataField.ValueStr") { FallbackValue = "-", TargetNullValue = "-" });

                var deleteButton = new CustomImageButton
                {
                    Aspect = Aspect.AspectFit,
                    Source = Icon_Delete_Orange,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    CommandParameter = grid
                };
                // Delete reads the row from the grid passed as parameter, clears the attachment
                // and its name, and then removes the local copy of the file.
                deleteButton.Command = new Command(
                    (param) =>
                    {
                        var selectedGridCell = (Grid)param;
                        PassApplicationFormObj data = (PassApplicationFormObj)selectedGridCell.BindingContext;

                        // The path is read before Attachment is set to null, because it is needed
                        // for the file delete below.
                        string fileLocalPath = data.DataField.Attachment.AbsoluteLocalPath;

                        // Setting ValueStr to null switches the row back to the upload button
                        // through the two visibility bindings.
                        data.DataField.Attachment = null;
                        data.DataField.ValueStr = null;

                        // The file is removed on a thread-pool thread without being awaited, so
                        // the row updates at once. A path that no longer exists is skipped.
                        Task.Run(() =>
                        {
                            if (File.Exists(fileLocalPath)) File.Delete(fileLocalPath);
                        });
                    }
                );

                // Holds the file name and delete button; visible only while ValueStr is non-empty.
                var pdfFrame = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    Padding = 0,
                    Margin = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };
                // Uses IsNotNullOrEmptyConverter, the opposite of the upload button's converter,
                // so exactly one of the two is visible for any ValueStr.
                pdfFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.ValueStr", converter: new IsNotNullOrEmptyConverter()));
                pdfFrame.Children.Add(pdfEntry);
                pdfFrame.Children.Add(deleteButton);

                var infoStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 0, 0, 3),
                    Orientation = StackOrientation.Horizontal,
                };


                var name = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    TextColor = EditorDefaultColor,
                };
                name.SetBinding(CustomLabel.TextProperty, new Binding("DataField.name"));

                var isRequired = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = AlertRed,
                    Text = "*",
                    FontSize = 13,
                };
                isRequired.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRequired"));

                infoStackLayout.Children.Add(name);
                infoStackLayout.Children.Add(isRequired);

                var alertMsg = new CustomLabel()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = AlertRed,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 11
                };
                alertMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding("DataField.AlertMsg", converter: new IsNotNullOrEmptyConverter()));
                alertMsg.SetBinding(CustomLabel.TextProperty, new Binding("DataField.AlertMsg"));

                // Header in row 0 and alert in row 2.
                grid.Children.Add(infoStackLayout, 0, 0);
                grid.Children.Add(pdfFrame, 0, 1);
                // The upload button shares row 1 with pdfFrame. Their complementary visibility
                // means only one of them shows at a time.
                grid.Children.Add(uploadButton, 0, 1);
                grid.Children.Add(alertMsg, 0, 2);
                this.View = grid;
            }
        }


    }
}
