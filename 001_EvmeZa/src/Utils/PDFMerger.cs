/*
 * Concatenates two PDF files page by page into a new output file with iTextSharp's PdfCopy. A
 * Document wraps a file stream at the output path. Each source is opened with a reader, every page
 * is imported and appended, and the reader is closed before the next file. The finally block
 * releases any reader or stream still open if a step throws.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace EvmeZa.Utils
{
    public static class PDFMerger
    {
        public static void MergePDF(string File1, string File2, string output)
        {
            string[] files = new string[3];
            files[0] = File1;
            files[1] = File2;

            PdfReader reader = null;
            Document sourceDocument = null;
            PdfCopy pdfCopyProvider = null;

            System.IO.FileStream outputStream = null;
            try
            {
                sourceDocument = new Document();
                // FileMode.Create overwrites any existing file at the output path.
                outputStream = new System.IO.FileStream(output, System.IO.FileMode.Create);
                pdfCopyProvider = new PdfCopy(sourceDocument, outputStream);

                sourceDocument.Open();

                // Runs for indexes 0 and 1, so File1 is copied and then File2.
                for (int f = 0; f < files.Length-1; f++)
                {
                    reader = new PdfReader(files[f]);
                    int pages = reader.NumberOfPages;

                    // PdfReader page numbers start at 1.
                    for (int i = 1; i <= pages; i++)
                    {
                        var importedPage = pdfCopyProvider.GetImportedPage(reader, i);
                        pdfCopyProvider.AddPage(importedPage);
                    }
                    reader.Close();
                    // Nulling the reader keeps the finally block from closing it a second time.
                    reader = null;
                }

                sourceDocument.Close();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (outputStream != null)
                    outputStream.Dispose();
            }
        }
    }
}
