/*
 * Keeps executed commands in a linked-list history whose cursor node marks the current one. A
 * command is appended and made current before it runs, and its node is taken out again if the run
 * fails. Undoing removes a command's newest node and moves the cursor to the node before it. The
 * backward-walking undo helpers route each command through UndoCommand, and Initialize must run
 * first because it creates History.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Zenject;
using JetBrains.Annotations;

namespace Commands
{
    /// <summary>
    /// Manages commands in a command pattern stack.
    /// </summary>
    public class CommandManager : IInitializable
    {
        public CommandList History;

        [Inject] private DiContainer _container;

        public void Initialize()
        {
            History = new CommandList();
        }

        public async UniTaskVoid ExecuteCommand(Command command, bool addToHistory = true, bool moveIndexerToCommand = true)
        {
            LinkedListNode<Command> storedCommand = null;

            // add command to history, setup command index
            if (addToHistory)
            {
                storedCommand = History.AddLast(command);
                
                // With moveIndexerToCommand false the command is stored but the cursor stays put,
                // so UndoFromCurrentIndex does not reach it.
                if (moveIndexerToCommand)
                    History.SetIndex(storedCommand);
            }

            // Runs after the history update, so a command is already stored while its execution
            // starts; one that returns false or throws is taken out again, and its error reported.
            var executed = false;
            try
            {
                executed = await command.ExecuteManagerCall();
            }
            finally
            {
                // The List check skips commands that were never stored and nodes already removed
                // or cleared while the command was awaited.
                if (!executed && storedCommand?.List == History)
                {
                    // The cursor falls back to the previous node, or to null when the failed
                    // command was first.
                    if (History.currentIndex == storedCommand)
                        History.DecrementIndex();

                    History.Remove(storedCommand);
                }
            }
        }

        public void UndoCommand([NotNull] Command command, bool removeFromHistory = true)
        {
            command.UndoManagerCall();

            if (!removeFromHistory)
                return;

            // FindLast picks the newest node when one instance was stored twice; the cursor then
            // moves to that node's predecessor even if it pointed elsewhere.
            var storedCommand = History.FindLast(command);
            if (storedCommand == null)
                return;
            
            // The position must move before removal, since afterwards the node has no previous
            // one.
            History.SetIndex(storedCommand.Previous);
            
            History.Remove(storedCommand);
        }

        public bool UndoFromCurrentIndex(bool removeFromHistory = true)
        {
            var command = History.currentIndex?.Value;
            
            if (command == null)
                return false;
            
            UndoCommand(command, removeFromHistory);
                
            return true;
        }

        public List<Command> GetStoredCommandsOfType(List<Type> types)
        {
            var resultList = new List<Command>();
            foreach (var value in History)
            {
                foreach (var type in types)
                {
                    if (value.GetType() == type)
                    {
                        resultList.Add(value);
                        break;
                    }
                }
            }
            return resultList;
        }
        
        public void UndoFromIndexUntilType<T>(bool undoTheTypeToo = false, bool removeFromHistory = true)
        {
            if (!History.Any(e => e is T))
                return;
            
            bool indexFound = false;
            // Enumerable.Reverse buffers the list first, so removals inside UndoCommand don't
            // disturb the loop. Example: history A(T), B, C, D with the cursor on C: D is skipped,
            // C and B are undone, and the walk stops at A, which is undone only with
            // undoTheTypeToo. The cursor's own command is undone whatever its type.
            foreach (var c in History.Reverse())
            {
                if (!indexFound)
                {
                    if (c == History.currentIndex?.Value)
                    {
                        indexFound = true;
                        UndoCommand(c, removeFromHistory);
                    }
                }
                else
                {
                    if (c is T)
                    {
                        if (undoTheTypeToo)
                            UndoCommand(c, removeFromHistory);
                        
                        break;
                    }

                    UndoCommand(c, removeFromHistory);
                }
            }
        }

        public void CleanHistory()
        {
            History.Clear();
            // Clear leaves the cursor field untouched, so it is reset here rather than left on a
            // detached node.
            History.currentIndex = null;
        }

        public T Create<T>() => _container.Instantiate<T>();
    }
}
