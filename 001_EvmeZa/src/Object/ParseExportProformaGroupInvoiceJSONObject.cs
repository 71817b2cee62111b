/*
 * Request body for exporting one user group's proforma invoice in a given culture.
 */
using System;
using Newtonsoft.Json;

namespace EvmeZa.Object
{
    public class ParseExportProformaGroupInvoiceJSONObject
    {
        public string cultureCode;
        public int userGroupId;
    }

}
