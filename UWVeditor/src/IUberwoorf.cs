/*
 * Declares a COM interface that managed code uses to call a native vibration-effect engine. Its
 * calls open and close the device and create effects, which come back as integer handles. Those
 * handles are then passed to later calls that attach, update, play or delete vibrations. Attaching
 * a vibration returns a second handle used by the vibration-level calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UWVeditor
{
	/// <summary>
	/// This IID is what the native object is queried for, so changing it stops the interface from
	/// binding.
	/// </summary>
	[Guid("0AC11AE4-C1F7-4fa8-B85B-3789EDAA583A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUberwoorf
	{
		/// <summary>
		/// With InterfaceIsIUnknown, calls go through vtable slots in declaration order, so
		/// reordering, inserting or removing members shifts every later slot.
		/// </summary>
		void uwGetApiVersion(out int version);
		void uwGetStatus(out int status);
		/// <summary>
		/// Marshaled as a pointer to a single char, so serialBufferSize is the only capacity the
		/// callee is told.
		/// </summary>
		void uwGetSerialNumber(out char serialBuffer, [In] int serialBufferSize);
		void uwOpen(out int status);
		void uwReset();
		void uwSetGain([In] int gain);
		void uwCreateEffect(out int effectHandle);
		void uwSetSimpleVibration(
			[In] int effectHandle,
			[In] int zones,
			[In] int startDelay,
			[In] int duration,
			[In] byte amplitude,
			out int vibrationHandle
		);
		/// <summary>
		/// durations and amplitudes are each marshaled as a pointer to one value, and count is
		/// passed separately as an input.
		/// </summary>
		void uwSetVibration(
			[In] int effectHandle,
			[In] int zones,
			out int durations,
			out byte amplitudes,
			[In] int count,
			out int vibrationHandle
		);
		void uwStartEffect([In] int effectHandle, [In] int count);
		void uwStopEffect([In] int effectHandle);
		void uwPauseEffect([In] int effectHandle);
		void uwResumeEffect([In] int effectHandle);
		void uwUpdateSimpleVibration(
			[In] int effectHandle,
			[In] int vibrationHandle,
			[In] int zones,
			[In] int startDelay,
			[In] int duration,
			[In] byte amplitude
		);
		void uwUpdateVibration(
			[In] int effectHandle,
			[In] int vibrationHandle,
			[In] int zones,
			out int durations,
			out byte amplitudes,
			[In] int count
		);
		void uwUpdateEffectAmplitudes([In] int effectHandle, [In] int coefficient);
		void uwDeleteEffectVibration([In] int vibrationHandle);
		void uwDeleteEffect([In] int effectHandle);
		void uwClose();
		/// <summary>
		/// Both StringBuilder parameters are marshaled as character buffers rather than as
		/// immutable strings.
		/// </summary>
		void uwLoadEffectFromFile(
			[In] int effectHandle,
			[In] StringBuilder effectFilePath,
			out StringBuilder errorCode
		);
		/// <summary>
		/// isInfinite comes back as an int flag, not a bool.
		/// </summary>
		void uwGetEffectLength(
			[In] int effectHandle,
			out int nonInifinitePartMs,
			out int isInfinite
		);
		void uwValidateVibration(
				out int validationResult,
				[In] int zones,
				[In] int count,
				out int durations,
				out byte amplitudes
		);
		/// <summary>
		/// By default in COM interop, this out string is marshaled as a BSTR that the callee
		/// allocates.
		/// </summary>
		void uwGetErrorDescriptionByCode(
			[In] int errorCode,
			[In] int languageCode,
			out string errDescr
		);
		void uwGetEffectInfo(
			[In] int effectHandle,
			out int gain,
			out int vibrationCount
		);
		void uwGetEffectVibrations(
			[In] int effectHandle,
			out int vibrationCount,
			out int vibrationHandles
		);
		void uwGetVibrationInfo(
			[In] int vibrationHandle,
			out int zones,
			out int vibrationPointCount
		);
		void uwGetVibrationPoints(
			[In] int vibrationHandle,
			out int vibrationPointCount,
			out int durationPoints,
			out byte amplitudes
		);
		void uwCloneEffect(
			[In] int effectHandle,
			out int clonedEffectHandle
		);
		void uwSetEffectGain([In] int effectHandle, [In] int effectGain);
		void uwSetVibrationEx(
			[In] int effectHandle,
			[In] int zones,
			[In] int looped,
			out int durations,
			out byte amplitudes,
			[In] int count,
			out int vibrationHandle
		);
		void uwGetVibrationInfoEx(
			[In] int vibrationHandle,
			out int zones,
			out int looped,
			out int vibrationPointCount
		);
		void uwLoadEffectFromString(
			[In] int effectHandle,
			out char content,
			out int errorCode
		);
	}
}
