/*
 * A list of call objects, such as the call history, searchable by a string compared with each
 * call's id, dialed number and caller number; the first match wins, and the result is null if
 * nothing matches.
 */
using System.Collections.Generic;
using System.Linq;

using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Aggregates
{
    public class OpenCTIObject_Calls : List<OpenCTIObject_Call>
    {
        public OpenCTIObject_Calls() { }
        public OpenCTIObject_Calls(IEnumerable<OpenCTIObject_Call> collection) : base(collection) { }

        public OpenCTIObject_Call this[string callIdORNumber]
        {
            get 
            {
                return this.FirstOrDefault(o => o.CallId == callIdORNumber || o.DialedNumber?.Number == callIdORNumber || o.CallerNumber?.Number == callIdORNumber);
            }
        }
    }
}
