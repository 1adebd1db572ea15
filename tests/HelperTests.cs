using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.Lync.Model;
using Microsoft.Win32;
using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Services;
using OpenCTILibrary.Impl;
using S4BOCTILib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The helper's S4BOCTI as its Program creates it, between the S4B client stand-in and the OCTI
    /// server stand-in; the tests play the CRM's side on the server.
    /// </summary>
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by all instances; each test adds one, so the first test listens
        /// on port 8791 and no two tests in a run share a port.
        /// </summary>
        private static int lastPort = 8790;
        private readonly string url = "http://127.0.0.1:" + Interlocked.Increment(ref lastPort) + "/octi/";
        private readonly global::OCTIServer.OCTIServer server;
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly List<OpenCTIObject> received = new List<OpenCTIObject>();
        private string lastJson = "";
        private S4BOCTI helper;

        public HelperTests()
        {
            server = new global::OCTIServer.OCTIServer(url);
            // OpenCTIObject and its nested parts are written and read with OpenCTIObjectConverter,
            // the same round trip that OpenCTILibraryTests checks.
            serializer.RegisterConverters(new JavaScriptConverter[] { new OpenCTIObjectConverter() });
        }

        public void Dispose()
        {
            if (helper != null)
            {
                // COMMAND_TERMINATE is expected to set this same flag (see
                // TerminateStopsTheHelper); the pause gives the helper time to see it before the
                // server it posts to is stopped.
                helper.doStopMe = true;
                Thread.Sleep(1500);
            }
            server.Stop();
        }

        private void start(string user)
        {
            // The arguments are positional. The last one is the parameter string that the
            // incoming-call test expects to find split into the call's Params:
            // authPassThrough=true gives "true", tenant=4711 gives "4711". An empty user makes the
            // helper take the login stored in the registry.
            helper = new S4BOCTI("", url, user, "", "1.0.0.0", "10", "", "", "", "authPassThrough=true; tenant=4711");
        }

        private void send(OpenCTICommand command)
        {
            using (var client = new WebClient())
            {
                // The server queues the body as given and hands it out once, in its reply to the
                // helper's next post.
                client.UploadString(url + "commands", serializer.Serialize(command));
            }
        }

        /// <summary>
        /// Reads each object that the helper sends until one meets the condition.
        /// </summary>
        private OpenCTIObject waitFor(Func<OpenCTIObject, bool> condition)
        {
            // Polls every 50 ms for up to 15 seconds; an object that the helper posts and then
            // replaces between two polls is never seen.
            for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(50))
            {
                string json;
                using (var client = new WebClient()) json = client.DownloadString(url);
                // The server answers with an empty string until the helper's first post. A body
                // equal to the last one read is skipped, so each object is recorded once, while
                // posts that differ only in LastUpdate count as new.
                if (json != lastJson && json != "")
                {
                    lastJson = json;
                    received.Add(serializer.Deserialize<OpenCTIObject>(json));
                    // received keeps everything read, so a test can also check objects other than
                    // the one that met the condition.
                    if (condition(received.Last())) return received.Last();
                }
            }
            throw new TimeoutException("The helper did not report what was expected.");
        }

        private static OpenCTIObject_Action callTo(OpenCTIObject sent, string number)
        {
            // Finds the call by its dialled number; null means the object does not list that call.
            return sent.Actions.SingleOrDefault(a => a.Call.DialedNumber.Number == number);
        }

        [Fact]
        public void DialHoldAnswerAndHangUpAreReported()
        {
            start("jane@example.com");
            send(new OpenCTICommand { CommandId = 101, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 500", ObjectId = "003A", ObjectName = "Richard Roe", ObjectType = "Contact" });

            var sent = waitFor(o => callTo(o, "+49 89 500")?.Perform == OpenCTIBasics.ACTION_ANSWERCALL);
            Assert.Equal("jane@example.com", sent.Head.Username);
            Assert.Equal(OpenCTIBasics.CDCSTATUS_ONLINE, sent.Head.CDCStatus);
            var call = callTo(sent, "+49 89 500").Call;
            Assert.Equal(OpenCTIBasics.CALLTYPE_OUTGOING, call.CallDirection);
            Assert.Equal("+49 89 500", call.DialedSFNumber);
            // The command's ObjectId and ObjectName are expected back on the call.
            Assert.Equal("003A", call.WhoId);
            Assert.Equal("Richard Roe", call.WhoName);

            send(new OpenCTICommand { CommandId = 102, Perform = OpenCTIBasics.COMMAND_HOLD, CallId = call.CallId });
            waitFor(o => callTo(o, "+49 89 500")?.Perform == OpenCTIBasics.ACTION_HOLDCALL);
            send(new OpenCTICommand { CommandId = 103, Perform = OpenCTIBasics.COMMAND_ANSWER, CallId = call.CallId });
            waitFor(o => callTo(o, "+49 89 500")?.Perform == OpenCTIBasics.ACTION_ANSWERCALL);
            send(new OpenCTICommand { CommandId = 104, Perform = OpenCTIBasics.COMMAND_HANGUP, CallId = call.CallId });
            waitFor(o => callTo(o, "+49 89 500")?.Perform == OpenCTIBasics.ACTION_HANGUPCALL);
            // Reads one more object after the hang-up report; the test expects the hang-up in
            // exactly one object, the call gone from the next one, and its entry in the static
            // CallHistory marked historicised.
            waitFor(o => true);

            Assert.Single(received, o => callTo(o, "+49 89 500")?.Perform == OpenCTIBasics.ACTION_HANGUPCALL);
            Assert.Null(callTo(received.Last(), "+49 89 500"));
            Assert.True(OpenCTIService.CallHistory.Single(c => c.CallId == call.CallId).Historicised);
        }

        [Fact]
        public void IncomingCallIsReportedRingingWithTheAdditionalParameters()
        {
            start("jane@example.com");
            // LyncClient has one instance per process, so this rings on the same client that the
            // helper gets from GetClient.
            LyncClient.GetClient().ConversationManager.RingIncomingCall("sip:caller@example.org");

            var sent = waitFor(o => o.Actions.Any(a => a.Call.CallerNumber.Number == "sip:caller@example.org"));

            var action = sent.Actions.Single(a => a.Call.CallerNumber.Number == "sip:caller@example.org");
            Assert.Equal(OpenCTIBasics.ACTION_DIALINGCALL, action.Perform);
            Assert.Equal(OpenCTIBasics.CALLTYPE_INCOMING, action.Call.CallDirection);
            Assert.Equal(LyncClient.GetClient().SignInConfiguration.UserName, action.Call.DialedNumber.Number);
            Assert.Equal("true", action.Call.Params["authPassThrough"]);
            Assert.Equal("4711", action.Call.Params["tenant"]);
        }

        [Fact]
        public void TransferIsMarkedAndEndsTheCall()
        {
            start("jane@example.com");
            send(new OpenCTICommand { CommandId = 201, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 700" });
            // Single expects the freshly started helper to report only this call.
            string callId = waitFor(o => callTo(o, "+49 89 700") != null).Actions.Single().Call.CallId;

            send(new OpenCTICommand { CommandId = 202, Perform = OpenCTIBasics.COMMAND_SETUPTRANSFER, CallId = callId, Number = "+49 89 701" });
            // Setting up a transfer marks the call and records its target while the call stays
            // answered.
            var call = callTo(waitFor(o => callTo(o, "+49 89 700").Call.IsOnTransfer), "+49 89 700").Call;
            Assert.Equal("+49 89 701", call.TransferedTo);
            Assert.Equal(OpenCTIBasics.ACTION_ANSWERCALL, callTo(received.Last(), "+49 89 700").Perform);

            send(new OpenCTICommand { CommandId = 203, Perform = OpenCTIBasics.COMMAND_ONESTEPTRANSFER, CallId = callId, Number = "+49 89 702" });
            // A one-step transfer ends the call on this client; the object reporting the hang-up
            // still carries the transfer flag and the target.
            call = callTo(waitFor(o => callTo(o, "+49 89 700").Perform == OpenCTIBasics.ACTION_HANGUPCALL), "+49 89 700").Call;
            Assert.True(call.IsOnOneStepTransfer);
            Assert.Equal("+49 89 702", call.TransferedTo);
        }

        [Fact]
        public void ObsoleteAndRepeatedCommandsAreNotRun()
        {
            start("jane@example.com");
            // Created 20 seconds ago, beyond the 8-second limit checked in OpenCTILibraryTests, so
            // command 301 must never run; "s" gives the sortable local time to the second.
            send(new OpenCTICommand { CommandId = 301, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 801", Created = DateTime.Now.AddSeconds(-20).ToString("s") });
            send(new OpenCTICommand { CommandId = 302, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 802" });
            waitFor(o => callTo(o, "+49 89 802") != null);
            // A hang-up without a CallId; the test expects it to end the only call.
            send(new OpenCTICommand { CommandId = 303, Perform = OpenCTIBasics.COMMAND_HANGUP });
            waitFor(o => callTo(o, "+49 89 802") == null);

            // Command 302 has already run, so the repeat must be skipped. Command 304 follows it
            // as a marker: the test relies on commands being handled in order, so once 804 is
            // reported the repeat has been dealt with too.
            send(new OpenCTICommand { CommandId = 302, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 802" });
            send(new OpenCTICommand { CommandId = 304, Perform = OpenCTIBasics.COMMAND_DIAL, Number = "+49 89 804" });
            var sent = waitFor(o => callTo(o, "+49 89 804") != null);

            Assert.Null(callTo(sent, "+49 89 802"));
            Assert.DoesNotContain(received, o => callTo(o, "+49 89 801") != null);
        }

        [Fact]
        public void StoredLoginIsUsedAndReadAgainOnRefreshSettings()
        {
            // Writes the install's keys with a stored login, so start("") has to take the login
            // from the registry.
            Install.Write(0, "first@example.com");
            try
            {
                start("");
                waitFor(o => o.Head.Username == "first@example.com");

                // Changes only the stored login; the helper is expected to pick it up when
                // COMMAND_REFRESHSETTINGS makes it read its settings again.
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Mirage\CDCS4B", "OCTIUser", "second@example.com");
                send(new OpenCTICommand { CommandId = 401, Perform = OpenCTIBasics.COMMAND_REFRESHSETTINGS });
                waitFor(o => o.Head.Username == "second@example.com");
            }
            finally
            {
                // Removes the keys even when the test fails, because StarterTests reads and writes
                // the same registry keys.
                Install.Remove();
            }
        }

        [Fact]
        public void TerminateStopsTheHelper()
        {
            start("jane@example.com");
            // Waits for a first object, so the command reaches a helper that is already running.
            waitFor(o => true);

            send(new OpenCTICommand { CommandId = 501, Perform = OpenCTIBasics.COMMAND_TERMINATE });

            // Polls for up to 10 seconds for the flag that the command is expected to set.
            for (DateTime end = DateTime.Now.AddSeconds(10); !helper.doStopMe && DateTime.Now < end; Thread.Sleep(100)) { }
            Assert.True(helper.doStopMe);
        }
    }
}
