// Each test flies the example's flight: the addon made from its KSPAddon attribute, typed lines, frames.
using System;
using System.IO;
using System.Linq;
using NorvoRo;
using UnityEngine;
using Xunit;
using static NorvoRo.WantedLevelManager;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time, since the manager's state, the engine's object list and the console
/// writer are static and shared.
/// </summary>
public class JobTests
{
    readonly StringWriter screen = new StringWriter();
    readonly Flight flight;
    readonly Vessel vessel;

    /// <summary>
    /// Each test captures console output, builds a fresh scene and resets the manager's static
    /// wanted state, which would otherwise carry over from the previous test.
    /// </summary>
    public JobTests()
    {
        Console.SetOut(screen);
        flight = new Flight();
        ClearWantedStatus(null);
        vessel = flight.vessel;
    }

    void Do(params string[] lines) => Array.ForEach(lines, flight.Do);
    /// <summary>
    /// Counts non-overlapping occurrences in all output so far: splitting on the message gives one
    /// more piece than there are matches.
    /// </summary>
    int Count(string message) => screen.ToString().Split(message).Length - 1;
    /// <summary>
    /// The first active chaser; throws when there is none.
    /// </summary>
    GameObject Chaser => ActiveChasers[0];
    float Distance => Vector3.Distance(Chaser.transform.position, vessel.transform.position);

    /// <summary>
    /// Sets every part's velocity without running a frame.
    /// </summary>
    void Fly(Vector3 velocity)
    {
        foreach (Part p in vessel.parts) p.rb.velocity = velocity;
    }

    [Fact]
    public void FlightStartSubscribesAndLeavingUnsubscribes()
    {
        // Only the manager carries a Flight KSPAddon attribute in the mod's assembly.
        Assert.IsType<WantedLevelManager>(Assert.Single(flight.addons));
        Do("part", "building");
        Assert.Equal(2, TotalDestructions);
        // After leave the destroyed addon counts nothing and the total reads 0; a new Flight
        // brings a new addon whose first part loss calls one chaser.
        Do("leave", "part", "building");
        Assert.True(flight.addons[0] == null);
        Assert.Equal(0, TotalDestructions);
        new Flight().Do("part");
        Assert.Single(ActiveChasers, c => c != null);
    }

    [Fact]
    public void PartDestroyedCountsAndRaisesStars()
    {
        Do("part");
        // The first part lost is the one titled fuel tank 1, the vessel's second part.
        Assert.Equal(1, Count("[DESTRUCTION #1] public indecency time die fuel tank 1"));
        Assert.Equal(1, WantedLevel);
        Assert.Equal(29, vessel.parts.Count);
    }

    [Fact]
    public void StarThresholdsAndStarsNeverLowered()
    {
        SetWantedLevel(3);
        Do("part");
        Assert.Equal(3, WantedLevel);
        ClearWantedStatus(null);
        // Stars after n destructions are the number of thresholds reached: 9 destructions give 3
        // stars, and the 24th wakes the kraken and drops them to 0.
        int[] raises = { 1, 5, 9, 14, 19 };
        for (int n = 1; n <= 24; n++)
        {
            Do("part");
            Assert.Equal(n == 24 ? 0 : raises.Count(r => r <= n), WantedLevel);
            Assert.Equal(n == 24 ? 1 : 0, Count("kraken woke up"));
        }
    }

    [Fact]
    public void BuildingCountsOnlyWhileVesselLives()
    {
        Do("building");
        Assert.Equal(1, Count("[DESTRUCTION #1] FACILITY / STRUCTURE DESTROYED"));
        Do("pod", "building");
        Assert.True(flight.buildings[1].IsDestroyed);
        Assert.Equal(0, TotalDestructions);
        Assert.Equal(1, Count("FACILITY"));
    }

