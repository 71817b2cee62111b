/*
 * Export choice between invoice, numbered 1, and receipt, numbered 2.
 */
using System;

namespace EvmeZa.Object
{
    public enum ExportOption
    {
        Invoice = 1,
        Receipt = 2,
    }
}
