/*
 * Tests for a command history: commands get a shared Counter injected, change it on execute and
 * undo, and are recorded in the manager's History with a current position. Each test object resets
 * the static Zen instance and then builds its own container, so each test starts with an empty
 * history and a zero counter. Build sets things up in installer order: managers, bindings,
 * ResolveRoots, then InitializableManager.Initialize. Make only creates a command through the
 * manager, while Run also executes it with default arguments.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Xunit;
using Zenject;

namespace Commands.Tests
{
    /// <summary>
    /// The single piece of state the commands change, bound as an instance so every injected
    /// command sees this same object.
    /// </summary>
    public class Counter { public int Value; }

    /// <summary>
    /// Executing adds Amount and undoing subtracts it, so executing 1 and 10 and then undoing 10
    /// leaves 1.
    /// </summary>
    public class Add : Command
    {
        [Inject] public Counter Counter;
        public int Amount;

        protected override async UniTask<bool> ExecuteInternal()
        {
            await UniTask.CompletedTask;
            Counter.Value += Amount;
            return true;
        }

        protected override void UndoInternal() => Counter.Value -= Amount;
    }

    /// <summary>
    /// Behaves exactly like Add; it exists as a separate type for the type-based lookups and
    /// undo-until-type tests.
    /// </summary>
    public class Mark : Add { }

    /// <summary>
    /// Execution stays pending until the test completes Result, so a command can succeed, fail or
    /// throw after Execute has already returned.
    /// </summary>
    public class Pending : Command
    {
        public readonly UniTaskCompletionSource<bool> Result = new UniTaskCompletionSource<bool>();

        protected override UniTask<bool> ExecuteInternal() => Result.Task;

        protected override void UndoInternal() { }
    }

    // One class, so that no two tests set the static Zen.instance side by side.
    public class CommandTests
    {
        private readonly Counter _counter = new Counter();
        private readonly DiContainer _container;
        private readonly CommandManager _manager;

        public CommandTests()
        {
            // Without this reset, Zen.instance would keep the container from an earlier test, as
            // the last test shows.
            Zen.ResetInstance();
            _container = Build(_counter);
            _manager = _container.Resolve<CommandManager>();
        }

        // What a game's installer and scene context do.
        private static DiContainer Build(Counter counter)
        {
            var container = new DiContainer();
            ZenjectManagersInstaller.Install(container);
            container.BindInstance(counter);
            container.BindInterfacesAndSelfTo<CommandManager>().AsSingle();
            // NonLazy makes ResolveRoots create Zen, and the first test asserts that Zen.instance
            // then holds this container.
            container.Bind<Zen>().AsSingle().NonLazy();
            container.ResolveRoots();
            container.Resolve<InitializableManager>().Initialize();
            return container;
        }

        private T Make<T>(int amount) where T : Add
        {
            var command = _manager.Create<T>();
            command.Amount = amount;
            return command;
        }

        private T Run<T>(int amount) where T : Add
        {
            var command = Make<T>(amount);
            command.Execute();
            return command;
        }

        [Fact]
        public void BuildingTheContainerInitializesTheManagerAndSharesTheContainer()
        {
            Assert.Empty(_manager.History);
            Assert.Same(_container, Zen.instance.Container);
        }

        [Fact]
        public void BothCreatesInjectTheCommand()
        {
            // The static Command.Create and the manager's Create must both inject the counter, and
            // both commands must end up in history.
            var commands = new Add[] { Command.Create<Add>(), _manager.Create<Add>() };
            foreach (var command in commands)
            {
                Assert.Same(_counter, command.Counter);
                command.Amount = 1;
                command.Execute();
            }

            Assert.Equal(2, _counter.Value);
            Assert.Equal(commands, _manager.History);
        }

        [Fact]
        public void ExecuteRunsAndRecordsTheCommand()
        {
            var a = Run<Add>(1);
            Assert.Equal(1, _counter.Value);
            Assert.Same(a, _manager.History.currentIndex.Value);

            // A command that returns false or throws, even later, is taken out again and its error reported.
            Exception reported = null;
            Action<Exception> report = e => reported = e;
            // Captures the exception from the thrown command, which surfaces as unobserved; the
            // handler is removed again before the asserts.
            UniTaskScheduler.UnobservedTaskException += report;
            var failed = _manager.Create<Pending>();
            var thrown = _manager.Create<Pending>();
            failed.Execute();
            thrown.Execute();
            // Both commands are completed after Execute returned; afterwards history is still just
            // a, with the position on a.
            failed.Result.TrySetResult(false);
            thrown.Result.TrySetException(new InvalidOperationException());
            UniTaskScheduler.UnobservedTaskException -= report;
            Assert.IsType<InvalidOperationException>(reported);
            Assert.Equal(new[] { a }, _manager.History);
            Assert.Same(a, _manager.History.currentIndex.Value);

            // Skipping history still runs the command: 1 + 10 = 11.
            Make<Add>(10).Execute(addToCommandHistory: false);
            Assert.Equal(11, _counter.Value);
            Assert.Equal(new[] { a }, _manager.History);

            var b = Make<Add>(100);
            // b is appended after a, but the position stays on a.
            _manager.ExecuteCommand(b, true, moveIndexerToCommand: false);
            Assert.Equal(111, _counter.Value);
            Assert.Equal(new[] { a, b }, _manager.History);
            Assert.Same(a, _manager.History.currentIndex.Value);
        }

        [Fact]
        public void UndoRestoresTheStateAndMovesThePosition()
        {
            var a = Run<Add>(1);
            // A default undo removes the command and moves the position to the command before it,
            // which is a.
            Run<Add>(10).Undo();
            Assert.Equal(1, _counter.Value);
            Assert.Equal(new[] { a }, _manager.History);
            Assert.Same(a, _manager.History.currentIndex.Value);

            a.Undo(removeFromCommandHistory: false);
            Assert.Equal(0, _counter.Value);
            Assert.Equal(new[] { a }, _manager.History);

            // Undoing a command that never ran still subtracts: 0 - 100 = -100.
            Make<Add>(100).Undo();
            Assert.Equal(-100, _counter.Value);
        }

        [Fact]
        public void UndoFromCurrentIndexTellsWhetherItUndidACommand()
        {
            Run<Add>(1);
            Assert.True(_manager.UndoFromCurrentIndex());
            Assert.Equal(0, _counter.Value);
            Assert.Empty(_manager.History);
            Assert.False(_manager.UndoFromCurrentIndex());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UndoFromIndexUntilTypeUndoesBackToTheTypeOnce(bool removeFromHistory)
        {
            Run<Add>(1000);
            // With no Mark in history nothing is undone, so the counter stays at 1000.
            _manager.UndoFromIndexUntilType<Mark>(true, removeFromHistory);
            Assert.Equal(1000, _counter.Value);

            Run<Mark>(100);
            Run<Add>(10);
            Run<Add>(1);
            // The position stays on the +1 command, so the undo takes back 1, 10 and the Mark's
            // 100, leaving 11111 - 111 = 11000. The 10000 command is never undone. History keeps
            // 1000 and 10000 when undone commands are removed, or all 5 otherwise.
            _manager.ExecuteCommand(Make<Add>(10000), true, moveIndexerToCommand: false);
            _manager.UndoFromIndexUntilType<Mark>(true, removeFromHistory);
            Assert.Equal(11000, _counter.Value);
            Assert.Equal(removeFromHistory ? 2 : 5, _manager.History.Count);

            // With no current command, nothing is undone.
            _manager.CleanHistory();
            // After CleanHistory there is no current command, so 11000 + 5 = 11005 stays.
            _manager.ExecuteCommand(Make<Mark>(5), true, moveIndexerToCommand: false);
            _manager.UndoFromIndexUntilType<Mark>(true, removeFromHistory);
            Assert.Equal(11005, _counter.Value);
        }

        [Fact]
        public void GetStoredCommandsOfTypeListsExactTypesOldestFirst()
        {
            var a = Run<Add>(1);
            var mark = Run<Mark>(2);
            var b = Run<Add>(4);

            // Matching is by exact type, so Mark does not count as Add, and results follow history
            // order rather than the order of the type list.
            Assert.Equal(new Command[] { a, b }, _manager.GetStoredCommandsOfType(new List<Type> { typeof(Add) }));
            Assert.Equal(new Command[] { a, mark, b },
                _manager.GetStoredCommandsOfType(new List<Type> { typeof(Mark), typeof(Add) }));
        }

        [Fact]
        public void CleanHistoryLeavesNothingToUndo()
        {
            Run<Add>(1);
            _manager.CleanHistory();
            Assert.Empty(_manager.History);
            Assert.False(_manager.UndoFromCurrentIndex());
            Assert.Equal(1, _counter.Value);
        }

        [Fact]
        public void CommandListMovesThePosition()
        {
            var list = new CommandList();
            // The list is used on its own, with commands that are neither injected nor executed.
            Command a = new Add(), b = new Add();
            var nodeA = list.AddLast(a);
            var nodeB = list.AddLast(b);

            list.SetIndex(nodeA);
            Assert.Same(nodeA, list.currentIndex);
            list.SetIndex(b);
            Assert.Same(nodeB, list.currentIndex);
            // A command not in the list leaves the position unchanged, while the first command
            // clears it to null.
            list.SetIndexBeforeCommand(new Add());
            Assert.Same(nodeB, list.currentIndex);
            list.SetIndexBeforeCommand(a);
            Assert.Null(list.currentIndex);

            list.SetIndex(b);
            // Each step moves back one node, and stepping back from the first node gives null.
            list.DecrementIndex();
            Assert.Same(nodeA, list.currentIndex);
            list.DecrementIndex();
            Assert.Null(list.currentIndex);

            list.SetIndex(b);
            // Unlike SetIndexBeforeCommand, SetIndex with an unknown command clears the position.
            list.SetIndex(new Add());
            Assert.Null(list.currentIndex);
        }

        [Fact]
        public void ResetInstanceLetsTheNextContainerBeShared()
        {
            var first = Zen.instance;
            // Building again without a reset keeps the first instance.
            Build(new Counter());
            Assert.Same(first, Zen.instance);

            Zen.ResetInstance();
            Assert.Null(Zen.instance);
            var next = Build(new Counter());
            Assert.Same(next, Zen.instance.Container);
        }
    }
}
