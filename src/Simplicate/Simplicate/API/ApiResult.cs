using System;

namespace BravaLor.Datasources.Simplicate.API
{
    /// <summary>
    /// Typed shape of an API response. The readers take records from the same "data" member.
    /// </summary>
    public class ApiResult
    {
        /// <summary>
        /// Requested data
        /// </summary>
        public Object[] data { get; set; }
        /// <summary>
        /// PHP errors when debug=true
        /// </summary> 
        public API.Error[] errors { get; set; }
        /// <summary>
        /// PHP debug messages
        /// </summary>
        public API.Debug[] debug { get; set; }
    }
}
