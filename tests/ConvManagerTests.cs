using System.Linq;
using Microsoft.Lync.Model;
using OpenCTIS4BLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ConvManager on the S4B client stand-in.
    /// </summary>
    public class ConvManagerTests
    {
        private readonly ConvManager convManager = new ConvManager();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own manager, connected
        /// here before the test body runs; a failed connect fails every test in the class.
        /// </summary>
        public ConvManagerTests()
        {
            Assert.True(convManager.ConnectToS4B());
        }

        private CallInfo callTo(string uri)
        {
            // Single throws unless exactly one reported call has this URI, so a duplicate entry
            // for the same number fails the test as well.
            return convManager.GetCallInfos().Single(c => c.CallURI == uri);
        }

        [Fact]
        public void MakeCallConnectsAndRefusesSelfBusyAndEmptyNumbers()
        {
            Assert.Equal(S4BConst.OK, convManager.MakeCall("+49 89 100"));

            CallInfo call = callTo("+49 89 100");
            Assert.Equal(S4BConst.CALLSTATE_ACTIVE, call.CallState);
            Assert.Equal((int)CallDirections.BYCALLEE, call.CallDirection);
            Assert.Equal(convManager.UserName, call.MyURI);

            // A second call to a number that still has an active conversation, an empty number and
            // the user's own URI are each refused with a code of their own, and none of them adds
            // a call.
            Assert.Equal(S4BConst.WARN_ACTIVECONV_ALREADY_EXISTS, convManager.MakeCall("+49 89 100"));
            Assert.Equal(S4BConst.WARN_NO_NUMBER, convManager.MakeCall(""));
            Assert.Equal(S4BConst.ERROR_CANNOT_CALL_MYSELF, convManager.MakeCall(convManager.UserName));
            Assert.Single(convManager.GetCallInfos());
        }

        [Fact]
        public void HoldThenAnswerRetrievesThenDropEnds()
        {
            convManager.MakeCall("+49 89 200");
            string id = callTo("+49 89 200").CallId;

            // An empty id is accepted; the test expects it to hold the current call.
            Assert.Equal(S4BConst.OK, convManager.HoldCall(""));
            Assert.Equal(S4BConst.CALLSTATE_ONHOLD, callTo("+49 89 200").CallState);

            Assert.Equal(S4BConst.OK, convManager.AnswerCall(id));
            Assert.Equal(S4BConst.CALLSTATE_ACTIVE, callTo("+49 89 200").CallState);

            Assert.Equal(S4BConst.OK, convManager.DropCall(id));
            Assert.Equal(S4BConst.CALLSTATE_TERMINATED, callTo("+49 89 200").CallState);
        }

        [Fact]
        public void IncomingCallRingsAndIsAccepted()
        {
            // Rings through the process-wide client that the manager connected to, as a line typed
            // on the console would.
            LyncClient.GetClient().ConversationManager.RingIncomingCall("sip:caller@example.com");

            CallInfo call = callTo("sip:caller@example.com");
            Assert.Equal(S4BConst.CALLSTATE_RINGING, call.CallState);
            Assert.Equal((int)CallDirections.BYCALLER, call.CallDirection);

            // With an empty id, the test expects the ringing call to be the one accepted.
            Assert.Equal(S4BConst.OK, convManager.AnswerCall(""));
            Assert.Equal(S4BConst.CALLSTATE_ACTIVE, callTo("sip:caller@example.com").CallState);
        }

        [Fact]
        public void TransferredCallLeavesThisClient()
        {
            convManager.MakeCall("+49 89 300");

            Assert.Equal(S4BConst.OK, convManager.TransferCall(callTo("+49 89 300").CallId, "+49 89 301"));

            Assert.Equal(S4BConst.CALLSTATE_TERMINATED, callTo("+49 89 300").CallState);
        }

        [Fact]
        public void UnknownCallsAndAvailabilityCodesAreRefused()
        {
            Assert.Equal(S4BConst.ERROR_CONV_DOES_NOT_EXIST, convManager.AnswerCall("nosuchcall"));
            Assert.Equal(S4BConst.ERROR_CONV_DOES_NOT_EXIST, convManager.HoldCall("nosuchcall"));
            Assert.Equal(S4BConst.ERROR_CONV_DOES_NOT_EXIST, convManager.DropCall("nosuchcall"));
            Assert.Equal(S4BConst.ERROR_CONV_DOES_NOT_EXIST, convManager.TransferCall("nosuchcall", "+49 89 1"));

            // A non-numeric code is refused before anything is published; a numeric code is taken.
            Assert.Equal(S4BConst.ERROR_INVALID_AVAILABILITY, convManager.SetAvailability("abc"));
            Assert.Equal(S4BConst.OK, convManager.SetAvailability("3500"));
        }
    }
}
