using System.Collections.Generic;

using OpenCTILibrary.Domain.Entities;

namespace S4BOCTILib.Domain.Aggregates
{
    /// <summary>
    /// The DIAL commands by the number they dial, until their call is reported.
    /// </summary>
    public class DialedNumbers : Dictionary<string, OpenCTICommand>
    {
    }
}
