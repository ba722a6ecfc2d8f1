// Stand-in for the Airspy receiver of SDRSharp.FrontEnds.Airspy, a USB device that this machine
// lacks: it replays the recording named by the environment variable AIRSPY_SAMPLE_FILE, raw
// little-endian 32-bit float real samples taken at 20 MS/s.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SDRSharp.Common;

namespace SDRSharp.FrontEnds.Airspy
{
    public enum AirspyGainMode
    {
        AIRSPY_GAIN_LINEARITY
    }

    /// <summary>
    /// One recording stands for every device, so the constructor's flag changes nothing.
    /// </summary>
    public sealed unsafe class AirspyDevice : IDisposable
    {
        private const int BlockLength = 65536;
        private const int BlockIntervalMilliseconds = 50;

        private readonly float[] _recording;
        private IntPtr _buffer;
        private Thread _thread;
        private volatile bool _running;

        public AirspyDevice(bool openFirstDevice)
        {
            var file = Environment.GetEnvironmentVariable("AIRSPY_SAMPLE_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new ApplicationException("No Airspy device found");
            }
            var bytes = File.ReadAllBytes(file);
            _recording = new float[bytes.Length / sizeof(float)];
            System.Buffer.BlockCopy(bytes, 0, _recording, 0, _recording.Length * sizeof(float));
            _buffer = Marshal.AllocHGlobal(BlockLength * sizeof(float));
        }

        public event EventHandler<RealSamplesEventArgs> RealSamplesAvailable;

        public uint SampleRate
        {
            get { return 20000000; }
        }

        public uint Frequency { get; set; }

        public AirspyGainMode GainMode { get; set; }

        public byte LinearityGain { get; set; }

        public bool UsePacking { get; set; }

        public bool BiasTeeEnabled { get; set; }

        /// <summary>
        /// Hands on consecutive blocks of the recording, wrapping at its end, from a background
        /// thread, about twenty blocks a second.
        /// </summary>
        public void Start()
        {
            _running = true;
            _thread = new Thread(Replay) { IsBackground = true, Name = "Airspy replay" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            if (_thread != null)
            {
                _thread.Join();
                _thread = null;
            }
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }

        private void Replay()
        {
            var block = (float*) _buffer;
            var position = 0;
            while (_running)
            {
                for (var i = 0; i < BlockLength; i++)
                {
                    block[i] = _recording[position];
                    position = (position + 1) % _recording.Length;
                }
                var handler = RealSamplesAvailable;
                if (handler != null)
                {
                    handler(this, new RealSamplesEventArgs(block, BlockLength));
                }
                Thread.Sleep(BlockIntervalMilliseconds);
            }
        }
    }
}
