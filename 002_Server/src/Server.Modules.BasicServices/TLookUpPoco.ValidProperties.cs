/*
 * Adds a ValidProperties list of UInt32 values to the TLookUpPoco partial class.
 */
using System.Collections.Generic;
using System;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    internal partial class TLookUpPoco
    {
        public List<UInt32> ValidProperties { get; set; }
    }
}
