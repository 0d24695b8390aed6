/*
 * Finds the file name that belongs to a barcode by reading a "barcode.vessel" file, a
 * comma-separated Windows-1252 text file with no header and two columns (barcode, file). The
 * folder comes from the current user's "SampleDataLocation" registry value for the easyMAG import
 * filter. When that value is missing or empty, the folder is easySTREAM\Import under the roaming
 * application data folder. An empty string is returned when the file is missing, has other than
 * two columns, or has no matching row.
 */
using System;
using Microsoft.Win32;
using System.IO;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using System.Text;
using LumenWorks.Framework.IO.Csv;

namespace Draviza.Piro.StandardImportFilters.Common.BarcodeVesselReader
{
    public sealed class BarcodeVesselReader
    {  
        public static string FileFromBarcode(string barcode)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + "\\Settings\\StandardImportFilters\\EasyMAGImportFilter");
            string path = "";
            if (key != null)
            {
                path = key.GetValue("SampleDataLocation", "").ToString();
            }
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\easySTREAM\\Import";
            }
            path += "\\barcode.vessel";
            if (!File.Exists(path))
            {
                return "";
            }
            using (TextReader textReader = new StreamReader(path, Encoding.GetEncoding("Windows-1252")))
            using (CsvReader csv = new CsvReader(textReader, false, ','))                  //no header, delimeter ,
            {
                // Files with one column or with three or more columns are not searched at all, so
                // every barcode yields an empty string for them.
                if (csv.FieldCount == 2)
                {
                    while (csv.ReadNextRecord())
                    {
                        // The comparison is exact and case-sensitive, and the first matching row
                        // wins.
                        if (barcode == csv[0])
                        {
                            return csv[1];
                        }
                    }
                }
            }
            return "";
        }
    }
}
