using System.Collections.Generic;

using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Aggregates
{
    /// <summary>
    /// Holds commands in insertion order, oldest first, which AddToList relies on when purging.
    /// </summary>
    public class OpenCTICommands : List<OpenCTICommand>
    {
        public OpenCTICommands() { }
        public OpenCTICommands(IEnumerable<OpenCTICommand> collection) : base(collection) { }
        
        public static int MAX_IN_COMMANDLIST        = 50;
        public static int AFTER_PURGE_IN_COMMANDLIST = 45;

        /// <summary>
        /// Checks whether a command with this command id is in the command list
        /// </summary>
        public bool ExistsByCommandId(int commandId)
        {
            foreach(var command in this)
            {
                if(command.CommandId == commandId)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddToList(OpenCTICommand command)
        {
            // At 50 or more, cuts down to 45 by dropping the oldest from the front, then adds,
            // leaving 46 entries.
            if (this.Count >= MAX_IN_COMMANDLIST)
            {
                int amount = this.Count - AFTER_PURGE_IN_COMMANDLIST;
                this.RemoveRange(0, amount); //just remove the first 5 commands but keep the latest 45 for sure.
            }
            this.Add(command);
        }
    }
}
