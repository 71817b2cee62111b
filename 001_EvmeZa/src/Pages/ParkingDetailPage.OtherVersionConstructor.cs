/*
 * Parameterless constructor that loads the page's XAML layout, then passes the global language
 * setting to the main grid and asks it to update.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Theme;
using System.Net.Http;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.BLE.Abstractions;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingDetailPage : ContentPage
    {
        /// <summary>
        /// Static, so one list is shared by every page instance.
        /// </summary>
        public static List<ParkingDetailPage> InstanceList = new List<ParkingDetailPage>();

        public ParkingDetailPage()
        {
            // Must run first, because it creates GridMain from the XAML.
            InitializeComponent();

            GridMain.ObjLang = GlobalVal.GoLang;
            // Called after ObjLang is assigned, so it uses the new value.
            GridMain.UpdateLang();
        }
    }
}
