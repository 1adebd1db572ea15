using Microsoft.Lync.Model.Conversation;
using System;
using System.Reflection;
using log4net;

namespace OpenCTIS4BLibrary
{
    /// <summary>
    /// defines a MngdConv as created by the operation component
    /// </summary>
    public class MngdConv
    {
        private string sCallURI = "";
        private int iCallState;
        private int iCallDirection;
        /// <summary>
        /// Stays DateTime.MinValue until set. An IDLE entry still holding this value counts as
        /// removed long ago, so the next getCallInfos purges it.
        /// </summary>
        private DateTime dtRemovedAt = DateTime.MinValue;
    /// <summary>
    /// The conversation datatype from Lync.Model
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public Microsoft.Lync.Model.Conversation.Conversation Conversation { get; set; }

    /// <summary>
    /// ConversationCreated as datetime
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public DateTime ConversationCreated { get; set; }

    /// <summary>
    /// the managed call ID as string
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public string id { get; set; }

    /// <summary>
    /// Call State as integer property CallState
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public int CallState
    {
        get
        {
            return iCallState;
        }

        set
        {
            // Holds CallStates values cast to int, and also S4BConst.CALLSTATE_TERMINATED and
            // CALLSTATE_IDLE, which getCallInfos compares against.
            iCallState = value;
        }
    }

    /// <summary>
    /// Call Direction as integer property CallDirection
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public int CallDirection
    {
        get
        {
            return iCallDirection;
        }

        set
        {
            iCallDirection = value;
        }
    }
    /// <summary>
    /// The other URI as string property CallURI
    /// </summary>
    /// <value></value>
    /// <returns></returns>
    public string CallURI
    {
        get
        {
            return sCallURI;
        }

        set
        {
            sCallURI = value;
        }
    }
    /// <summary>
    /// Point of time as datetime when the call was removed
    /// </summary>
    /// <value></value>
    /// <returns></returns>
        public DateTime RemovedAt
        {
            get
            {
                return dtRemovedAt;
            }
            set
            {
                dtRemovedAt = value;
            }
        }


    /// <summary>
    /// Create a managed conversation
    /// </summary>
    public MngdConv()
    {
    }

    /// <summary>
    /// log a managed conversation 
    /// </summary>
    /// <param name="prefix"></param>
    public void logMe(string prefix)
    {
        string x = "no Conv.";
        // The text only notes whether a Lync conversation is attached. CallURI is appended only
        // when non-empty, so an entry with neither shows "(no Conv.)".
        if (Conversation != null)
        {
            x = "Conv.";
        }
        if (!String.IsNullOrEmpty(this.CallURI))
        {
            x = x + ", " + this.CallURI;
        }
        log.Debug(prefix + ": " + this.id + " " + S4BConst.getCallDirectionString(this.CallDirection) + " in state " + S4BConst.getCallstateString(this.CallState) + " (" + x + ")");
    }

    /// <summary>
    /// Check if a managed Conversation is in a state to be retieved
    /// </summary>
    /// <returns></returns>
    internal bool HasCallToBeRetrieved()
    {
        // Only ONHOLD counts. A ringing or active call is never reported as to be retrieved.
        return (this.CallState == (int)CallStates.CALLSTATE_ONHOLD);
    }

        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
