/*
 * A single call: id, caller and dialed numbers, two id/name/type triples prefixed Who and What,
 * transfer flags, a direction code from OpenCTIBasics.CALLTYPE_* and extra parameters. logMe
 * writes the fields as separate debug lines, while SmallInfo and getLogStr build one-line
 * summaries whose wording depends on the direction. GenerateMirageCallId derives a composite id
 * string from a call, the current time and a user name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using OpenCTILibrary.Domain.Aggregates;
using OpenCTILibrary.Impl;

namespace OpenCTILibrary.Domain.Entities
{
    [Serializable]
    public class OpenCTIObject_Call  //for Web JSON Serialization
    {
        public string CallId { get; set; }

        public OpenCTIObject_Number CallerNumber  { get; set; }
        public OpenCTIObject_Number DialedNumber  { get; set; }

        public string WhoId   { get; set; }
        public string WhoName { get; set; }
        public string WhoType { get; set; }

        public string WhatId   { get; set; }
        public string WhatName { get; set; }
        public string WhatType { get; set; }

        public bool IsOnTransfer {get; set;}
        public bool IsOnOneStepTransfer { get; set; }
        public string TransferedTo {get; set;}

        public string DialedSFNumber { get; set; }

        public bool Historicised {get;set;}

        public int CallDirection {get; set;}

        public Dictionary<string, string> Params { get; set; }

        /// <summary>
        /// Flags start false and Params starts empty, but both number objects and all strings stay
        /// null; this is why the log and summary methods check the numbers before using them.
        /// </summary>
        public OpenCTIObject_Call()
        {
            Historicised = false;
            IsOnTransfer = false;

            Params = new Dictionary<string, string>();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void logMe(string txt)
        {
            // Direction is rendered through OpenCTIBasics.GetCallDirectionAsText, so an unexpected
            // code appears as "**unknown(n)**".
            log.Debug(OpenCTIBasics.GetCallDirectionAsText(CallDirection) + " Call " + txt + " (CallId " + CallId + ")");
            if (CallerNumber != null) CallerNumber.logMe("Caller");
            if (DialedNumber != null) DialedNumber.logMe("Dialed");
            // All three Who lines, and below them all three What lines, depend on the id alone, so
            // a name without an id is not logged.
            if (!string.IsNullOrEmpty(WhoId)) log.Debug("WhoId " + WhoId);
            if (!string.IsNullOrEmpty(WhoId)) log.Debug("WhoName " + WhoName);
            if (!string.IsNullOrEmpty(WhoId)) log.Debug("WhoType " + WhoType);

            if (!string.IsNullOrEmpty(WhatId)) log.Debug("WhatId " + WhatId);
            if (!string.IsNullOrEmpty(WhatId)) log.Debug("WhatName " + WhatName);
            if (!string.IsNullOrEmpty(WhatId)) log.Debug("WhatType " + WhatType);

            log.Debug("IsOnTransfer " + IsOnTransfer.ToString());
            log.Debug("IsOnOneStepTransfer " + IsOnOneStepTransfer.ToString());
            if (!string.IsNullOrEmpty(TransferedTo)) log.Debug("TransferedTo " + TransferedTo);

            log.Debug("Historicised " + Historicised.ToString());
            log.Debug("CallDirection " + CallDirection.ToString());
        }

        public string SmallInfo()
        {
            string info;

            string dialedNumber = "";
            string callerNumber = "";
            // A missing number object leaves the empty string in the text instead of causing a
            // failure.
            if (CallerNumber != null) callerNumber = CallerNumber.Number;
            if (DialedNumber != null) dialedNumber = DialedNumber.Number;

            // Outgoing calls show the dialed number and incoming calls the caller number; internal
            // and any other direction show both, as dialed/caller.
            switch (CallDirection)
            {
                case OpenCTIBasics.CALLTYPE_OUTGOING :
                    info = "outgoing call " + CallId + " to " + dialedNumber;
                    break;
                case OpenCTIBasics.CALLTYPE_INCOMING :
                    info = "incoming call" + CallId + " from " + callerNumber;
                    break;
                case OpenCTIBasics.CALLTYPE_INTERNAL :
                    info = "internal call" + CallId + " " + dialedNumber + "/" + callerNumber;
                    break;
                default :
                    info = "unknown call" + CallId + " " + dialedNumber + "/" + callerNumber;
                    break;
            }

            return info;
        }

        /// <summary>
        /// Uses the same direction switch as SmallInfo, prefixed with txt and the id, then adds the
        /// Who and What ids and the transfer and history flags; Who and What names and types are
        /// left out.
        /// </summary>
        public string getLogStr(string txt)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Call " + txt + " CallId=" + CallId + ", ");
            string dialedNumber = "";
            string callerNumber = "";

            if (CallerNumber != null) callerNumber = CallerNumber.Number;
            if (DialedNumber != null) dialedNumber = DialedNumber.Number;

            switch (CallDirection)
            {
                case OpenCTIBasics.CALLTYPE_OUTGOING:
                    sb.Append("outgoing call " + CallId + " to " + dialedNumber);
                    break;
                case OpenCTIBasics.CALLTYPE_INCOMING:
                    sb.Append("incoming call" + CallId + " from " + callerNumber);
                    break;
                case OpenCTIBasics.CALLTYPE_INTERNAL:
                    sb.Append("internal call" + CallId + " " + dialedNumber + "/" + callerNumber);
                    break;
                default:
                    sb.Append("unknown call" + CallId + " " + dialedNumber + "/" + callerNumber);
                    break;
            }

            if (!string.IsNullOrEmpty(WhoId)) sb.Append(" WhoId=" + WhoId);
            if (!string.IsNullOrEmpty(WhatId)) sb.Append("WhatId=" + WhatId);
            sb.Append(" IsOnTransfer=" + IsOnTransfer.ToString());
            sb.Append(" IsOnOneStepTransfer " + IsOnOneStepTransfer.ToString());
            if (!string.IsNullOrEmpty(TransferedTo)) sb.Append(" TransferedTo " + TransferedTo);
            sb.Append(" Historicised=" + Historicised.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// generates a mirage callid
        /// </summary>
        public static string GenerateMirageCallId(OpenCTIObject_Call call, string username)
        {
            // Stays empty when CallId is null or empty, or when any step below throws.
            string result = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(call.CallId))
                {
                    // Keeps only the characters for which char.IsDigit holds, so "+1 (555) 0100"
                    // becomes "15550100".
                    Func<string, string> getOnlyNumerical = delegate(string x)
                    {
                        string onlyNumerical = string.Empty;
                        foreach (char chr in x)
                        {
                            if (char.IsDigit(chr))
                            {
                                onlyNumerical += chr.ToString();
                            }
                        }
                        return onlyNumerical;
                    }; 

                    // Joins four parts with '-': CallId; the digits of the dialed number for
                    // outgoing calls or of the caller number otherwise; the current local minute
                    // as yyyyMMddHHmm; and the user name up to its first '@'. For CallId "123", an
                    // outgoing call to "+1 (555) 0100" and the user name "agent" followed by an
                    // '@' suffix, the result is "123-15550100-<minute>-agent". A null number
                    // object, number or username throws here and is caught below.
                    result = string.Join("-", new string[] { call.CallId, 
                                                             (call.CallDirection == OpenCTIBasics.CALLTYPE_OUTGOING) ? getOnlyNumerical(call.DialedNumber.Number) : getOnlyNumerical(call.CallerNumber.Number),
                                                             DateTime.Now.ToString("yyyyMMddHHmm"), 
                                                             username.Split('@')[0] });
                    log.Debug("OpenCTIObject_Call.GenerateMirageCallId generated MirageCallId: " + result);
                }
            }
            catch (Exception e)
            {
                // Logs the exception and falls through, so callers get "" rather than an
                // exception.
                log.Error("OpenCTIObject_Call.GenerateMirageCallId caused an exception:", e);
            }

            return result;
        }
    }
}
