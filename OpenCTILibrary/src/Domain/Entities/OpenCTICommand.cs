/*
 * A command record with a random id, a creation timestamp and call or object targets, plus age
 * checks that decide when a command is stale. The constructor writes the timestamp in the sortable
 * "s" format, and both isObsolete overloads parse it back and measure elapsed time against
 * OpenCTIBasics.SECONDS_UNTIL_COMMAND_IS_OBSOLETE.
 */
using OpenCTILibrary.Impl;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace OpenCTILibrary.Domain.Entities
{
    public class OpenCTICommand
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // One Random for all commands, seeded once, so commands built in quick succession get
        // different CommandIds.
        private static readonly Random rnd = new Random();

        public int CommandId { get; set; }
        public int Perform   { get; set; }

        public string Number { get; set; }

        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }

        public string CallId { get; set; }

        public string Created { get; set; }
        
        public Dictionary<string, string> Params { get; set; }

        public OpenCTICommand()
        {
            // Random is not thread-safe, so Next runs under a lock on the shared instance; ids
            // range from 0 to 99999998.
            lock (rnd) CommandId = rnd.Next(99999999);
            // Local time as text; both isObsolete overloads depend on exactly this format.
            Created   = DateTime.Now.ToString("s");
            
            // Object fields start empty rather than null, while Number, CallId and Params stay
            // null until set.
            ObjectId   = string.Empty;
            ObjectName = string.Empty;
            ObjectType = string.Empty;
        }

        /// <summary>
        /// check how old the command is
        /// </summary>
        /// <param name="delta">offset for command creation time on the requesting computer</param>
        /// <returns>true, if the command is older than 8 seconds after correction with offset, otherwise it returns false</returns>
        public bool isObsolete(TimeSpan delta, ref string obsoleteInfo)
        {
            bool obsolete = false;
            try
            {
                // A Created value not in "s" form makes ParseExact throw; the catch logs it and
                // the method returns false with obsoleteInfo unchanged.
                DateTime commandCreated = DateTime.ParseExact(Created, "s", System.Globalization.CultureInfo.CurrentCulture);
                obsoleteInfo = "CommandCreateTime is " + commandCreated.ToString("yyyy-MM-dd HH:mm:ss") + " with delta " + delta.ToString(@"h'h 'mm'm 'ss's'");

                // The delta shifts creation time onto the requesting clock: created 12:00:00 with
                // a delta of 5s gives a target of 12:00:05, so at 12:00:14 nine seconds have
                // passed, more than 8, and the command is obsolete.
                DateTime target = commandCreated.Add(delta);
                TimeSpan timeGone = DateTime.Now.Subtract(target);
                if (timeGone.TotalSeconds > OpenCTIBasics.SECONDS_UNTIL_COMMAND_IS_OBSOLETE) obsolete = true;
            }
            catch (Exception e)
            {
                log.Error("Error detemining if command is obsolete", e);
            }
            return obsolete;
        }

        /// <summary>
        /// old isObsolete method
        /// </summary>
        public bool isObsolete()
        {
            bool obsolete = false;
            try
            {
                
                DateTime commandCreated = DateTime.ParseExact(Created, "s", System.Globalization.CultureInfo.CurrentCulture);
                // Same check without a clock offset; OpenCTICommandService.RemoveObsolete uses
                // this overload.
                TimeSpan timeGone = DateTime.Now.Subtract(commandCreated);
                if (timeGone.TotalSeconds > OpenCTIBasics.SECONDS_UNTIL_COMMAND_IS_OBSOLETE) obsolete = true;
            }
            catch (Exception e)
            {
                log.Error("Error detemining if command is obsolete", e);
            }
            return obsolete;
        }
    }
}
