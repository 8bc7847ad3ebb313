using Cysharp.Threading.Tasks;

namespace Commands
{
    /// <summary>
    /// Executes commands by creating memory of the last executed action and action
    /// </summary>
    public abstract class Command : ICommand
    {
        [Zenject.Inject] protected CommandManager CommandManager;

        public static T Create<T>() => Zen.instance.Container.Instantiate<T>();

        /// <summary>
        /// Runs through the injected manager, so a command made without injection has no manager to
        /// call.
        /// </summary>
        public void Execute(bool addToCommandHistory = true) => CommandManager.ExecuteCommand(this, addToCommandHistory).Forget();

        internal UniTask<bool> ExecuteManagerCall() => ExecuteInternal();
        
        /// <summary>
        /// The manager awaits the returned task: a command that returns false or throws is taken
        /// out of the history again.
        /// </summary>
        protected internal abstract UniTask<bool> ExecuteInternal();

        public void Undo(bool removeFromCommandHistory = true) => CommandManager.UndoCommand(this, removeFromCommandHistory);
        
        internal void UndoManagerCall() => UndoInternal();
        
        protected abstract void UndoInternal();
    }
}
