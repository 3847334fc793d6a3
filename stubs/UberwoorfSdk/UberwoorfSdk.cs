// Stand-in for the native vibration SDK that implements the COM contract UWVeditor.IUberwoorf;
// that SDK is a device's and is not on this machine, and there is no COM here. It keeps the
// effects and vibrations that a caller makes in memory, under handles that it hands out, and no
// device plays them. Only the members that the example calls do work; the others throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Text;
using UWVeditor;

namespace UberwoorfStandIn
{
    public class UberwoorfSdk : IUberwoorf
    {
        private class Effect
        {
            public int Gain = 100;
            public bool Started;
            public List<int> Vibrations = new List<int>();
        }

        private class Vibration
        {
            public int Effect;
            public int Zones;
            public int[] Durations;
            public byte[] Amplitudes;
        }

        private const int ApiVersion = 1;
        private const int Closed = 0, Opened = 1;
        private int status = Closed;
        private int gain = 100;
        private int nextHandle = 1;
        private readonly Dictionary<int, Effect> effects = new Dictionary<int, Effect>();
        private readonly Dictionary<int, Vibration> vibrations = new Dictionary<int, Vibration>();

        public void uwGetApiVersion(out int version) { version = ApiVersion; }
        public void uwGetStatus(out int status) { status = this.status; }
        public void uwOpen(out int status) { status = this.status = Opened; }
        public void uwSetGain(int gain) { this.gain = gain; }
        public void uwClose() { status = Closed; }

        public void uwCreateEffect(out int effectHandle)
        {
            effectHandle = nextHandle++;
            effects[effectHandle] = new Effect();
        }

        /// <summary>A simple vibration is two points: silence for the start delay, then the amplitude for the duration.</summary>
        public void uwSetSimpleVibration(int effectHandle, int zones, int startDelay, int duration, byte amplitude, out int vibrationHandle)
        {
            Effect effect = effects[effectHandle];
            vibrationHandle = nextHandle++;
            vibrations[vibrationHandle] = new Vibration { Effect = effectHandle, Zones = zones, Durations = new[] { startDelay, duration }, Amplitudes = new byte[] { 0, amplitude } };
            effect.Vibrations.Add(vibrationHandle);
        }

        public void uwStartEffect(int effectHandle, int count) { effects[effectHandle].Started = true; }
        public void uwStopEffect(int effectHandle) { effects[effectHandle].Started = false; }

        public void uwGetEffectInfo(int effectHandle, out int gain, out int vibrationCount)
        {
            gain = effects[effectHandle].Gain;
            vibrationCount = effects[effectHandle].Vibrations.Count;
        }

        public void uwGetVibrationInfo(int vibrationHandle, out int zones, out int vibrationPointCount)
        {
            zones = vibrations[vibrationHandle].Zones;
            vibrationPointCount = vibrations[vibrationHandle].Durations.Length;
        }

        public void uwDeleteEffectVibration(int vibrationHandle)
        {
            effects[vibrations[vibrationHandle].Effect].Vibrations.Remove(vibrationHandle);
            vibrations.Remove(vibrationHandle);
        }

        public void uwDeleteEffect(int effectHandle)
        {
            effects[effectHandle].Vibrations.ForEach(v => vibrations.Remove(v));
            effects.Remove(effectHandle);
        }

        public void uwGetSerialNumber(out char serialBuffer, int serialBufferSize) { throw new NotSupportedException(); }
        public void uwReset() { throw new NotSupportedException(); }
        public void uwSetVibration(int effectHandle, int zones, out int durations, out byte amplitudes, int count, out int vibrationHandle) { throw new NotSupportedException(); }
        public void uwPauseEffect(int effectHandle) { throw new NotSupportedException(); }
        public void uwResumeEffect(int effectHandle) { throw new NotSupportedException(); }
        public void uwUpdateSimpleVibration(int effectHandle, int vibrationHandle, int zones, int startDelay, int duration, byte amplitude) { throw new NotSupportedException(); }
        public void uwUpdateVibration(int effectHandle, int vibrationHandle, int zones, out int durations, out byte amplitudes, int count) { throw new NotSupportedException(); }
        public void uwUpdateEffectAmplitudes(int effectHandle, int coefficient) { throw new NotSupportedException(); }
        public void uwLoadEffectFromFile(int effectHandle, StringBuilder effectFilePath, out StringBuilder errorCode) { throw new NotSupportedException(); }
        public void uwGetEffectLength(int effectHandle, out int nonInifinitePartMs, out int isInfinite) { throw new NotSupportedException(); }
        public void uwValidateVibration(out int validationResult, int zones, int count, out int durations, out byte amplitudes) { throw new NotSupportedException(); }
        public void uwGetErrorDescriptionByCode(int errorCode, int languageCode, out string errDescr) { throw new NotSupportedException(); }
        public void uwGetEffectVibrations(int effectHandle, out int vibrationCount, out int vibrationHandles) { throw new NotSupportedException(); }
        public void uwGetVibrationPoints(int vibrationHandle, out int vibrationPointCount, out int durationPoints, out byte amplitudes) { throw new NotSupportedException(); }
        public void uwCloneEffect(int effectHandle, out int clonedEffectHandle) { throw new NotSupportedException(); }
        public void uwSetEffectGain(int effectHandle, int effectGain) { throw new NotSupportedException(); }
        public void uwSetVibrationEx(int effectHandle, int zones, int looped, out int durations, out byte amplitudes, int count, out int vibrationHandle) { throw new NotSupportedException(); }
        public void uwGetVibrationInfoEx(int vibrationHandle, out int zones, out int looped, out int vibrationPointCount) { throw new NotSupportedException(); }
        public void uwLoadEffectFromString(int effectHandle, out char content, out int errorCode) { throw new NotSupportedException(); }
    }
}
