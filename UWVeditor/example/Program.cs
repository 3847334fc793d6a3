using System;
using UWVeditor;

namespace UWVeditorExample
{
    /// <summary>
    /// What a caller of the vibration SDK does, all through the IUberwoorf contract: open, make an
    /// effect with one vibration, play it, read it back, delete it and close.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // On Windows the SDK's COM object stands here; on this machine its stand-in.
            IUberwoorf sdk = new UberwoorfStandIn.UberwoorfSdk();

            sdk.uwGetApiVersion(out int version);
            Console.WriteLine("uwGetApiVersion: " + version);
            sdk.uwGetStatus(out int status);
            Console.WriteLine("uwGetStatus: " + status);
            sdk.uwOpen(out status);
            Console.WriteLine("uwOpen: status " + status);
            sdk.uwSetGain(80);
            Console.WriteLine("uwSetGain: 80");

            sdk.uwCreateEffect(out int effect);
            Console.WriteLine("uwCreateEffect: effect " + effect);
            sdk.uwSetSimpleVibration(effect, 0x03, 100, 500, 200, out int vibration);
            Console.WriteLine("uwSetSimpleVibration(zones 0x03, delay 100 ms, 500 ms, amplitude 200): vibration " + vibration);
            sdk.uwStartEffect(effect, 1);
            Console.WriteLine("uwStartEffect: effect " + effect);
            sdk.uwGetEffectInfo(effect, out int gain, out int vibrationCount);
            Console.WriteLine("uwGetEffectInfo: gain " + gain + ", vibrations " + vibrationCount);
            sdk.uwGetVibrationInfo(vibration, out int zones, out int points);
            Console.WriteLine("uwGetVibrationInfo: zones 0x" + zones.ToString("X2") + ", points " + points);
            sdk.uwStopEffect(effect);
            Console.WriteLine("uwStopEffect: effect " + effect);

            sdk.uwDeleteEffectVibration(vibration);
            sdk.uwGetEffectInfo(effect, out gain, out vibrationCount);
            Console.WriteLine("uwDeleteEffectVibration: vibrations left " + vibrationCount);
            sdk.uwDeleteEffect(effect);
            Console.WriteLine("uwDeleteEffect: effect " + effect);
            sdk.uwClose();
            sdk.uwGetStatus(out status);
            Console.WriteLine("uwClose: status " + status);
        }
    }
}
