// Does the host's part (what Unity and a game's Zenject installer do), then runs a command through the library.
using System;
using System.Collections.Generic;
using Commands;
using Cysharp.Threading.Tasks;
using Zenject;

// What Unity does at SubsystemRegistration.
Zen.ResetInstance();

// What a game's installer and scene context do.
var container = new DiContainer();
ZenjectManagersInstaller.Install(container);
container.Bind<Score>().AsSingle();
container.BindInterfacesAndSelfTo<CommandManager>().AsSingle();
container.Bind<Zen>().AsSingle().NonLazy();
container.ResolveRoots();
container.Resolve<InitializableManager>().Initialize();

var score = container.Resolve<Score>();
var manager = container.Resolve<CommandManager>();
void Print(string step) => Console.WriteLine($"{step}: score {score.Value}, {manager.History.Count} in history");

var commands = new List<AddPoints>();
foreach (var points in new[] { 1, 10, 100 })
{
    var command = Command.Create<AddPoints>();
    command.Points = points;
    commands.Add(command);
    command.Execute();
    Print($"Execute +{points}");
}

commands[1].Undo();
Print("Undo +10");
// Undo moved the position to the command before +10, so this undoes +1.
manager.UndoFromCurrentIndex();
Print("UndoFromCurrentIndex");

public class Score
{
    public int Value;
}

public class AddPoints : Command
{
    [Inject] private Score _score;
    public int Points;

    protected override async UniTask<bool> ExecuteInternal()
    {
        await UniTask.CompletedTask;
        _score.Value += Points;
        return true;
    }

    protected override void UndoInternal() => _score.Value -= Points;
}
