// The hosts' part: the import host (RUS2015) reading a datasource through IDatasource, or a Delphi
// client reading the COM class through IDatasourceDelphiComDll.
// dotnet run --project example -- <class> '<settings json>'
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.Simplicate.DelphiComDll;
using BravaLor.Datasources.Simplicate.RUS2015;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// This is the number of records requested per ReadNextData call. With 2, a source of five
        /// records comes back in three calls of 2, 2 and 1, so the loop below repeats reads as a
        /// host does.
        /// </summary>
        private const int constPortion = 2;

        public static int Main(string[] args)
        {
            // Exactly one of rus and com is set by the branch below, and every later call tests
            // com to choose which interface to use.
            IDatasource rus = null;
            IDatasourceDelphiComDll com = null;

            // The first argument names the class to load. Any value other than these two names
            // falls through to SimplicateSimpleDatasource.
            if (args[0] == "SimplicateDatasourceDelphiComDll")
            {
                SimplicateDatasourceDelphiComDll delphiComDll = new SimplicateDatasourceDelphiComDll();
                // Log and progress events go to standard error, so standard output holds only the
                // info, settings, fields, records and count lines.
                delphiComDll.OnLog += (Level, Message) => Console.Error.WriteLine(String.Format("log {0}: {1}", Level, Message));
                delphiComDll.OnProgressInfo += (Info, Progress, TotalRecords) => Console.Error.WriteLine(String.Format("progress: {0} {1}/{2}", Info, Progress, TotalRecords));
                com = delphiComDll;
            }
            else
            {
                rus = args[0] == "SimplicateDatasource" ? (IDatasource)new SimplicateDatasource() : new SimplicateSimpleDatasource();
                rus.OnLog += (sender, e) => Console.Error.WriteLine(String.Format("log {0}: {1}", e.Level, e.Message));
                rus.OnProgressInfo += (sender, e) => Console.Error.WriteLine(String.Format("progress: {0} {1}/{2}", e.Info, e.Progress, e.TotalRecords));
            }

            try
            {
                // The COM interface already returns JSON strings, while IDatasource returns
                // objects, so those objects are serialized here to print the same shape for both.
                Console.WriteLine("info: " + (com != null ? com.GetInfo("{}") : JsonConvert.SerializeObject(rus.GetInfo("{}"))));
                // args[1] is read inside the try block, so a missing settings argument is caught
                // and the program exits with code 1.
                Console.WriteLine("settings: " + (com != null ? com.Initialize(args[1], true) : rus.Initialize(args[1], true)));
                Console.WriteLine("fields: " + (com != null ? com.AutoCreateFields() : JsonConvert.SerializeObject(rus.AutoCreateFields())));

                if (com != null) { com.PrepareForRead(); } else { rus.PrepareForRead(); }
                int count = 0;
                while (com != null ? !com.FinishedReading : !rus.FinishedReading)
                {
                    // Both branches yield JSON array text parsed by JArray.Parse, so every record
                    // prints as one compact line whichever interface produced it.
                    foreach (JToken record in JArray.Parse(com != null ? com.ReadNextData(constPortion) : JsonConvert.SerializeObject(rus.ReadNextData(constPortion))))
                    {
                        Console.WriteLine(record.ToString(Formatting.None));
                        count++;
                    }
                }
                // count sums the records of every portion read.
                Console.WriteLine(String.Format("{0} records", count));

                if (com != null) { com.Close(); } else { rus.Close(); }
                return 0;
            }
            catch (Exception e)
            {
                // Any failure, from Initialize through reading, prints only its message and
                // returns 1. Close is not called on that path.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
