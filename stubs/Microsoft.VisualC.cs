// Stand-in for .NET Framework's Microsoft.VisualC.dll, which no registry serves for net10.0: only the
// two attributes that src/std/LIBFLASHCORE.cs puts on its native structs.
using System;

namespace Microsoft.VisualC
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class MiscellaneousBitsAttribute : Attribute
    {
        public MiscellaneousBitsAttribute(int miscellaneousBits)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class DebugInfoInPDBAttribute : Attribute
    {
    }
}
