/*
 * Runs the exchange between the S4B client and the OCTI server on one background thread. The
 * constructor stores the connection settings, builds an S4BBaseService with empty call maps,
 * connects ConvManager and starts run. Each round rebuilds the shared OpenCTIService.OpenCTIObject
 * from ConvManager's calls, POSTs it as JSON and then historises the hung-up calls. It then reads
 * the answer as a list of commands and runs each command not seen before. SwitchedCallIds links
 * the OCTI call ids the server uses to the managed call ids ConvManager needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

using OpenCTILibrary.Domain.Aggregates;
using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Services;
using OpenCTILibrary.Impl;
using OpenCTIS4BLibrary;
using S4BOCTILib.Domain.Aggregates;
using S4BOCTILib.Domain.Services;

namespace S4BOCTILib
{
    /// <summary>
    /// Links the S4B client to the OCTI server: about once a second it sends the client's calls as
    /// an OpenCTIObject and runs the commands that come back, until doStopMe is set.
    /// </summary>
    public class S4BOCTI
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by a TERMINATE command; the helper's Main ends when it is set.
        /// </summary>
        public volatile bool doStopMe = false;

        private readonly string OCTIURL;
        private readonly string OCTIPW;
        private readonly string ProxyURL;
        private readonly string ProxyUser;
        private readonly string ProxyPW;

        private readonly S4BBaseService s4bBaseService;
        private readonly ConvManager convManager = new ConvManager();
        /// <summary>
        /// Holds every command run since this object was created. A command the server sends again
        /// in a later answer is therefore run only once.
        /// </summary>
        private readonly OpenCTICommands doneCommands = new OpenCTICommands();
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        public S4BOCTI(string SwitchURL, string OCTIURL, string OCTIUser, string OCTIPW, string versionbinary, string applicationVersion, string ProxyURL, string ProxyUser, string ProxyPW, string AdditionalParametersIncoming)
        {
            this.OCTIURL = OCTIURL;
            this.OCTIPW = OCTIPW;
            this.ProxyURL = ProxyURL;
            this.ProxyUser = ProxyUser;
            this.ProxyPW = ProxyPW;
            // The converter is registered before the worker thread starts, so every round's
            // Serialize and Deserialize use it.
            serializer.RegisterConverters(new JavaScriptConverter[] { new OpenCTIObjectConverter() });

            // Call ids, ended calls and pending DIAL commands start empty each time the helper
            // starts.
            s4bBaseService = new S4BBaseService(applicationVersion, new EndedCalls(), new DialedNumbers(), new SwitchedCallIds());
            s4bBaseService.AdditionalParametersIncoming = AdditionalParametersIncoming;
            s4bBaseService.OCTIUser = OCTIUser;
            // Without a user given, the login that the starter stored is used.
            if (string.IsNullOrEmpty(OCTIUser))
            {
                // Besides the login, this also sets Language and the registry path used by
                // storeOCTIUser. Its result is not used. When no login is stored, OCTIUser keeps
                // the empty value it was given.
                s4bBaseService.readS4BSettingsFromRegistry();
            }
            log.Info("S4BOCTI " + versionbinary + " links S4B to " + OCTIURL + " for user " + s4bBaseService.OCTIUser + " (switch URL '" + SwitchURL + "')");

            // A failed connect is only logged and the loop still starts. Each round passes
            // IsConnected on, and refreshOpenCTIObject turns false into CDCSTATUS_ERRONEOUS with a
            // status text.
            if (!convManager.ConnectToS4B())
            {
                log.Error("S4B is not connected");
            }
            Thread worker = new Thread(run);
            // As a background thread it does not keep the process alive once the helper's Main
            // returns.
            worker.IsBackground = true;
            worker.Start();
        }

        private void run()
        {
            // The flag is checked once per round. A TERMINATE lets the rest of its answer's
            // commands run, then the one-second sleep, and only then ends the loop.
            while (!doStopMe)
            {
                try
                {
                    s4bBaseService.refreshOpenCTIObject(convManager.GetCallInfos(), convManager.IsConnected);
                    string answer = postToOCTIServer(serializer.Serialize(OpenCTIService.OpenCTIObject));
                    // Historising comes after the POST, so a hung-up call is sent once with
                    // ACTION_HANGUPCALL before EndedCalls keeps it out. If the POST throws, this
                    // step is skipped and the call is sent again in the next round.
                    s4bBaseService.historiseHungUpCalls();

                    // The answer must be a JSON array of commands. Anything else throws, and the
                    // round ends in the catch below.
                    OpenCTICommands commands = new OpenCTICommands(serializer.Deserialize<List<OpenCTICommand>>(answer));
                    OpenCTICommandService.RemoveObsolete(commands);
                    foreach (OpenCTICommand command in commands)
                    {
                        if (doneCommands.ExistsByCommandId(command.CommandId))
                        {
                            log.Warn("Command " + command.CommandId + " has been run already and is ignored.");
                        }
                        else
                        {
                            // The command is marked done before it runs, so one whose run throws
                            // is not retried when the server sends it again.
                            doneCommands.AddToList(command);
                            runCommand(command);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Exchange with the OCTI server at " + OCTIURL + " failed; trying again.", e);
                }
                // The sleep also follows a failed round, so retries come about once a second.
                Thread.Sleep(1000);
            }
            log.Info("S4BOCTI stopped.");
        }

        /// <summary>
        /// POSTs the object as JSON and gives back the answer, through ProxyURL when one is set,
        /// else the system's default proxy.
        /// </summary>
        private string postToOCTIServer(string json)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(OCTIURL);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            // The 10000 ms limit applies to both GetRequestStream and GetResponse. A timeout
            // throws a WebException, which run catches.
            request.Timeout = 10000;
            if (!string.IsNullOrEmpty(ProxyURL))
            {
                request.Proxy = new WebProxy(ProxyURL) { Credentials = new NetworkCredential(ProxyUser, ProxyPW) };
            }
            if (!string.IsNullOrEmpty(OCTIPW))
            {
                // The user name is read on each request, so a login changed by REFRESHSETTINGS is
                // used from the next round on.
                request.Credentials = new NetworkCredential(s4bBaseService.OCTIUser, OCTIPW);
            }
            byte[] body = Encoding.UTF8.GetBytes(json);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // For an error status from the server, GetResponse throws a WebException instead of
            // returning, so no answer is parsed.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A command's CallId is an OCTI call id; an empty one lets ConvManager choose the call.
        /// </summary>
        private void runCommand(OpenCTICommand command)
        {
            // An OCTI call id that is not known, including an empty one, is passed to ConvManager
            // unchanged.
            string callId = s4bBaseService.SwitchedCallIds.getManagedCallId(command.CallId);
            int result = S4BConst.OK;
            switch (command.Perform)
            {
                case OpenCTIBasics.COMMAND_DIAL:
                    // The command is stored under its number before dialling. When the outgoing
                    // call appears with that exact CallURI, createCall takes the Who fields from
                    // the command and removes it. A second DIAL to the same number replaces the
                    // first, and a null number is stored under "".
                    s4bBaseService.DialedNumbers[command.Number ?? ""] = command;
                    result = convManager.MakeCall(command.Number);
                    break;
                case OpenCTIBasics.COMMAND_ANSWER:
                    result = convManager.AnswerCall(callId);
                    break;
                case OpenCTIBasics.COMMAND_HOLD:
                    result = convManager.HoldCall(callId);
                    break;
                case OpenCTIBasics.COMMAND_HANGUP:
                    result = convManager.DropCall(callId);
                    break;
                case OpenCTIBasics.COMMAND_SETUPTRANSFER:
                case OpenCTIBasics.COMMAND_ONESTEPTRANSFER:
                case OpenCTIBasics.COMMAND_COMPLETETRANSFER:
                    // The call is looked up by the OCTI call id itself, not the translated managed
                    // id.
                    OpenCTIObject_Call call = OpenCTIService.getCallByID(command.CallId);
                    if (call != null)
                    {
                        // The |= keeps a flag set once it is set. SETUPTRANSFER followed by
                        // COMPLETETRANSFER leaves IsOnTransfer true, while TransferedTo takes the
                        // later number.
                        call.IsOnTransfer |= command.Perform == OpenCTIBasics.COMMAND_SETUPTRANSFER;
                        call.IsOnOneStepTransfer |= command.Perform == OpenCTIBasics.COMMAND_ONESTEPTRANSFER;
                        call.TransferedTo = command.Number;
                    }
                    // SETUPTRANSFER only marks the call, and its result stays OK.
                    if (command.Perform != OpenCTIBasics.COMMAND_SETUPTRANSFER)
                    {
                        result = convManager.TransferCall(callId, command.Number);
                    }
                    break;
                case OpenCTIBasics.COMMAND_SETPRESENCESTATE:
                    result = convManager.SetAvailability(command.Number);
                    break;
                case OpenCTIBasics.COMMAND_REFRESHSETTINGS:
                    s4bBaseService.readS4BSettingsFromRegistry();
                    break;
                case OpenCTIBasics.COMMAND_TERMINATE:
                    doStopMe = true;
                    break;
                default:
                    // The result is only logged and is not sent back to the server.
                    result = S4BConst.ERROR_UNHANDLED;
                    break;
            }
            log.Info("Command " + command.CommandId + " " + OpenCTIBasics.GetCommandAsText(command.Perform) + " for call '" + command.CallId + "' (" + command.Number + ") gives " + result);
        }
    }
}
