// Plain stand-in for the spectrum display control of the SDRSharp.PanView library: it keeps the
// properties that AstroSpy's designer code sets and draws the bins it is handed as a curve.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SDRSharp.PanView
{
    public enum SpectrumStyle
    {
        SimpleCurve,
        StaticGradient,
        DynamicGradient,
        OldSchool
    }

    public enum BandType
    {
        Center
    }

    public class FrequencyEventArgs : EventArgs
    {
        public FrequencyEventArgs(long frequency)
        {
            Frequency = frequency;
        }

        public long Frequency { get; set; }

        public bool Cancel { get; set; }
    }

    public class SpectrumAnalyzer : Control
    {
        private readonly object _binsLock = new object();
        private float[] _bins = new float[0];
        private int _dragStartX;
        private long _dragStartFrequency;
        private int _displayOffset;
        private int _displayRange;
        private SpectrumStyle _spectrumStyle;

        public SpectrumAnalyzer()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.Black;
        }

        public event EventHandler<FrequencyEventArgs> CenterFrequencyChanged;

        /// <summary>
        /// Attack, Decay, Zoom and the filter and marker settings are only stored in this stub and
        /// change nothing drawn, unlike SDRSharp's control, which uses them for smoothing, zooming
        /// and the filter display; here only DisplayOffset, DisplayRange, SpectrumStyle,
        /// CenterFrequency, SpectrumWidth and StatusText affect the output.
        /// </summary>
        public float Attack { get; set; }
        public BandType BandType { get; set; }
        public long CenterFrequency { get; set; }
        public int Contrast { get; set; }
        public float Decay { get; set; }
        public int DisplayOffset { get { return _displayOffset; } set { _displayOffset = value; Invalidate(); } }
        public int DisplayRange { get { return _displayRange; } set { _displayRange = value; Invalidate(); } }
        public bool EnableFilter { get; set; }
        public bool EnableFilterMove { get; set; }
        public bool EnableFrequencyMarker { get; set; }
        public bool EnableHotTracking { get; set; }
        public bool EnableSideFilterResize { get; set; }
        public bool EnableSNR { get; set; }
        public int FilterBandwidth { get; set; }
        public int FilterOffset { get; set; }
        public long Frequency { get; set; }
        public bool MarkPeaks { get; set; }
        public SpectrumStyle SpectrumStyle { get { return _spectrumStyle; } set { _spectrumStyle = value; Invalidate(); } }
        public int SpectrumWidth { get; set; }
        public string StatusText { get; set; }
        public int StepSize { get; set; }
        public bool UseSmoothing { get; set; }
        public bool UseSnap { get; set; }
        public bool UseStepSizeForDisplay { get; set; }
        public int Zoom { get; set; }

        /// <summary>
        /// Copies the bins, from any thread, and repaints on the UI thread.
        /// </summary>
        public unsafe void Render(float* buffer, int length)
        {
            var bins = new float[length];
            for (var i = 0; i < length; i++)
            {
                bins[i] = buffer[i];
            }
            lock (_binsLock)
            {
                _bins = bins;
            }
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker) Invalidate);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float[] bins;
            lock (_binsLock)
            {
                bins = _bins;
            }
            var g = e.Graphics;
            var height = ClientSize.Height;
            var width = ClientSize.Width;
            if (bins.Length > 0 && width > 1 && DisplayRange > 0)
            {
                // Each pixel column shows the strongest of the bins that fall in it.
                var points = new PointF[width + 2];
                for (var x = 0; x < width; x++)
                {
                    var first = x * bins.Length / width;
                    var last = Math.Max(first + 1, (x + 1) * bins.Length / width);
                    var strongest = float.MinValue;
                    for (var i = first; i < last; i++)
                    {
                        strongest = Math.Max(strongest, bins[i]);
                    }
                    var y = (DisplayOffset - strongest) / DisplayRange * height;
                    points[x + 1] = new PointF(x, Math.Max(0f, Math.Min(height, y)));
                }
                points[0] = new PointF(0, height);
                points[width + 1] = new PointF(width - 1, height);
                var color = SpectrumStyle == SpectrumStyle.SimpleCurve ? Color.Yellow : SpectrumStyle == SpectrumStyle.OldSchool ? Color.Lime : SpectrumStyle == SpectrumStyle.StaticGradient ? Color.DodgerBlue : Color.Orange;
                if (SpectrumStyle != SpectrumStyle.SimpleCurve)
                {
                    using (var brush = new SolidBrush(color))
                    {
                        g.FillPolygon(brush, points);
                    }
                }
                // The curve is drawn over the fill too, so that a peak one column wide shows whole.
                var curve = new PointF[width];
                Array.Copy(points, 1, curve, 0, width);
                using (var pen = new Pen(color))
                {
                    g.DrawLines(pen, curve);
                }
            }
            var invariant = CultureInfo.InvariantCulture;
            g.DrawString(DisplayOffset + " dB", Font, Brushes.White, 2, 2);
            g.DrawString((DisplayOffset - DisplayRange) + " dB", Font, Brushes.White, 2, height - 2 * Font.Height);
            g.DrawString(((CenterFrequency - SpectrumWidth / 2) / 1e6).ToString("0.000 MHz", invariant), Font, Brushes.White, 2, height - Font.Height);
            g.DrawString((CenterFrequency / 1e6).ToString("0.000 MHz", invariant), Font, Brushes.White, width / 2f, height - Font.Height);
            g.DrawString(((CenterFrequency + SpectrumWidth / 2) / 1e6).ToString("0.000 MHz", invariant), Font, Brushes.White, width - 90, height - Font.Height);
            if (StatusText != null)
            {
                g.DrawString(StatusText, Font, Brushes.White, width - 250, 2);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _dragStartX = e.X;
            _dragStartFrequency = CenterFrequency;
        }

        /// <summary>
        /// Dragging sideways asks to move the centre frequency; a handler may cancel it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left || ClientSize.Width == 0)
            {
                return;
            }
            var args = new FrequencyEventArgs(_dragStartFrequency - (long) ((e.X - _dragStartX) * (double) SpectrumWidth / ClientSize.Width));
            var handler = CenterFrequencyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
            if (!args.Cancel)
            {
                CenterFrequency = args.Frequency;
                Invalidate();
            }
        }
    }
}
