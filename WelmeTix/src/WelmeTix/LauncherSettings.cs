/*
 * Holds the launcher's options and per-game preset file names in memory, and saves them to and
 * loads them from one XML file whose full path is fixed when the object is built. SaveToFile
 * writes the logging, hidden-start and run-as flags and the five preset names as elements under
 * Launcher_Settings, each with a Value attribute. ReadFromFile reads the same element names back
 * into the properties. The two methods share only the property values and PathToFile, so an
 * element name changed in one must be changed in the other. Reading is tolerant: a missing or bad
 * element leaves a fallback value rather than failing the load.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;


namespace WelmeTix
{

    public class LauncherSettings
    {
        /// <summary>
        /// The path goes through the PathToFile setter at once, so a relative path is resolved
        /// against the current working directory at construction time. A null, empty or invalid
        /// path throws from here.
        /// </summary>
        public LauncherSettings(string path)
        {
            this.PathToFile = path;
        }

        /// <summary>
        /// Defaults to true, and ReadFromFile also falls back to true when the Enable_Log element
        /// is missing, repeated or unparsable.
        /// </summary>
        public bool EnableLogging { get; set; } = true;

        public bool DebugMode = false;

        string pathToFile;

        /// <summary>
        /// Holds the result of Path.GetFullPath; the save builds its temporary name from it by
        /// appending .tmp, so settings.xml is first written as settings.xml.tmp.
        /// </summary>
        public string PathToFile {
            get { return pathToFile; } 
            set {
                try
                {
                    pathToFile = System.IO.Path.GetFullPath(value);
                }
                catch (Exception)
                {
                    // Any exception from GetFullPath reaches the caller unchanged, and pathToFile
                    // keeps its previous value.
                    throw;
                }
            } 
        }

        /// <summary>
        /// Written as an XML comment ahead of the root element on each save; ReadFromFile never
        /// reads it back, so a change here shows only in newly saved files.
        /// </summary>
        public string Comment { get; set; } = "In order changes to take effect please restart SyvaNor Launcher";

        /// <summary>
        /// Each default is the text of the matching Wings.Games value plus .xml. ReadFromFile
        /// repeats these same expressions as its fallbacks, so a changed default must be changed
        /// there as well.
        /// </summary>
        public string Falcon_BMSpresetFile { get; set;} = Wings.Games.Falcon_BMS.ToString() + ".xml";
        public string Aerofly_FS_2presetFile { get; set;} = Wings.Games.Aerofly_FS_2.ToString() + ".xml";
        public string War_Thunder_Aviation_presetFile { get; set;} = Wings.Games.War_Thunder_Aviation.ToString() + ".xml";
        public string IL2_Great_Battles_presetFile { get; set; } = Wings.Games.IL_2_Great_Battles.ToString() + ".xml";
        public string Condor_2_presetFile { get; set; } = Wings.Games.Condor_2.ToString() + ".xml";

        /// <summary>
        /// Unlike EnableLogging, a failed read leaves StartHidden and RunAs at whatever value they
        /// held before the call.
        /// </summary>
        public bool StartHidden { get; set; } = false;

        public bool RunAs { get; set; }

        /// <summary>
        /// Returns true only after the new XML has replaced, or become, the settings file. A
        /// failure while saving or swapping the files returns false, but an exception while
        /// creating the .tmp file is not caught here and reaches the caller.
        /// </summary>
        public bool SaveToFile()
        {
           
            // The new file replaces any existing one, so any element this method does not write is
            // lost. It is written beside the old one first, which stays as it was if the save fails.
            FileStream FS = new FileStream(PathToFile + ".tmp", FileMode.Create);
            if(FS != null)
            {
                // Booleans are stored with bool.ToString, giving a Value of True or False, which
                // Convert.ToBoolean in ReadFromFile parses back without regard to letter case.
                XDocument doc = new XDocument(
                           new XComment(Comment),
                           new XElement("Launcher_Settings",
                                    new XElement("Enable_Log",
                                                             new XAttribute("Value", EnableLogging.ToString())
                                                             ),
                                    new XElement("Start_Hidden",
                                                              new XAttribute("Value", StartHidden.ToString())
                                                              ),
                                    new XElement("Run_as_Administrator",
                                                              new XAttribute("Value", RunAs.ToString())
                                                              ),
                                    new XElement("Falcon_BMS_Preset_File",
                                                            new XAttribute("Value", Falcon_BMSpresetFile)
                                                            ),
                                    new XElement("Aerofly_FS_2_Preset_File",
                                                            new XAttribute("Value", Aerofly_FS_2presetFile)
                                                            ),
                                    new XElement("War_Thunder_Aviation_Preset_File",
                                                            new XAttribute("Value", War_Thunder_Aviation_presetFile)
                                                            ),
                                    new XElement("IL2_Great_Battles_Preset_File",
                                                            new XAttribute("Value", IL2_Great_Battles_presetFile)
                                                            ),
                                        new XElement("Condor_2_Preset_File",
                                                                new XAttribute("Value", Condor_2_presetFile)
                                                                )

                                    )
                            );

                try
                {
                    doc.Save(FS);
                    // The stream must be closed before the file can be replaced or moved, because
                    // the open handle on the .tmp file would block both. The later Close in
                    // finally then has no further effect.
                    FS.Close();
                    // File.Replace needs an existing destination and the two-argument File.Move
                    // fails when one exists, hence the check. Passing null as the backup name
                    // keeps no copy of the old settings.
                    if (File.Exists(PathToFile)) File.Replace(PathToFile + ".tmp", PathToFile, null);
                    else File.Move(PathToFile + ".tmp", PathToFile);
                    return true;
                }
                catch (Exception)
                {                   
                    // Reached when saving or swapping fails. The .tmp file may then remain on disk
                    // beside the untouched settings file, and the next save truncates it through
                    // FileMode.Create.
                    return false;
                }
                finally
                {
                    FS.Close();
                }

            }

            return false;
        }

        /// <summary>
        /// Returns true once the file opens and parses as XML, even if some or all expected
        /// elements are missing. False means the file is absent, cannot be opened or is not
        /// well-formed XML, and in that case no property has been changed.
        /// </summary>
        public bool ReadFromFile()
        {

            if (System.IO.File.Exists(PathToFile))
            {

                try
                {
                    // Opened for reading only, so a read-only file loads too, and closed when this
                    // block is left, on success or failure.
                    using FileStream FS = new FileStream(PathToFile, FileMode.Open, FileAccess.Read);
                    if (FS != null)
                    {                       

                        XDocument settingsXML = XDocument.Load(FS);

                        // Descendants matches the element at any depth under the root, not only
                        // direct children, and elements without a Value attribute are skipped. The
                        // query is lazy, so Convert.ToBoolean runs inside Single below and its
                        // FormatException is caught there.
                        var enable_log = (from c in settingsXML.Root.Descendants("Enable_Log")
                                          where c.Attribute("Value") != null
                                          select new
                                          {
                                              res = Convert.ToBoolean(c.Attribute("Value").Value)
                                          }).Select(b => b.res);

                        try
                        {
                            // Single throws when no element or more than one matches, or when the
                            // text is not true or false; for example, a Value of yes falls to the
                            // catch and logging stays on.
                            this.EnableLogging = enable_log.Single();
                        }
                        catch (Exception)
                        {
                            this.EnableLogging = true;
                        }

                        var start_hidden = (from c in settingsXML.Root.Descendants("Start_Hidden")
                                            where c.Attribute("Value") != null
                                            select new
                                            {
                                                res = Convert.ToBoolean(c.Attribute("Value").Value)
                                            }).Select(b => b.res);

                        try
                        {
                            // Here and for RunAs the catch is empty, so a missing, repeated or bad
                            // element keeps the value the property had before this call rather
                            // than a fixed default.
                            this.StartHidden = start_hidden.Single();
                        }
                        catch (Exception)
                        {

                        }
                        var runas = (from c in settingsXML.Root.Descendants("Run_as_Administrator")
                                     where c.Attribute("Value") != null
                                     select new
                                     {
                                         res = Convert.ToBoolean(c.Attribute("Value").Value)
                                     }).Select(b => b.res);

                        try
                        {
                            this.RunAs = runas.Single();
                        }
                        catch (Exception)
                        {

                        }

                        // Preset names are taken as raw text without parsing, so any string is
                        // accepted; only a missing or repeated element triggers the fallback.
                        var falconBmsPresetFile = (from c in settingsXML.Root.Descendants("Falcon_BMS_Preset_File")
                                         where c.Attribute("Value") != null
                                         select new
                                         {
                                             res = c.Attribute("Value").Value
                                         }).Select(b => b.res);

                        try
                        {
                            this.Falcon_BMSpresetFile = falconBmsPresetFile.Single();
                        }
                        catch (Exception)
                        {
                            // Restores the same default name the property initializer gives,
                            // keeping a fresh object and a failed read in agreement.
                            this.Falcon_BMSpresetFile = Wings.Games.Falcon_BMS.ToString() + ".xml";
                        }

                        var aeroflyFs2PresetFile = (from c in settingsXML.Root.Descendants("Aerofly_FS_2_Preset_File")
                                                    where c.Attribute("Value") != null
                                                    select new
                                       {
                                           res = c.Attribute("Value").Value
                                       }).Select(b => b.res);

                        try
                        {
                            this.Aerofly_FS_2presetFile = aeroflyFs2PresetFile.Single();
                        }
                        catch (Exception)
                        {
                            this.Aerofly_FS_2presetFile = Wings.Games.Aerofly_FS_2.ToString() + ".xml";
                      }

                        var warThunderAviationPresetFile = (from c in settingsXML.Root.Descendants("War_Thunder_Aviation_Preset_File")
                                                      where c.Attribute("Value") != null
                                                      select new
                                                      {
                                                          res = c.Attribute("Value").Value
                                                      }).Select(b => b.res);

                        try
                        {
                            this.War_Thunder_Aviation_presetFile = warThunderAviationPresetFile.Single();
                        }
                        catch (Exception)
                        {
                            this.War_Thunder_Aviation_presetFile = Wings.Games.War_Thunder_Aviation.ToString() + ".xml";
                        }

                        var il2GreatBattlesPresetFile = (from c in settingsXML.Root.Descendants("IL2_Great_Battles_Preset_File")
                                                              where c.Attribute("Value") != null
                                                            select new
                                                            {
                                                                res = c.Attribute("Value").Value
                                                            }).Select(b => b.res);

                        try
                        {
                            this.IL2_Great_Battles_presetFile = il2GreatBattlesPresetFile.Single();
                        }
                        catch (Exception)
                        {
                            this.IL2_Great_Battles_presetFile = Wings.Games.IL_2_Great_Battles.ToString() + ".xml";
                        }

                        var condor2PresetFile = (from c in settingsXML.Root.Descendants("Condor_2_Preset_File")
                                                            where c.Attribute("Value") != null
                                                            select new
                                                            {
                                                                res = c.Attribute("Value").Value
                                                            }).Select(b => b.res);

                        try
                        {
                            this.Condor_2_presetFile = condor2PresetFile.Single();
                        }
                        catch (Exception)
                        {
                            this.Condor_2_presetFile = Wings.Games.Condor_2.ToString() + ".xml";
                        }


                        // Closes the handle before returning; the using declaration disposes the
                        // stream again when the block ends, which has no further effect.
                        FS.Close();
                        return true;
                    }

                    return false;
                }
                catch (Exception)
                {

                    return false;
                }
            }

            return false;
        }
    }
}
