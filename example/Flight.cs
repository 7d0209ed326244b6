// The start: plays Kerbal Space Program's part. It enters flight, creates the mod's addons from their KSPAddon attribute,
// builds the scene, then turns each typed line into a game event and a frame, printing the state after it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorvoRo;
using UnityEngine;
using Object = UnityEngine.Object;

public class Flight
{
    /// <summary>
    /// Addon components made from each type in the mod's assembly whose KSPAddon startup is Flight;
    /// the leave line destroys them all.
    /// </summary>
    public readonly List<MonoBehaviour> addons = new List<MonoBehaviour>();
    /// <summary>
    /// The three buildings in placement order; the building line demolishes the first one still
    /// standing.
    /// </summary>
    public readonly List<DestructibleBuilding> buildings = new List<DestructibleBuilding>();
    /// <summary>
    /// vessel is the active 30-part vessel in flight; parked is a 3-part rover at rest that no line
    /// acts on directly.
    /// </summary>
    public readonly Vessel vessel, parked;

    public static void Main()
    {
        Flight flight = new Flight();
        // Reads until end of input, handing each line to Do as one command.
        for (string line; (line = Console.ReadLine()) != null;) flight.Do(line);
    }

    public Flight()
    {
        // Destroys every object left by an earlier Flight, so each new one starts from an empty
        // scene.
        Engine.Clear();
        foreach (Type type in typeof(WantedLevelManager).Assembly.GetTypes())
        {
            // A type without the attribute gives null here, and null never equals Flight, so it is
            // skipped; adding the component runs its Awake at once.
            if (type.GetCustomAttribute<KSPAddon>()?.startup == KSPAddon.Startup.Flight)
                addons.Add((MonoBehaviour)new GameObject(type.Name).AddComponent(type));
        }
        new GameObject("camera").AddComponent<FlightCamera>();
        FlightGlobals.currentMainBody = new CelestialBody { position = new Vector3(0, -600000, 0) };
        // The list is static, so vessels of an earlier Flight would otherwise stay in it.
        FlightGlobals.VesselsLoaded.Clear();
        // Root at (0, 100, 0) moving +x at 200 m/s, with its other parts stepped 2 m back along x
        // down to x = -58.
        FlightGlobals.ActiveVessel = vessel = Build("fuel tank", 30, new Vector3(0, 100, 0), new Vector3(200, 0, 0));
        parked = Build("rover wheel", 3, new Vector3(300, 0, 400), new Vector3());
        vessel.ctrlState.mainThrottle = 1;
        vessel.ActionGroups.SetGroup(KSPActionGroup.SAS, true);
        foreach (Vector3 at in new[] { new Vector3(500, 0, 200), new Vector3(-200, 0, -300), new Vector3(5000, 0, 3000) })
        {
            GameObject building = new GameObject("building");
            building.transform.position = at;
            // A 40 m footprint gives each building a Reach of 20 m in contact and overlap tests.
            building.AddComponent<BoxCollider>().size = new Vector3(40, 20, 40);
            buildings.Add(building.AddComponent<DestructibleBuilding>());
        }
    }

    // A command pod (the root part) with a row of other parts behind it, all moving together.
    static Vessel Build(string title, int count, Vector3 at, Vector3 velocity)
    {
        Vessel v = null;
        // count must be at least 1: the first pass creates the Vessel on the root's object, and
        // every later part reuses v.
        for (int i = 0; i < count; i++)
        {
            GameObject g = new GameObject(title);
            g.transform.position = at - new Vector3(2f * i, 0, 0);
            g.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            Part part = g.AddComponent<Part>();
            // Parts after the root are numbered from 1, so the vessel's second part is titled fuel
            // tank 1.
            part.partInfo = new AvailablePart { title = i == 0 ? "command pod" : title + " " + i };
            part.rb = g.AddComponent<Rigidbody>();
            part.rb.velocity = velocity;
            if (i == 0)
            {
                g.AddComponent<ModuleCommand>();
                v = g.AddComponent<Vessel>();
                v.rootPart = part;
                FlightGlobals.VesselsLoaded.Add(v);
            }
            part.vessel = v;
            v.parts.Add(part);
        }
        return v;
    }

    public void Do(string line)
    {
        // Only words[0] picks the case; fly needs a number as words[1], or int.Parse or the index
        // throws.
        string[] words = line.Trim().Split(' ');
        KeyCode[] keys = new KeyCode[0];
        switch (words[0])
        {
            case "fly":
                for (int i = int.Parse(words[1]); i > 0; i--) Engine.Step();
                break;
            case "part":
                // Kills the first part that is not the root; with only the root left nothing dies,
                // but a frame still runs.
                vessel.parts.FirstOrDefault(p => p != vessel.rootPart)?.Die();
                break;
            case "pod":
                vessel.rootPart.Die();
                break;
            case "building":
                buildings.FirstOrDefault(b => !b.IsDestroyed)?.Demolish();
                break;
            case "alt+/":
                keys = new[] { KeyCode.LeftAlt, KeyCode.KeypadDivide };
                break;
            case "turn":
                // Rotates each part's velocity 90° about up: (200, 0, 0) becomes (0, 0, -200).
                foreach (Part p in vessel.parts) p.rb.velocity = Quaternion.Euler(0, 90, 0) * p.rb.velocity;
                break;
            case "shoot":
                // Hands the first chaser to the manager's crash handler; with no chasers only the
                // frame runs.
                if (WantedLevelManager.ActiveChasers.Count > 0) WantedLevelManager.OnChaserCrashedOrDestroyed(WantedLevelManager.ActiveChasers[0]);
                break;
            case "leave":
                addons.ForEach(Object.Destroy);
                break;
            default:
                Console.WriteLine("lines: fly N | part | pod | building | alt+/ | turn | shoot | leave");
                // An unknown word prints the usage and runs no frame.
                return;
        }
        // fly has already run its N frames; every other line runs one frame, with the left alt and
        // keypad divide keys held only for alt+/.
        if (words[0] != "fly") Engine.Step(keys);
        Console.WriteLine(Status());
    }

    /// <summary>
    /// Counts playing AudioSources on the camera's object, which in this scene also stands for its
    /// children.
    /// </summary>
    public int Sounds => FlightCamera.fetch.gameObject.GetComponentsInChildren<AudioSource>().Count(a => a.isPlaying);

    public string Status()
    {
        Vector3 at = vessel.transform.position;
        // Distance from the nearest chaser to the vessel's root, or NaN, printed as NaN, when
        // there are no chasers.
        float nearest = WantedLevelManager.ActiveChasers.Select(c => Vector3.Distance(c.transform.position, at)).DefaultIfEmpty(float.NaN).Min();
        // A destroyed vessel compares equal to null, so its part count then reads 0.
        return $"wanted {WantedLevelManager.WantedLevel}* destructions {WantedLevelManager.TotalDestructions} " +
            $"chasers {WantedLevelManager.ActiveChasers.Count} parts {(vessel == null ? 0 : vessel.parts.Count)}/{parked.parts.Count} " +
            $"nearest {nearest:0} m throttle {vessel.ctrlState.mainThrottle} SAS {(vessel.ActionGroups[KSPActionGroup.SAS] ? "on" : "off")} sounds {Sounds} buildings {buildings.Count(b => !b.IsDestroyed)}";
    }
}
