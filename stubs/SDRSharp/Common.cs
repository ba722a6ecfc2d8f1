// Replacement for the SDRSharp.Common library: the event data that the receiver stand-in hands
// to AstroSpy with each block of real samples.
using System;

namespace SDRSharp.Common
{
    public unsafe class RealSamplesEventArgs : EventArgs
    {
        public RealSamplesEventArgs(float* buffer, int length)
        {
            Buffer = buffer;
            Length = length;
        }

        public float* Buffer { get; private set; }

        public int Length { get; private set; }
    }
}
