// Boots the game as the start program does and drives it with the same calls its commands make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static string dataDir;

    // Each test runs with the game and the stand-ins loaded afresh, as in a new process:
    // a test starts with `if (Game.Fresh(this)) return;` (true once it has run so).
    public static bool Fresh(object test, [CallerMemberName] string name = null)
    {
        // Inside a FreshContext this assembly has a load context of its own, so the test body
        // runs; from the default context the test reruns itself there and the caller skips the
        // body.
        if (AssemblyLoadContext.GetLoadContext(typeof(Game).Assembly) != AssemblyLoadContext.Default) return false;
        RunFresh(test.GetType(), name);
        return true;
    }

    // runs a public method of a test class in a new process state
    public static void RunFresh(Type type, string method, params object[] args)
    {
        // Statics of the game live in the assemblies loaded here, so every run starts from their
        // initial values.
        FreshContext context = new FreshContext();
        try
        {
            // Looked up by full name, because the Type passed in belongs to the default context
            // and is a different type from the one loaded here.
            Type t = context.LoadFromAssemblyPath(typeof(Game).Assembly.Location).GetType(type.FullName);
            t.GetMethod(method).Invoke(Activator.CreateInstance(t), args);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the test's own exception with its stack, so the runner reports the failed
            // assertion and not the reflection wrapper.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            // In finally, so a failing test still unloads and leaves no state for the next one.
            context.Unload();
        }
    }

    class FreshContext : AssemblyLoadContext
    {
        /// <summary>
        /// Collectible, which Unload requires.
        /// </summary>
        public FreshContext() : base(true)
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            // Only these three load afresh; returning null hands every other assembly, xUnit
            // included, to the default context, so assertion types stay shared with the runner.
            return (name.Name == "PocketTrains" || name.Name == "Stubs" || name.Name == "PocketTrains.Tests") ? LoadFromAssemblyPath(file) : null;
        }
    }

    public static void Boot(string dir = null)
    {
        // A new save directory per boot unless one is given; passing the same directory again lets
        // a later run load the same save.
        dataDir = dir ?? Path.Combine(Path.GetTempPath(), "pt-test-" + Guid.NewGuid().ToString("N"));
        UnityPlayer.Boot(dataDir);
        GameObject scene = new GameObject("Futile");
        scene.AddComponent<Futile>();
        scene.AddComponent<TRGame>();
        Frames(2);
    }

    // A player past the tutorial, back at the first train.
    public static void BootPastTutorial(string dir = null)
    {
        Boot(dir);
        TRTutorial.CompleteAll();
        TRGame.viewTrain(TRPlayer.trains[0]);
        Frames(2);
    }

    public static void Frames(int n = 1)
    {
        for (int i = 0; i < n; i++) UnityPlayer.Frame();
        // Any error the player logged during these frames fails the test.
        Assert.Empty(UnityPlayer.errors);
    }

    public static void Settle()
    {
        Frames(40);
    }

    public static Vector2 Pixels(float x, float y)
    {
        // Screen points have their origin at the centre, pixels at the bottom left: with halfWidth
        // 240, halfHeight 160 and displayScale 2, point (0, 0) is pixel (480, 320).
        return new Vector2((x + Futile.screen.halfWidth) * Futile.displayScale, (y + Futile.screen.halfHeight) * Futile.displayScale);
    }

    public static void Tap(float x, float y)
    {
        // Press and release fall in separate frames, so the game sees both phases.
        UnityPlayer.Touch(Pixels(x, y), TouchPhase.Began);
        Frames();
        UnityPlayer.Touch(Pixels(x, y), TouchPhase.Ended);
        Frames();
        Settle();
    }

    public static void Tap(string name)
    {
        Vector2 p;
        // The failure lists every line on screen.
        Assert.True(FScreenDump.Find(name, out p), "nothing named " + name + " on screen:\n" + string.Join("\n", Screen()));
        Tap(p.x, p.y);
    }

    public static void Drag(float x1, float y1, float x2, float y2)
    {
        UnityPlayer.Touch(Pixels(x1, y1), TouchPhase.Began);
        Frames();
        // Five moves at fifths of the way: from x 60 to -60 they land at 36, 12, -12, -36 and -60.
        for (int i = 1; i <= 5; i++)
        {
            UnityPlayer.Touch(Pixels(x1 + (x2 - x1) * i / 5, y1 + (y2 - y1) * i / 5), TouchPhase.Moved);
            Frames();
        }
        UnityPlayer.Touch(Pixels(x2, y2), TouchPhase.Ended);
        Frames();
        Settle();
    }

    public static void Key(KeyCode k)
    {
        UnityPlayer.KeyDown(k);
        Frames();
        Settle();
    }

    public static void Type(string text)
    {
        UnityPlayer.Type(text);
        Frames(2);
    }

    public static void Pause(bool pause)
    {
        UnityPlayer.Send("OnApplicationPause", pause);
        Frames();
    }

    public static List<string> Screen()
    {
        return FScreenDump.Describe();
    }

    // some visible label holds the text
    public static bool Shows(string text)
    {
        return Screen().Exists(l => l.StartsWith("  label") && l.Contains(text));
    }

    // the instruction the tutorial shows, if any
    public static string TutorialText()
    {
        List<string> screen = Screen();
        int i = screen.IndexOf("stage tutorial");
        // Only labels after the tutorial stage line count, so HUD labels above it cannot match.
        return (i < 0) ? null : screen.GetRange(i, screen.Count - i).Find(l => l.StartsWith("  label"));
    }

    public static string DialogText()
    {
        TRDialog d = TRDialogQueue.currentDialog();
        // Null means no dialog; an empty string means a dialog with no text label.
        if (d == null) return null;
        for (int i = 0; i < d.GetChildCount(); i++)
        {
            FLabel l = d.GetChildAt(i) as FLabel;
            if (l != null && l.text.Length > 0) return l.text.Replace("\n", " ");
        }
        return string.Empty;
    }

    // taps a button of the dialog up now
    public static void Answer(string button)
    {
        Assert.NotNull(TRDialogQueue.currentDialog());
        Settle();
        Tap(button);
    }

    public static TRTrainInfo Train(int i = 0)
    {
        return TRPlayer.trains[i];
    }

    // sends the train from the city it is in through the cities given, leaving now
    public static TRTrip Send(TRTrainInfo t, params int[] cities)
    {
        TRTrip trip = new TRTrip();
        trip.trainID = t.trainID;
        // The new trip starts where the current trip ends, before any leg is added.
        trip.startCityID = trip.endCityID = t.trip.endCityID;
        foreach (int c in cities) Assert.True(trip.addLeg(c));
        trip.startTime = DateTime.Now;
        // The end time depends on the start and the legs, so it is set after both.
        trip.updateEndTime();
        t.trip = trip;
        return trip;
    }

    // the trip ended a second ago
    public static void EndTrip(TRTrainInfo t)
    {
        // The length is kept: a 30-minute trip becomes one that started 30 minutes and one second
        // ago.
        TimeSpan length = t.trip.endTime - t.trip.startTime;
        t.trip.endTime = DateTime.Now.AddSeconds(-1);
        t.trip.startTime = t.trip.endTime - length;
    }
}
