/*
 * Header of the state object: version, user name, a CDC status code, last update time, status text
 * and a settings dictionary, with two log renderings of differing detail.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace OpenCTILibrary.Domain.Entities
{
    [Serializable]
    public class OpenCTIObject_Head  //for Web JSON Serialization
    {
        public string Version {get; set;}

        public string Username { get; set; }

        public int CDCStatus {get; set;}

        public DateTime LastUpdate {get;set;}

        public string StatusText {get; set;}

        public Dictionary<string, string> OCTISettings {get; set;}

        public OpenCTIObject_Head()
        {
            // 0 equals OpenCTIBasics.CDCSTATUS_OFFLINE, and the settings dictionary starts empty
            // so it is not null on a fresh head.
            CDCStatus = 0;
            OCTISettings = new Dictionary<string,string>();
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe()
        {
            log.Debug("Version: " + Version + " User: " + Username + " CDCStatus: " + CDCStatus + " LastUpdate: " + LastUpdate.ToString("s"));
        }

        public string getLogStr()
        {
            // Shorter than logMe: only version and user, without status or update time.
            string result = "Version: " + Version + " User: " + Username;
            return result;
        }
    }
}
