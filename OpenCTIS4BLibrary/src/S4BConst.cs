/*
 * Defines the integer codes the library shares for call states, call directions, results, errors
 * and warnings, and turns state and direction codes into readable labels. Zero means success,
 * every error code is negative and both warnings are positive. The two lookup methods are
 * independent, keep no state, and show an unmapped input inside the label they return.
 */
using System;

namespace OpenCTIS4BLibrary
{
    /// <summary>Holds constants used in OpenCTIS4BLib.</summary>
    public static class S4BConst
    {
        public const Int32 CALLSTATE_IDLE = 0;
        public const Int32 CALLSTATE_INIT_CALL = 5;
        public const Int32 CALLSTATE_RINGING = 10;
        public const Int32 CALLSTATE_ACTIVE = 20;
        public const Int32 CALLSTATE_ONHOLD = 30;
        public const Int32 CALLSTATE_HUNGUP = 40;
        public const Int32 CALLSTATE_TERMINATED = 50;

        public const Int32 CALLDIRECTION_NOTSET = 0;
        public const Int32 CALLDIRECTION_INCOMING = 1;
        public const Int32 CALLDIRECTION_OUTGOING = 2;

        /// <summary>
        /// With this layout the sign alone tells success, failure and warning apart.
        /// </summary>
        public const Int32 OK = 0;
        
        public const Int32 ERROR_UNHANDLED = -1;
        
        public const Int32 ERROR_CONV_DOES_NOT_EXIST = -81;
        public const Int32 ERROR_CALL_DOES_NOT_EXIST = -82;
       
        public const Int32 ERROR_MAKECALL_FAILED = -101;
        
        public const Int32 ERROR_ANSWER_FAILED = -121;
        public const Int32 ERROR_DROP_FAILED = -141;
        
        public const Int32 ERROR_HOLD_FAILED = -151;
        public const Int32 ERROR_RETRIEVE_FAILED = -161;

        public const Int32 ERROR_CANNOT_CALL_MYSELF = -170;

        public const Int32 ERROR_SETAVAILABILITY_FAILED = -180;
        public const Int32 ERROR_INVALID_AVAILABILITY = -181;

        /// <summary>
        /// Because warnings are positive, a check for results below zero does not count them as
        /// failures.
        /// </summary>
        public const Int32 WARN_ACTIVECONV_ALREADY_EXISTS = 10;
        public const Int32 WARN_NO_NUMBER = 11;

        public static String getCallstateString(Int32 iCallState)
        {
            // The "???" start value is never returned, since the default branch covers every value
            // that no case matches.
            String sResult = "???";
            switch (iCallState)
            {
                case CALLSTATE_IDLE:
                    sResult = "Idle";
                    break;

                case CALLSTATE_INIT_CALL:
                    sResult = "Init-Call";
                    break;

                case CALLSTATE_RINGING:
                    sResult = "Ringing";
                    break;

                case CALLSTATE_ACTIVE:
                    sResult = "Active";
                    break;

                case CALLSTATE_ONHOLD:
                    sResult = "On-Hold";
                    break;

                case CALLSTATE_HUNGUP:
                    sResult = "Hung-Up";
                    break;

                case CALLSTATE_TERMINATED:
                    sResult = "Terminated";
                    break;

                default:
                    // Example: an input of 15 matches no case and yields "unknown (15)", so the
                    // code that was not mapped can still be read.
                    sResult = "unknown (" + iCallState + ")";
                    break;
            }
            return sResult;
        }//method

        public static String getCallDirectionString(Int32 iCallDirection)
        {
            String sResult = "???";
            switch (iCallDirection)
            {
                // CALLDIRECTION_NOTSET has no case of its own, so 0 falls through to the default
                // branch and yields "unknown direction(0)".
                case CALLDIRECTION_INCOMING:
                    sResult = "Incoming";
                    break;

                case CALLDIRECTION_OUTGOING:
                    sResult = "Outgoing";
                    break;

                default:
                    sResult = "unknown direction(" + iCallDirection + ")";
                    break;
            }
            return sResult;
        }//method

    }//class
}//ns