    [Fact]
    public void CommandLostClearsEverything()
    {
        Do("part", "part");
        GameObject chaser = Chaser;
        Do("pod");
        Assert.Equal((0, 0), (WantedLevel, TotalDestructions));
        Assert.Empty(ActiveChasers);
        Assert.True(chaser == null);
        Assert.Equal(1, Count("L + RATIO"));
    }

    [Fact]
    public void CheatKeySetsOneStarKeepingDestructions()
    {
        Do("alt+/");
        Assert.Equal((1, 1, 1), (Count("fraud"), TotalDestructions, WantedLevel));
        Do("part", "alt+/");
        Assert.Equal((2, 1), (TotalDestructions, WantedLevel));
    }

    [Fact]
    public void FleetIsToppedUpAheadOfTheVessel()
    {
        // Raising one star at a time adds 1, 1, 2, 2 and 3 chasers, the nine YOU MUST DIE lines,
        // because the first chaser is kept.
        int[] fleet = { 1, 2, 4, 6, 9 };
        GameObject first = null;
        for (int level = 1; level <= 5; level++)
        {
            SetWantedLevel(level);
            first = first ?? Chaser;
            Assert.Equal(fleet[level - 1], ActiveChasers.Count);
            Assert.Equal(1, Count($"★ WANTED LEVEL: {level} STAR(S) TIME TO DIE ★"));
        }
        Assert.Same(first, Chaser);
        Assert.Equal(9, Count("YOU MUST DIE!"));
        // Every chaser starts 6000 m from the root at (0, 100, 0), along the vessel's +x velocity.
        Assert.All(ActiveChasers, c => Assert.Equal(new Vector3(6000, 100, 0), c.transform.position));
        Assert.All(ActiveChasers, c => Assert.Equal("MIBOMBO(Clone)", c.name));

        // With the vessel stopped and the first chaser destroyed, the top-up at 5 stars places the
        // replacement at (0, 100, 6000), 6000 m along +z instead.
        Fly(new Vector3());
        Object.Destroy(first);
        SetWantedLevel(5);
        Assert.Equal(9, ActiveChasers.Count(c => c != null));
        Assert.Equal(new Vector3(0, 100, 6000), ActiveChasers[8].transform.position);
    }

    [Fact]
    public void KrakenTearsTheVesselApart()
    {
        SetWantedLevel(2);
        Part[] parts = vessel.parts.ToArray();
        SetWantedLevel(6);
        Assert.Equal(1, Count("kraken woke up"));
        Assert.Empty(ActiveChasers);
        // Each part ends destroyed yet still readable, its rigidbody flung faster than 1000 m/s.
        Assert.All(parts, p => Assert.True(p == null && p.rb.velocity.magnitude > 1000));
        Assert.Equal(1, Count("ur soo ahh kraken cracked ur ahh"));
        Assert.Equal(0, WantedLevel);
    }

    [Fact]
    public void PursuitLeadsTheTargetFasterThanIt()
    {
        // After turn the vessel flies at (0, 0, -200), so a chaser leading it gains a negative z
        // velocity; once the target flies at 2500 m/s the chaser reaches 3500.
        Do("alt+/", "turn", "fly 2");
        Rigidbody rb = Chaser.GetComponent<Rigidbody>();
        Assert.Equal(3000, rb.velocity.magnitude, 0.5);
        Assert.True(rb.velocity.z < -100);
        Assert.Equal(2, flight.Sounds);
        Fly(new Vector3(0, 0, -2500));
        Do("fly 1");
        Assert.Equal(3500, rb.velocity.magnitude, 0.5);
        Do("shoot");
        Assert.Equal(0, flight.Sounds);
    }

    [Fact]
    public void ChaserTeleportsOnlyWhenFarOrTargetJumped()
    {
        Do("alt+/", "fly 1");
        float before = Distance;
        Do("fly 1");
        // 64 m per 0.02 s frame is a closing speed of 3200 m/s: the 3000 m/s chaser meeting the
        // 200 m/s vessel head on.
        Assert.Equal(before - 64, Distance, 0.5);
        // A 2500 m jump of the target, and then a chaser moved 30 km off, each bring the gap back
        // to 2900–3000 m, two teleports in all.
        foreach (Part p in vessel.parts) p.transform.position += new Vector3(0, 0, 2500);
        Do("fly 1");
        Assert.InRange(Distance, 2900, 3000);
        Chaser.transform.position += new Vector3(30000, 0, 0);
        Do("fly 1");
        Assert.InRange(Distance, 2900, 3000);
        Assert.Equal(2, Count("NOT THIS TIME BITCH"));
    }

