using System.Collections.Generic;

namespace S4BOCTILib.Domain.Aggregates
{
    /// <summary>
    /// The OCTI call ids of the calls whose hang-up has been sent; they are not sent again.
    /// </summary>
    public class EndedCalls : List<string>
    {
    }
}
