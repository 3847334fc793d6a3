/*
 * Keeps one preset of application settings in memory and stores it as an XML document. The root
 * App_Settings element has one child element per setting, and each child holds its text in a Value
 * attribute, except the channel count, which uses a Number attribute. The constructor takes a
 * preset path and fills in the defaults that property initializers leave out; ReadFromFile then
 * lays any values found in the file over the current ones, and SaveToFile writes the current
 * values back through a temporary file. Both methods rely on PathToFile and on the same element
 * names, so a setting survives a save-and-load round trip only when the name written matches the
 * name read. Within this class only the G_ForceInvertedRoll setter raises PropertyChanged; every
 * other property changes silently.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Wings
{
    /// <summary>
    /// The class implements INotifyPropertyChanged, but bindings get change notices for one
    /// property only, G_ForceInvertedRoll. A view bound to any other property must re-read it after
    /// ReadFromFile or any other assignment, because nothing here announces those changes.
    /// </summary>
    public class AppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// DebugMode and CurrentGame are plain public fields with no element in SaveToFile or
        /// ReadFromFile. They exist only for the life of the object and start at their type
        /// defaults each time a new instance is built.
        /// </summary>
        public bool DebugMode;
        public Games CurrentGame;
        /// <summary>
        /// The constructor sets both postponed message fields to empty strings. Neither is written
        /// to or read from the preset file, so they hold in-memory text only.
        /// </summary>
        public string PostponedMessageAUD;
        public string PostponedMessageJS;
        /// <summary>
        /// Backing store for PathToFile, always holding the absolute form of the last path accepted
        /// by the setter. SaveToFile and ReadFromFile both go through the property, so they open
        /// the same location.
        /// </summary>
        private string pathToFile;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing. The event is raised on the
        /// calling thread, so a handler that touches UI must be safe to run on whatever thread
        /// assigned the property.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setting the path also derives PresetName, so the two always describe the same file after
        /// a successful set. Both SaveToFile and ReadFromFile build their file names from this
        /// value, and SaveToFile appends ".tmp" to it for the temporary file.
        /// </summary>
        public string PathToFile
        {
            get => pathToFile;
            set
            {
                try
                {
                    // PresetName takes the file name without its folder or last extension; for
                    // example "presets/race.xml" gives "race" and "race.v2.xml" gives "race.v2".
                    // It is assigned before the full path is resolved, so if GetFullPath throws,
                    // PresetName already shows the new name while pathToFile keeps the old path.
                    PresetName = Path.GetFileNameWithoutExtension(value);
                    // A relative path is resolved against the current working directory at the
                    // moment of assignment. A later change of working directory therefore does not
                    // move the preset; the stored absolute path stays fixed until the property is
                    // set again.
                    pathToFile = Path.GetFullPath(value);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Offset is written as integer text in the Offset_ element and read back with
        /// Convert.ToInt32. If that element is missing, duplicated or not a valid Int32,
        /// ReadFromFile keeps whatever value the object already holds, which on a fresh instance is
        /// this initializer.
        /// </summary>
        public int Offset { get; set; } = - 700090316;
        /// <summary>
        /// The three Prst strings are copied to and from their elements verbatim, with no
        /// conversion or checking. A file that lacks one of them leaves the current text in place,
        /// so these initializers are what a fresh instance saves.
        /// </summary>
        public string Prst1 { get; set; } = "TI5TZ4aSaysELdku";
        public string Prst2 { get; set; } = "tFD1nnuE8sDtjCof";
        public string Prst3 { get; set; } = "/KCWhg2HynNdxT6NoeGJfnAjEOPAKn0IFbBxOY1u5i4mK91x5SFoH56T95m9BY3b";
        /// <summary>
        /// Read-only to callers; only the PathToFile setter changes it, so it always follows the
        /// path rather than anything inside the file.
        /// </summary>
        public string PresetName { get; private set; }
        /// <summary>
        /// SaveToFile writes Comment as an XML comment node placed before the root element.
        /// ReadFromFile never reads that node back, so loading a preset leaves this property as it
        /// was. It must not be null, because XComment rejects a null value.
        /// </summary>
        public string Comment { get; set; } = "";
        /// <summary>
        /// Email and Key are stored as raw attribute text. Like every other string that SaveToFile
        /// writes into an attribute, they must be non-null, because XAttribute rejects a null value
        /// and the save would throw before anything is written to disk.
        /// </summary>
        public string Email { get; set; } = "";
        public string Key { get; set; } = "";
        public bool EnableLogging    { get; set; }
        
        /// <summary>
        /// Network has no initializer; the constructor gives it its starting value. If the Network_
        /// element is missing or repeated, ReadFromFile keeps the current value instead of clearing
        /// it, so SaveToFile never meets a null here unless a caller assigns one.
        /// </summary>
        public string Network     { get; set; }
        public bool EnableASIOaudio { get; set; }
        public string SelectedAudioDeviceId { get; set; } = "";
        /// <summary>
        /// The channel count is persisted in a Number attribute rather than Value. On load it is
        /// capped at 6, and it falls back to 2 when the attribute is absent, repeated or not a
        /// valid 16-bit integer.
        /// </summary>
        public int SelectedMaxAudioChannels { get; set; } = 2;
        public bool EnableCompressor { get; set; }
        /// <summary>
        /// The compressor values are floats with no initializer; the constructor sets them to 0.5
        /// and 0.15. Unlike the sliders they are written and parsed using the current culture on
        /// both sides, without going through stringToDouble.
        /// </summary>
        public float CompressorThreshold { get; set; }
        public float CompressorFactor { get; set; }

        /// <summary>
        /// ShowDeactivate is not persisted. Deactivated is saved and loaded through the
        /// Deactivated_ element, and keeps its current value when that element cannot be read.
        /// </summary>
        public bool ShowDeactivate { get; set; }
        public bool Deactivated { get; set; }
        /// <summary>
        /// Num is an int, but ReadFromFile parses it as a 16-bit integer. For example, a stored
        /// "40000" overflows the parse and Num becomes 0.
        /// </summary>
        public int Num  { get; set; }

        /// <summary>
        /// Persisted as the Realteus_A element. Like the other flags that have no explicit
        /// fallback, it keeps its current value when the element is missing or not a valid boolean.
        /// </summary>
        public bool RealteusA { get; set; }

        /// <summary>
        /// The constructor turns EnableJetSeat on; the other enable flags start false. On load,
        /// each one keeps its current value if its element cannot be read.
        /// </summary>
        public bool EnableJetSeat { get; set; }
        public bool EnableJetSeatRace { get; set; }
        public bool EnableAudio { get; set; }
        public bool EnableForcefeel { get; set; }

        /// <summary>
        /// The sensor device ids are stored as raw text in the Sensor_Selected_Audio_Device_In and
        /// Sensor_Selected_Audio_Device_Out elements. They start as empty strings, so they are
        /// never null when saved.
        /// </summary>
        public string Snsr_SelectedAudioDeviceInId { get; set; } = "";
        public string Snsr_SelectedAudioDeviceOutId { get; set; } = "";

        /// <summary>
        /// The numbered sliders start at 50, except Slider_11_1, Slider_16_1 and Slider_17_1, which
        /// start at 100. On a failed read ReadFromFile assigns these same numbers, so a missing
        /// element gives the same result as a new instance.
        /// </summary>
        public double Slider_0_1 { get; set; } = 50;
        public double Slider_0_2 { get; set; } = 50;
        public double Slider_1_1 { get; set; } = 50;
        public double Slider_1_2 { get; set; } = 50;
        public double Slider_2_1 { get; set; } = 50;
        public double Slider_2_2 { get; set; } = 50;
        public double Slider_3_1 { get; set; } = 50;
        public double Slider_3_2 { get; set; } = 50;
        public double Slider_4_1 { get; set; } = 50;
        public double Slider_4_2 { get; set; } = 50;
        public double Slider_5_1 { get; set; } = 50;
        public double Slider_5_2 { get; set; } = 50;

        public double Slider_10_1 { get; set; } = 50;
        public double Slider_10_2 { get; set; } = 50;
        public double Slider_11_1 { get; set; } = 100;
        public double Slider_11_2 { get; set; } = 50;
        public double Slider_12_1 { get; set; } = 50;
        public double Slider_12_2 { get; set; } = 50;
        public double Slider_13_1 { get; set; } = 50;
        public double Slider_13_2 { get; set; } = 50;
        public double Slider_14_1 { get; set; } = 50;
        public double Slider_14_2 { get; set; } = 50;
        public double Slider_15_1 { get; set; } = 50;
        public double Slider_15_2 { get; set; } = 50;
        public double Slider_16_1 { get; set; } = 100;
        public double Slider_16_2 { get; set; } = 50;
        public double Slider_17_1 { get; set; } = 100;

        /// <summary>
        /// FxEnabled0 and FxEnabled17 start false and the rest start true. When an FxEnabled_N
        /// element is missing or invalid, the flag keeps its current value rather than being reset
        /// to these initializers.
        /// </summary>
        public bool   FxEnabled0            { get; set; }
        public bool   FxEnabled1            { get; set; } = true;
        public bool   FxEnabled2            { get; set; } = true;
        public bool   FxEnabled3            { get; set; } = true;
        public bool   FxEnabled4            { get; set; } = true;
        public bool   FxEnabled5            { get; set; } = true;
        public bool   FxEnabled10           { get; set; } = true;
        public bool   FxEnabled11           { get; set; } = true;
        public bool   FxEnabled12           { get; set; } = true;
        public bool   FxEnabled13           { get; set; } = true;
        public bool   FxEnabled14           { get; set; } = true;
        public bool   FxEnabled15           { get; set; } = true;
        public bool   FxEnabled16           { get; set; } = true;
        public bool   FxEnabled17           { get; set; }
        /// <summary>
        /// BMScbox1 is the one checkbox that ReadFromFile resets to true when its element cannot be
        /// read. BMScbox2, MPPcbox1 and MPRcbox1 keep their current values instead.
        /// </summary>
        public bool BMScbox1 { get; set; } = true;
        public bool BMScbox2                { get; set; }
        public bool MPPcbox1  { get; set; }
        public bool MPRcbox1  { get; set; }
        /// <summary>
        /// FxBmsEnabled1 starts true and keeps its current value on a failed read. FxMppEnabled and
        /// FxMprEnabled start false and are stored as FxMpp_Enabled and FxMpr_Enabled.
        /// </summary>
        public bool FxBmsEnabled1  { get; set; } = true;
        public bool FxMppEnabled  { get; set; }
        public bool FxMprEnabled { get; set; }
        public double Slider_BMS_1_1        { get; set; } = 50; //Ferrector Mid
        public double Slider_BMS_1_2        { get; set; } = 50; // Ferrector power
        public double Slider_BMS_2_1        { get; set; } = 20; //ABfilter mid
        public double Slider_BMS_2_2        { get; set; } = 8000; //ABfilter Crit

        /// <summary>
        /// The iR sliders are stored under their own names and fall back to 50 when their elements
        /// cannot be read.
        /// </summary>
        public double Slider_iR_1_1         { get; set; } = 50;
        public double Slider_iR_1_2         { get; set; } = 50;

        /// <summary>
        /// The MPP and MPR sliders are stored under element names that differ from the property
        /// names: Slider_MP_P_1_x and Slider_MP_R_1_x. Any rename must change SaveToFile and
        /// ReadFromFile together, or the value stops loading.
        /// </summary>
        public double Slider_MPP_1_1        { get; set; } = 50; // Force Feedback RPM factor
        public double Slider_MPP_1_2        { get; set; } = 50; // Force Feedback Dynawings Scale
        /// <summary>
        /// With no initializer this starts at 0 on a new instance, but ReadFromFile sets 0.1 when
        /// its element cannot be read. The same split applies to Slider_MPR_1_3, so a missing
        /// element gives a different value from a fresh object.
        /// </summary>
        public double Slider_MPP_1_3 { get; set; } // Force Feedback Dynawings Delay
        public double Slider_MPR_1_1        { get; set; } = 50; // Force Feedback Rain FX
        public double Slider_MPR_1_2        { get; set; } = 50; // Force Feedback Rain Dynawings
        public double Slider_MPR_1_3 { get; set; } // Force Feedback Rain Delay

        public string UdpRetransmitIpAddr   { get; set; } = "127.0.0.1";
        /// <summary>
        /// On load the port goes through Convert.ToInt32 without a range check, so any Int32 text
        /// is accepted. Missing or invalid text restores 29999.
        /// </summary>
        public int    UdpRetransmitPort     { get; set; } = 29999;

        /// <summary>
        /// The two sensor sliders fall back to 90 and 5, matching their initializers, when their
        /// Sensor_Slider elements cannot be read.
        /// </summary>
        public double Snsr_Slider_1_1 { get; set; } = 90;
        public double Snsr_Slider_1_2 { get; set; } = 5;

        /// <summary>
        /// EngineBeatStart falls back to 10 and EngineBeatSingle to true on a failed read; both
        /// match their initializers.
        /// </summary>
        public double EngineBeatStart { get; set; } = 10;
        public bool EngineBeatSingle { get; set; } = true;

        /// <summary>
        /// Only the IsForcedGameMode flag is persisted, as Forced_Game_Mode. The ForcedGameMode
        /// field below has no element, so it returns to Games.None on every new instance.
        /// </summary>
        public bool IsForcedGameMode { get; set; }
        public Games ForcedGameMode = Games.None;
        public bool UdpRetransmit { get; set; }
        public bool EnableSoundSensor { get; set; }

        /// <summary>
        /// The ten band sliders start at 0 and are reset to 0 when their Sensor_Slider_Bn elements
        /// cannot be read.
        /// </summary>
        public double Snsr_Slider_B1 { get; set; }
        public double Snsr_Slider_B2 { get; set; }
        public double Snsr_Slider_B3 { get; set; }
        public double Snsr_Slider_B4 { get; set; }
        public double Snsr_Slider_B5 { get; set; }
        public double Snsr_Slider_B6 { get; set; }
        public double Snsr_Slider_B7 { get; set; }
        public double Snsr_Slider_B8 { get; set; }
        public double Snsr_Slider_B9 { get; set; }
        public double Snsr_Slider_B10 { get; set; }
        /// <summary>
        /// The dead-zone values have no initializer. The constructor sets them to -0.05 and 1.05,
        /// and ReadFromFile falls back to the same two numbers.
        /// </summary>
        public double G_ForceDZnegative { get; set; }
        public double G_ForceDZpositive { get; set; }
        private bool g_ForceInvertedRoll;

        /// <summary>
        /// The only property here that notifies listeners. Because the setter compares before
        /// storing, assigning the value it already holds raises no event.
        /// </summary>
        public bool G_ForceInvertedRoll
        {
            get => g_ForceInvertedRoll;
            set
            {
                // This guard keeps a reload that finds the same stored value from raising
                // PropertyChanged, so listeners only react to real changes.
                if (value != g_ForceInvertedRoll)
                {
                    g_ForceInvertedRoll = value;
                    OnPropertyChanged("G_ForceInvertedRoll");
                }
            }
        }

        /// <summary>
        /// The setting fallbacks used on load are 100 for GunFire2Js, 50 for GunFire2Ad, 17 for
        /// StallMinAoA and 22 for StallMaxAoA, matching the constructor. Nothing checks that the
        /// minimum angle stays below the maximum.
        /// </summary>
        public bool RandomBumps { get; set; }
        public double GunFire2Js { get; set; }
        public double GunFire2Ad { get; set; }
        public double StallMinAoA { get; set; }
        public double StallMaxAoA { get; set; }

        /// <summary>
        /// Returns true only after the document has been written to PathToFile plus ".tmp" and
        /// moved onto PathToFile. For example, a preset at C:\p\race.xml is first written to
        /// C:\p\race.xml.tmp. FileMode.Create truncates any temporary file left over from an
        /// earlier failed save.
        /// </summary>
        public bool SaveToFile()
        {
            // The document is written to a file beside the preset, which takes the preset's place
            // only once it is whole, so a failed save leaves the old preset as it was. An exception
            // while building the tree propagates instead of producing false.
            FileStream file = new FileStream(PathToFile + ".tmp", FileMode.Create);
            // Each setting becomes an element named after it, with its value as attribute text.
            // Element order carries no meaning, because ReadFromFile looks every element up by
            // name. Doubles, floats and booleans are turned into text with ToString, so decimals
            // follow the current culture, for example "50,5" on a comma-decimal system.
            var document = new XDocument(
                new XComment(Comment),
                new XElement("App_Settings",
                    new XElement("Enable_Log", new XAttribute("Value", EnableLogging.ToString())),
                    new XElement("Offset_", new XAttribute("Value", Offset)),
                    new XElement("Prst1_", new XAttribute("Value", Prst1)),
                    new XElement("Prst2_", new XAttribute("Value", Prst2)),
                    new XElement("Prst3", new XAttribute("Value", Prst3)),

                    new XElement("Slider_1_1", new XAttribute("Value", Slider_1_1.ToString())),
                    new XElement("Slider_1_2", new XAttribute("Value", Slider_1_2.ToString())),
                    new XElement("Slider_0_1", new XAttribute("Value", Slider_0_1.ToString())),
                    new XElement("Slider_0_2", new XAttribute("Value", Slider_0_2.ToString())),
                    new XElement("Slider_2_1", new XAttribute("Value", Slider_2_1.ToString())),
                    new XElement("Slider_2_2", new XAttribute("Value", Slider_2_2.ToString())),
                    new XElement("Slider_3_1", new XAttribute("Value", Slider_3_1.ToString())),
                    new XElement("Slider_3_2", new XAttribute("Value", Slider_3_2.ToString())),
                    new XElement("Slider_4_1", new XAttribute("Value", Slider_4_1.ToString())),
                    new XElement("Slider_4_2", new XAttribute("Value", Slider_4_2.ToString())),
                    new XElement("Slider_5_1", new XAttribute("Value", Slider_5_1.ToString())),
                    new XElement("Slider_5_2", new XAttribute("Value", Slider_5_2.ToString())),
                  
                  new XElement("BMS_cbox_1", new XAttribute("Value", BMScbox1.ToString())),
                  new XElement("BMS_cbox_2", new XAttribute("Value", BMScbox2.ToString())),
                    new XElement("Slider_BMS_1_1", new XAttribute("Value", Slider_BMS_1_1.ToString())),
                    new XElement("Slider_BMS_1_2", new XAttribute("Value", Slider_BMS_1_2.ToString())),
                    new XElement("Slider_BMS_2_1", new XAttribute("Value", Slider_BMS_2_1.ToString())),
                    new XElement("Slider_BMS_2_2", new XAttribute("Value", Slider_BMS_2_2.ToString())),

                  new XElement("MPP_cbox_1", new XAttribute("Value", MPPcbox1.ToString())),
                  new XElement("MPR_cbox_1", new XAttribute("Value", MPRcbox1.ToString())),
                  new XElement("FxMpp_Enabled", new XAttribute("Value", FxMppEnabled.ToString())),
                  new XElement("FxMpr_Enabled", new XAttribute("Value", FxMprEnabled.ToString())),
                    new XElement("Slider_MP_P_1_1", new XAttribute("Value", Slider_MPP_1_1.ToString())),
                    new XElement("Slider_MP_P_1_2", new XAttribute("Value", Slider_MPP_1_2.ToString())),
                    new XElement("Slider_MP_P_1_3", new XAttribute("Value", Slider_MPP_1_3.ToString())),
                    new XElement("Slider_MP_R_1_1", new XAttribute("Value", Slider_MPR_1_1.ToString())),
                    new XElement("Slider_MP_R_1_2", new XAttribute("Value", Slider_MPR_1_2.ToString())),
                    new XElement("Slider_MP_R_1_3", new XAttribute("Value", Slider_MPR_1_3.ToString())),

                    new XElement("E_Mail", new XAttribute("Value", Email)),
                    new XElement("Key_", new XAttribute("Value", Key)),

                    new XElement("Slider_iR_1_1", new XAttribute("Value", Slider_iR_1_1.ToString())),
                    new XElement("Slider_iR_1_2", new XAttribute("Value", Slider_iR_1_2.ToString())),

                    new XElement("Network_", new XAttribute("Value", Network)),
                    new XElement("Enable_JetSeat", new XAttribute("Value", EnableJetSeat.ToString())),
                    new XElement("Enable_JetSeat_Race", new XAttribute("Value", EnableJetSeatRace.ToString())),
                    new XElement("Enable_Forcefeel", new XAttribute("Value", EnableForcefeel.ToString())),
                    new XElement("Enable_Audio", new XAttribute("Value", EnableAudio.ToString())),
                    new XElement("Enable_ASIO_Audio", new XAttribute("Value", EnableASIOaudio.ToString())),
                    new XElement("Selected_Audio_Device", new XAttribute("Value", SelectedAudioDeviceId)),
                    new XElement("Selected_Max_Audio_Channels", new XAttribute("Number", SelectedMaxAudioChannels)),
                    new XElement("Enable_Compressor", new XAttribute("Value", EnableCompressor.ToString())),
                    new XElement("Compressor_Threshold", new XAttribute("Value", CompressorThreshold.ToString())),
                    new XElement("Compressor_Factor", new XAttribute("Value", CompressorFactor.ToString())),
                    new XElement("Deactivated_", new XAttribute("Value", Deactivated.ToString())),
                    new XElement("Realteus_A", new XAttribute("Value", RealteusA.ToString())),
                    new XElement("Slider_10_1", new XAttribute("Value", Slider_10_1.ToString())),
                    new XElement("Slider_10_2", new XAttribute("Value", Slider_10_2.ToString())),
                    new XElement("Slider_11_1", new XAttribute("Value", Slider_11_1.ToString())),
                    new XElement("Slider_11_2", new XAttribute("Value", Slider_11_2.ToString())),
                    new XElement("Slider_12_1", new XAttribute("Value", Slider_12_1.ToString())),
                    new XElement("Slider_12_2", new XAttribute("Value", Slider_12_2.ToString())),
                    new XElement("Slider_13_1", new XAttribute("Value", Slider_13_1.ToString())),
                    new XElement("Slider_13_2", new XAttribute("Value", Slider_13_2.ToString())),
                    new XElement("Slider_14_1", new XAttribute("Value", Slider_14_1.ToString())),
                    new XElement("Slider_14_2", new XAttribute("Value", Slider_14_2.ToString())),
                    new XElement("Slider_15_1", new XAttribute("Value", Slider_15_1.ToString())),
                    new XElement("Slider_15_2", new XAttribute("Value", Slider_15_2.ToString())),
                    new XElement("Slider_16_1", new XAttribute("Value", Slider_16_1.ToString())),
                    new XElement("Slider_16_2", new XAttribute("Value", Slider_16_2.ToString())),
                    new XElement("Slider_17_1", new XAttribute("Value", Slider_17_1.ToString())),

                    new XElement("Forced_Game_Mode", new XAttribute("Value", IsForcedGameMode.ToString())),
                    new XElement("Udp_Retransmit", new XAttribute("Value", UdpRetransmit.ToString())),
                    new XElement("Udp_Retransmit_Ip_Addr", new XAttribute("Value", UdpRetransmitIpAddr.ToString())),
                    new XElement("Udp_Retransmit_Port", new XAttribute("Value", UdpRetransmitPort.ToString())),

                    new XElement("G_Force_DZ_Negative", new XAttribute("Value", G_ForceDZnegative.ToString())),
                    new XElement("G_Force_DZ_Positive", new XAttribute("Value", G_ForceDZpositive.ToString())),
                    new XElement("G_Force_Inverted_Roll", new XAttribute("Value", G_ForceInvertedRoll.ToString())),

                    new XElement("GunFire2_Js", new XAttribute("Value", GunFire2Js.ToString())),
                    new XElement("GunFire2_Ad", new XAttribute("Value", GunFire2Ad.ToString())),
                    new XElement("Stall_Min_AoA", new XAttribute("Value", StallMinAoA.ToString())),
                    new XElement("Stall_Max_AoA", new XAttribute("Value", StallMaxAoA.ToString())),
                    new XElement("Random_Bumps", new XAttribute("Value", RandomBumps.ToString())),

                    new XElement("Engine_Beat_Start", new XAttribute("Value", EngineBeatStart.ToString())),
                    new XElement("Engine_Beat_Single", new XAttribute("Value", EngineBeatSingle.ToString())),

                    new XElement("FxEnabled_0", new XAttribute("Value", FxEnabled0.ToString())),
                    new XElement("FxEnabled_1", new XAttribute("Value", FxEnabled1.ToString())),
                    new XElement("FxEnabled_2", new XAttribute("Value", FxEnabled2.ToString())),
                    new XElement("FxEnabled_3", new XAttribute("Value", FxEnabled3.ToString())),
                    new XElement("FxEnabled_4", new XAttribute("Value", FxEnabled4.ToString())),
                    new XElement("FxEnabled_5", new XAttribute("Value", FxEnabled5.ToString())),
                    new XElement("FxEnabled_10", new XAttribute("Value", FxEnabled10.ToString())),
                    new XElement("FxEnabled_11", new XAttribute("Value", FxEnabled11.ToString())),
                    new XElement("FxEnabled_12", new XAttribute("Value", FxEnabled12.ToString())),
                    new XElement("FxEnabled_13", new XAttribute("Value", FxEnabled13.ToString())),
                    new XElement("FxEnabled_14", new XAttribute("Value", FxEnabled14.ToString())),
                    new XElement("FxEnabled_15", new XAttribute("Value", FxEnabled15.ToString())),
                    new XElement("FxEnabled_16", new XAttribute("Value", FxEnabled16.ToString())),
                    new XElement("FxEnabled_17", new XAttribute("Value", FxEnabled17.ToString())),
                    new XElement("FxBmsEnabled_1", new XAttribute("Value", FxBmsEnabled1.ToString())),

                    new XElement("Num", new XAttribute("Value", Num.ToString())),
                    new XElement("Enable_Sound_Sensor", new XAttribute("Value", EnableSoundSensor.ToString())),
                    new XElement("Sensor_Slider_1_1", new XAttribute("Value", Snsr_Slider_1_1.ToString())),
                    new XElement("Sensor_Slider_1_2", new XAttribute("Value", Snsr_Slider_1_2.ToString())),

                    new XElement("Sensor_Slider_B1", new XAttribute("Value", Snsr_Slider_B1.ToString())),
                    new XElement("Sensor_Slider_B2", new XAttribute("Value", Snsr_Slider_B2.ToString())),
                    new XElement("Sensor_Slider_B3", new XAttribute("Value", Snsr_Slider_B3.ToString())),
                    new XElement("Sensor_Slider_B4", new XAttribute("Value", Snsr_Slider_B4.ToString())),
                    new XElement("Sensor_Slider_B5", new XAttribute("Value", Snsr_Slider_B5.ToString())),
                    new XElement("Sensor_Slider_B6", new XAttribute("Value", Snsr_Slider_B6.ToString())),
                    new XElement("Sensor_Slider_B7", new XAttribute("Value", Snsr_Slider_B7.ToString())),
                    new XElement("Sensor_Slider_B8", new XAttribute("Value", Snsr_Slider_B8.ToString())),
                    new XElement("Sensor_Slider_B9", new XAttribute("Value", Snsr_Slider_B9.ToString())),
                    new XElement("Sensor_Slider_B10", new XAttribute("Value", Snsr_Slider_B10.ToString())),
                 
                    new XElement("Sensor_Selected_Audio_Device_Out", new XAttribute("Value", Snsr_SelectedAudioDeviceOutId)),
                    new XElement("Sensor_Selected_Audio_Device_In", new XAttribute("Value", Snsr_SelectedAudioDeviceInId))
                    
                )
            );
            if (file != null)
            {
                try
                {
                    // Save writes the whole document to the stream. A failure here, such as a full
                    // disk, yields false and can leave a partial file beside the preset.
                    document.Save(file);
                    // The stream is closed before the rename so its buffered bytes reach the file
                    // and its handle is released. Replacing or moving a file that this process
                    // still holds open would fail.
                    file.Close();
                    // File.Replace needs an existing destination, so a first save of a new preset
                    // takes the Move branch. Passing null as the backup name means no copy of the
                    // previous preset is kept once the replace succeeds.
                    if (File.Exists(PathToFile)) File.Replace(PathToFile + ".tmp", PathToFile, null);
                    else File.Move(PathToFile + ".tmp", PathToFile);
                    return true;
                }
                catch (Exception)
                {                    
                    // Any failure while writing, closing, replacing or moving returns false, and
                    // the temporary file may stay beside the preset.
                    return false;
                }
                finally
                {
                    // Closing again here is harmless after the earlier Close, and it releases the
                    // handle on the failure path as well.
                    file.Close();
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns false when the file is absent, cannot be opened or is not well-formed XML.
        /// Otherwise it returns true, even if some or all settings were missing or invalid. Each
        /// setting is read on its own, so one bad element affects only its own property.
        /// </summary>
        public bool ReadFromFile()
        {
            // A missing file returns false at once, leaving every property as it was.
            if (File.Exists(PathToFile))
            {
                try
                {
                    // The file is opened for reading only, so a read-only preset loads too. The
                    // default sharing reads it exclusively for writers: a preset held open
                    // elsewhere with write access makes this throw and the method returns false.
                    // The stream is closed when this block is left, on success or failure.
                    using FileStream file = new FileStream(PathToFile, FileMode.Open, FileAccess.Read);
                    if (file != null)
                    {
                        // The whole document is parsed before any property is assigned, so
                        // malformed XML throws here and leaves the object unchanged.
                        var root = XDocument.Load(file);

                        // This pattern repeats for every setting. Descendants finds the named
                        // element at any depth, the where clause drops elements that lack the
                        // attribute, and the query is lazy, so the conversion only runs inside
                        // Single within the try block. Single throws on zero matches and also on
                        // two or more, so a duplicated element counts as unreadable.
                        var enableLog = from c in root.Root.Descendants("Enable_Log") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            // Convert.ToBoolean accepts "True" or "False" in any letter case, with
                            // surrounding spaces. Text such as "1" or "yes" throws, and the empty
                            // catch then leaves EnableLogging unchanged.
                            EnableLogging = enableLog.Single().res;
                        }
                        catch (Exception) { }
                        var offsetValue = from c in root.Root.Descendants("Offset_") where c.Attribute("Value") != null select new { res = Convert.ToInt32(c.Attribute("Value").Value) };
                        try
                        {
                            // A value outside the Int32 range or with non-digit text throws inside
                            // Single; the empty catch keeps the current Offset.
                            Offset = offsetValue.Single().res;
                        }
                        catch (Exception) { }
                        var prst1value = from c in root.Root.Descendants("Prst1_") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            // The attribute text is taken as it is, so an empty attribute sets an
                            // empty string. A missing or repeated element keeps the current value.
                            Prst1 = prst1value.Single().res;
                        }
                        catch (Exception) { }
                        var prst2value = from c in root.Root.Descendants("Prst2_") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Prst2 = prst2value.Single().res;
                        }
                        catch (Exception) { }
                        var prst3value = from c in root.Root.Descendants("Prst3") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Prst3 = prst3value.Single().res;
                        }
                        catch (Exception) { }

                        // The sliders follow a different failure rule from the flags: instead of
                        // keeping the current value they are reset to a fixed number. For example,
                        // a stored "abc" makes stringToDouble throw, and Slider_1_1 becomes 50
                        // whatever it held before.
                        var slider11Value = from c in root.Root.Descendants("Slider_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_1_1 = slider11Value.Single().res;
                        }
                        catch (Exception) { Slider_1_1 = 50; }
                        var slider12Value = from c in root.Root.Descendants("Slider_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_1_2 = slider12Value.Single().res;
                        }
                        catch (Exception) { Slider_1_2 = 50; }
                        var slider01Value = from c in root.Root.Descendants("Slider_0_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_0_1 = slider01Value.Single().res;
                        }
                        catch (Exception) { Slider_0_1 = 50; }
                        var slider02Value = from c in root.Root.Descendants("Slider_0_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_0_2 = slider02Value.Single().res;
                        }
                        catch (Exception) { Slider_0_2 = 50; }
                        var slider21Value = from c in root.Root.Descendants("Slider_2_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_2_1 = slider21Value.Single().res;
                        }
                        catch (Exception) { Slider_2_1 = 50; }
                        var slider22Value = from c in root.Root.Descendants("Slider_2_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_2_2 = slider22Value.Single().res;
                        }
                        catch (Exception) { Slider_2_2 = 50; }
                        var slider31Value = from c in root.Root.Descendants("Slider_3_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_3_1 = slider31Value.Single().res;
                        }
                        catch (Exception) { Slider_3_1 = 50; }
                        var slider32Value = from c in root.Root.Descendants("Slider_3_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_3_2 = slider32Value.Single().res;
                        }
                        catch (Exception) { Slider_3_2 = 50; }
                        var slider41Value = from c in root.Root.Descendants("Slider_4_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_4_1 = slider41Value.Single().res;
                        }
                        catch (Exception) { Slider_4_1 = 50; }
                        var slider42Value = from c in root.Root.Descendants("Slider_4_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_4_2 = slider42Value.Single().res;
                        }
                        catch (Exception) { Slider_4_2 = 50; }
                        var slider51Value = from c in root.Root.Descendants("Slider_5_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_5_1 = slider51Value.Single().res;
                        }
                        catch (Exception) { Slider_5_1 = 50; }
                        var slider52Value = from c in root.Root.Descendants("Slider_5_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_5_2 = slider52Value.Single().res;
                        }
                        catch (Exception) { Slider_5_2 = 50; }
                        
                        // Settings are read independently, so reading Slider_13_1 here, ahead of
                        // its neighbours, changes nothing about the result.
                        var slider131Value = from c in root.Root.Descendants("Slider_13_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_13_1 = slider131Value.Single().res;
                        }
                        catch (Exception) { Slider_13_1 = 50; }
                        
                        var sliderbms11Value = from c in root.Root.Descendants("Slider_BMS_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_BMS_1_1 = sliderbms11Value.Single().res;
                        }
                        catch (Exception) { Slider_BMS_1_1 = 50; }
                        var sliderbms12Value = from c in root.Root.Descendants("Slider_BMS_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_BMS_1_2 = sliderbms12Value.Single().res;
                        }
                        catch (Exception) { Slider_BMS_1_2 = 50; }
                        var sliderbms21Value = from c in root.Root.Descendants("Slider_BMS_2_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_BMS_2_1 = sliderbms21Value.Single().res;
                        }
                        catch (Exception) { Slider_BMS_2_1 = 20; }
                        // A failed read restores 8000, the same as the initializer, so a file
                        // without this element loads like a new instance.
                        var sliderbms22Value = from c in root.Root.Descendants("Slider_BMS_2_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_BMS_2_2 = sliderbms22Value.Single().res;
                        }
                        catch (Exception) { Slider_BMS_2_2 = 8000; }

                        // BMScbox1 falls back to true on a failed read, while BMScbox2 below keeps
                        // its current value.
                        var bmscbox1 = from c in root.Root.Descendants("BMS_cbox_1") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            BMScbox1 = bmscbox1.Single().res;
                        }
                        catch (Exception) { BMScbox1 = true; }
                        var bmscbox2 = from c in root.Root.Descendants("BMS_cbox_2") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            BMScbox2 = bmscbox2.Single().res;
                        }
                        catch (Exception) { }

                    // The MPP and MPR checkboxes and effect flags keep their current values when
                    // their elements cannot be read.
                    var mppcbox1 = from c in root.Root.Descendants("MPP_cbox_1") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                    try
                    {
                        MPPcbox1 = mppcbox1.Single().res;
                    }
                    catch (Exception) { }
                    var mprcbox1 = from c in root.Root.Descendants("MPR_cbox_1") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                    try
                    {
                        MPRcbox1 = mprcbox1.Single().res;
                    }
                    catch (Exception) { }

                    var mppFxEnabled = from c in root.Root.Descendants("FxMpp_Enabled") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                    try
                    {
                        FxMppEnabled = mppFxEnabled.Single().res;
                    }
                    catch (Exception) { }
                    var mprFxEnabled = from c in root.Root.Descendants("FxMpr_Enabled") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                    try
                    {
                        FxMprEnabled = mprFxEnabled.Single().res;
                    }
                    catch (Exception) { }

                    // These reads use the Slider_MP_P and Slider_MP_R element names that
                    // SaveToFile writes. They do not use the property names.
                    var slidermpF11Value = from c in root.Root.Descendants("Slider_MP_P_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPP_1_1 = slidermpF11Value.Single().res;
                        }
                        catch (Exception) { Slider_MPP_1_1 = 50; }
                        var slidermpF12Value = from c in root.Root.Descendants("Slider_MP_P_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPP_1_2 = slidermpF12Value.Single().res;
                        }
                        catch (Exception) { Slider_MPP_1_2 = 50; }
                        // The fallback 0.1 differs from the property's starting value of 0, so a
                        // file missing this element does not load like a new instance.
                        var slidermpF13Value = from c in root.Root.Descendants("Slider_MP_P_1_3") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPP_1_3 = slidermpF13Value.Single().res;
                        }
                        catch (Exception) { Slider_MPP_1_3 = 0.1; }
                        var slidermprF11Value = from c in root.Root.Descendants("Slider_MP_R_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPR_1_1 = slidermprF11Value.Single().res;
                        }
                        catch (Exception) { Slider_MPR_1_1 = 50; }
                        var slidermprF12Value = from c in root.Root.Descendants("Slider_MP_R_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPR_1_2 = slidermprF12Value.Single().res;
                        }
                        catch (Exception) { Slider_MPR_1_2 = 50; }
                        var slidermprF13Value = from c in root.Root.Descendants("Slider_MP_R_1_3") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_MPR_1_3 = slidermprF13Value.Single().res;
                        }
                        catch (Exception) { Slider_MPR_1_3 = 0.1; }

                        // E_Mail and Key_ are copied as raw text. An element without a Value
                        // attribute is filtered out, so it counts as missing and the current text
                        // stays.
                        var emailValue = from c in root.Root.Descendants("E_Mail") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Email = emailValue.Single().res;
                        }
                        catch (Exception) { }
                        var keyValue = from c in root.Root.Descendants("Key_") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Key = keyValue.Single().res;
                        }
                        catch (Exception) { }

                        var sliderirF11Value = from c in root.Root.Descendants("Slider_iR_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_iR_1_1 = sliderirF11Value.Single().res;
                        }
                        catch (Exception) { Slider_iR_1_1 = 50; }
                        var sliderirF12Value = from c in root.Root.Descendants("Slider_iR_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_iR_1_2 = sliderirF12Value.Single().res;
                        }
                        catch (Exception) { Slider_iR_1_2 = 50; }

                        // If this element cannot be read, the value the constructor put in Network
                        // stays in place.
                        var networkValue = from c in root.Root.Descendants("Network_") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Network = networkValue.Single().res;
                        }
                        catch (Exception) { }
                        var jetSeatValue = from c in root.Root.Descendants("Enable_JetSeat") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableJetSeat = jetSeatValue.Single().res;
                        }
                        catch (Exception) { }
                        var jetSeatValueRace = from c in root.Root.Descendants("Enable_JetSeat_Race") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableJetSeatRace = jetSeatValueRace.Single().res;
                        }
                        catch (Exception) { }
                        var forcefellValue = from c in root.Root.Descendants("Enable_Forcefeel") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableForcefeel = forcefellValue.Single().res;
                        }
                        catch (Exception) { }
                        var audioValue = from c in root.Root.Descendants("Enable_Audio") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableAudio = audioValue.Single().res;
                        }
                        catch (Exception) { }
                        var asioValue = from c in root.Root.Descendants("Enable_ASIO_Audio") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableASIOaudio = asioValue.Single().res;
                        }
                        catch (Exception) { }
                        // An empty attribute selects an empty device id.
                        var selDeviceValue = from c in root.Root.Descendants("Selected_Audio_Device") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            SelectedAudioDeviceId = selDeviceValue.Single().res;
                        }
                        catch (Exception) { }
                        // The count is parsed as a 16-bit integer. For example, "8" becomes 8 and
                        // is then capped at 6, while "40000" overflows and the catch sets 2. Only
                        // the upper bound is enforced.
                        var selNumChannels = from c in root.Root.Descendants("Selected_Max_Audio_Channels") where c.Attribute("Number") != null select new { res = Convert.ToInt16(c.Attribute("Number").Value) };
                        try
                        {
                            SelectedMaxAudioChannels = selNumChannels.Single().res;
                            // The cap runs inside the try block, after a successful parse, so it
                            // applies only to values that were actually read from the file.
                            if (SelectedMaxAudioChannels > 6)
                                SelectedMaxAudioChannels = 6;
                        }
                        catch (Exception) { SelectedMaxAudioChannels = 2; }
                        var enableCompressorValue = from c in root.Root.Descendants("Enable_Compressor") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableCompressor = enableCompressorValue.Single().res;
                        }
                        catch (Exception) { }
                        // Convert.ToSingle parses with the current culture, the same culture
                        // ToString used when saving. It skips stringToDouble's comma handling, and
                        // the empty catch keeps the constructor's 0.5 or 0.15.
                        var compressorThresholdValue = from c in root.Root.Descendants("Compressor_Threshold") where c.Attribute("Value") != null select new { res = Convert.ToSingle(c.Attribute("Value").Value) };
                        try
                        {
                            CompressorThreshold = compressorThresholdValue.Single().res;
                        }
                        catch (Exception) { }
                        var compressorFactorValue = from c in root.Root.Descendants("Compressor_Factor") where c.Attribute("Value") != null select new { res = Convert.ToSingle(c.Attribute("Value").Value) };
                        try
                        {
                            CompressorFactor = compressorFactorValue.Single().res;
                        }
                        catch (Exception) { }
                        

                        // Deactivated is the only one of the two deactivation flags that is
                        // stored, and it keeps its current value on a failed read.
                        var deactivateValue = from c in root.Root.Descendants("Deactivated_") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            Deactivated = deactivateValue.Single().res;
                        }
                        catch (Exception) { }
                        var realteusAValue = from c in root.Root.Descendants("Realteus_A") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            RealteusA = realteusAValue.Single().res;
                        }
                        catch (Exception) { }
                        // The sliders from 10_1 to 17_1 fall back to the same numbers as their
                        // initializers: 100 for 11_1, 16_1 and 17_1, and 50 for the rest.
                        var slider101Value = from c in root.Root.Descendants("Slider_10_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        
                        try
                        {
                            Slider_10_1 = slider101Value.Single().res;
                        }
                        catch (Exception) { Slider_10_1 = 50; }
                        var slider102Value = from c in root.Root.Descendants("Slider_10_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_10_2 = slider102Value.Single().res;
                        }
                        catch (Exception) { Slider_10_2 = 50; }
                        var slider111Value = from c in root.Root.Descendants("Slider_11_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_11_1 = slider111Value.Single().res;
                        }
                        catch (Exception) { Slider_11_1 = 100; }
                        var slider112Value = from c in root.Root.Descendants("Slider_11_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_11_2 = slider112Value.Single().res;
                        }
                        catch (Exception) { Slider_11_2 = 50; }
                        var slider121Value = from c in root.Root.Descendants("Slider_12_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_12_1 = slider121Value.Single().res;
                        }
                        catch (Exception) { Slider_12_1 = 50; }
                        var slider122Value = from c in root.Root.Descendants("Slider_12_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_12_2 = slider122Value.Single().res;
                        }
                        catch (Exception) { Slider_12_2 = 50; }
                        var slider132Value = from c in root.Root.Descendants("Slider_13_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_13_2 = slider132Value.Single().res;
                        }
                        catch (Exception) { Slider_13_2 = 50; }
                        var slider141Value = from c in root.Root.Descendants("Slider_14_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_14_1 = slider141Value.Single().res;
                        }
                        catch (Exception) { Slider_14_1 = 50; }
                        var slider142Value = from c in root.Root.Descendants("Slider_14_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_14_2 = slider142Value.Single().res;
                        }
                        catch (Exception) { Slider_14_2 = 50; }
                        var slider151Value = from c in root.Root.Descendants("Slider_15_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_15_1 = slider151Value.Single().res;
                        }
                        catch (Exception) { Slider_15_1 = 50; }
                        var slider152Value = from c in root.Root.Descendants("Slider_15_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_15_2 = slider152Value.Single().res;
                        }
                        catch (Exception) { Slider_15_2 = 50; }
                        var slider161Value = from c in root.Root.Descendants("Slider_16_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_16_1 = slider161Value.Single().res;
                        }
                        catch (Exception) { Slider_16_1 = 100; }
                        var slider162Value = from c in root.Root.Descendants("Slider_16_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_16_2 = slider162Value.Single().res;
                        }
                        catch (Exception) { Slider_16_2 = 50; }
                        var slider171Value = from c in root.Root.Descendants("Slider_17_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Slider_17_1 = slider171Value.Single().res;
                        }
                        catch (Exception) { Slider_17_1 = 100; }

                        // IsForcedGameMode is restored from Forced_Game_Mode. The ForcedGameMode
                        // field itself is never loaded, so it stays at whatever the instance
                        // holds.
                        var forceGameModeValue = from c in root.Root.Descendants("Forced_Game_Mode") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            IsForcedGameMode = forceGameModeValue.Single().res;
                        }
                        catch (Exception) { }
                        var udRetransmit = from c in root.Root.Descendants("Udp_Retransmit") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            UdpRetransmit = udRetransmit.Single().res;
                        }
                        catch (Exception) { }
                        // The address text is taken verbatim, without validation; only a missing
                        // or repeated element restores the loopback default.
                        var udRetransmitIpAddr = from c in root.Root.Descendants("Udp_Retransmit_Ip_Addr") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            UdpRetransmitIpAddr = udRetransmitIpAddr.Single().res;
                        }
                        catch (Exception) { UdpRetransmitIpAddr = "127.0.0.1"; }
                        var udRetransmitPort = from c in root.Root.Descendants("Udp_Retransmit_Port") where c.Attribute("Value") != null select new { res = Convert.ToInt32(c.Attribute("Value").Value) };
                        try
                        {
                            UdpRetransmitPort = udRetransmitPort.Single().res;
                        }
                        catch (Exception) { UdpRetransmitPort = 29999; }

                        // These fallbacks repeat the constructor's -0.05 and 1.05, so a fresh
                        // instance and a file missing these elements give the same dead zone.
                        var forceDZnegative = from c in root.Root.Descendants("G_Force_DZ_Negative") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value)};
                        try
                        {
                            G_ForceDZnegative = forceDZnegative.Single().res;
                        }
                        catch (Exception) { G_ForceDZnegative = -0.05; }
                        var forceDZpositive = from c in root.Root.Descendants("G_Force_DZ_Positive") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            G_ForceDZpositive = forceDZpositive.Single().res;
                        }
                        catch (Exception) { G_ForceDZpositive = 1.05; }
                        var gForceInvertedRoll = from c in root.Root.Descendants("G_Force_Inverted_Roll") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            // The assignment goes through the setter, so a stored value that
                            // differs from the current one raises PropertyChanged during the load.
                            G_ForceInvertedRoll = gForceInvertedRoll.Single().res;
                        }
                        catch (Exception) { }
                        var gunFire2Js = from c in root.Root.Descendants("GunFire2_Js") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value)};
                        try
                        {
                            GunFire2Js = gunFire2Js.Single().res;
                        }
                        catch (Exception) { GunFire2Js = 100; }
                        var gunFire2Ad = from c in root.Root.Descendants("GunFire2_Ad") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            GunFire2Ad = gunFire2Ad.Single().res;
                        }
                        catch (Exception) { GunFire2Ad = 50; }
                        // The two stall angles are read independently, and nothing here checks
                        // that the minimum stays below the maximum.
                        var stallMinAoA = from c in root.Root.Descendants("Stall_Min_AoA") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            StallMinAoA = stallMinAoA.Single().res;
                        }
                        catch (Exception) { StallMinAoA = 17; }
                        var stallMaxAoA = from c in root.Root.Descendants("Stall_Max_AoA") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value)};
                        try
                        {
                            StallMaxAoA = stallMaxAoA.Single().res;
                        }
                        catch (Exception) { StallMaxAoA = 22; }
                        var randomBumps = from c in root.Root.Descendants("Random_Bumps") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            RandomBumps = randomBumps.Single().res;
                        }
                        catch (Exception) { }

                        var engineBeatStart = from c in root.Root.Descendants("Engine_Beat_Start") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value)};
                        try
                        {
                            EngineBeatStart = engineBeatStart.Single().res;
                        }
                        catch (Exception) { EngineBeatStart = 10; }
                        // A failed read sets EngineBeatSingle to true instead of keeping the
                        // current value, matching its initializer.
                        var engineBeatsingle = from c in root.Root.Descendants("Engine_Beat_Single") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EngineBeatSingle = engineBeatsingle.Single().res;
                        }
                        catch (Exception) { EngineBeatSingle = true; }

                        // Every FxEnabled flag keeps its current value when its element cannot be
                        // read, so a file without them leaves the initializers' pattern in place:
                        // all on except 0 and 17.
                        var fxEnabled0 = from c in root.Root.Descendants("FxEnabled_0") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled0 = fxEnabled0.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled1 = from c in root.Root.Descendants("FxEnabled_1") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled1 = fxEnabled1.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled2 = from c in root.Root.Descendants("FxEnabled_2") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled2 = fxEnabled2.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled3 = from c in root.Root.Descendants("FxEnabled_3") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled3 = fxEnabled3.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled4 = from c in root.Root.Descendants("FxEnabled_4") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled4 = fxEnabled4.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled5 = from c in root.Root.Descendants("FxEnabled_5") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled5 = fxEnabled5.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled10 = from c in root.Root.Descendants("FxEnabled_10") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled10 = fxEnabled10.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled11 = from c in root.Root.Descendants("FxEnabled_11") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled11 = fxEnabled11.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled12 = from c in root.Root.Descendants("FxEnabled_12") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled12 = fxEnabled12.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled13 = from c in root.Root.Descendants("FxEnabled_13") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled13 = fxEnabled13.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled14 = from c in root.Root.Descendants("FxEnabled_14") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled14 = fxEnabled14.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled15 = from c in root.Root.Descendants("FxEnabled_15") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled15 = fxEnabled15.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled16 = from c in root.Root.Descendants("FxEnabled_16") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled16 = fxEnabled16.Single().res;
                        }
                        catch (Exception) { }
                        var fxEnabled17 = from c in root.Root.Descendants("FxEnabled_17") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxEnabled17 = fxEnabled17.Single().res;
                        }
                        catch (Exception) { }

                        var fxBmsEnabled1 = from c in root.Root.Descendants("FxBmsEnabled_1") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            FxBmsEnabled1 = fxBmsEnabled1.Single().res;
                        }
                        catch (Exception) { }

                        // Num is parsed as a 16-bit integer even though the property is an int.
                        // Any value outside the range -32768 to 32767, or any invalid text, sets
                        // Num to 0.
                        var numValue = from c in root.Root.Descendants("Num") where c.Attribute("Value") != null select new { res = Convert.ToInt16(c.Attribute("Value").Value) };
                        try
                        {
                            Num = numValue.Single().res;
                        }
                        catch (Exception) { Num = 0; }

                        var enableSensor = from c in root.Root.Descendants("Enable_Sound_Sensor") where c.Attribute("Value") != null select new { res = Convert.ToBoolean(c.Attribute("Value").Value) };
                        try
                        {
                            EnableSoundSensor = enableSensor.Single().res;
                        }
                        catch (Exception) { }

                        // The sensor sliders fall back to 90 and 5, the same as their
                        // initializers.
                        var sensorp1Value = from c in root.Root.Descendants("Sensor_Slider_1_1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_1_1 = sensorp1Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_1_1 = 90; }
                        var sensorp2Value = from c in root.Root.Descendants("Sensor_Slider_1_2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_1_2 = sensorp2Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_1_2 = 5; }

                        // Each band slider falls back to 0 on its own, so a file holding only some
                        // of the ten bands sets the rest to 0.
                        var snsrB1Value = from c in root.Root.Descendants("Sensor_Slider_B1") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B1 = snsrB1Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B1 = 0; }
                        var snsrB2Value = from c in root.Root.Descendants("Sensor_Slider_B2") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B2 = snsrB2Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B2 = 0; }
                        var snsrB3Value = from c in root.Root.Descendants("Sensor_Slider_B3") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B3 = snsrB3Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B3 = 0; }
                        var snsrB4Value = from c in root.Root.Descendants("Sensor_Slider_B4") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B4 = snsrB4Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B4 = 0; }
                        var snsrB5Value = from c in root.Root.Descendants("Sensor_Slider_B5") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B5 = snsrB5Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B5 = 0; }
                        var snsrB6Value = from c in root.Root.Descendants("Sensor_Slider_B6") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B6 = snsrB6Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B6 = 0; }
                        var snsrB7Value = from c in root.Root.Descendants("Sensor_Slider_B7") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B7 = snsrB7Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B7 = 0; }
                        var snsrB8Value = from c in root.Root.Descendants("Sensor_Slider_B8") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B8 = snsrB8Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B8 = 0; }
                        var snsrB9Value = from c in root.Root.Descendants("Sensor_Slider_B9") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B9 = snsrB9Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B9 = 0; }
                        var snsrB10Value = from c in root.Root.Descendants("Sensor_Slider_B10") where c.Attribute("Value") != null select new { res = stringToDouble(c.Attribute("Value").Value) };
                        try
                        {
                            Snsr_Slider_B10 = snsrB10Value.Single().res;
                        }
                        catch (Exception) { Snsr_Slider_B10 = 0; }

                        // The sensor device ids are copied as raw text and keep their current
                        // values when their elements cannot be read.
                        var snsrSelAdOutValue = from c in root.Root.Descendants("Sensor_Selected_Audio_Device_Out") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Snsr_SelectedAudioDeviceOutId = snsrSelAdOutValue.Single().res;
                        }
                        catch (Exception) { }
                        var snsrSelAdInValue = from c in root.Root.Descendants("Sensor_Selected_Audio_Device_In") where c.Attribute("Value") != null select new { res = c.Attribute("Value").Value };
                        try
                        {
                            Snsr_SelectedAudioDeviceInId = snsrSelAdInValue.Single().res;
                        }
                        catch (Exception) { }

                        file.Close();
                        // Reaching this line means the file opened and parsed. Missing or bad
                        // individual settings do not change this result, so a true return does not
                        // mean every value came from the file.
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    // Reached when opening or parsing the file fails. Since parsing comes before
                    // any assignment, no property has changed at this point.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Commas are replaced with dots before parsing, so text saved under a comma-decimal
        /// culture reads back the same anywhere. For example, "12,5" becomes "12.5", which gives
        /// 12.5, and "12.5" passes through unchanged. Text with two separators, such as "1,2,3",
        /// becomes "1.2.3" and throws; the calling try block catches that.
        /// </summary>
        private double stringToDouble(string input)
        {
            return Convert.ToDouble(input.Replace(',', '.'), formatProvider);
        }
        /// <summary>
        /// A new NumberFormatInfo starts with culture-invariant settings, and only the decimal
        /// separator is set here. Parsing through it therefore does not depend on the machine's
        /// regional settings.
        /// </summary>
        private NumberFormatInfo formatProvider = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
        };
        /// <summary>
        /// The constructor only sets the path and defaults and does no file I/O. To load a preset,
        /// a caller calls ReadFromFile after construction; an invalid path throws here, from the
        /// PathToFile setter, before any default is assigned.
        /// </summary>
        public AppSettings(string path)
        {
            PathToFile = path;
            // This starting value is an opaque string kept verbatim. It is what SaveToFile writes
            // for Network_ until a loaded file or a caller replaces it.
            Network = "CXHhg0KH/5e15zENA1X9vi4E8aFhycrG6qqnbXxneQwd1CSp3N9ZRNqdpCoBKapH";
            EnableJetSeat = true;
            // The remaining constructor values are the same numbers that ReadFromFile uses as
            // fallbacks for the dead zones, gunfire and stall angles. A new instance and a file
            // missing those elements therefore end up alike.
            G_ForceDZnegative = -0.05; 
            G_ForceDZpositive = 1.05;
            GunFire2Js = 100;
            GunFire2Ad = 50;
            StallMinAoA = 17;
            StallMaxAoA = 22;
            PostponedMessageAUD = "";
            PostponedMessageJS = "";
            // These compressor values stay in place when ReadFromFile cannot parse
            // Compressor_Threshold or Compressor_Factor, because those reads have empty catch
            // blocks.
            CompressorThreshold = 0.5f; 
            CompressorFactor = 0.15f;
        }
    }
}
