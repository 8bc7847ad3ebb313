/*
 * Contract for commands that run and undo, optionally tracked in history.
 */
namespace Commands
{
    public interface ICommand
    {
        void Execute(bool addToCommandHistory = true);

        void Undo(bool removeFromCommandHistory = true);
    }
}
