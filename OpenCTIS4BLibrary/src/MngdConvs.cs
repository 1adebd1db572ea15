using Microsoft.Lync.Model.Conversation;
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace OpenCTIS4BLibrary
{
    /// <summary>
    /// Container to keep MngdConv data
    /// </summary>
    public class MngdConvs
    {
        /// <summary>
        /// Create MngdConvs
        /// </summary>
        public MngdConvs()
        {
        }
        /// <summary>
        /// the list of MngdConv components to be stored
        /// </summary>
        public List<MngdConv> activeConversations = new List<MngdConv>();

        /// <summary>
        /// get the unique ID of a MngdConv as string
        /// </summary>
        /// <param name="conversation">the conversation from Lync.Model we look out for in the container</param>
        /// <returns>id as string of the MngdConv the conversation is stored within or empty string if not found</returns>
        public string getMngdConvId(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            // Matching uses == on the Conversation. A null argument matches the first entry that
            // has no Conversation yet, such as a reservation made by initiateConversationTo.
            // Returns string.Empty when nothing matches. An entry whose id is null or empty is
            // logged as not found as well.
            string cid = string.Empty;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.Conversation == conversation)
                {
                    cid = conv.id;
                    break;
                }
            }

            if (string.IsNullOrEmpty(cid))
            {
                log.Debug("Conversation not found in ConvContainer");
            }
            return cid;
        }
        /// <summary>
        /// get the MngdConv of a conversation by using a Lync.Model.Conversation as identifier
        /// </summary>
        /// <param name="conversation"></param>
        /// <returns>MngdConv the conversation was found in, null if not found</returns>
        public MngdConv getMngdConvOf(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            // Same lookup as getMngdConvId, but it returns the entry itself, or null if none
            // matches. A null argument matches the first entry without a Conversation.
            MngdConv cid = null;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.Conversation == conversation)
                {
                    cid = conv;
                    break;
                }
            }
            if (cid == null)
            {
                log.Debug("Conversation not found in ConvContainer");
            }
            return cid;
        }

        /// <summary>
        /// Add a conversation to the MngdConvs container
        /// </summary>
        /// <param name="conversation">the Conversation from S4B SDK</param>
        /// <param name="ConversationID">the original conversation ID</param>
        /// <param name="iCallDirection">Call Direction of the conversation.</param>
        /// <returns></returns>
        public bool AddConversation(Microsoft.Lync.Model.Conversation.Conversation conversation, string ConversationID, int iCallDirection)
        {
            bool returnval = false;
            try
            {
                // A conversation already in the list is not added twice. The existing entry is
                // left unchanged and false is returned.
                MngdConv conv = getMngdConvOf(conversation);
                if (conv != null)
                {
                    log.Warn("The Conversation " + getMngdConvId(conversation) + "(" + ConversationID + ") is already stored in the Containers.");
                }
                else
                {
                    // New entries start in CALLSTATE_NONE with an empty CallURI. None of the
                    // getFirst pickers, getCallInfos or existsActiveConversationTo select them
                    // until their state changes.
                    conv = new MngdConv();
                    conv.ConversationCreated = DateTime.Now;
                    conv.CallState = (int)CallStates.CALLSTATE_NONE;
                    conv.CallDirection = iCallDirection;
                    conv.id = getNewManagedConvID();
                    conv.Conversation = conversation;

                    activeConversations.Add(conv);
                    log.Debug("Added Conversation " + conv.id + " to management (" + ConversationID + ")");

                    returnval = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false instead of being thrown.
                log.Error("Error adding Conversation to Containers", ex);
                returnval = false;
            }
            return returnval;
        }

        /// <summary>
        /// Get the first MngdConv in a state to be transferred i.a. are active (Active, Ringing, On-hold)
        /// </summary>
        /// <returns></returns>
        internal MngdConv getFirstToTransfer()
        {
            // The list keeps insertion order, so the oldest entry in ACTIVE, RINGING or ONHOLD is
            // picked. Returns null when there is none.
            MngdConv myconv = null;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.CallState == (int)CallStates.CALLSTATE_ACTIVE ||
                    conv.CallState == (int)CallStates.CALLSTATE_RINGING ||
                    conv.CallState == (int)CallStates.CALLSTATE_ONHOLD )
                {
                    log.Debug("Mngd Conv " + conv.id + " is the first in a state able to be transferred.");
                    myconv = conv;
                    break;
                }
            }
            return myconv;
        }

        /// <summary>
        /// Get the first MngdConv in a state to be set on-hold i.a. active 
        /// </summary>
        /// <returns></returns>
        internal MngdConv getFirstToHold()
        {
            // The oldest ACTIVE entry, or null when no call is active.
            MngdConv myconv = null;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.CallState == (int)CallStates.CALLSTATE_ACTIVE)
                {
                    log.Debug("Mngd Conv " + conv.id + " is the first in state active. Use it to be set on-hold.");
                    myconv = conv;
                    break;
                }
            }
            return myconv;
        }

        /// <summary>
        /// Remove a conversation from the Lync data container
        /// </summary>
        /// <param name="conversation"></param>
        /// <returns>true if success else false</returns>
        public bool RemoveConversation(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            bool returnval = false;
            try
            {
                // Removes only the entry matching the conversation. Returns false, with a warning,
                // when none matches.
                MngdConv mc = getMngdConvOf(conversation);
                if (mc != null)
                {
                    log.Debug("Now removing Conversation " + getMngdConvId(conversation) + " from Conatiners");
                    activeConversations.Remove(mc);

                    returnval = true;
                }
                else
                {
                    log.Warn("Conversation can not be found in Containers to be removed.");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error removing Conversation from Containers", ex);
                returnval = false;
            }

            return returnval;
        }

        /// <summary>
        /// Get a managed Conversation in CALLSTATE_INIT_CALL
        /// </summary>
        /// <returns>a MngdConv in callstate CALLSTATE_INIT_CALL, else null</returns>
        internal MngdConv getInitConversation()
        {
            // Returns the oldest INIT_CALL entry even when a Conversation is already attached;
            // that case is only logged. Returns null when there is no such entry.
            MngdConv myconv = null;
            foreach (MngdConv c in activeConversations)
            {
                if (c.CallState == (int)CallStates.CALLSTATE_INIT_CALL)
                {
                    if (c.Conversation!=null)
                    {
                        log.Warn("Managed Conversation " + c.id + " in CALLSTATE INIT_CALL has a Conversation already set!");
                    }

                    myconv = c;
                    log.Debug("Found Managed Conversation " + c.id + " in CALLSTATE INIT_CALL");
                    break;
                }
            }

            return myconv;
        }

        /// <summary>
        /// check if a given telephone number matches a managed call in an active state
        /// </summary>
        /// <param name="telno">telephone number as string</param>
        /// <returns>true if it exists someone call is relating to the phone number and the call is in a state CALLSTATE_ACTIVE, CALLSTATE_INIT_CALL, CALLSTATE_ONHOLD or CALLSTATE_RINGING </returns>
        internal bool existsActiveConversationTo(string telno)
        {
            bool returnval = false;

            // CallURI must equal telno exactly, with a case-sensitive match. The scan goes on past
            // matches in other states, so an old terminated entry for the number does not hide a
            // later active one.
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.CallURI == telno)
                {
                    if (conv.CallState == (int)CallStates.CALLSTATE_ACTIVE ||
                        conv.CallState == (int)CallStates.CALLSTATE_INIT_CALL ||
                        conv.CallState == (int)CallStates.CALLSTATE_ONHOLD ||
                        conv.CallState == (int)CallStates.CALLSTATE_RINGING )
                    {
                        returnval = true;
                        log.Debug("TelNumber " + telno + " found in active (" + conv.CallState + ") Conversations.");
                        break;
                    }
                    else
                    {
                        log.Debug("TelNumber " + telno + " found in Conversations but Callstate is not-active (" + conv.CallState + ")");
                    }
                }
            }
            return returnval;
        }

        /// <summary>
        /// reserve a MngdConv to initiate a managed convesation to a given telephone number.
        /// </summary>
        /// <param name="uri">telephone number as string</param>
        /// <returns>initialized MngdConv</returns>
        internal MngdConv initiateConversationTo(string uri)
        {
            // The entry is listed before any Lync conversation exists. Conversation stays null and
            // the state is INIT_CALL, which is what getInitConversation looks for.
            MngdConv conv = new MngdConv();
            conv.ConversationCreated = DateTime.Now;
            conv.CallDirection = (int)CallDirections.BYCALLEE;
            conv.CallState = (int)CallStates.CALLSTATE_INIT_CALL;
            conv.CallURI = uri;
            conv.id = getNewManagedConvID();
            conv.Conversation = null;

            activeConversations.Add(conv);
            log.Debug("Initiated Managed Conversation " + conv.id + " for uri " + uri ?? "");

            return conv;
        }

        private static string getNewManagedConvID()
        {
            // Removing the hyphens from a GUID leaves 32 hex digits. The first 10 are kept, about
            // 40 bits. The result is not compared with ids already in the list.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10);
        }

        /// <summary>
        /// get a managed conversation from the pool by it's ID
        /// </summary>
        /// <param name="callid"></param>
        /// <returns>MngdConv if found, null else</returns>
        internal MngdConv getById(string callid)
        {
            // Exact string match on id. Returns null when no entry has that id.
            MngdConv conv = null;

            foreach (MngdConv mc in activeConversations)
            {
                if (mc.id == callid)
                {
                    conv = mc;
                    break;
                }
            }
            return conv;
        }


        /// <summary>
        /// return a list of informaton about all calls not completely terminated (counted down) of this user
        /// </summary>
        /// <param name="username">the user as shown in the CallInfo</param>
        /// <returns>a List of CallInfos</returns>
        internal List<CallInfo> getCallInfos(string username)
        {
            // Lists ACTIVE, ONHOLD, RINGING, TERMINATED and IDLE entries. INIT_CALL and NONE
            // entries are left out.
            List<CallInfo> liCi = new List<CallInfo>();
            log.Debug("getting CallInfos...");
            int x = 0;
            
            List<MngdConv> TobeRemoved = new List<MngdConv>();

            foreach (MngdConv conv in activeConversations)
            {
                // x counts every entry scanned, listed or not, so the call numbers in the log can
                // skip.
                x++;
                if ( (conv.CallState == (int)CallStates.CALLSTATE_ACTIVE ||
                    conv.CallState == S4BConst.CALLSTATE_TERMINATED ||
                    conv.CallState == (int)CallStates.CALLSTATE_ONHOLD ||
                    conv.CallState == (int)CallStates.CALLSTATE_RINGING)  ||
                    conv.CallState == S4BConst.CALLSTATE_IDLE )
                {
                    CallInfo ci = new CallInfo(conv.id, conv.CallDirection, conv.CallState, conv.CallURI, username);
                    if (ci.CallDirection == (int)CallDirections.BYCALLER)
                    {
                    log.Debug("Call " + x + ": " + ci.CallId + " in state " + S4BConst.getCallstateString(ci.CallState) + " - " + S4BConst.getCallDirectionString(ci.CallDirection) + " from " + ci.CallURI + " to " + ci.MyURI);
                    }
                    else
                    {
                        log.Debug("Call " + x + ": " + ci.CallId + " in state " + S4BConst.getCallstateString(ci.CallState) + " - " + S4BConst.getCallDirectionString(ci.CallDirection) + " from " + ci.MyURI + " to " + ci.CallURI);
                    }
                    liCi.Add(ci);
                }

                // An IDLE entry is still returned in this pass. It is purged only once RemovedAt
                // lies at least 60 seconds back. For example, removed at 10:00:00, it is kept when
                // listed at 10:00:59 and purged at 10:01:00.
                if (conv.CallState == S4BConst.CALLSTATE_IDLE)
                {
                    TimeSpan secondsSinceRemoved = DateTime.Now.Subtract(conv.RemovedAt);
                    if (secondsSinceRemoved.TotalSeconds >= 60)
                    {
                        log.Debug("Call " + conv.id + " has been terminated some time ago and will now be removed...");
                        TobeRemoved.Add(conv);
                    }
                }
            }

            //remove the terminated calls...
            foreach (MngdConv conv in TobeRemoved)
            {
                // Removal waits until after the scan because changing a List during foreach makes
                // the enumerator throw InvalidOperationException.
                this.activeConversations.Remove(conv);
            }

            return liCi;
        }

        /// <summary>
        /// Get the first MngdConv in a state to be dropped i.a. RINGING or ACTIVE
        /// </summary>
        /// <returns></returns>
        internal MngdConv getFirstToDrop()
        {
            // Only RINGING or ACTIVE qualify, so an ONHOLD call is never chosen here. The oldest
            // match wins; returns null if none.
            MngdConv myconv = null;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.CallState == (int)CallStates.CALLSTATE_RINGING ||
                    conv.CallState == (int)CallStates.CALLSTATE_ACTIVE)
                {
                    log.Debug("Mngd Conv " + conv.id + " is the first in a state to be dropped.");
                    myconv = conv;
                    break;
                }
            }
            return myconv;
        }

        /// <summary>
        /// Get the first MngdConv in a state for a call being answered i.a. are RINGING or ONHOLD
        /// </summary>
        /// <returns></returns>
        internal MngdConv getFirstToAnswer()
        {
            // ONHOLD is included so the same pick serves both answering and retrieving. The oldest
            // ringing or held entry wins, even when an older call is active.
            MngdConv myconv = null;
            foreach (MngdConv conv in activeConversations)
            {
                if (conv.CallState == (int)CallStates.CALLSTATE_RINGING ||
                    conv.CallState == (int)CallStates.CALLSTATE_ONHOLD)
                {
                    log.Debug("Mngd Conv " + conv.id + " is the first in state ringing or on-hold. Use it to be answered/retrieved.");
                    myconv = conv;
                    break;
                }
            }
            return myconv;
        }

        /// <summary>
        /// log all MngdConvs 
        /// </summary>
        /// <param name="x"></param>
        public void logAll(string x)
        {
            log.Debug("- - - All MngdConvs: " + x);
            // Entries are numbered from 1 in list order to form the log prefix.
            int i = 0;
            foreach (MngdConv conv in activeConversations)
            {
                i++;
                conv.logMe(i.ToString());
            }

            log.Debug("- - - - - - - -");
        }

        /// <summary>
        /// Remove a managed Conversation from the container
        /// </summary>
        /// <param name="mc"></param>
        internal void RemoveMngdConv(MngdConv mc)
        {
            // List.Remove drops the first element equal to mc and returns false when there is
            // none, which is only logged.
            if (activeConversations.Remove(mc))
            {
                log.Debug("Managed Conversation was removed.");
            }
            else
            {
                log.Warn("Error removing managed Conversation.");
            }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    }
}
