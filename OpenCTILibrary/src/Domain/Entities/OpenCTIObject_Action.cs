/*
 * An action that pairs an integer Perform code with one call and free-form string parameters; its
 * log methods prefix the code and leave the call details to OpenCTIObject_Call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace OpenCTILibrary.Domain.Entities
{
    [Serializable]
    public class OpenCTIObject_Action  //for Web JSON Serialization
    {
        public int Perform { get; set; }
        public OpenCTIObject_Call Call { get; set; }

        public Dictionary<string, string> Params { get; set; }

        /// <summary>
        /// Call and Params start non-null, so lookups that read Call.CallId on a fresh action need
        /// no null check.
        /// </summary>
        public OpenCTIObject_Action()
        {
            Call   = new OpenCTIObject_Call();
            Params = new Dictionary<string, string>();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe(string txt)
        {
            log.Debug("--- Action " + txt + " (Perform " + Perform + ")");
            Call.logMe("");
        }

        public string getLogStr(string txt)
        {
            string result =  "Action " + txt + " (Perform " + Perform + ") " + Call.getLogStr("");
            return result;
        }
    }
}
