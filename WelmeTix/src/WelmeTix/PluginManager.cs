/*
 * Installs or refreshes the Aerofly FS 2 plugin DLL, shipped in the program's plugins folder,
 * inside the simulator's external_dll folder under My Documents. AddOrUpdatePlugin copies the DLL
 * when it is absent and overwrites it when the MD5 digests of the two files differ. Each install,
 * update and caught exception is reported through the static AddToLog_PM event.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WelmeTix
{
    public class PluginManager
    {
        #region Events (1)

        public static event TransferString AddToLog_PM;

        #endregion Events

        #region Methods (2)

        // Public Methods (2) 

        public void AddOrUpdatePlugin()
        {
            try
            {
                // Aerofly FS 2
                string folder = (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)) + "\\Aerofly FS 2\\external_dll";

                // Without the simulator's folder nothing is copied and nothing is logged.
                if (Directory.Exists(folder))
                {
                    // Taken from the program's own folder, whatever the working directory.
                    fileToPut = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"plugins\AFS2-SyvaNor-Wings.dll");
                    installedPlugin = folder + "\\" + @"AFS2-SyvaNor-Wings.dll";
                    if (!File.Exists(installedPlugin))
                    {
                        File.Copy(fileToPut, installedPlugin);
                        AddToLog_PM($"Aerofly FS 2 plugin added \nFile path {installedPlugin}", false, 0);
                    }
                    else
                    {
                        string md5installedPlugin = Md5HashString(installedPlugin);
                        string md5fileToPut = Md5HashString(fileToPut);

                        // Equal digests leave the installed file untouched, so a run with an
                        // unchanged shipped DLL does no copy and logs nothing.
                        if(md5installedPlugin != md5fileToPut)
                        {
                            File.Copy(fileToPut, installedPlugin, true);
                            AddToLog_PM($"Aerofly FS 2 plugin updated \nFile path {installedPlugin}", false, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog_PM(ex.Message, false, 0);
            }
        }

        public static string Md5HashString(string fileName)
        {
            // A missing file gives null rather than a digest.
            if (!File.Exists(fileName))
            {
                return null;
            }
            using (MD5CryptoServiceProvider checksum = new MD5CryptoServiceProvider())
            {
                byte[] data = File.ReadAllBytes(fileName);
                // Each hash byte becomes two lowercase hex digits, so MD5's 16 bytes give a
                // 32-character string.
                return string.Concat(checksum.ComputeHash(data).Select(b => b.ToString("x02")));
            }
        }

        #endregion Methods
        #region Fields (2)

        /// <summary>
        /// Both paths are set inside AddOrUpdatePlugin before they are read.
        /// </summary>
        private string fileToPut = "";
        private string installedPlugin = "";

        #endregion Fields
    }
}
