using System.Reflection;
using log4net;

namespace OpenCTIS4BLibrary
{
    /// <summary>
    /// define a CallInfo as returned by 'list' command
    /// </summary>
    public class CallInfo
    {
        /// <summary>
        /// Create a CallInfo
        /// </summary>
        /// <param name="id"></param>
        /// <param name="iDirection"></param>
        /// <param name="iState"></param>
        /// <param name="uri"></param>
        /// <param name="myuri"></param>
        public CallInfo(string id, int iDirection, int iState, string uri, string myuri)
        {
            // The constructor stores its arguments as given, so a null uri or myuri replaces the
            // empty-string defaults. In getAsString a null part is concatenated as an empty
            // string.
            this.sCallId = id;
            this.iCallDirection = iDirection;
            this.iCallState = iState;
            this.sCallURI = uri;
            this.sMyURI = myuri;
        }

        private string sCallURI = "";
        private string sCallId = "";
        private int iCallState;
        private int iCallDirection;
        private string sMyURI = "";

        /// <summary>
        /// the Call ID as string property CallId
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        public string CallId
        {
            get
            {
                return sCallId;
            }

            set
            {
                sCallId = value;
            }
        }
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
        /// Own URI as string property MyURI
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        public string MyURI
        {
            get
            {
                return sMyURI;
            }

            set
            {
                sMyURI = value;
            }
        }
        /// <summary>
        /// return call as string
        /// </summary>
        /// <returns>CallInfo string</returns>
        public string getAsString()
        {
            // For BYCALLER, CallURI is printed as the calling side and MyURI as the called side.
            // Every other direction value, not only BYCALLEE, reverses them. For example, CallURI
            // "x" and MyURI "y" read "from x to y" for BYCALLER and "from y to x" otherwise.
            if (CallDirection == (int)CallDirections.BYCALLER)
            {
            return S4BConst.getCallDirectionString(CallDirection) + " call " + CallId + " in state " + S4BConst.getCallstateString(CallState) + " from " + CallURI + " to " + MyURI;
            }
            else
            {
                return S4BConst.getCallDirectionString(CallDirection) + " call " + CallId + " in state " + S4BConst.getCallstateString(CallState) + " from " + MyURI + " to " + CallURI;
            }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    }

}