    [Fact]
    public void EmpLocksControlsOnlyWhenNearAndTurning()
    {
        Do("alt+/", "fly 1", "turn", "fly 60");
        Assert.Equal(1, vessel.ctrlState.mainThrottle);
        Do("turn");
        // The second turn while near locks the controls, throttle 0 and SAS off; throttle and
        // pitch set again are back to 0 within 19 frames.
        Assert.Equal((0, false), (vessel.ctrlState.mainThrottle, vessel.ActionGroups[KSPActionGroup.SAS]));
        vessel.ctrlState.mainThrottle = vessel.ctrlState.pitch = 1;
        Do("fly 19");
        Assert.Equal((0, 0), (vessel.ctrlState.mainThrottle, vessel.ctrlState.pitch));
        Assert.Equal(1, Count("we now fair"));
    }

    [Fact]
    public void ContactKillsAPartOrDetonatesOnThePod()
    {
        Do("alt+/", "fly 1");
        Part tank = vessel.parts[5];
        // Moved 1010 m ahead along x, this tank is the first part the chaser reaches.
        tank.transform.position += new Vector3(1010, 0, 0);
        Do("fly 85");
        Assert.True(tank == null);
        Assert.Equal((1, 2), (ActiveChasers.Count, TotalDestructions));
        Do("fly 15");
        Assert.Equal(1, Count("target is now dead"));
    }

    [Fact]
    public void DetonationBlastsOneKilometre()
    {
        Part far = vessel.parts[29];
        // Only this part, moved 2000 m away, survives; the far building at (5000, 0, 3000) stays
        // standing and the crate at (900, 100, 300) is pushed toward +x.
        far.transform.position += new Vector3(0, 0, -2000);
        GameObject crate = new GameObject("crate");
        crate.transform.position = new Vector3(900, 100, 300);
        crate.AddComponent<Collider>();
        Rigidbody loose = crate.AddComponent<Rigidbody>();
        Do("alt+/", "fly 100");
        Assert.Equal(1, Count("target is now dead"));
        Assert.Equal(new[] { far }, vessel.parts);
        Assert.Empty(flight.parked.parts);
        Assert.Equal(new[] { true, true, false }, flight.buildings.Select(b => b.IsDestroyed));
        Assert.True(loose.velocity.x > 0);
        Assert.Empty(ActiveChasers);
        Assert.Equal(1, Count("fuck you"));
        Assert.Equal(0, flight.Sounds);
    }

    [Fact]
    public void ChaserGivesUpOnALostTarget()
    {
        Do("alt+/");
        // Removing the only ModuleCommand makes the vessel uncommandable; within one frame the
        // chasers are gone and their sounds stopped.
        Object.Destroy(vessel.rootPart.FindModuleImplementing<ModuleCommand>());
        Do("fly 1");
        Assert.Equal(1, Count("L + RATIO + GET KAMIKAZED + TOUCH GRASS"));
        Assert.Empty(ActiveChasers);
        Assert.Equal(0, flight.Sounds);
    }

    [Fact]
    public void ShotDownChaserCountsAsDestruction()
    {
        Do("alt+/");
        GameObject chaser = Chaser;
        Do("shoot");
        Assert.True(chaser == null);
        Assert.Empty(ActiveChasers);
        Assert.Equal(1, Count("WE LOOSING CONTROLL FUCK YOUUUUU"));
        // Two destructions: the one the cheat key adds and the shot-down chaser.
        Assert.Equal(2, TotalDestructions);
    }
}
