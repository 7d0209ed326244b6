// Stand-in for Kerbal Space Program's API, not the real game: only the members the mod calls, doing the game's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
    public enum Startup { Flight }

    public Startup startup;
    public bool once;

    public KSPAddon(Startup startup, bool once)
    {
        this.startup = startup;
        this.once = once;
    }
}

public class EventData<T>
{
    readonly List<Action<T>> handlers = new List<Action<T>>();
    public void Add(Action<T> evt) => handlers.Add(evt);
    public void Remove(Action<T> evt) => handlers.Remove(evt);

    public void Fire(T data)
    {
        foreach (Action<T> evt in handlers.ToArray()) evt(data);
    }
}

public static class GameEvents
{
    public static EventData<Part> onPartDie = new EventData<Part>();
    public static EventData<DestructibleBuilding> OnKSCStructureCollapsing = new EventData<DestructibleBuilding>();
}

public class AvailablePart
{
    public string title;
}

public class PartModule : MonoBehaviour
{
}

public class ModuleCommand : PartModule
{
}

public class Part : MonoBehaviour
{
    public AvailablePart partInfo;
    public Rigidbody rb;
    public Vessel vessel;

    public T FindModuleImplementing<T>() where T : class => gameObject.GetComponent<T>();

    public void Die()
    {
        vessel?.parts.Remove(this);
        GameEvents.onPartDie.Fire(this);
        Destroy(gameObject);
    }
}

public class FlightCtrlState
{
    public float mainThrottle, pitch, yaw, roll, wheelSteer;
}

public enum KSPActionGroup { SAS, RCS }

public class ActionGroupList
{
    readonly HashSet<KSPActionGroup> on = new HashSet<KSPActionGroup>();
    public bool this[KSPActionGroup group] => on.Contains(group);

    public void SetGroup(KSPActionGroup group, bool active)
    {
        if (active) on.Add(group);
        else on.Remove(group);
    }
}

// A vessel sits on its root part's object; it is commandable while one of its parts has ModuleCommand.
public class Vessel : MonoBehaviour
{
    public List<Part> parts = new List<Part>();
    public Part rootPart;
    public bool loaded = true;
    public FlightCtrlState ctrlState = new FlightCtrlState();
    public ActionGroupList ActionGroups = new ActionGroupList();
    public bool isCommandable => parts.Any(p => p.FindModuleImplementing<ModuleCommand>() != null);
    public double srfSpeed => GetSrfVelocity().magnitude;
    /// <summary>
    /// Uses the root part's rigidbody velocity as is; in the game this is the velocity relative to
    /// the main body's rotating surface.
    /// </summary>
    public Vector3 GetSrfVelocity() => rootPart.rb.velocity;
}

public class CelestialBody
{
    public Vector3 position;
}

public static class FlightGlobals
{
    public static Vessel ActiveVessel;
    public static CelestialBody currentMainBody;
    public static List<Vessel> VesselsLoaded = new List<Vessel>();
}

public enum ScreenMessageStyle { LOWER_CENTER, UPPER_LEFT }

public static class ScreenMessages
{
    /// <summary>
    /// Writes the message to the console and ignores the duration, while the game draws it on
    /// screen and removes it after that many seconds.
    /// </summary>
    public static void PostScreenMessage(string message, float duration, ScreenMessageStyle style) =>
        Console.WriteLine($"  [{style}] {message}");
}

public class DestructibleBuilding : MonoBehaviour
{
    public bool IsDestroyed;

    public void Demolish()
    {
        if (IsDestroyed) return;
        IsDestroyed = true;
        GameEvents.OnKSCStructureCollapsing.Fire(this);
    }
}

// Finds assets under GameData/ beside the game, by their path without the extension.
public class GameDatabase
{
    public static GameDatabase Instance = new GameDatabase();

    static bool Has(string url)
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "GameData", Path.GetDirectoryName(url));
        return Directory.Exists(folder) && Directory.GetFiles(folder, Path.GetFileName(url) + ".*").Length > 0;
    }

    public GameObject GetModel(string url)
    {
        if (!Has(url)) return null;
        GameObject model = new GameObject(Path.GetFileName(url));
        model.SetActive(false);
        return model;
    }

    public AudioClip GetAudioClip(string url) => Has(url) ? new AudioClip { name = Path.GetFileName(url) } : null;
}

public class FlightCamera : MonoBehaviour
{
    public static FlightCamera fetch;

    void Awake() => fetch = this;
}

public struct Vector3d
{
    public double x, y, z;
    public static implicit operator Vector3d(Vector3 v) => new Vector3d { x = v.x, y = v.y, z = v.z };
}

// Explosions are pictures; the stand-in has none to draw.
public static class FXMonger
{
    public static void Explode(Part part, Vector3d position, double power)
    {
    }
}
