/*
 * Builds request bodies for exporting receipts and invoices. ExportListLanguageListObject gathers
 * localized labels. ParseExportReceiptListJSONObject carries receipt type, ids, culture and a
 * ReceiptSetting with timezone and format codes. ParseExportInvoiceJSONObject carries invoice ids,
 * culture and an export type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa.Object
{
    /// <summary>
    /// USE CODE FROM EVMEZA/VIEW_HISTORY
    /// </summary>
    public class ExportListLanguageListObject
    {
        /// <summary>
        /// Each field holds the string ResourceLoader returns for the key spelled like the field.
        /// Renaming a field does not change its key, which is fixed in the constructor.
        /// </summary>
        public string receipt_no;
        public string description;
        public string amount;
        public string total_receipt;
        public string msg_generated_by_welberix;
        public string payment_method;
        public string cash;
        public string direct_debit;
        public string credit_card;
        public string e_wallet;
        public string duration;
        public string season_pass_renewal;
        public string in_receipt;
        public string out_receipt;
        public string parking_fee;
        public string receipt_hour;
        public string receipt_minute;
        public string am;
        public string pm;
        /// <summary>
        /// Reads every label once at construction, so the object is a snapshot of the current
        /// language; after a language change, create a new instance to get the new text.
        /// </summary>
        public ExportListLanguageListObject()
        {
            receipt_no = ResourceLoader.Instance.GetString("receipt_no");
            description = ResourceLoader.Instance.GetString("description");
            amount = ResourceLoader.Instance.GetString("amount");
            total_receipt = ResourceLoader.Instance.GetString("total_receipt");
            msg_generated_by_welberix = ResourceLoader.Instance.GetString("msg_generated_by_welberix");
            payment_method = ResourceLoader.Instance.GetString("payment_method");
            cash = ResourceLoader.Instance.GetString("cash");
            direct_debit = ResourceLoader.Instance.GetString("direct_debit");
            credit_card = ResourceLoader.Instance.GetString("credit_card");
            e_wallet = ResourceLoader.Instance.GetString("e_wallet"); ;
            duration = ResourceLoader.Instance.GetString("duration");
            season_pass_renewal = ResourceLoader.Instance.GetString("season_pass_renewal");
            in_receipt = ResourceLoader.Instance.GetString("in_receipt");
            out_receipt = ResourceLoader.Instance.GetString("out_receipt");
            parking_fee = ResourceLoader.Instance.GetString("parking_fee");
            receipt_hour = ResourceLoader.Instance.GetString("receipt_hour");
            receipt_minute = ResourceLoader.Instance.GetString("receipt_minute");
            am = ResourceLoader.Instance.GetString("am");
            pm = ResourceLoader.Instance.GetString("pm");
        }
    }

    public class ParseExportReceiptListJSONObject
    {
        /// <summary>
        /// receiptType and receiptList are fields while receiptSetting is a property;
        /// Newtonsoft.Json serializes both kinds of public member the same way.
        /// </summary>
        public int receiptType;
        public List<int> receiptList;
        public string cultureCode;
        public ReceiptSetting receiptSetting { get; set; }
    }

    public class ReceiptSetting
    {
        public string timezone { get; set; }
        /// <summary>
        /// dateFormat and timeFormat are int codes, the same types as on User_Settings.
        /// </summary>
        public int dateFormat { get; set; }
        public int timeFormat { get; set; }
    }

    public class ParseExportInvoiceJSONObject
    {
        public List<int> invoiceList;
        public string cultureCode;
        public int exportType;
    }
}
