using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Aggregates;
using OpenCTILibrary.Domain.Services;
using OpenCTILibrary.Impl;
using OpenCTIS4BLibrary;
using S4BOCTILib.Domain.Aggregates;

namespace S4BOCTILib.Domain.Services
{
    /// <summary>
    /// The settings of the install and the user's login, as the starter and the helper share them
    /// in the registry, and the calls of the S4B client as they travel in the shared OpenCTIObject.
    /// </summary>
    public class S4BBaseService
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// An install names here, as value CDCs4b, the key of its settings below HKLM; the user's
        /// login is kept below the same key in HKCU.
        /// </summary>
        public const string PROFILES_REGPATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Mirage\Profiles";

        private string settingsRegPath = "";

        public string Version { get; private set; }
        public EndedCalls EndedCalls { get; private set; }
        public DialedNumbers DialedNumbers { get; private set; }
        public SwitchedCallIds SwitchedCallIds { get; private set; }

        /// <summary>
        /// The install's language code: 1000 is German, any other English.
        /// </summary>
        public int Language { get; private set; }

        /// <summary>
        /// The CRM login of this user.
        /// </summary>
        public string OCTIUser { get; set; }

        /// <summary>
        /// key=value pairs, separated by ';' or '&amp;', that incoming calls carry in their Params.
        /// </summary>
        public string AdditionalParametersIncoming { get; set; }

        public S4BBaseService(string version, EndedCalls endedCalls, DialedNumbers dialedNumbers, SwitchedCallIds switchedCallIds)
        {
            Version = version;
            EndedCalls = endedCalls;
            DialedNumbers = dialedNumbers;
            SwitchedCallIds = switchedCallIds;
            AdditionalParametersIncoming = "";
        }

        /// <summary>
        /// Reads the install's settings and the user's stored login. False when the install's
        /// settings are missing.
        /// </summary>
        public bool readS4BSettingsFromRegistry()
        {
            bool success = false;
            try
            {
                string regPath = (string)Registry.GetValue(PROFILES_REGPATH, "CDCs4b", null);
                object language = string.IsNullOrEmpty(regPath) ? null : Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + regPath, "Language", null);
                if (language != null)
                {
                    settingsRegPath = regPath;
                    Language = Convert.ToInt32(language);
                    OCTIUser = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + regPath, "OCTIUser", null) ?? OCTIUser;
                    log.Info("Settings read from " + regPath + ": language " + Language + ", user " + OCTIUser);
                    success = true;
                }
                else
                {
                    log.Error("The install's settings are missing in the registry (" + PROFILES_REGPATH + ")");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error reading the settings from the registry", ex);
            }
            return success;
        }

        /// <summary>
        /// Sets the login and stores it for the user, on disk at once, where the helper reads it.
        /// </summary>
        public void storeOCTIUser(string octiUser)
        {
            OCTIUser = octiUser;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsRegPath))
            {
                key.SetValue("OCTIUser", octiUser);
                key.Flush();
            }
            log.Info("Login " + octiUser + " stored");
        }

        /// <summary>
        /// Builds the head and one action per call of the client into OpenCTIService.OpenCTIObject.
        /// A call keeps its OCTI call id and its call object from round to round; a call whose
        /// hang-up has been sent is left out.
        /// </summary>
        public void refreshOpenCTIObject(List<CallInfo> callInfos, bool isConnected)
        {
            OpenCTIObject_Head head = OpenCTIService.OpenCTIObject.Head;
            head.Username = OCTIUser;
            head.Version = Version;
            head.CDCStatus = isConnected ? OpenCTIBasics.CDCSTATUS_ONLINE : OpenCTIBasics.CDCSTATUS_ERRONEOUS;
            head.StatusText = isConnected ? "" : "Skype for Business is not connected";
            head.LastUpdate = DateTime.Now;

            OpenCTIObject_Actions actions = new OpenCTIObject_Actions();
            foreach (CallInfo callInfo in callInfos)
            {
                string callId = SwitchedCallIds.getOCTICallId(callInfo.CallId);
                if (!EndedCalls.Contains(callId))
                {
                    OpenCTIObject_Action action = OpenCTIService.getActionByCallID(callId) ?? new OpenCTIObject_Action { Call = createCall(callInfo, callId) };
                    action.Perform = getPerform(callInfo.CallState);
                    actions.Add(action);
                }
            }
            OpenCTIService.OpenCTIObject.Actions = actions;
        }

        /// <summary>
        /// After the object has been sent: each hung-up call moves to the call history and is not
        /// sent again.
        /// </summary>
        public void historiseHungUpCalls()
        {
            foreach (OpenCTIObject_Action action in OpenCTIService.OpenCTIObject.Actions)
            {
                if (action.Perform == OpenCTIBasics.ACTION_HANGUPCALL && !EndedCalls.Contains(action.Call.CallId))
                {
                    action.Call.Historicised = true;
                    OpenCTIService.CallHistory.Add(action.Call);
                    EndedCalls.Add(action.Call.CallId);
                    log.Info("Call " + action.Call.SmallInfo() + " has ended");
                }
            }
        }

        private static int getPerform(int callState)
        {
            switch (callState)
            {
                case (int)CallStates.CALLSTATE_RINGING: return OpenCTIBasics.ACTION_DIALINGCALL;
                case (int)CallStates.CALLSTATE_ACTIVE: return OpenCTIBasics.ACTION_ANSWERCALL;
                case (int)CallStates.CALLSTATE_ONHOLD: return OpenCTIBasics.ACTION_HOLDCALL;
                default: return OpenCTIBasics.ACTION_HANGUPCALL;
            }
        }

        /// <summary>
        /// An incoming call comes from CallURI to MyURI and carries the additional parameters; an
        /// outgoing one goes from MyURI to CallURI and carries the DIAL command that placed it.
        /// </summary>
        private OpenCTIObject_Call createCall(CallInfo callInfo, string callId)
        {
            bool incoming = callInfo.CallDirection == (int)CallDirections.BYCALLER;
            OpenCTIObject_Call call = new OpenCTIObject_Call
            {
                CallId = callId,
                CallDirection = incoming ? OpenCTIBasics.CALLTYPE_INCOMING : OpenCTIBasics.CALLTYPE_OUTGOING,
                CallerNumber = new OpenCTIObject_Number { Number = incoming ? callInfo.CallURI : callInfo.MyURI },
                DialedNumber = new OpenCTIObject_Number { Number = incoming ? callInfo.MyURI : callInfo.CallURI }
            };
            OpenCTICommand dial;
            if (incoming)
            {
                foreach (string pair in AdditionalParametersIncoming.Split(new char[] { ';', '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split(new char[] { '=' }, 2);
                    call.Params[keyValue[0].Trim()] = keyValue.Length > 1 ? keyValue[1].Trim() : "";
                }
            }
            else if (DialedNumbers.TryGetValue(callInfo.CallURI, out dial))
            {
                DialedNumbers.Remove(callInfo.CallURI);
                call.DialedSFNumber = dial.Number;
                call.WhoId = dial.ObjectId;
                call.WhoName = dial.ObjectName;
                call.WhoType = dial.ObjectType;
            }
            log.Info("New " + call.SmallInfo());
            return call;
        }
    }
}
