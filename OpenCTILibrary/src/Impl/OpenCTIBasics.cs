/*
 * Shared constants for action, call direction, command and CDC status codes, plus a generator of
 * unused random call ids and helpers that turn command and direction codes into text for logs.
 */
using System;
using System.Collections.Generic;

namespace OpenCTILibrary.Impl
{
    public static class OpenCTIBasics
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Every id returned by CreateCallId is kept here for the life of the process, so it is not
        /// handed out again.
        /// </summary>
        private static List<string> _usedCallIDs = new List<string>();

        private static Random _random = new Random();

        public const string ERROR_CALLBACK = "InterfaceError";

        /// <summary>
        /// Each action code is paired with an _ACK code one higher, for example ACTION_ANSWERCALL
        /// 20 and ACTION_ANSWERCALL_ACK 21.
        /// </summary>
        public const int ACTION_DIALINGCALL = 10;
        public const int ACTION_DIALINGCALL_ACK = 11;
        public const int ACTION_ANSWERCALL = 20;
        public const int ACTION_ANSWERCALL_ACK = 21;
        public const int ACTION_TRANSFERCALL = 30;
        public const int ACTION_TRANSFERCALL_ACK = 31;
        public const int ACTION_HOLDCALL = 40;
        public const int ACTION_HOLDCALL_ACK = 41;
        public const int ACTION_HANGUPCALL = 50;
        public const int ACTION_HANGUPCALL_ACK = 51;

        /// <summary>
        /// Values of OpenCTIObject_Call.CallDirection, switched on by its log methods and by
        /// GetCallDirectionAsText.
        /// </summary>
        public const int CALLTYPE_INCOMING = 1;
        public const int CALLTYPE_OUTGOING = 2;
        public const int CALLTYPE_INTERNAL = 3;

        public const int COMMAND_DIAL = 1;
        public const int COMMAND_HOLD = 2;
        public const int COMMAND_ANSWER = 3;
        public const int COMMAND_HANGUP = 4;
        public const int COMMAND_SETUPTRANSFER = 5;
        public const int COMMAND_TERMINATE = 6;
        public const int COMMAND_REFRESHSETTINGS = 7;
        public const int COMMAND_ONESTEPTRANSFER = 8;
        public const int COMMAND_COMPLETETRANSFER = 9;
        public const int COMMAND_SETPRESENCESTATE = 10;

        /// <summary>
        /// Age limit checked by both OpenCTICommand.isObsolete overloads; a command is obsolete
        /// only once strictly more than 8 seconds have passed.
        /// </summary>
        public const Int32 SECONDS_UNTIL_COMMAND_IS_OBSOLETE = 8;

        /// <summary>
        /// Offline is 0 and the other states are the distinct single bits 1, 2 and 4;
        /// OpenCTIObject_Head.CDCStatus starts at offline.
        /// </summary>
        public const int CDCSTATUS_OFFLINE = 0x0;
        public const int CDCSTATUS_ONLINE = 0x1;
        public const int CDCSTATUS_TIMEOUT = 0x2;
        public const int CDCSTATUS_ERRONEOUS = 0x4;

        public const int CDCSTATUS_TIMEEDOUTAFTERSECONDS = 10;

        public static string CreateCallId()
        {
            // Next's upper bound is exclusive, so ids are eight-digit strings from 10000000 to
            // 99999998.
            string callId = _random.Next(10000000, 99999999).ToString();
            if (!_usedCallIDs.Contains(callId))
            {
                _usedCallIDs.Add(callId);
                return callId;
            }
            else
            {
                // On a collision the method calls itself to draw again, repeating until an unused
                // id comes up.
                return CreateCallId();
            }
        }
        
        /// <summary>
        /// Maps a COMMAND_* code to its upper-case name for logs; a code without a case, such as
        /// 99, gives "**unknown(99)**".
        /// </summary>
        public static string GetCommandAsText(int cmd)
        {
            string txt = "**unknown**";
            switch (cmd)
            {
                case OpenCTIBasics.COMMAND_DIAL :          txt = "DIAL";            break;
                case OpenCTIBasics.COMMAND_ANSWER :        txt = "ANSWER";          break;
                case OpenCTIBasics.COMMAND_HANGUP :        txt = "HANGUP";          break;
                case OpenCTIBasics.COMMAND_TERMINATE :     txt = "TERMINATE";       break;
                case OpenCTIBasics.COMMAND_HOLD :          txt = "HOLD";            break;
                case OpenCTIBasics.COMMAND_SETUPTRANSFER : txt = "SETUPTRANSFER";   break;
                case OpenCTIBasics.COMMAND_ONESTEPTRANSFER : txt = "ONESTEPTRANSFER"; break;
                case OpenCTIBasics.COMMAND_COMPLETETRANSFER : txt = "COMPLETETRANSFER"; break;
                case OpenCTIBasics.COMMAND_REFRESHSETTINGS: txt = "REFRESHSETTINGS"; break;
                default: txt = "**unknown(" + cmd  + ")**"; break;
            }
            return txt;
        }

        /// <summary>
        /// Same pattern for the CALLTYPE_* values, returning lower-case words.
        /// </summary>
        public static string GetCallDirectionAsText(int direction)
        {
            string txt = "**unknown**";
            switch (direction)
            {
                case OpenCTIBasics.CALLTYPE_INCOMING: txt = "incoming"; break;
                case OpenCTIBasics.CALLTYPE_OUTGOING: txt = "outgoing"; break;
                case OpenCTIBasics.CALLTYPE_INTERNAL: txt = "internal"; break;
                default: txt = "**unknown(" + direction + ")**"; break;
            }
            return txt;
        }
    }
}
