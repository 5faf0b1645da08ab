// Stand-in for the maker's datasource SDK (BravaLor.Datasources), written from its callers.
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll.Interface
{
    /// <summary>
    /// The COM calls of a datasource for a Delphi host; objects go out as JSON
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5B0E3C41-7A2F-4D8E-9C61-2F4A8D7E1B30")]
    public interface IDatasourceDelphiComDll
    {
        string GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        string AutoCreateFields();
        void PrepareForRead();
        int GetTotalRecords();
        string ReadNextData(int Portion);
        bool FinishedReading { get; }
        void Close();
    }

    /// <summary>
    /// The events a Delphi host receives
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("9D4F6A27-3C1B-4E85-B2D7-6E0C5A8F4913")]
    public interface IDatasourceDelphiComDllEvents
    {
        void OnLog(int Level, string Message);
        void OnProgressInfo(string Info, int Progress, int TotalRecords);
    }
}
