using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the program afresh, with a save file of its own, and plays through the example's scenes.</summary>
public abstract class GameTest : IDisposable
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

    protected GameTest() => Launch();
    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    /// <summary>A new launch of the program: nothing is left but the save file.</summary>
    protected void Launch()
    {
        Engine.Reset();
        PlayerPrefs.Open(prefs);
        Scenes.Register();
    }

    protected static GameController game => Scenes.game;
    protected static Player hero => Scenes.hero;
    protected static Guardado Save => GameObject.FindGameObjectWithTag("GameController").GetComponent<Guardado>();
    protected static T[] Find<T>() => Engine.SceneObjects.SelectMany(o => o.GetComponents<T>()).ToArray();
    protected static IA[] Units(string tag) => Find<IA>().Where(u => u.tag == tag).ToArray();

    protected static void Menu()
    {
        SceneManager.LoadScene(0);
        Engine.Run(0.1f);
    }

    protected static void Battle()
    {
        Menu();
        Scenes.menu.ChangeLevel(1);
        Engine.Run(0.1f);
    }

    /// <summary>Spawns a formation prefab of the battle where the game would, then lets its units start.</summary>
    protected static IA[] Spawn(GameObject prefab, Vector3 at)
    {
        var formation = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
        var units = formation.transform.GetComponentsInChildren<IA>();
        Engine.Frame();
        return units;
    }

    protected static void Press(string button = "Fire1")
    {
        Input.SetButton(button, true);
        Engine.Frame();
        Input.SetButton(button, false);
    }

    protected static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Any).GetValue(o);
    protected static void Call(object o, string method) => o.GetType().GetMethod(method, Any).Invoke(o, null);

    protected static void Kill(IA unit)
    {
        while (!unit.death) unit.Damage();
    }
}
