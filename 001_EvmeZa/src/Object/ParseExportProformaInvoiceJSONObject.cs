/*
 * Request body for exporting a proforma invoice: culture code plus the season pass ids to include.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace EvmeZa.Object
{
    public class ParseExportProformaInvoiceJSONObject
    {
        public string cultureCode;
        public List<int> seasonPassIds;
    }
}
