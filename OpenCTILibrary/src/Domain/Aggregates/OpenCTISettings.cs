/*
 * A list of key/value settings with lookup by key and a numbered debug dump to log4net.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using OpenCTILibrary.Domain.Entities;

using System.Linq;

using SWBase.NET;

namespace OpenCTILibrary.Domain.Aggregates
{
    [Serializable]
    public class OpenCTISettings : List<OpenCTISetting>
    {
        public OpenCTISettings() { }

        public OpenCTISettings(IEnumerable<OpenCTISetting> collection) : base(collection) { }

        /// <summary>
        /// Scans the list in order and returns the first setting with an equal key, so with
        /// duplicate keys the earlier one wins; null when absent.
        /// </summary>
        public OpenCTISetting this[string key]
        {
            get 
            {
                return this.FirstOrDefault(o => o.Key == key);
            }
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe(string txt)
        {
            log.Debug(txt);
            // cntDigits is ceil(log10(Count)), so 12 settings give 2 and one setting gives 0; the
            // Count > 0 guard keeps Log10(0), which is negative infinity, away from
            // Convert.ToInt16.
            short cntDigits = this.Count > 0 ? Convert.ToInt16(Math.Ceiling(Math.Log10(this.Count))) : (short)0;
            for (int i = 0; i < this.Count; i++)
            {
                log.Debug(SWUtil.intTo0Str(i + 1, cntDigits) + " - " + this[i].Key + "-->" + this[i].Value);
            }
            log.Debug("---- end of " + this.Count + " settings ----");
        }
    }
}
