// Replacement for the SDRSharp.Radio library: settings, buffers, window and FFT, with only the
// members that AstroSpy's MainForm uses. The window and the FFT are MathNet.Numerics's.
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using MathNet.Numerics;

namespace SDRSharp.Radio
{
    /// <summary>
    /// Settings kept in the appSettings of the running program's .exe.config, and a memory copy.
    /// </summary>
    public static class Utils
    {
        private static readonly Configuration _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        private static string GetSetting(string name)
        {
            var setting = _configuration.AppSettings.Settings[name];
            return setting == null ? null : setting.Value;
        }

        public static int GetIntSetting(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetSetting(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static double GetDoubleSetting(string name, double defaultValue)
        {
            double value;
            return double.TryParse(GetSetting(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static bool GetBooleanSetting(string name)
        {
            bool value;
            return bool.TryParse(GetSetting(name), out value) && value;
        }

        public static int[] GetIntArraySetting(string name, int[] defaultValue)
        {
            var setting = GetSetting(name);
            if (setting == null)
            {
                return defaultValue;
            }
            return setting.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        public static string IntArrayToString(int[] values)
        {
            return string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public static void SaveSetting(string name, object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            var settings = _configuration.AppSettings.Settings;
            if (settings[name] == null)
            {
                settings.Add(name, text);
            }
            else
            {
                settings[name].Value = text;
            }
            _configuration.Save(ConfigurationSaveMode.Modified);
        }

        public static unsafe void Memcpy(void* dest, void* src, int byteCount)
        {
            Buffer.MemoryCopy(src, dest, byteCount, byteCount);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Complex
    {
        public float Real;
        public float Imag;

        public Complex(float real, float imag)
        {
            Real = real;
            Imag = imag;
        }

        public static implicit operator Complex(float real)
        {
            return new Complex(real, 0f);
        }
    }

    /// <summary>
    /// A block of unmanaged memory, zeroed, that MainForm reads and writes through pointers.
    /// </summary>
    public sealed unsafe class UnsafeBuffer
    {
        private readonly IntPtr _memory;

        private UnsafeBuffer(int byteCount)
        {
            _memory = Marshal.AllocHGlobal(byteCount);
            for (var i = 0; i < byteCount; i++)
            {
                ((byte*) _memory)[i] = 0;
            }
        }

        public static UnsafeBuffer Create(int length, int elementSize)
        {
            return new UnsafeBuffer(length * elementSize);
        }

        public static explicit operator Complex*(UnsafeBuffer buffer)
        {
            return (Complex*) buffer._memory;
        }

        public static explicit operator float*(UnsafeBuffer buffer)
        {
            return (float*) buffer._memory;
        }
    }

    public enum WindowType
    {
        Hamming
    }

    public static class FilterBuilder
    {
        public static float[] MakeWindow(WindowType windowType, int length)
        {
            return Window.Hamming(length).Select(w => (float) w).ToArray();
        }
    }

    public static unsafe class Fourier
    {
        /// <summary>
        /// Unscaled forward FFT in place. With rearrange, the halves swap so that DC is in the middle.
        /// </summary>
        public static void ForwardTransform(Complex* buffer, int length, bool rearrange)
        {
            var samples = new Complex32[length];
            for (var i = 0; i < length; i++)
            {
                samples[i] = new Complex32(buffer[i].Real, buffer[i].Imag);
            }
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(samples, MathNet.Numerics.IntegralTransforms.FourierOptions.Matlab);
            var shift = rearrange ? length / 2 : 0;
            for (var i = 0; i < length; i++)
            {
                var bin = samples[(i + shift) % length];
                buffer[i] = new Complex(bin.Real, bin.Imaginary);
            }
        }

        /// <summary>
        /// dest[i] = 10 log10(|src[i]|²) + offset, kept finite for a zero bin.
        /// </summary>
        public static void SpectrumPower(Complex* src, float* dest, int length, float offset)
        {
            for (var i = 0; i < length; i++)
            {
                var magnitude = src[i].Real * src[i].Real + src[i].Imag * src[i].Imag;
                dest[i] = (float) (10.0 * Math.Log10(magnitude + 1e-20)) + offset;
            }
        }
    }
}
