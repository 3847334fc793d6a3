/*
 * Checks that the game checker reports the higher-ranked running game and falls back to the forced
 * mode once none runs. Fake games are copies of sleep named like the games, started in turn and
 * then killed, while the static Checked event counts passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Wings;
using Xunit;

namespace Suite.Tests
{
    public class GameCheckerTests
    {
        /// <summary>Starts a copy of sleep under the name of a game's process.</summary>
        private static Process Game(string name)
        {
            // A fresh random folder lets the copy carry the exact game name without clashing with
            // other runs.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.Copy("/bin/sleep", Path.Combine(folder, name));
            // Waiting for chmod keeps the start below from racing the permission change.
            Process.Start("chmod", "+x \"" + Path.Combine(folder, name) + "\"").WaitForExit();
            return Process.Start(Path.Combine(folder, name), "60");
        }

        [Fact]
        public void RunningGameIsDetectedEarlierInTheOrderFirstElseTheForcedMode()
        {
            var settings = new AppSettings(Path.Combine(Path.GetTempPath(), "forced.xml")) { ForcedGameMode = Games.Aerofly_FS_2 };
            var checker = new GameChecker(settings, 100);
            int checks = 0;
            EventHandler counted = (sender, e) => checks++;
            GameChecker.Checked += counted;
            var games = new List<Process>();
            try
            {
                games.Add(Game("Condor"));
                DeviceStandIn.WaitUntil(() => checker.GameRunning == Games.Condor_2, "Condor not detected");
                games.Add(Game("Il-2"));
                // With both games running, the one started second must be reported, so it ranks
                // ahead of the first in the checker's order.
                DeviceStandIn.WaitUntil(() => checker.GameRunning == Games.IL_2_Great_Battles, "Il-2 does not win over Condor");
                games.ForEach(g => { g.Kill(); g.WaitForExit(); });
                DeviceStandIn.WaitUntil(() => checker.GameRunning == Games.Aerofly_FS_2, "the forced mode is not taken");
                Assert.True(checks > 0);
            }
            finally
            {
                checker.StopChecker();
                // Checked is static, so the handler is removed here to keep it from outliving this
                // test.
                GameChecker.Checked -= counted;
                games.ForEach(g => { if (!g.HasExited) g.Kill(); });
            }
        }
    }
}
