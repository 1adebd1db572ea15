/*
 * The root state object, made of a head and a list of actions. The constructor makes both
 * non-null, and logMe and getLogStr frame the head's and the actions' own output with the given
 * text.
 */
using System;
using System.Reflection;

using OpenCTILibrary.Domain.Aggregates;

namespace OpenCTILibrary.Domain.Entities
{
    [Serializable]
    public class OpenCTIObject //for Web JSON Serialization
    {
        public OpenCTIObject_Head Head { get; set; }
        public OpenCTIObject_Actions Actions { get; set; } //active actions with call objects

        public OpenCTIObject()
        {
            Head = new OpenCTIObject_Head();
            Actions = new OpenCTIObject_Actions();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe(string txt)
        {
            log.Debug("- - - - OpenCTIObject " + txt);
            Head.logMe();
            Actions.logMe();
            log.Debug("- - - - - - - - - - - - - -"); 
        }

        public string getLogStr(string txt)
        {
            // Builds a single string: head text, then all actions, which the actions list joins
            // with newlines.
            string result = "OpenCTIObject " + txt + " " + Head.getLogStr() + " " + Actions.getLogStr();
            return result;
        }
    }
}
