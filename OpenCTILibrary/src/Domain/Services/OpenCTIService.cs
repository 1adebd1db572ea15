/*
 * Process-wide static state: the current OpenCTIObject, whose actions hold the live calls, and a
 * separate call history. The lookups search these shared objects and return the stored instances
 * themselves, or null when nothing matches.
 */
using System;

using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Aggregates;

namespace OpenCTILibrary.Domain.Services
{
    public static class OpenCTIService
    {
        public static OpenCTIObject OpenCTIObject = new OpenCTIObject();
        public static OpenCTIObject_Calls CallHistory = new OpenCTIObject_Calls();

        /// <summary>
        /// A fresh wrapper that shares the same Head and Actions instances as OpenCTIObject, so
        /// changes made through either are seen by both.
        /// </summary>
        public static OpenCTIObject SmallOpenCTIObject
        {
            get
            {
                return new OpenCTIObject()
                {
                    Head = OpenCTIObject.Head,
                    Actions = OpenCTIObject.Actions
                };
            }
        }

        /// <summary>
        /// Live actions are searched before the history, so an id present in both yields the live
        /// call.
        /// </summary>
        public static OpenCTIObject_Call getCallByID(string callID)
        {
            foreach(var action in OpenCTIObject.Actions)
            {
                if (action.Call.CallId == callID) return action.Call;
            }
            foreach(var call in CallHistory)
            {
                if (call.CallId == callID) return call;
            }

            return null;
        }

        public static OpenCTIObject_Action getActionByCallID(string callID)
        {
            return getActionByCallID(OpenCTIObject.Actions, callID);
        }

        public static OpenCTIObject_Action getActionByCallID(OpenCTIObject_Actions actions, string callID)
        {
            foreach (var action in actions)
            {
                if (action.Call.CallId == callID) return action;
            }
            return null;
        }

        public static OpenCTIObject_Action getActionByNumber(string number)
        {
            foreach (var action in OpenCTIObject.Actions)
            {
                // Compares only the caller number.
                if (action.Call.CallerNumber.Number == number) return action;
            }
            return null;
        }

        /// <summary>
        /// Collects the newest length calls, newest first, so 10 calls with length 3 give indices
        /// 9, 8 and 7; a history no longer than length is returned itself, in stored order.
        /// </summary>
        public static OpenCTIObject_Calls getCallHistory(int length)
        {
            if (CallHistory.Count <= length) return CallHistory;

            OpenCTIObject_Calls history = new OpenCTIObject_Calls();

            for (int i = CallHistory.Count-1; i >= CallHistory.Count - length; i--)
            {
                history.Add(CallHistory[i]);
            }
            return history;
        }
    }
}
