/*
 * Prints the result of each ForceFeel call in turn, with steps paced by the device.
 * OnPlayCompleted releases a semaphore, and the main flow waits on it once for each play it
 * expects. If Open fails, the program returns 1 before anything else runs. The effect file is read
 * from the program's own folder.
 */
using System;
using System.IO;
using System.Threading;
using ForceFeel;

namespace ForceFeelExample
{
    /// <summary>
    /// One short run of the ForceFeel library against the device: a cached effect played twice, a
    /// vibration with its gain changed, the audio mode, then stop and close.
    /// </summary>
    class Program
    {
        static int Main()
        {
            var completed = new Semaphore(0, 100);
            var forceFeel = new ForceFeel_Class(true);
            forceFeel.OnPlayCompleted += (sender, id) => { Console.WriteLine("OnPlayCompleted: effect " + id); completed.Release(); };
            forceFeel.OnSettingsUpdated += (sender, audioMode, intensity) => Console.WriteLine("OnSettingsUpdated: audio mode " + audioMode + ", intensity " + intensity);

            bool opened = forceFeel.Open();
            Console.WriteLine("Open: " + opened);
            if (!opened) return 1;

            string effectFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "effect.xml");
            Console.WriteLine("AddEffectFromFileInEffectsCache: " + forceFeel.AddEffectFromFileInEffectsCache(effectFile, 1));
            Console.WriteLine("PlayEffectFromEffectsCache(1, 2): " + forceFeel.PlayEffectFromEffectsCache(1, 2));
            // One wait for each of the two plays asked for above, up to 5 s each. WaitOne's result
            // is ignored, so a lost completion only delays the run.
            completed.WaitOne(5000);
            completed.WaitOne(5000);

            Console.WriteLine("PlayVibration: " + forceFeel.PlayVibration(0x0404, false, new uint[] { 0, 300, 300 }, new uint[] { 0, 200, 50 }, 5, ""));
            Thread.Sleep(200);
            // Id 5 is the id given to PlayVibration. The 200 ms sleep lets that vibration start
            // before its gain changes.
            Console.WriteLine("SetEffectGain(5, 50): " + forceFeel.SetEffectGain(5, 50));
            completed.WaitOne(5000);

            forceFeel.SetAudioMode(false);
            Console.WriteLine("SetAudioMode(false)");
            Thread.Sleep(1000);
            forceFeel.StopVibration();
            Console.WriteLine("StopVibration");
            Console.WriteLine("Close: " + forceFeel.Close());
            return 0;
        }
    }
}
