/*
 * Polls running processes on a timer to decide which flight game is active, stores it in
 * GameRunning and raises the static Checked event after each poll. Process names are tried in a
 * fixed order, and the first match wins. Otherwise ForcedGameMode from the shared settings
 * applies, and only if that is None are "launcher" windows checked by title.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace Wings
{
    public class GameChecker
    {
        public GameChecker(AppSettings common, int time= 2000)
        {
            // The interval is in milliseconds, so the default polls every two seconds; setting
            // Enabled starts the timer at once.
            checkerTimer = new Timer(time);
            checkerTimer.Enabled= true;
            checkerTimer.Elapsed += CheckerTimer_Elapsed;
            commonSettings= common;
            // Seeds the value from settings so it is set before the first tick.
            GameRunning= commonSettings.ForcedGameMode;
        }

        public Games GameRunning
        {
            get;
            set;
        }

        public static event EventHandler Checked;


        /// <summary>
        /// The timer has no synchronizing object, so this runs on a thread-pool thread, and so do
        /// the Checked handlers.
        /// </summary>
        private void CheckerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Process.GetProcessesByName("Falcon BMS").Length > 0)
            {
                GameRunning = Games.Falcon_BMS;
            }
            else if (Process.GetProcessesByName("Hub").Length > 0)
            {
                GameRunning = Games.Falcon_BMS;
            }
            else if (Process.GetProcessesByName("aces").Length > 0)
            {
                GameRunning = Games.War_Thunder_Aviation;
            }
            else if(Process.GetProcessesByName("aerofly_fs_2").Length >0)
            {
                GameRunning = Games.Aerofly_FS_2;
            }
			else if (Process.GetProcessesByName("Il-2").Length > 0)
			{
				GameRunning = Games.IL_2_Great_Battles;
			}
            else if(Process.GetProcessesByName("Condor").Length > 0)
            {
                GameRunning= Games.Condor_2;
            }
			else
            {
                GameRunning= commonSettings.ForcedGameMode;
            }

            // This is reached only when no game process matched and the forced mode is None; the
            // first launcher whose title matches ends the loop.
            if(GameRunning == Games.None)
            {
				if (Process.GetProcessesByName("launcher").Length > 0)
				{
					foreach (Process launcher in Process.GetProcessesByName("launcher"))
					{
						if (launcher.MainWindowTitle == "IL-2 Game Launcher")
						{
							GameRunning = Games.IL_2_Great_Battles;
							break;
						}
						if (launcher.MainWindowTitle.StartsWith("War Thunder"))
						{
                            GameRunning = Games.War_Thunder_Aviation;
                            break;
                        }
					}
				}
			}
			Checked.Invoke(sender, e);
        }

        public void SetTimerInerval(int newInterval) 
        {
            checkerTimer.Interval= newInterval;            
        }

        public void StopChecker()
        { 
            checkerTimer.Stop();
        }

        private Timer checkerTimer;
        private AppSettings commonSettings;

        public static string SettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SyvaNor-Wings";
    }
}

namespace WelmeTix
{
    public delegate void TransferString(string str, bool forced = false, int colorCode = 0);
}
