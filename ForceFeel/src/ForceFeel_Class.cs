using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Media;
using System.Xml;
using System.Management;


namespace ForceFeel
{
    public class ForceFeel_Class
    {
        protected struct Vibration
        {
            public uint zones;
            public List<uint> durations;
            public List<uint> amplitudes;
            public List<float> ramps50ms;
            public bool looped;
            public decimal stepTimestampMS;
            public uint[] currentMotorPower;
            public uint playbackStep;
            public bool ended;

            public Vibration(int vibId)
            {
                ended = false;
                zones = 0;
                looped = false;
                stepTimestampMS = 0;
                playbackStep = 0;
                currentMotorPower = new uint[8];
                durations = new List<uint>();
                amplitudes = new List<uint>();
                ramps50ms = new List<float>();
            }
            public Vibration(int vibId, uint vibZones, uint[] vibDurations, uint[] vibAmplitudes, bool vibLooped, string soundPath)
            {
                ended = false;
                zones = vibZones;
                looped = vibLooped;
                stepTimestampMS = 0;
                playbackStep = 0;
                currentMotorPower = new uint[8];
                durations = new List<uint>();
                foreach (uint d in vibDurations) { durations.Add(d); }
                amplitudes = new List<uint>();
                ramps50ms = new List<float>();
                int point = 0;
                foreach (uint a in vibAmplitudes)
                {
                    amplitudes.Add(a);
                    // The first point and zero-length points get no ramp. The int cast keeps a
                    // falling amplitude negative instead of wrapping. Example: amplitudes 200 then
                    // 100 over 500 ms give -100/10 = -10 per 50 ms.
                    if (point == 0 || durations[point] == 0) ramps50ms.Add(0);
                    else ramps50ms.Add(((Int32)(amplitudes[point] - amplitudes[point - 1])) / (durations[point] / 50.0f));
                    point++;
                }

            }

            public Vibration(Vibration vibration)
            {
                zones = vibration.zones;
                looped = vibration.looped;
                ended = vibration.ended;
                stepTimestampMS = vibration.stepTimestampMS;
                playbackStep = vibration.playbackStep;
                currentMotorPower = new uint[8];

                durations = new List<uint>();
                foreach (uint d in vibration.durations) { durations.Add(d); }

                amplitudes = new List<uint>();
                foreach (uint a in vibration.amplitudes) { amplitudes.Add(a); }

                ramps50ms = new List<float>();
                foreach (float r in vibration.ramps50ms) {
                    // Ramps are truncated to whole numbers when copied, and negative values pass
                    // through a uint cast.
                    ramps50ms.Add((uint)r);
                }
            }
        }

        protected struct Effect
        {
            public int id;
            public uint gain;
            public bool started;
            /// <summary>
            /// The list is copied, but Vibration is a struct holding List and array references.
            /// Copies made this way still share durations, amplitudes and currentMotorPower with
            /// the source.
            /// </summary>
            public List<Vibration> vibrations; //effect has one or more vibrations, one for each gamepad
            public bool soundLooped;
            public uint playbackNumber;
            public SoundPlayer wavPlayer;

