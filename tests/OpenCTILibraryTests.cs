/*
 * Checks library parts that need no server: the JSON converter, the command list's size and age
 * limits, the call history, and the call ids that the library creates. CallHistory is static and
 * HelperTests reads it too, so the history test clears it before and after it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using OpenCTILibrary.Domain.Aggregates;
using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Services;
using OpenCTILibrary.Impl;
using Xunit;

// The tests share the process's S4B client, registry and OpenCTIService, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class OpenCTILibraryTests
    {
        [Fact]
        public void ObjectWithActionAndCallSurvivesTheConverter()
        {
            var serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new JavaScriptConverter[] { new OpenCTIObjectConverter() });
            var sent = new OpenCTIObject();
            sent.Head.Username = "jane";
            sent.Head.CDCStatus = OpenCTIBasics.CDCSTATUS_ONLINE;
            var action = new OpenCTIObject_Action { Perform = OpenCTIBasics.ACTION_HOLDCALL };
            action.Call.CallId = "12345678";
            action.Call.CallDirection = OpenCTIBasics.CALLTYPE_INCOMING;
            action.Call.CallerNumber = new OpenCTIObject_Number { Number = "+49 89 1" };
            action.Call.Params["authPassThrough"] = "true";
            sent.Actions.Add(action);

            // A full round trip through the converter. Only the fields set above are compared,
            // plus DialedNumber, which was never set and must come back null.
            var received = serializer.Deserialize<OpenCTIObject>(serializer.Serialize(sent));

            Assert.Equal("jane", received.Head.Username);
            Assert.Equal(OpenCTIBasics.CDCSTATUS_ONLINE, received.Head.CDCStatus);
            var call = Assert.Single(received.Actions).Call;
            Assert.Equal(OpenCTIBasics.ACTION_HOLDCALL, received.Actions[0].Perform);
            Assert.Equal("12345678", call.CallId);
            Assert.Equal(OpenCTIBasics.CALLTYPE_INCOMING, call.CallDirection);
            Assert.Equal("+49 89 1", call.CallerNumber.Number);
            Assert.Null(call.DialedNumber);
            // Params must survive the round trip as a string dictionary.
            Assert.Equal("true", call.Params["authPassThrough"]);
        }

        [Fact]
        public void CommandListIsPurgedTo45At50()
        {
            var commands = new OpenCTICommands();
            for (int i = 1; i <= 49; i++) commands.AddToList(new OpenCTICommand { CommandId = i });
            Assert.Equal(49, commands.Count);
            commands.AddToList(new OpenCTICommand { CommandId = 50 });
            Assert.Equal(50, commands.Count);

            // Worked numbers: the list holds ids 1 to 50. Adding 51 drops the five oldest, ids 1
            // to 5, which leaves 6 to 50, and then adds 51, so 46 remain.
            commands.AddToList(new OpenCTICommand { CommandId = 51 });

            Assert.Equal(46, commands.Count);
            Assert.False(commands.ExistsByCommandId(5));
            Assert.True(commands.ExistsByCommandId(6));
            Assert.True(commands.ExistsByCommandId(51));
        }

        [Fact]
        public void CommandOlderThan8SecondsIsObsolete()
        {
            // Created uses the sortable format in whole seconds. Nine and six seconds sit on
            // either side of the 8-second limit, with room for the truncation and for time passing
            // before RemoveObsolete runs.
            var old = new OpenCTICommand { CommandId = 1, Created = DateTime.Now.AddSeconds(-9).ToString("s") };
            var fresh = new OpenCTICommand { CommandId = 2, Created = DateTime.Now.AddSeconds(-6).ToString("s") };
            var commands = new OpenCTICommands(new[] { old, fresh });

            OpenCTICommandService.RemoveObsolete(commands);

            Assert.Equal(2, Assert.Single(commands).CommandId);
        }

        [Fact]
        public void CallHistoryGivesTheNewestFirst()
        {
            // Newest first means last added first: of ids 1 to 4, asking for 2 gives 4 then 3, and
            // asking for more than there are gives all 4.
            OpenCTIService.CallHistory.Clear();
            foreach (var id in new[] { "1", "2", "3", "4" }) OpenCTIService.CallHistory.Add(new OpenCTIObject_Call { CallId = id });

            Assert.Equal(new[] { "4", "3" }, OpenCTIService.getCallHistory(2).Select(c => c.CallId));
            Assert.Equal(4, OpenCTIService.getCallHistory(10).Count);
            OpenCTIService.CallHistory.Clear();
        }

        [Fact]
        public void CallIdsHave8DigitsAndAreNeverRepeated()
        {
            // The 2000 ids are made in a tight loop, so ids created in the same instant must still
            // differ; each must have eight digits with no leading zero.
            var ids = Enumerable.Range(0, 2000).Select(i => OpenCTIBasics.CreateCallId()).ToList();

            Assert.All(ids, id => Assert.Matches("^[1-9][0-9]{7}$", id));
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        [Fact]
        public void MirageCallIdJoinsIdDigitsOfTheNumberTimeAndUser()
        {
            // Worked example for an outgoing call: the result joins the CallId, the digits of the
            // dialled number (+49 (89) 12-34 gives 49891234), the current minute and the part of
            // the user before '@'.
            var outgoing = new OpenCTIObject_Call { CallId = "12345678", CallDirection = OpenCTIBasics.CALLTYPE_OUTGOING, DialedNumber = new OpenCTIObject_Number { Number = "+49 (89) 12-34" } };
            var incoming = new OpenCTIObject_Call { CallId = "87654321", CallDirection = OpenCTIBasics.CALLTYPE_INCOMING, CallerNumber = new OpenCTIObject_Number { Number = "tel:555" } };

            string minute = DateTime.Now.ToString("yyyyMMddHHmm");
            Assert.Equal("12345678-49891234-" + minute + "-jane", OpenCTIObject_Call.GenerateMirageCallId(outgoing, "jane@example.com"));
            // An incoming call takes the digits of the caller number instead (tel:555 gives 555),
            // and a user without '@' stays whole; a call with no id and no number gives an empty
            // string.
            Assert.Equal("87654321-555-" + minute + "-jane", OpenCTIObject_Call.GenerateMirageCallId(incoming, "jane"));
            Assert.Equal("", OpenCTIObject_Call.GenerateMirageCallId(new OpenCTIObject_Call(), "jane"));
        }
    }
}
