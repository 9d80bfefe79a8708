using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game's statics (the scene, Time, GameScript.s_Game) are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A level started by the example host with fresh prefs, given the host's commands; what the
/// stand-ins print is kept. No frame runs until a command does, so a test can set up the level
/// before GameScript's Start.
/// </summary>
public sealed class Play : IDisposable
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    public readonly Host host;

    public Play(string game, string level = "wsd1", params string[] commands)
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        host = new Host(game, level);
        Run(commands);
    }

    public GameScript Game { get { return host.Game; } }
    public string Output { get { return output.ToString(); } }

    public void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            host.Run(command);
        }
    }

    public T Get<T>(string field) { return (T)typeof(GameScript).GetField(field, Members).GetValue(Game); }
    public void Set(string field, object value) { typeof(GameScript).GetField(field, Members).SetValue(Game, value); }
    public object Call(string method, params object[] args) { return typeof(GameScript).GetMethod(method, Members).Invoke(Game, args); }

    public GameShip[] Units(int team, string unitType = "ship")
    {
        return GameUnit.mList.Cast<GameShip>().Where(s => s && s.team == team && s.mCtrl.unitType == unitType).ToArray();
    }

    public GameShip Unit(string name) { return GameUnit.mList.Cast<GameShip>().First(s => s.gameObject.name == name); }

    /// <summary>A copy of prefab (or of a scene unit) put at x, z for team.</summary>
    public static GameShip Place(Transform prefab, float x, float z, int team)
    {
        GameShip ship = ((Transform)Object.Instantiate(prefab, new Vector3(x, -4, z), Quaternion.identity)).GetComponent<GameShip>();
        ship.team = team;
        return ship;
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }
}
