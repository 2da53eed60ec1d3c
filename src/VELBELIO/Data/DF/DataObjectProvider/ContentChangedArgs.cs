using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Raised before the person lists of dynamic filters change, for one person or many.</summary>
    public class ContentChangedArgs : EventArgs
    {
        public long? PersonID { get; set; }

        public IEnumerable<long> PersonsID { get; set; }
    }
}
