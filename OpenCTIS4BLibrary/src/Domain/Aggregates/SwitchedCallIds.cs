using System.Collections.Generic;
using System.Linq;

using OpenCTILibrary.Impl;

namespace S4BOCTILib.Domain.Aggregates
{
    /// <summary>
    /// The OCTI call id of each managed conversation, by the managed conversation's id.
    /// </summary>
    public class SwitchedCallIds : Dictionary<string, string>
    {
        /// <summary>
        /// The OCTI call id of a managed conversation; a new one is created on first use.
        /// </summary>
        public string getOCTICallId(string managedCallId)
        {
            string octiCallId;
            if (!this.TryGetValue(managedCallId, out octiCallId))
            {
                octiCallId = OpenCTIBasics.CreateCallId();
                this.Add(managedCallId, octiCallId);
            }
            return octiCallId;
        }

        /// <summary>
        /// The managed conversation's id of an OCTI call id; an id that is not known is given back
        /// as it is.
        /// </summary>
        public string getManagedCallId(string octiCallId)
        {
            return this.FirstOrDefault(p => p.Value == octiCallId).Key ?? octiCallId;
        }
    }
}
