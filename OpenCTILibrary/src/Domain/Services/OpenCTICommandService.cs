/*
 * Removes from a command list every command that the parameterless OpenCTICommand.isObsolete
 * reports as past the obsolete threshold, and logs each removal.
 */
using System.Reflection;

using OpenCTILibrary.Domain.Aggregates;
using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Services
{
    public class OpenCTICommandService
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void RemoveObsolete(OpenCTICommands commands)
        {
            // Runs from the end so that RemoveAt does not shift elements that have not yet been
            // visited.
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                if (commands[i].isObsolete())
                {
                    log.Debug("Command " + commands[i].CommandId + " for call " + commands[i].CallId + " is obsolete and will be removed.");
                    commands.RemoveAt(i);
                }
            }
        }
    }
}
