/*
 * A list of active call actions that can be searched by call id or phone number and rendered for
 * logs. logMe and getLogStr number the actions from 1 in list order and let each action write its
 * own text, and getLogStr joins the results with newlines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;

using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Aggregates
{
    [Serializable]
    public class OpenCTIObject_Actions : List<OpenCTIObject_Action>
    {
        public OpenCTIObject_Actions() { }
        public OpenCTIObject_Actions(IEnumerable<OpenCTIObject_Action> collection) : base(collection) { }

        /// <summary>
        /// Returns the first action whose call matches the argument as call id, dialed number or
        /// caller number, or null if none does; the ?. operator skips calls that have no number
        /// object.
        /// </summary>
        public OpenCTIObject_Action this[string callIdORNumber]
        {
            get 
            {
                return this.FirstOrDefault(o => o.Call.CallId == callIdORNumber || o.Call.DialedNumber?.Number == callIdORNumber || o.Call.CallerNumber?.Number == callIdORNumber);
            }
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe()
        {
            int i = 0;
            foreach (OpenCTIObject_Action action in this)
            {
                action.logMe((++i).ToString());
            }
        }

        public string getLogStr()
        {
            StringBuilder sb = new StringBuilder();

            int i = 0;
            foreach (OpenCTIObject_Action action in this)
            {
                if (i > 0) sb.Append(Environment.NewLine);
                sb.Append(action.getLogStr((++i).ToString()));
            }
            return sb.ToString();
        }
    }
}
