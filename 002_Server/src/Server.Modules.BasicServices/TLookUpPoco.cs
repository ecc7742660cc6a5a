/*
 * Holds one tLookup row as AdminSvcDataLayer reads and writes it: columns that may be null map to
 * nullable ints, ID is a plain int, and dcTable is the value the update and delete statements
 * match rows by.
 */
using System;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    internal partial class TLookUpPoco
    {
        public System.Nullable<int> dcBuild { get; set; }
        public string dcComment { get; set; }
        public string dcIDField { get; set; }
        public string dcTable { get; set; }
        public System.Nullable<int> dcVersionHaupt { get; set; }
        public System.Nullable<int> dcVersionNeben { get; set; }
        public System.Nullable<int> dcVersionRevision { get; set; }
        public int ID { get; set; }
    }
}