            public Effect(int effectId, List<Vibration> vibrationsList, string soundPath)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = 1;
                vibrations = new List<Vibration>(vibrationsList); //a copy of List<Vibration> must be used
                wavPlayer = new SoundPlayer();
                if (soundPath != string.Empty && soundPath != null)
                {
                    wavPlayer.SoundLocation = soundPath;
                    wavPlayer.Load();
                }
            }
            public Effect(int effectId, List<Vibration> vibrationsList, string soundPath, uint playCounter)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = playCounter;
                vibrations = new List<Vibration>(vibrationsList); //a copy of List<Vibration> must be used
                wavPlayer = new SoundPlayer();
                if (soundPath != string.Empty && soundPath != null)
                {
                    wavPlayer.SoundLocation = soundPath;
                    wavPlayer.Load();
                }
            }
            public Effect(int effectId)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = 1;
                vibrations = new List<Vibration>(); //a copy of List<Vibration> must be used
                wavPlayer = new SoundPlayer();
            }
            public Effect(Effect effectToDeepCopy)
            {
                id = effectToDeepCopy.id;
                gain = effectToDeepCopy.gain;
                started = effectToDeepCopy.started;
                soundLooped = effectToDeepCopy.soundLooped;
                playbackNumber = effectToDeepCopy.playbackNumber;
                // Only the list of Vibration structs is new; their inner lists and arrays are
                // shared with the source. The SoundPlayer is the same instance as the source's, so
                // disposing one disposes the other.
                vibrations = new List<Vibration>(effectToDeepCopy.vibrations); //a copy of List<Vibration> must be used
                wavPlayer = effectToDeepCopy.wavPlayer;
            }
        }

        public delegate void PlaybackEventHandler(object sender, int vibrationId);
        public event PlaybackEventHandler OnPlayCompleted;

        public delegate void OnSettingsUpdatedHandler(object sender, bool audioCaptureMode, uint vibrationIntencity);
        public event OnSettingsUpdatedHandler OnSettingsUpdated;

        private bool requestedAudioActiveMode = false;
        private char[] delimiters = new char[] { '(', ')' };


        private static object locker = new object();
        private static volatile bool taskExitFlag = false;
        private static volatile bool padUpdateNeededFlag = false;
        /// <summary>
        /// All the lists are static, so every instance of this class shares one set of queued,
        /// repeated and cached effects, and one exit flag.
        /// </summary>
        private static volatile bool convertionFrom6to8Zones = false; //6 zones enabled by default, but SDK performs conversion into 8 zones mode
        private static List<Effect> effects = new List<Effect>();
        private static List<Effect> effectsRepeated = new List<Effect>();
        private static List<Effect> cachedEffects = new List<Effect>();

        private Thread playbackThread = null;
        private string selectedPortName = null;
        private static Boolean enableLogging = false;
        /// <summary>
        /// Creating the writer deletes the previous log file. This happens for each new instance,
        /// before the constructor argument sets enableLogging.
        /// </summary>
        private LogWriter log = new LogWriter("Start application");
        //----------------------------------------------------
        // Function: ForceFeel_Class (Constructor)
        // input:
        //
        //  enableLoggingToAppData - enable (true) or disable (false) logging to
        //  Users\<USER>\AppData\Local\ForceFeelLog.txt
        //  Disabled to default (after calling default constructor)
        //
        // return value: N/A
        //
        //----------------------------------------------------

        public ForceFeel_Class()
        {
        }

        public ForceFeel_Class(Boolean enableLoggingToAppData)
        {
            enableLogging = enableLoggingToAppData;
        }

        //----------------------------------------------------
        // Function: LogFile_Control
        // input:
        //
        //  enableLoggingToAppData - enable (true) or disable (false) logging to
        //  Users\<USER>\AppData\Local\ForceFeelLog.txt
        //  Disabled to default (after calling default constructor)
        //
        // return value: N/A
        //
        //----------------------------------------------------

        public void LogFile_Control(Boolean enableLoggingToAppData)
        {
            enableLogging = enableLoggingToAppData;
        }

        //----------------------------------------------------
        // Function: Open
        // input: N/A
        //
        // return value:
        //
        // true - device is detected and opened successfully
        // false - device not connected, or opened by another process
        //
        //----------------------------------------------------
        public bool Open()
        {
            log.LogWrite("... try to open device ...");
            // CheckIfDevConnected sets selectedPortName, and the lines below depend on it.
            if (CheckIfDevConnected())
            {
                try
                {
                    // A brief open and close tests that no other process holds the port before the
                    // playback thread is started. Any failure here is reported as the port being
                    // in use.
                    SerialPort tempPort = new SerialPort(selectedPortName);
                    tempPort.ReadTimeout = 1;
                    tempPort.WriteTimeout = 1;

                    log.LogWrite("Open port check...");
                    tempPort.Open();
                    log.LogWrite("Close port...");
                    tempPort.Close();
                    tempPort.Dispose();
                }
                catch
                {
                    log.LogWrite("Device is already opened. No access.");
                    return false;
                }
                log.LogWrite("Start device thread...");
                // The thread owns the serial port from here on. Only Close stops it, through
                // taskExitFlag, which a new Open clears.
                lock (locker) { taskExitFlag = false; }
                playbackThread = new Thread(new ParameterizedThreadStart(ForceFeelPlayAsync));
                playbackThread.Start(selectedPortName);
            }
            else
            {
                return false;
            }
            log.LogWrite("<<<<<<<<<  Device opened  >>>>>>");
            return true;
        }

        private int PelrenorZonesFormatParsing(int pelrenorZones)
        {
            int sdkZones = 0;
            for (int zone = 1; zone <= 4; zone++)
            {
                // Each source zone 1..4 has a low-byte bit (1 << zone) and a high-byte bit (256 <<
                // zone). These map to an interleaved pair of SDK bits, 2*(zone-1) and
                // 2*(zone-1)+1. Example: 0x0202 (zone 1 in both bytes) gives 0x3. Bit 0 and bit 8
                // of the input are ignored.
                if ((pelrenorZones & (1 << zone)) != 0) sdkZones |= (1 << ((2 * (zone - 1))));
                if ((pelrenorZones & (256 << zone)) != 0) sdkZones |= (1 << ((2 * (zone - 1)) + 1));
            }
            return sdkZones;
        }

        //----------------------------------------------------
        // Function: AddEffectFromFileInEffectsCache
        //
        // This method adds Effect from xml file to cache.
        // Effect will be pushed to cache with specific ID, 
        // which can be assigned by user
        //
        // input: 
        //  1) effectFilePath - full string path for xml file
        //  with effect (example: "c:\\document\\file.xml") or 
        //  relative path in cureent directory (example: "file.xml")
        //  2) EffectID - ID for effect which will be
        //  pushed to cache memory. 
        //
        // return value:
        // true - if effect with selected id is successfully added to cache
        //
        //----------------------------------------------------

        public bool AddEffectFromFileInEffectsCache(string effectFilePath, int effectID)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                Effect newEffect = new Effect(effectID);

                xmlDocument.Load(effectFilePath);

                foreach (XmlElement effectItem in xmlDocument.DocumentElement.ChildNodes)
                {
                    // The running timestamp restarts for each child element, so every vibration's
                    // times are measured from its own start.
                    uint timestampZero = 0;
                    if (effectItem.Name.StartsWith("sound"))
                    {
                        if (effectItem.GetAttribute("path") != string.Empty)
                        {
                            // The sound path in the file is taken relative to the folder of the
                            // XML file.
                            newEffect.wavPlayer.SoundLocation = Path.GetDirectoryName(effectFilePath) + "\\" + effectItem.GetAttribute("path");
                            newEffect.wavPlayer.Load();
                        }
                    }

                    if (!effectItem.Name.StartsWith("vibration_")) continue;

                    Vibration newVibration = new Vibration(0);
                    // The zones attribute is parsed as hexadecimal and converted from its two-byte
                    // form into SDK bit order.
                    newVibration.zones = (uint)PelrenorZonesFormatParsing((int)Convert.ToUInt32(effectItem.GetAttribute("zones"), 16));
                    newVibration.looped = Boolean.Parse(effectItem.GetAttribute("looped"));
                    // One looped vibration makes the whole effect's sound loop.
                    if (newVibration.looped) newEffect.soundLooped = true;
                    int vpointNumber = 0;

                    foreach (XmlElement vibrationItem in effectItem.ChildNodes)
                    {
                        if (!vibrationItem.Name.StartsWith("vpoint_")) continue;

                        // Times are absolute offsets from the start of the vibration, and each
                        // duration is the gap from the previous point. A time lower than the
                        // previous one gives a zero duration, and the timestamp does not move
                        // back. Example: times 0, 300, 200, 500 give durations 0, 300, 0, 200.
                        uint timestampMS = (uint)Int32.Parse(vibrationItem.GetAttribute("time"));
                        uint amplitude = (uint)Int32.Parse(vibrationItem.GetAttribute("amplitude"));
                        // The subtraction is done in uint and then cast to int, so a time earlier
                        // than the previous point wraps to a negative int and is clamped to 0
                        // below.
                        int duration = (int)(timestampMS - timestampZero);
                        if (duration < 0) duration = 0;
                        newVibration.durations.Add((uint)duration);
                        timestampZero += (uint)duration;
                        newVibration.amplitudes.Add(amplitude);
                        if (vpointNumber == 0 || newVibration.durations[vpointNumber] == 0) newVibration.ramps50ms.Add(0);
                        else newVibration.ramps50ms.Add((Int32)(((Int32)(newVibration.amplitudes[vpointNumber] - newVibration.amplitudes[vpointNumber - 1])) / (newVibration.durations[vpointNumber] / 50.0f)));
                        vpointNumber++;
                    }

                    newEffect.vibrations.Add(newVibration);
                }
                // A second add with an existing ID is not rejected. Lookups by ID find the first
                // entry added.
                cachedEffects.Add(newEffect);
                log.LogWrite("Effect ID " + effectID + " added to cache successfully");
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("My exception" + e);
                log.LogWrite(e.ToString());
                return false;
            }
        }

        //----------------------------------------------------
        // Function: RemoveEffectFromEffectsCache
        //
        // This method removes Effect by ID from cache. And 
        // prevents for attempt to play effect with the same
        // ID number from cache.
        //
        // input: 
        //  EffectID - ID for effect which will be
        //      removed from cache memory.
        //
        // return value:
        //
        // true - if effect with selected id was found and removed from cache
        //
        //----------------------------------------------------

        public bool RemoveEffectFromEffectsCache(int effectID)
        {
            int index = cachedEffects.FindIndex(a => a.id == effectID);
            if (index == -1)
            {
                log.LogWrite("Can't remove effect ID " + effectID + " from cache because it's not found");
                return false;
            }
            else
            {
                cachedEffects.RemoveAt(index);
                log.LogWrite("Remove effect ID " + effectID + " from cache");
                return true;
            }
        }

        //----------------------------------------------------
        // Function: GetEffectsNumberInEffectsCache
        //
        // This method just provides number of uploaded effects in Effects Cache
        //
        // input:
        //
        //    N/A (none)
        //
        // return value:
        //
        //     int - number of uploaded effects
        //----------------------------------------------------

        public int GetEffectsNumberInEffectsCache()
        {
            return cachedEffects.Count();
        }

        //----------------------------------------------------
        // Function: GetEffectIdOfLastInEffectsCache
        //
        // This method just provides the ID of last uploaded
        // effect in cache. Can be used for internal control when parsing effect bitmap
        //
        // input:
        //
        //    N/A (none)
        //
        // return value:
        //
        // int - last effect id. Or -1 if no effects are in cache
        //----------------------------------------------------

        public int GetEffectIdOfLastInEffectsCache()
        {
            try
            {
                // Last throws on an empty list, and the catch turns that into -1.
                return cachedEffects.Last().id;
            }
            catch
            {
                return -1;
            }
        }

        //----------------------------------------------------
        // Function: PlayEffectFromEffectsCache
        //
        // This method plays selected by ID effect one time
        //
        // input: 
        //   effectID - ID for effect which will be played once
        //     from cache memory.
        //
        // return value:
        //
        // true - if selected effect by ID successfully started to play from cache
        //
        //----------------------------------------------------

        public bool PlayEffectFromEffectsCache(int effectID)
        {
            int indexInCache = cachedEffects.FindIndex(a => a.id == effectID);
            if (indexInCache == -1)
            {
                log.LogWrite("Effect ID " + effectID + " not found in cache!!!");
                return false;
            }

            // A copy is queued so that playback state changes do not touch the cached entry's
            // fields. Inner lists are still shared, as noted on the Effect copy constructor.
            lock (effects) { effects.Add(new Effect(cachedEffects.ElementAt(indexInCache))); }

            log.LogWrite("Play effect ID " + effectID + " from cache requested");
            return true;
        }

        //----------------------------------------------------
        // Function: PlayEffectFromEffectsCache
        //
        // This method plays selected by ID effect several times
        //
        // input: 
        //   EffectID - ID for effect which will be played several
        //     times from cache memory.
        //   playNumber - how many times to play
        //
        // return value:
        //
        //
        // true - if selected effect by ID successfully started to play from cache
        //
        //----------------------------------------------------

        public bool PlayEffectFromEffectsCache(int effectID, uint playNumber)
        {
            // The playback thread is held off until the first play and its repeats are both
            // queued, so the last queued effect is this one and its repeats are not missed.
            lock (effects)
            {
                // A count of 0 is refused before anything is queued.
                if (playNumber < 1 || !PlayEffectFromEffectsCache(effectID)) return false;

                if (playNumber > 1)
                {
                    // The remaining plays, playNumber - 1, are stored separately. When the running
                    // copy finishes, EffectsPlayer matches them by ID and requeues them.
                    Effect temp = new Effect(effects.Last());
                    temp.playbackNumber = playNumber - 1;
                    lock (effectsRepeated) { effectsRepeated.Add(temp); }
                }
            }

            return true;
        }

        //----------------------------------------------------
        // Function: PlayEffectFromFile
        //
        // This method starts immediately to play defined
        // Effect from xml-file without pushing it to cache memory
        //
        // input: 
        //   effectFilePath - full string path for xml file with effect 
        //  (example: "c:\\document\\file.xml") OR relative path in 
        //  cureent directory (example: "file.xml")
        //
        // return value:
        //
        //
        // true - if selected effect from xml-file successfully started to play
        //
        //----------------------------------------------------

        public bool PlayEffectFromFile(string effectFilePath)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                Effect newEffect = new Effect(0);


                xmlDocument.Load(effectFilePath);

                foreach (XmlElement effectItem in xmlDocument.DocumentElement.ChildNodes)
                {
                    uint timestampZero = 0;
                    if (effectItem.Name.StartsWith("sound"))
                    {
                        if (effectItem.GetAttribute("path") != string.Empty)
                        {
                            newEffect.wavPlayer.SoundLocation = Path.GetDirectoryName(effectFilePath) + "\\" + effectItem.GetAttribute("path");
                            newEffect.wavPlayer.Load();
                        }
                    }

                    if (!effectItem.Name.StartsWith("vibration_")) continue;

                    Vibration newVibration = new Vibration(0);
                    newVibration.zones = (uint)PelrenorZonesFormatParsing((int)Convert.ToUInt32(effectItem.GetAttribute("zones"), 16));
                    newVibration.looped = Boolean.Parse(effectItem.GetAttribute("looped"));
                    if (newVibration.looped) newEffect.soundLooped = true;
                    int vpointNumber = 0;
                    foreach (XmlElement vibrationItem in effectItem.ChildNodes)
                    {
                        if (!vibrationItem.Name.StartsWith("vpoint_")) continue;

                        uint timestampMS = (uint)Int32.Parse(vibrationItem.GetAttribute("time"));
                        uint amplitude = (uint)Int32.Parse(vibrationItem.GetAttribute("amplitude"));
                        int duration = (int)(timestampMS - timestampZero);
                        if (duration < 0) duration = 0;
                        newVibration.durations.Add((uint)duration);
                        timestampZero += (uint)duration;
                        newVibration.amplitudes.Add(amplitude);
                        if (vpointNumber == 0 || newVibration.durations[vpointNumber] == 0) newVibration.ramps50ms.Add(0);
                        else newVibration.ramps50ms.Add((Int32)(((Int32)(newVibration.amplitudes[vpointNumber] - newVibration.amplitudes[vpointNumber - 1])) / (newVibration.durations[vpointNumber] / 50.0f)));
                        vpointNumber++;
                    }

                    newEffect.vibrations.Add(newVibration);
                }
                lock (effects)
                {
                    effects.Add(newEffect);
                    log.LogWrite("Play effect from file " + effectFilePath + " requested");
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("My exception" + e);
                log.LogWrite(e.ToString());
                return false;
            }
        }

        //----------------------------------------------------
        // Function: PlayEffectFromFile
        //
        // This method starts immediately to play defined
        // Effect from xml-file without pushing it to cache memory
        //
        // input: 
        //   EffectFilePath - full string path for xml file with effect 
        //  (example: "c:\\document\\file.xml") OR relative path in 
        //  cureent directory (example: "file.xml")
        //   playNumber - how many times to play
        //
        // return value:
        //
        //
        // true - if selected effect from xml-file successfully started to play
        //
        //----------------------------------------------------

        public bool PlayEffectFromFile(string effectFilePath, uint playNumber)
        {
            // Effects loaded from a file always have ID 0, so their repeats and stops are matched
            // by ID 0. As for cached effects, the play and its repeats are queued under one lock.
            lock (effects)
            {
                if (playNumber < 1 || !PlayEffectFromFile(effectFilePath)) return false;
                try
                {
                    if (playNumber > 1)
                    {
                        Effect temp = new Effect(effects.Last());
                        temp.playbackNumber = playNumber - 1;
                        lock (effectsRepeated) { effectsRepeated.Add(temp); }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("My exception" + e);
                    log.LogWrite(e.ToString());
                    return false;
                }
            }
        }


        //----------------------------------------------------
        // Function: PlayVibration
        //
        // This method starts immediately to play defined
        // Vibration,  has arguments to set that vibration effect
        // without pushing it to cache memory
        //
        // input: 
        //  1) zones - the addressing zones: First 8 bits represents
        //  low gamepad zone, second 8 bits represents high gamepad zone
        //  2) durations - the length of vibration (ms)
        //  3) amplitudes - the power of vibration (0 to 255, 255 being full power)
        //  4) vibrationId - Id to be assigned for this vibration
        //
        // return value:
        //
        // true - if vibration was successfully queued for playback
        // false - on error
        //
        //----------------------------------------------------

        public bool PlayVibration(uint zones, bool looped, uint[] durations, uint[] amplitudes, int vibrationId, string soundPath)
        {
            try
            {
                // The zones come in the same two-byte form as an effect file's, and are converted
                // into SDK bit order like them.
                Vibration newVibration = new Vibration(vibrationId, (uint)PelrenorZonesFormatParsing((int)zones), durations, amplitudes, looped, soundPath);
                List<Vibration> newVibrationList = new List<Vibration>() { newVibration };
                // The vibration ID is also used as the effect ID, and that ID is what
                // StopVibrationById and SetEffectGain match on.
                Effect newEffect = new Effect(vibrationId, newVibrationList, soundPath);
                if (looped) newEffect.soundLooped = true;

                lock (effects) { effects.Add(newEffect); }
                log.LogWrite("Play vibration ID " + vibrationId + " requested");
                return true;
            }
            catch { }
            return false;
        }

        //---------------------------------------------------
        // Function: SetEffectGain
        //
        // This method is used to set gain for the effect. Applicable for both one-step and repeated effects.
        // Can be used "on the fly" (during playback)
        //
        // input:
        //  1) effectId - integer Id value of effect (assigned during PlayEffect... call)
        //  2) effectGain - new gain value (from 1 to 100)
        //
        // return value:
        //
        // true - success
        // false - failure
        //
        //----------------------------------------------------
        public bool SetEffectGain(int effectId, uint effectGain)
        {
            try
            {
                int index;
                Effect temp;

                lock (effects)
                {
                    index = effects.FindIndex(a => a.id == effectId);
                    // If the ID is not queued, FindIndex gives -1 and the indexer throws, so false
                    // is returned and the repeated entry is not updated.
                    temp = effects[index];
                    temp.gain = effectGain;
                    // Effect is a struct, so the modified copy must be written back to the list
                    // for the change to take effect.
                    effects[index] = temp;
                }

                lock (effectsRepeated)
                {
                    index = effectsRepeated.FindIndex(a => a.id == effectId);
                    if (-1 != index)
                    {
                        temp = effectsRepeated[index];
                        temp.gain = effectGain;
                        effectsRepeated[index] = temp;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("My exception" + e);
                log.LogWrite(e.ToString());
                return false;
            }
        }

        //---------------------------------------------------
        // Function: SetAudioMode
        //
        // This method is used to enable (default) or disable audio capture sensitivity during vibration
        // ("ACTIVE MODE" is enabled by default)
        //
        // Should be used to control activation of "active mode" function during vibrations playback
        // In active mode (enabled by default) - all vibrations are absolutely priority and can't be affected
        // by explosions and other loud sounds from the game. When audioCaptureActiveMode == false
        // the audio stream mixing with vibration playback is enabled and user can hear both.
        //
        // input: 
        //
        // audioCaptureActiveMode - if enabled(true), audio impact to vibration will be disable.
        // if disabled(false), audio capture impact to vibration is enabled, and user can hear both audio stream and vibration effects.
        //
        // return value: N/A (void)
        //
        //----------------------------------------------------


        public void SetAudioMode(bool audioCaptureActiveMode)
        {
            lock (locker)
            {
                // This flag makes the playback thread send the audio mode command once on its next
                // frame.
                padUpdateNeededFlag = true;
                requestedAudioActiveMode = audioCaptureActiveMode;
            }
            log.LogWrite("Set audio capture mode to " + requestedAudioActiveMode);
        }

        //----------------------------------------------------
        // Function: Set6ZonesMode
        //
        // This method is used to enable 6 zones (default) mode or 8 zones mode
        //
        // input: 
        //
        // convertionFrom6to8ZonesMode - if enabled(true), 6 zones mode is enabled.
        // if disabled(false), 8 zones mode is enabled.
        //
        // return value: N/A (void)
        //
        //----------------------------------------------------
        public void Set6ZonesMode(bool convertionFrom6to8ZonesMode)
        {
            lock (locker)
            {
                convertionFrom6to8Zones = convertionFrom6to8ZonesMode;
            }
            log.LogWrite("Set 6to8 zones mode to " + convertionFrom6to8Zones);
        }

        //----------------------------------------------------
        // Function: StopVibration
        //
        // This method stops all selected outputs
        //
        // input: none (void)
        //
        // return value: N/A (void)
        //
        //----------------------------------------------------

        public void StopVibration()
        {
            lock (effects)
            {
                foreach (Effect ef in effects)
                {
                    // The sound is stopped and released along with each queued effect.
                    ef.wavPlayer.Stop();
                    ef.wavPlayer.Dispose();
                }
                effects.Clear();
            }
            lock (effectsRepeated)
            {
                effectsRepeated.Clear();
            }
            log.LogWrite("Stop all effects");
        }

        //----------------------------------------------------
        // Function: StopVibrationById
        //
        // This method stops the vibration with selected id
        //
        // input: vibrationId - id of the vibration which should be stopped
        //
        // return value: 
        //
        // true - if no error occurred
        // false - on error
        //
        //----------------------------------------------------

        public bool StopVibrationById(int vibrationId)
        {
            int index;
            try
            {
                lock (effects)
                {
                    index = effects.FindIndex(a => a.id == vibrationId);
                    if (-1 != index)
                    {
                        effects[index].wavPlayer.Stop();
                        effects[index].wavPlayer.Dispose();
                        effects.RemoveAt(index);
                    }
                    // Repeated entries are removed as well, so a stopped effect does not come back
                    // on its next repeat.
                    index = effectsRepeated.FindIndex(a => a.id == vibrationId);
                    if (-1 != index)
                    {
                        effectsRepeated.RemoveAt(index);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("My exception" + e);
                log.LogWrite(e.ToString());
                return false;
            }
        }

        //----------------------------------------------------
        // Function: Close
        //
        // This method stops the playback thread and closes the device
        //
        // input: none (void)
        //
        // return value: 
        //
        // true - if the playback thread was signalled to stop
        // false - on error (e.g. device was not opened)
        //
        //----------------------------------------------------

        public bool Close()
        {
            try
            {
                log.LogWrite("Close application");
                lock (locker)
                {
                    // The playback thread checks this flag each frame, then zeroes all eight
                    // motors and closes the port.
                    taskExitFlag = true;
                }
                // If Open never started a thread, playbackThread is null, and the catch returns
                // false.
                Console.WriteLine("playbackThread: {0}", playbackThread.ThreadState);
                // The wait is bounded at 500 ms. Close returns true even if the thread is still
                // running.
                if (playbackThread.IsAlive)
                    playbackThread.Join(500);
                log.LogWrite("-----------  Device closed ----------");
                return true;
            }
            catch { }
            return false;
        }

        private bool CheckIfDevConnected()
        {
            // This queries Windows Plug and Play entries in the ports device class. The Caption
            // holds "(COMx)", and splitting on parentheses leaves the port name at index 1 and the
            // device ID text after it.
            using ManagementObjectSearcher myDeviceSearcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");
            using ManagementObjectCollection ports = myDeviceSearcher.Get();
            foreach (ManagementObject port in ports)
            {
                string portName = port["Caption"].ToString() + " - " + port["deviceid"].ToString();
                string[] splitValues = portName.Split(delimiters);
                try
                {
                    // Entries without a parenthesized COM name throw on indexing and are skipped.
                    // The first match whose device ID contains PID_EE96 wins.
                    if ("COM" == splitValues[1].Substring(0, 3))
                        if (splitValues[2].Contains("PID_EE96"))
                        {
                            selectedPortName = splitValues[1];
                            log.LogWrite("Selected port name: " + selectedPortName);
                            return true;
                        }
                }
                catch (Exception e) { Console.WriteLine("My exception " + e); }
            }
            selectedPortName = null;
            log.LogWrite("Port not found");
            return false;
        }

        private Vibration Convert6to8ZonesVibration(Vibration vibElement)
        {
            // The conversion flag is read under locker, which is also the lock Set6ZonesMode
            // writes it under.
            lock (locker){ if (!convertionFrom6to8Zones) return vibElement; /*if conversion not enabled just exit */ }
            // The bits for zones 5 and 6 (0x30) are copied up to zones 7 and 8 (0xC0). Example:
            // zones 0x10 becomes 0x50. Existing bits are kept by the OR.
            vibElement.zones |= (vibElement.zones & 0x30) << 2; //conversion of 6zones to 8zones format
            return vibElement;
        }

        private Vibration MotorsPowerCalculate(Vibration vibrationElement, decimal milliseconds)
        {
            vibrationElement = Convert6to8ZonesVibration(vibrationElement);
            if (vibrationElement.stepTimestampMS > milliseconds)    // Modify ramp
            {
                // playbackStep is 1-based here because it was already incremented when the step
                // began. Step 0 means no step has started, so no ramp applies and nothing is
                // indexed at -1.
                if (vibrationElement.playbackStep <= vibrationElement.durations.Count && vibrationElement.playbackStep != 0)
                {
                    for (int m = 0; m < 8; m++)
                    {
                        if ((vibrationElement.zones & (1 << m)) != 0)
                        {
                            // Remaining milliseconds until this step's end timestamp.
                            // stepTimestampMS is larger than milliseconds in this branch, so the
                            // value is positive.
                            uint remainingMS = (uint)(vibrationElement.stepTimestampMS - milliseconds);

                            // Linear ramp between points: the motor starts at the previous point's
                            // amplitude and moves toward the current one. remainingMS
                            // is scaled by ramps50ms per 50 ms and subtracted as a signed value, so
                            // a falling ramp starts above the current point. Example: previous 0,
                            // current 100, duration 500 gives ramp 10 per 50 ms. With 200 ms left,
                            // 100 - 10*200/50 = 60 percent-of-255 units, then /2.55 gives 23.
                            vibrationElement.currentMotorPower[m] = (uint)((vibrationElement.amplitudes[(int)vibrationElement.playbackStep - 1] - (int)(vibrationElement.ramps50ms[(int)vibrationElement.playbackStep - 1] * remainingMS / 50)) / 2.55);
                        }
                    }
                }
                return vibrationElement;
            }
            else
            {                                       // Choose new ramp
                if (vibrationElement.playbackStep < vibrationElement.durations.Count)
                {
                    for (int m = 0; m < 8; m++)
                    {
                        if ((vibrationElement.zones & (1 << m)) != 0)
                        {
                            // Start of a step: each selected motor is set to this point's
                            // amplitude divided by 2.55, so 255 maps to 100. Unselected motors are
                            // cleared, and a later ramp only changes the selected ones.
                            vibrationElement.currentMotorPower[m] = (uint)(vibrationElement.amplitudes[(int)vibrationElement.playbackStep] / 2.55);
                        }
                        else
                        {
                            vibrationElement.currentMotorPower[m] = 0;
                        }
                    }
                    // The step ends after its duration, in the same millisecond timebase as
                    // currentFrameTime. The first step of a vibration has duration 0 when its time
                    // is 0, so it ends at the next 50 ms frame.
                    vibrationElement.stepTimestampMS = milliseconds + vibrationElement.durations[(int)vibrationElement.playbackStep];

                    vibrationElement.playbackStep++;
                }
                else
                {
                    // When looped, the step resets and the next frame restarts from point 0. The
                    // vibration therefore never ends, and its effect is removed only by a stop
                    // call.
                    if (vibrationElement.looped)
                    {
                        vibrationElement.playbackStep = 0;
                    }
                    else
                    {
                        // This condition holds once, because playbackStep moves past Count right
                        // after it. The motors are zeroed a single time, and ended makes
                        // EffectsPlayer drop this vibration.
                        if (vibrationElement.playbackStep == vibrationElement.durations.Count)
                        {
                            for (int m = 0; m < 8; m++)
                            {
                                vibrationElement.currentMotorPower[m] = 0;
                            }
                            vibrationElement.playbackStep++;
                            vibrationElement.ended = true;
                        }
                    }
                }
                return vibrationElement;
            }
        }

        private uint ApplyGainCorrection(uint motorValue, uint gain)
        {
            // Gain is a percentage of the motor value, and the result is capped at 100. Example:
            // 80 at gain 150 gives 120, which is capped to 100.
            uint newMotorValue = (motorValue * gain) / 100;
            if (newMotorValue > 100) newMotorValue = 100;
            return newMotorValue;
        }

        /// <summary>
        /// Across all active vibrations, each of the eight motors takes the highest gain-corrected
        /// value.
        /// </summary>
        private uint[] EffectsPlayer(decimal milliseconds)
        {
            //Selects maximum values among multiple vibrations which is used

            uint[] motorValues = { 0, 0, 0, 0, 0, 0, 0, 0 };

            lock (effects)
            {
                int ef = 0;
                while (ef < effects.Count)
                {
                    Effect temp;
                    try //to prevent exception out of range while iterating through multiple effects
                    {
                        temp = effects.ElementAt(ef);
                        // Sound starts on the first frame an effect is processed, not at the
                        // moment it is queued.
                        if (!temp.started)
                        {
                            Console.WriteLine("Start effect");
                            log.LogWrite("Start effect");
                            temp.started = true;
                            if (temp.wavPlayer.SoundLocation != string.Empty)
                            {
                                Console.WriteLine("Start music");

                                if (temp.soundLooped) temp.wavPlayer.PlayLooping();
                                else temp.wavPlayer.Play();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("My exception" + e);
                        break;
                    }

                    int vb = 0;
                    while (vb < temp.vibrations.Count)
                    {
                        temp.vibrations[vb] = MotorsPowerCalculate(temp.vibrations[vb], milliseconds);
                        if (temp.vibrations[vb].ended)
                        {
                            temp.vibrations.RemoveAt(vb);
                        }
                        else
                        {
                            uint pos = 0;
                            foreach (uint motorValue in temp.vibrations[vb].currentMotorPower)
                            {
                                uint motor = ApplyGainCorrection(motorValue, temp.gain);
                                if (motorValues[pos] < motor) motorValues[pos] = motor;
                                pos++;
                            }
                            vb++;
                        }
                    }

                    // The updated struct is written back so that started and the trimmed vibration
                    // list persist to the next frame.
                    effects[ef] = temp;

                    if (effects[ef].vibrations.Count != 0)
                    {
                        ef++;
                    }
                    else
                    {
                        Console.WriteLine("Remove finished effect and music");
                        effects[ef].wavPlayer.Stop();
                        effects[ef].wavPlayer.Dispose();

                        if (OnPlayCompleted != null)
                        {
                            try
                            {
                                // The handler runs on the playback thread while the effects lock
                                // is held.
                                OnPlayCompleted(this, effects[ef].id);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("My exception" + e);
                                log.LogWrite(e.ToString());
                            }

                        }

                        try //just in case during removing
                        {
                            lock (effectsRepeated)
                            {
                                int effID = effects[ef].id;
                                int repeatIndex = effectsRepeated.FindIndex(a => a.id == effID);
                                if (repeatIndex >= 0)
                                {
                                    // A finished effect with pending repeats is replaced in place
                                    // by a fresh copy, and the remaining count goes down by one.
                                    // Example: playNumber 3 leaves 2 in reserve, giving plays 1, 2
                                    // and 3, and the entry is removed when the count reaches 0.
                                    Effect repeatedEffect = effectsRepeated[repeatIndex];
                                    repeatedEffect.playbackNumber--;
                                    if (repeatedEffect.playbackNumber == 0) effectsRepeated.RemoveAt(repeatIndex);
                                    else effectsRepeated[repeatIndex] = repeatedEffect;
                                    // The copy's vibrations are the same structs whose
                                    // playbackStep and ended were already set. How the repeat
                                    // restarts depends on that shared state.
                                    effects[ef] = new Effect(repeatedEffect);
                                    ef++;
                                    Console.WriteLine("repeat #" + repeatedEffect.playbackNumber + " effect ID " + effID);
                                }
                                else
                                {
                                    effects.RemoveAt(ef);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("My exception" + e);
                            // If the repeat lookup fails, the finished effect is still removed so
                            // the loop does not run on it forever.
                            effects.RemoveAt(ef);
                        }
                    }
                }
            }
            return motorValues;
        }

        private void ForceFeelPlayAsync(object serialPortName)
        {
            SerialPort serialPort = null;
            bool sendPadSettingsFlag = false;
            //**********************************
            // Polling  variables
            // Description: Timing counters for OUTREPORT polling cycle
            //*******************//
            decimal currentFrameTime = 0;
            decimal nextFrameTime = 0;
            //*******************//
            //**********************************

            bool reqMode = false;
            int receivedMode = 0;
            int receivedVibrationIntensity = 0;

            uint[] motorValues = { 0, 0, 0, 0, 0, 0, 0, 0 };

            try
            {
                if (null == serialPort)
                {
                    try
                    {
                        //Predefined vaules. Can be changed
                        serialPort = new SerialPort((string)serialPortName);
                        serialPort.BaudRate = 115200;
                        serialPort.Parity = Parity.None;
                        serialPort.StopBits = StopBits.One;
                        serialPort.DataBits = 8;
                        serialPort.Handshake = Handshake.None;
                        serialPort.ReadTimeout = 1;
                        serialPort.WriteTimeout = 50;
                        serialPort.NewLine = "\r";
                        serialPort.WriteBufferSize = 64;

                        serialPort.Open();
                    }
                    catch (Exception e)
                    {
                        serialPort = null;
                        Console.WriteLine("My exception" + e);
                        log.LogWrite(e.ToString());
                    }
                }

                while (true) //cycle polling
                {
                    //******  keep this delay value more then 30ms, because there is necessary to wait for all connected gamepads response. ******
                    Thread.Sleep(TimeSpan.FromMilliseconds(50));

                    // The current time in milliseconds is a decimal, so step timestamps stay in
                    // the same unit.
                    currentFrameTime = (decimal)DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    lock (locker)
                    {
                        if (taskExitFlag)
                        {
                            break;
                        }

                        // The flag is read and cleared in one step under the lock, so each mode
                        // change is sent once.
                        sendPadSettingsFlag = padUpdateNeededFlag;
                        padUpdateNeededFlag = false;
                        reqMode = requestedAudioActiveMode;
                    }
                    //##################   sending section   ##################

                    // Sending section

                    if (sendPadSettingsFlag)
                    {
                        //just in case if polling timer didnt come and user want to change mode
                        sendPadSettingsFlag = false;
                        // The command is "A1" for active mode or "A0" otherwise, terminated by
                        // "\r". Any reply is then discarded.
                        if (reqMode)
                            serialPort.WriteLine("A" + 1);
                        else serialPort.WriteLine("A" + 0);
                        try
                        {
                            serialPort.ReadExisting();
                        }
                        catch { }
                    }

                    //################## Polling section starts here ##################
                    if (nextFrameTime < currentFrameTime)
                    {
                        string receivedStatusLine = string.Empty;
                        // The status poll runs every 300 ms. The reply is expected as
                        // "E<intensity>,A<mode>". Unparsed parts keep their previous values, and
                        // any failure skips this poll.
                        serialPort.WriteLine("P");
                        try
                        {
                            receivedStatusLine = serialPort.ReadLine();
                            string[] receivedModeAndIntensity = receivedStatusLine.Split(',');
                            if ("E" == receivedModeAndIntensity[0].Substring(0, 1))
                                receivedVibrationIntensity = Int32.Parse(receivedModeAndIntensity[0].Substring(1, (receivedModeAndIntensity[0].Length - 1)));
                            if ("A" == receivedModeAndIntensity[1].Substring(0, 1))
                                receivedMode = Int32.Parse(receivedModeAndIntensity[1].Substring(1, (receivedModeAndIntensity[1].Length - 1)));

                            if (OnSettingsUpdated != null)
                            {
                                try
                                {
                                    if (receivedMode != 0) OnSettingsUpdated(this, true, (uint)receivedVibrationIntensity);
                                    else OnSettingsUpdated(this, false, (uint)receivedVibrationIntensity);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("My exception" + e);
                                    log.LogWrite(e.ToString());
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("My exception" + e);
                            log.LogWrite(e.ToString());
                        }

                        // The next poll is scheduled even when this one failed.
                        nextFrameTime = currentFrameTime + 300;
                    }
                    //################## Polling section end here ##################

                    //################## Data array section starts here ##################

                    uint[] outMotorValues = EffectsPlayer(currentFrameTime);

                    uint p = 0;
                    foreach (uint motor in outMotorValues)
                    {
                        // Only motors whose value changed are sent. Example: motor 3 at 40 sends
                        // "M340". The command has no separator, so the digit count of the value
                        // decides where the value begins.
                        if (motorValues[p] != motor)
                        {
                            motorValues[p] = motor;
                            serialPort.WriteLine("M" + p + motor);
                        }
                        p++;
                    }
                    //################## Data array section end here ##################
                }

                // On exit, every motor is zeroed before the port closes. If the open had failed,
                // serialPort is null, and this loop never runs because the first write throws.
                for (int i = 0; i < 8; i++)
                {
                    serialPort.WriteLine("M" + i + 0);
                }

                serialPort.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("My exception" + e);
                // A failed write, such as a time-out or a withdrawn device, ends the thread too,
                // and the port is released with it so that a later Open can take it again.
                try { serialPort?.Close(); } catch { }
            }
            Console.WriteLine("Exit my thread");
        }
        private class LogWriter
        {
            private string logPath = string.Empty;
            public LogWriter(string logMessage)
            {
                logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                try
                {
                    // Each LogWriter starts a new log by deleting the old file.
                    File.Delete(logPath + "\\ForceFeelLog.txt");
                }
                catch (Exception e)
                {
                    Console.WriteLine("My exception" + e);
                }

                LogWrite(logMessage);
            }

            public void LogWrite(string logMessage)
            {
                // enableLogging is static, so all instances share one logging switch.
                if (enableLogging)
                {
                    logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    try
                    {
                        using (StreamWriter w = File.AppendText(logPath + "\\ForceFeelLog.txt"))
                        {
                            Log(logMessage, w);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("My exception" + e);
                    }
                }
            }

            public void Log(string logMessage, TextWriter txtWriter)
            {
                if (enableLogging)
                {
                    try
                    {
                        txtWriter.Write("\r\nLog Entry : ");
                        txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                            DateTime.Now.ToLongDateString());
                        txtWriter.WriteLine("  :{0}", logMessage);
                        txtWriter.WriteLine("-------------------------------");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("My exception" + e);
                    }
                }
            }
        }
    }
}//end of namespace
