/*
 * Exposes the Simplicate phone-record datasource to COM clients under the ProgId "Simplicate",
 * with a fixed class GUID and an event source interface, by handing a new
 * SimplicateSimpleDatasource to the conversion base class.
 */
using BravaLor.Datasources.DelphiComDll;
using BravaLor.Datasources.DelphiComDll.Interface;
using System;
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.Simplicate.DelphiComDll
{
    [ProgId("Simplicate")]
    [ComSourceInterfaces(typeof(IDatasourceDelphiComDllEvents))]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AC3AB733-BE8B-40D5-B730-6883417AD365")]
    public class SimplicateDatasourceDelphiComDll : ConvertIDatasourceToDelphiComDll
    {
        /// <summary>
        /// Each COM instance builds its own datasource, so reading state is not shared between
        /// instances.
        /// </summary>
        public SimplicateDatasourceDelphiComDll() : base(new RUS2015.SimplicateSimpleDatasource()) { }
    }
}
