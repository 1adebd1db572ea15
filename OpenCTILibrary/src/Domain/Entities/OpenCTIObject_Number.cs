/*
 * A phone number held both split into country code, area code and local number and as one Number
 * string, plus extra parameters. Number is the part that the call and action indexers and
 * OpenCTIService.getActionByNumber compare.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace OpenCTILibrary.Domain.Entities
{
    [Serializable]
    public class OpenCTIObject_Number  //for Web JSON Serialization
    {
        public string CountryCode {get; set;}
        public string AreaCode {get; set;}
        public string LocalNumber {get; set;}
        public string Number {get; set;}

        public Dictionary<string, string> Params { get; set; }

        public OpenCTIObject_Number()
        {
            Params = new Dictionary<string, string>();
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public void logMe(string txt)
        {
            // Writes three debug lines, with the txt label, such as "Caller" or "Dialed", on the
            // first.
            log.Debug(txt + " - CountryCode " + CountryCode + ", AreaCode " + AreaCode);
            log.Debug("  LocalNumber " + LocalNumber);
            log.Debug("  Number " + Number);
        }
    }
}
