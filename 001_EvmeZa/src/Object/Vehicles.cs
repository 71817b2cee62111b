/*
 * Display helpers for vehicle and card codes, and the buyer type of the user's e-invoice details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeZa.Object
{
    public static class Vehicles
    {
        /// <summary>
        /// The name of a VehicleType value, e.g. 4 gives "SUV"; an unknown value gives "-".
        /// </summary>
        public static string GetVehicleType(int type)
        {
            return Enum.IsDefined(typeof(VehicleType), type) ? ((VehicleType)type).ToString() : "-";
        }

        /// <summary>
        /// Every vehicle type for a picker, keyed by its number as a string ("1" to "7").
        /// </summary>
        public static List<Item> GetVehicleTypeItemSource()
        {
            return Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>()
                .Select(x => new Item(((int)x).ToString(), x.ToString())).ToList();
        }
    }

    public static class PaymentCard
    {
        /// <summary>
        /// Hides the middle of a card number, keeping the first 6 and last 4 digits, e.g.
        /// "4111111111111111" gives "411111******1111". Numbers of 10 digits or fewer are returned
        /// as they are.
        /// </summary>
        public static string MaskDigits(string cardNo)
        {
            if (string.IsNullOrEmpty(cardNo) || cardNo.Length <= 10)
                return cardNo;
            return cardNo.Substring(0, 6) + new string('*', cardNo.Length - 10) + cardNo.Substring(cardNo.Length - 4);
        }

        /// <summary>
        /// The name of a CardType value; an unknown value gives "-".
        /// </summary>
        public static string GetCardType(int type)
        {
            switch ((CardType)type)
            {
                case CardType.TNG: return "TnG";
                case CardType.Visa: return "Visa";
                case CardType.Master: return "Mastercard";
                case CardType.MyDebit: return "MyDEBIT";
                default: return "-";
            }
        }
    }

    public static class EInvoicing
    {
        /// <summary>
        /// The EnumBuyerType value (1 personal, 2 company) of the e-invoice details the user
        /// last saved or loaded; 0 until then.
        /// </summary>
        public static int BuyerType { get; set; }
    }
}
