/*
 * Builds the profile page's visual tree from its XAML at runtime, then stores each named element
 * in a field of the page so other code can reach widgets directly. The XAML load must come first,
 * because it creates the x:Name entries that every lookup below searches. Each field is paired
 * with an identical name string, so renaming an element in the markup means changing the string
 * here too.
 */
using EvmeZa.Model;
using EvmeZa.Object;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ProfilePage : ContentPage
    {
        #region xaml UI widget

        private void __InitComponentRuntime()
        {
            // LoadFromXaml parses the markup tied to the ProfilePage type into this page instance;
            // every FindByName call after it depends on the name scope this step creates.
            this.LoadFromXaml(typeof(ProfilePage));
            
            // The page model is an object declared in the markup under an x:Name, so it is fetched
            // the same way as the widgets; if that name is absent, the field ends up null.
            this.pageModel = this.FindByName<ProfilePageModel>("pageModel");

            // FindByName<T> returns null for a name that is not in the scope, and fails with a
            // cast exception when the element is not a T, so each generic argument must match the
            // element type in the markup.
            this.GridMain = this.FindByName<CustomGridMain>("GridMain");
            this.HeaderBar = this.FindByName<HeaderBarView>("HeaderBar");
            this.svContent = this.FindByName<ScrollView>("svContent");
            this.FrameImgUser = this.FindByName<Frame>("FrameImgUser");
            this.lblAlias = this.FindByName<CustomLabel>("lblAlias");
            this.ProfileImg = this.FindByName<Image>("ProfileImg");
            this.BtnEditProfileImg = this.FindByName<CustomImageButton>("BtnEditProfileImg");
            this.lblName = this.FindByName<CustomLabel>("lblName");
            // Each collapsible section follows the same pattern: a heading label, an edit image,
            // an expand image and a child container for the section's rows.
            this.lblPersonalInfo = this.FindByName<Label>("lblPersonalInfo");
            this.imgEditPersonal = this.FindByName<Image>("imgEditPersonal");
            this.imgExpandPersonal = this.FindByName<Image>("imgExpandPersonal");
            this.PersonalInfoChild = this.FindByName<Grid>("PersonalInfoChild");
            // Row labels come in pairs that share a suffix, one lbl-prefixed and one
            // desc-prefixed.
            this.lblFirstName = this.FindByName<Label>("lblFirstName");
            this.descFirstName = this.FindByName<Label>("descFirstName");
            this.lblLastName = this.FindByName<Label>("lblLastName");
            this.descLastName = this.FindByName<Label>("descLastName");
            this.lblGender = this.FindByName<Label>("lblGender");
            this.descGender = this.FindByName<Label>("descGender");
            this.lblDateOfBirth = this.FindByName<Label>("lblDateOfBirth");
            this.descDateOfBirth = this.FindByName<Label>("descDateOfBirth");
            this.lblCreatedDate = this.FindByName<Label>("lblCreatedDate");
            this.descCreatedDate = this.FindByName<Label>("descCreatedDate");
            this.lblAccountInfo = this.FindByName<Label>("lblAccountInfo");
            this.imgEditAccount = this.FindByName<Image>("imgEditAccount");
            this.imgExpandAccount = this.FindByName<Image>("imgExpandAccount");
            this.AccountInfoChild = this.FindByName<Grid>("AccountInfoChild");
            // The vehicle, payment-card and e-invoice sections also have an outer Frame and
            // StackLayout, and each looks up a CustomLabel after its child container.
            this.FrameVehicleInfo = this.FindByName<Frame>("FrameVehicleInfo");
            this.StackVehicleInfo = this.FindByName<StackLayout>("StackVehicleInfo");
            this.lblVehicleInfo = this.FindByName<Label>("lblVehicleInfo");
            this.imgEditVehicle = this.FindByName<Image>("imgEditVehicle");
            this.imgExpandVehicle = this.FindByName<Image>("imgExpandVehicle");
            this.VehicleInfoChild = this.FindByName<StackLayout>("VehicleInfoChild");
            // The name is spelled lblVehicleEmpy in both the field and the lookup string; the two
            // must stay identical for the lookup to succeed.
            this.lblVehicleEmpy = this.FindByName<CustomLabel>("lblVehicleEmpy");
            this.FramePaymentCardInfo = this.FindByName<Frame>("FramePaymentCardInfo");
            this.StackPaymentCardInfo = this.FindByName<StackLayout>("StackPaymentCardInfo");
            this.lblPaymentCardInfo = this.FindByName<Label>("lblPaymentCardInfo");
            this.imgEditPaymentCard = this.FindByName<Image>("imgEditPaymentCard");
            this.imgExpandPaymentCard = this.FindByName<Image>("imgExpandPaymentCard");
            this.PaymentCardInfoChild = this.FindByName<StackLayout>("PaymentCardInfoChild");
            this.lblPaymentCardEmpty = this.FindByName<CustomLabel>("lblPaymentCardEmpty");
            this.FrameEInvoiceInfo = this.FindByName<Frame>("FrameEInvoiceInfo");
            this.StackEinvoiceInfo = this.FindByName<StackLayout>("StackEinvoiceInfo");
            this.lblEInvoiceInfo = this.FindByName<Label>("lblEInvoiceInfo");
            this.imgEditEInvoice = this.FindByName<Image>("imgEditEInvoice");
            this.imgExpandEInvoice = this.FindByName<Image>("imgExpandEInvoice");
            // The e-invoice section has two sub-blocks, company and personal, each with its own
            // heading label, StackLayout, Grid and detail labels.
            this.lblCompany = this.FindByName<Label>("lblCompany");
            this.CompanyEInvoiceInfoChild = this.FindByName<StackLayout>("CompanyEInvoiceInfoChild");
            this.GridCompanyEInvoiceInfo = this.FindByName<Grid>("GridCompanyEInvoiceInfo");
            this.lblEInvoiceCompanyName = this.FindByName<Label>("lblEInvoiceCompanyName");
            this.lblEInvoiceCompanyId = this.FindByName<Label>("lblEInvoiceCompanyId");
            this.lblEInvoiceCompanyTIN = this.FindByName<Label>("lblEInvoiceCompanyTIN");
            this.lblEInvoiceCompanyEmail = this.FindByName<Label>("lblEInvoiceCompanyEmail");
            this.lblEInvoiceCompanyPhoneNo = this.FindByName<Label>("lblEInvoiceCompanyPhoneNo");
            this.lblAddressCompanyEInvoice = this.FindByName<Label>("lblAddressCompanyEInvoice");
            this.lblPersonal = this.FindByName<Label>("lblPersonal");
            this.PersonalEInvoiceInfoChild = this.FindByName<StackLayout>("PersonalEInvoiceInfoChild");
            this.GridPersonalEInvoiceInfo = this.FindByName<Grid>("GridPersonalEInvoiceInfo");
            this.lblEInvoicePersonalName = this.FindByName<Label>("lblEInvoicePersonalName");
            this.lblEInvoicePersonalId = this.FindByName<Label>("lblEInvoicePersonalId");
            this.lblEInvoicePersonalEmail = this.FindByName<Label>("lblEInvoicePersonalEmail");
            this.lblEInvoicePersonalPhoneNo = this.FindByName<Label>("lblEInvoicePersonalPhoneNo");
            this.lblAddressPersonalEInvoice = this.FindByName<Label>("lblAddressPersonalEInvoice");
            this.lblEInvoiceEmpty = this.FindByName<CustomLabel>("lblEInvoiceEmpty");
            // This lookup expects a ButtonBorder, so the element in the markup must be of that
            // type for the cast to succeed.
            this.BtnDeleteAccount = this.FindByName<ButtonBorder>("BtnDeleteAccount");

        }
        #endregion
    }
}
