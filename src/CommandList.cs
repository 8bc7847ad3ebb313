/*
 * Linked list of commands carrying a cursor node, which CommandManager moves on execute, failed
 * execution and undo.
 */
using System.Collections.Generic;

namespace Commands
{
    /// <summary>
    /// Base class for list management behavior, specific for Command pattern
    /// </summary>
    public class CommandList : LinkedList<Command>
    {
        public LinkedListNode<Command> currentIndex;

        public void SetIndex(LinkedListNode<Command> command) => currentIndex = command;

        /// <summary>
        /// Find returns the first matching node or null, so an absent command clears the cursor.
        /// </summary>
        public void SetIndex(Command command) => currentIndex = Find(command);

        public void SetIndexBeforeCommand(Command command)
        {
            var node = Find(command);
            if (node == null)
                return;

            currentIndex = node.Previous;
        }

        public void DecrementIndex()
        {
            currentIndex = currentIndex.Previous;
        }
    }
}
