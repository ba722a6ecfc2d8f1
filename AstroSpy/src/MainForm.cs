/*
 * Streams real samples from an Airspy receiver, turns the newest 32768 samples of each block into
 * a power spectrum, averages it over time and draws the usable middle of the band.
 * playStopButton_Click drives Start and Stop, which create and tear down the device.
 * device_RealSamplesAvailable does the per-block work and writes into the shared _power buffer,
 * which the CSV export also reads. Settings are loaded in MainForm_Load and written back in
 * MainForm_FormClosing, with window geometry kept in _windowState by the Move and Resize handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using SDRSharp.FrontEnds.Airspy;
using SDRSharp.PanView;
using SDRSharp.Common;
using SDRSharp.Radio;

namespace AstroSpy
{
    public class MainForm : Form
    {
        private TableLayoutPanel settingsTableLayoutPanel;
        private Button playStopButton;
        private Label label4;
        private TrackBar rfGainTrackBar;
        private ComboBox displayStyleComboBox;
        private Label label5;
        private SpectrumAnalyzer spectrumAnalyzer;
        private Label label6;
        private Label label7;
        private NumericUpDown minYNumericUpDown;
        private NumericUpDown maxYNumericUpDown;
        private Button screenshotButton;
        private Label label2;
        private Label label1;
        private NumericUpDown integTimeNumericUpDown;
        private Label rfGainLabel;
        private Button saveCSVButton;

        /// <summary>
        /// Passed as the offset argument of Fourier.SpectrumPower for every block.
        /// </summary>
        private const float FFTOffset = -65f;

        private const int FFTSize = 32768;
        /// <summary>
        /// The FFT takes 32768 real samples, but only the 16384 bins starting at _partialIQ +
        /// SpectrumSize become the power spectrum.
        /// </summary>
        private const int SpectrumSize = 16384;

        private const int MaxY = 0;
        private const int MinY = -90;
        /// <summary>
        /// The first 501 blocks after a reset (_lineCount 0 through 500) are averaged with a fixed
        /// factor before the integration time takes over.
        /// </summary>
        private const int MaxInitLines = 500;

        /// <summary>
        /// Fraction of half the sample rate that is kept. With the default 0.8, 13107 of the 16384
        /// bins are used and 1638 are dropped from each edge.
        /// </summary>
        private static readonly double _usableBandwidthRatio = Utils.GetDoubleSetting("core.usableBandwidthRatio", 0.8);

        private readonly float[] _window = FilterBuilder.MakeWindow(WindowType.Hamming, FFTSize);
        /// <summary>
        /// These raw pointers are set in the constructor from the UnsafeBuffer fields below and
        /// stay valid only while those buffers live.
        /// </summary>
        private readonly unsafe Complex* _partialIQ;
        private readonly unsafe float* _partialPower;
        private readonly unsafe float* _power;

        private unsafe UnsafeBuffer _partialIQBuffer = UnsafeBuffer.Create(FFTSize, sizeof(Complex));
        private UnsafeBuffer _powerBuffer = UnsafeBuffer.Create(SpectrumSize, 4);
        private UnsafeBuffer _partialPowerBuffer = UnsafeBuffer.Create(SpectrumSize, 4);
        /// <summary>
        /// Holds Top, Left, Height, Width and WindowState, in the order that MainForm_Load reads
        /// them back.
        /// </summary>
        private readonly int[] _windowState = new int[5];

        /// <summary>
        /// Counts blocks in the initial averaging phase. ResetState sets it to 0, and so does
        /// setting the integration time to 0.
        /// </summary>
        private int _lineCount;

        /// <summary>
        /// Null while stopped. Play/stop, gain changes and CSV export all test it.
        /// </summary>
        private AirspyDevice _device;

        /// <summary>
        /// Same order as the style combo box items, because it is indexed by SelectedIndex.
        /// </summary>
        private static readonly SpectrumStyle[] AvailableStyles = new[]
        {
            SpectrumStyle.SimpleCurve,
            SpectrumStyle.StaticGradient,
            SpectrumStyle.DynamicGradient,
            SpectrumStyle.OldSchool
        };

        public unsafe MainForm()
        {
            _partialIQ = (Complex*) _partialIQBuffer;
            _partialPower = (float*) _partialPowerBuffer;
            _power = (float*) _powerBuffer;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MainForm));
            settingsTableLayoutPanel = new TableLayoutPanel();
            displayStyleComboBox = new ComboBox();
            label4 = new Label();
            rfGainTrackBar = new TrackBar();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            maxYNumericUpDown = new NumericUpDown();
            minYNumericUpDown = new NumericUpDown();
            label1 = new Label();
            label2 = new Label();
            integTimeNumericUpDown = new NumericUpDown();
            rfGainLabel = new Label();
            spectrumAnalyzer = new SpectrumAnalyzer();
            playStopButton = new Button();
            screenshotButton = new Button();
            saveCSVButton = new Button();
            settingsTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize) rfGainTrackBar).BeginInit();
            ((ISupportInitialize) maxYNumericUpDown).BeginInit();
            ((ISupportInitialize) minYNumericUpDown).BeginInit();
            ((ISupportInitialize) integTimeNumericUpDown).BeginInit();
            SuspendLayout();
            // 
            // settingsTableLayoutPanel
            // 
            settingsTableLayoutPanel.ColumnCount = 16;
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            settingsTableLayoutPanel.Controls.Add(displayStyleComboBox, 12, 0);
            settingsTableLayoutPanel.Controls.Add(label4, 8, 0);
            settingsTableLayoutPanel.Controls.Add(playStopButton, 0, 0);
            settingsTableLayoutPanel.Controls.Add(rfGainTrackBar, 9, 0);
            settingsTableLayoutPanel.Controls.Add(label5, 11, 0);
            settingsTableLayoutPanel.Controls.Add(label6, 4, 0);
            settingsTableLayoutPanel.Controls.Add(label7, 6, 0);
            settingsTableLayoutPanel.Controls.Add(maxYNumericUpDown, 7, 0);
            settingsTableLayoutPanel.Controls.Add(minYNumericUpDown, 5, 0);
            settingsTableLayoutPanel.Controls.Add(screenshotButton, 15, 0);
            settingsTableLayoutPanel.Controls.Add(label1, 1, 0);
            settingsTableLayoutPanel.Controls.Add(label2, 3, 0);
            settingsTableLayoutPanel.Controls.Add(integTimeNumericUpDown, 2, 0);
            settingsTableLayoutPanel.Controls.Add(rfGainLabel, 10, 0);
            settingsTableLayoutPanel.Controls.Add(saveCSVButton, 14, 0);
            settingsTableLayoutPanel.Dock = DockStyle.Top;
            settingsTableLayoutPanel.Location = new Point(0, 0);
            settingsTableLayoutPanel.Margin = new Padding(0);
            settingsTableLayoutPanel.Name = "settingsTableLayoutPanel";
            settingsTableLayoutPanel.RowCount = 1;
            settingsTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            settingsTableLayoutPanel.Size = new Size(974, 35);
            settingsTableLayoutPanel.TabIndex = 34;
            // 
            // displayStyleComboBox
            // 
            displayStyleComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            displayStyleComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            displayStyleComboBox.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
            displayStyleComboBox.FormattingEnabled = true;
            displayStyleComboBox.Items.AddRange(new object[] { "Simple Curve", "Static Gradient", "Dynamic Gradient", "Old school" });
            displayStyleComboBox.Location = new Point(717, 5);
            displayStyleComboBox.Name = "displayStyleComboBox";
            displayStyleComboBox.Size = new Size(138, 24);
            displayStyleComboBox.TabIndex = 9;
            displayStyleComboBox.SelectedIndexChanged += displayStyleComboBox_SelectedIndexChanged;
            // 
            // label4
            // 
            label4.Anchor = AnchorStyles.None;
            label4.AutoSize = true;
            label4.Location = new Point(442, 11);
            label4.Name = "label4";
            label4.Size = new Size(49, 13);
            label4.TabIndex = 6;
            label4.Text = "RF Gain:";
            // 
            // rfGainTrackBar
            // 
            rfGainTrackBar.Location = new Point(497, 3);
            rfGainTrackBar.Maximum = 21;
            rfGainTrackBar.Name = "rfGainTrackBar";
            rfGainTrackBar.Size = new Size(145, 29);
            rfGainTrackBar.TabIndex = 7;
            rfGainTrackBar.Value = 5;
            rfGainTrackBar.Scroll += rfGainTrackBar_Scroll;
            // 
            // label5
            // 
            label5.Anchor = AnchorStyles.None;
            label5.AutoSize = true;
            label5.Location = new Point(678, 11);
            label5.Name = "label5";
            label5.Size = new Size(33, 13);
            label5.TabIndex = 8;
            label5.Text = "Style:";
            // 
            // label6
            // 
            label6.Anchor = AnchorStyles.None;
            label6.AutoSize = true;
            label6.Location = new Point(241, 11);
            label6.Name = "label6";
            label6.Size = new Size(37, 13);
            label6.TabIndex = 3;
            label6.Text = "Min Y:";
            // 
            // label7
            // 
            label7.Anchor = AnchorStyles.None;
            label7.AutoSize = true;
            label7.Location = new Point(340, 11);
            label7.Name = "label7";
            label7.Size = new Size(40, 13);
            label7.TabIndex = 3;
            label7.Text = "Max Y:";
            // 
            // maxYNumericUpDown
            // 
            maxYNumericUpDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            maxYNumericUpDown.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
            maxYNumericUpDown.Increment = 10;
            maxYNumericUpDown.Location = new Point(386, 6);
            maxYNumericUpDown.Maximum = 0;
            maxYNumericUpDown.Minimum = -80;
            maxYNumericUpDown.Name = "maxYNumericUpDown";
            maxYNumericUpDown.Size = new Size(50, 23);
            maxYNumericUpDown.TabIndex = 4;
            maxYNumericUpDown.TextAlign = HorizontalAlignment.Right;
            maxYNumericUpDown.ThousandsSeparator = true;
            maxYNumericUpDown.ValueChanged += maxYNumericUpDown_ValueChanged;
            // 
            // minYNumericUpDown
            // 
            minYNumericUpDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            minYNumericUpDown.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
            minYNumericUpDown.Increment = 10;
            minYNumericUpDown.Location = new Point(284, 6);
            minYNumericUpDown.Maximum = -10;
            minYNumericUpDown.Minimum = -90;
            minYNumericUpDown.Name = "minYNumericUpDown";
            minYNumericUpDown.Size = new Size(50, 23);
            minYNumericUpDown.TabIndex = 4;
            minYNumericUpDown.TextAlign = HorizontalAlignment.Right;
            minYNumericUpDown.ThousandsSeparator = true;
            minYNumericUpDown.Value = -90;
            minYNumericUpDown.ValueChanged += minYNumericUpDown_ValueChanged;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.None;
            label1.AutoSize = true;
            label1.Location = new Point(38, 11);
            label1.Name = "label1";
            label1.Size = new Size(82, 13);
            label1.TabIndex = 10;
            label1.Text = "Integration time:";
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.None;
            label2.AutoSize = true;
            label2.Location = new Point(192, 11);
            label2.Name = "label2";
            label2.Size = new Size(43, 13);
            label2.TabIndex = 10;
            label2.Text = "minutes";
            // 
            // integTimeNumericUpDown
            // 
            integTimeNumericUpDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            integTimeNumericUpDown.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
            integTimeNumericUpDown.Location = new Point(126, 6);
            integTimeNumericUpDown.Maximum = 1440;
            integTimeNumericUpDown.Name = "integTimeNumericUpDown";
            integTimeNumericUpDown.Size = new Size(60, 23);
            integTimeNumericUpDown.TabIndex = 4;
            integTimeNumericUpDown.TextAlign = HorizontalAlignment.Right;
            integTimeNumericUpDown.ThousandsSeparator = true;
            integTimeNumericUpDown.Value = 5;
            integTimeNumericUpDown.ValueChanged += integTimeNumericUpDown_ValueChanged;
            // 
            // rfGainLabel
            // 
            rfGainLabel.Anchor = AnchorStyles.None;
            rfGainLabel.AutoSize = true;
            rfGainLabel.Location = new Point(653, 11);
            rfGainLabel.Name = "rfGainLabel";
            rfGainLabel.Size = new Size(13, 13);
            rfGainLabel.TabIndex = 3;
            rfGainLabel.Text = "5";
            // 
            // spectrumAnalyzer
            // 
            spectrumAnalyzer.Attack = 0.8f;
            spectrumAnalyzer.BandType = BandType.Center;
            spectrumAnalyzer.CenterFrequency = 1420000000L;
            spectrumAnalyzer.Contrast = 0;
            spectrumAnalyzer.Decay = 0.5f;
            spectrumAnalyzer.DisplayOffset = 0;
            spectrumAnalyzer.DisplayRange = 90;
            spectrumAnalyzer.Dock = DockStyle.Fill;
            spectrumAnalyzer.EnableFilter = false;
            spectrumAnalyzer.EnableFilterMove = false;
            spectrumAnalyzer.EnableFrequencyMarker = false;
            spectrumAnalyzer.EnableHotTracking = true;
            spectrumAnalyzer.EnableSideFilterResize = false;
            spectrumAnalyzer.EnableSNR = false;
            spectrumAnalyzer.FilterBandwidth = 0;
            spectrumAnalyzer.FilterOffset = 0;
            spectrumAnalyzer.Frequency = 0L;
            spectrumAnalyzer.Location = new Point(0, 35);
            spectrumAnalyzer.MarkPeaks = false;
            spectrumAnalyzer.Name = "spectrumAnalyzer";
            spectrumAnalyzer.Size = new Size(974, 726);
            spectrumAnalyzer.SpectrumStyle = SpectrumStyle.StaticGradient;
            spectrumAnalyzer.SpectrumWidth = 8000000;
            spectrumAnalyzer.StatusText = null;
            spectrumAnalyzer.StepSize = 1000000;
            spectrumAnalyzer.TabIndex = 35;
            spectrumAnalyzer.UseSmoothing = false;
            spectrumAnalyzer.UseSnap = false;
            spectrumAnalyzer.UseStepSizeForDisplay = false;
            spectrumAnalyzer.Zoom = 0;
            spectrumAnalyzer.CenterFrequencyChanged += spectrumAnalyzer_CenterFrequencyChanged;
            // 
            // playStopButton
            // 
            playStopButton.Anchor = AnchorStyles.None;
            playStopButton.FlatAppearance.BorderSize = 0;
            playStopButton.FlatStyle = FlatStyle.Flat;
            playStopButton.Image = Properties.Resources.sdr_start;
            playStopButton.Location = new Point(3, 3);
            playStopButton.Name = "playStopButton";
            playStopButton.Size = new Size(29, 29);
            playStopButton.TabIndex = 0;
            playStopButton.Click += playStopButton_Click;
            // 
            // screenshotButton
            // 
            screenshotButton.Anchor = AnchorStyles.None;
            screenshotButton.FlatAppearance.BorderSize = 0;
            screenshotButton.FlatStyle = FlatStyle.Flat;
            screenshotButton.Image = Properties.Resources.camera;
            screenshotButton.Location = new Point(941, 3);
            screenshotButton.Name = "screenshotButton";
            screenshotButton.Size = new Size(30, 29);
            screenshotButton.TabIndex = 0;
            screenshotButton.Click += screenshotButton_Click;
            // 
            // saveCSVButton
            // 
            saveCSVButton.Anchor = AnchorStyles.None;
            saveCSVButton.FlatAppearance.BorderSize = 0;
            saveCSVButton.FlatStyle = FlatStyle.Flat;
            saveCSVButton.Image = Properties.Resources.excel;
            saveCSVButton.Location = new Point(903, 3);
            saveCSVButton.Name = "saveCSVButton";
            saveCSVButton.Size = new Size(32, 29);
            saveCSVButton.TabIndex = 0;
            saveCSVButton.Click += saveCSVButton_Click;
            // 
            // MainForm
            // 
            ClientSize = new Size(974, 761);
            Controls.Add(spectrumAnalyzer);
            Controls.Add(settingsTableLayoutPanel);
            Icon = (Icon) resources.GetObject("$this.Icon");
            MinimumSize = new Size(990, 800);
            Name = "MainForm";
            Text = "Astro Spy";
            FormClosing += MainForm_FormClosing;
            Load += MainForm_Load;
            Move += MainForm_Move;
            Resize += MainForm_Resize;
            settingsTableLayoutPanel.ResumeLayout(false);
            settingsTableLayoutPanel.PerformLayout();
            ((ISupportInitialize) rfGainTrackBar).EndInit();
            ((ISupportInitialize) maxYNumericUpDown).EndInit();
            ((ISupportInitialize) minYNumericUpDown).EndInit();
            ((ISupportInitialize) integTimeNumericUpDown).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// A NumericUpDown or TrackBar throws when given a value outside its range. Stored values
        /// must therefore fit the ranges set in InitializeComponent and the bounds that the min/max
        /// Y handlers move while these lines run.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            integTimeNumericUpDown.Value = Utils.GetIntSetting("core.integrationTime", 5);
            displayStyleComboBox.SelectedIndex = Utils.GetIntSetting("core.style", 1);
            minYNumericUpDown.Value = Utils.GetIntSetting("core.minY", MinY);
            maxYNumericUpDown.Value = Utils.GetIntSetting("core.maxY", MaxY);
            rfGainTrackBar.Value = Utils.GetIntSetting("core.rfGain", 5);
            rfGainLabel.Text = rfGainTrackBar.Value.ToString();

            // The defaults are the current geometry, so a missing setting leaves the window where
            // it is.
            var windowState = Utils.GetIntArraySetting("core.windowState", new[] {
                Top, Left, Height, Width, (int) WindowState
            });
            Top = windowState[0];
            Left = windowState[1];
            Height = windowState[2];
            Width = windowState[3];
            WindowState = (FormWindowState) windowState[4];
        }

        /// <summary>
        /// Clears the running average and restarts the initial phase, so the next block is copied
        /// in directly instead of being blended with old data.
        /// </summary>
        private unsafe void ResetState()
        {
            _lineCount = 0;
            for (var i = 0; i < SpectrumSize; i++)
            {
                _power[i] = 0;
            }
        }

        /// <summary>
        /// The handler is attached before the device starts, and the state is reset just before.
        /// The spectrum width uses the same SampleRate × 0.5 × ratio as bw in the sample handler.
        /// If anything throws, playStopButton_Click shows the message and calls Stop.
        /// </summary>
        private void Start()
        {
            _device = new AirspyDevice(true);
            _device.RealSamplesAvailable += device_RealSamplesAvailable;
            _device.GainMode = AirspyGainMode.AIRSPY_GAIN_LINEARITY;
            _device.LinearityGain = (byte)rfGainTrackBar.Value;
            _device.Frequency = (uint) Utils.GetIntSetting("core.centerFrequency", 1420000000);
            _device.UsePacking = Utils.GetBooleanSetting("core.usePacking");
            _device.BiasTeeEnabled = Utils.GetBooleanSetting("core.useBiasTee");

            spectrumAnalyzer.CenterFrequency = _device.Frequency;
            spectrumAnalyzer.SpectrumWidth = (int) (_device.SampleRate*0.5*_usableBandwidthRatio);

            ResetState();

            _device.Start();
        }

        /// <summary>
        /// Safe to call with no device. This lets the error path in playStopButton_Click clean up a
        /// device that was only partly started.
        /// </summary>
        private void Stop()
        {
            if (_device != null)
            {
                _device.Stop();
                _device.RealSamplesAvailable -= device_RealSamplesAvailable;
                _device.Dispose();
                _device = null;
            }

            spectrumAnalyzer.ResetText();
        }

        /// <summary>
        /// Replaces the 10 bins from position-5 through position+4 with the value of bin
        /// position-10, flattening a narrow spike. Callers pass a pointer that is usableOffset bins
        /// into the array, so the indices that pass still land inside it.
        /// </summary>
        private static unsafe void Notch(float* buffer, int position)
        {
            for (var i = position - 5; i < position + 5; i++)
            {
                buffer[i] = buffer[position - 10];
            }
        }

        /// <summary>
        /// Max Y becomes the top of the scale, and the range is its distance to Min Y. For example,
        /// max 0 and min -90 give offset 0 and range 90.
        /// </summary>
        private void UpdateYScale()
        {
            spectrumAnalyzer.DisplayOffset = (int) maxYNumericUpDown.Value;
            spectrumAnalyzer.DisplayRange = spectrumAnalyzer.DisplayOffset - (int) minYNumericUpDown.Value;
        }

        /// <summary>
        /// Saves _windowState rather than the live bounds, so a window closed while maximized keeps
        /// its last normal position and size.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Stop();
            Utils.SaveSetting("core.integrationTime", integTimeNumericUpDown.Value);
            Utils.SaveSetting("core.minY", minYNumericUpDown.Value);
            Utils.SaveSetting("core.maxY", maxYNumericUpDown.Value);
            Utils.SaveSetting("core.rfGain", rfGainTrackBar.Value);
            Utils.SaveSetting("core.style", displayStyleComboBox.SelectedIndex);
            Utils.SaveSetting("core.windowState", Utils.IntArrayToString(_windowState));
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            SaveWindowState();
        }

        private void MainForm_Move(object sender, EventArgs e)
        {
            SaveWindowState();
        }

        /// <summary>
        /// Bounds are recorded only in the normal state, so maximizing or minimizing does not
        /// overwrite them. The state itself is always recorded.
        /// </summary>
        private void SaveWindowState()
        {
            if (WindowState == FormWindowState.Normal)
            {
                _windowState[0] = Top;
                _windowState[1] = Left;
                _windowState[2] = Height;
                _windowState[3] = Width;
            }

            _windowState[4] = (int) WindowState;
        }

        /// <summary>
        /// On a failed start the image stays "start" and Stop disposes whatever device was created.
        /// </summary>
        private void playStopButton_Click(object sender, EventArgs e)
        {
            if (_device == null)
            {
                try
                {
                    Start();
                    playStopButton.Image = Properties.Resources.sdr_stop;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Stop();
                }
            }
            else
            {
                Stop();
                playStopButton.Image = Properties.Resources.sdr_start;
            }
        }

        /// <summary>
        /// An integration time of 0 shows each block as is. Zeroing _lineCount restarts the initial
        /// averaging if a non-zero time is chosen later.
        /// </summary>
        private void integTimeNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Reset spectrum buffer index
            if (integTimeNumericUpDown.Value == 0)
            {
                _lineCount = 0;
            }
        }

        /// <summary>
        /// Integer division truncates toward zero, so -35 becomes -30. Assigning Value raises this
        /// handler again, but the rounded value no longer changes, so it stops there. Min Y is then
        /// capped 10 dB below max Y.
        /// </summary>
        private void maxYNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            maxYNumericUpDown.Value = ((int)maxYNumericUpDown.Value / 10) * 10;
            minYNumericUpDown.Maximum = maxYNumericUpDown.Value - 10;
            UpdateYScale();
        }

        /// <summary>
        /// Same rounding, for example -45 becomes -40. Max Y is then kept at least 10 dB above min
        /// Y.
        /// </summary>
        private void minYNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            minYNumericUpDown.Value = ((int)minYNumericUpDown.Value / 10) * 10;
            maxYNumericUpDown.Minimum = minYNumericUpDown.Value + 10;
            UpdateYScale();
        }

        /// <summary>
        /// Rejects every center-frequency change requested through the analyzer, so the display
        /// stays at the device frequency.
        /// </summary>
        private void spectrumAnalyzer_CenterFrequencyChanged(object sender, FrequencyEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// The gain reaches the device at once while running. Otherwise Start reads it from the
        /// track bar.
        /// </summary>
        private void rfGainTrackBar_Scroll(object sender, EventArgs e)
        {
            if (_device != null)
            {
                _device.LinearityGain = (byte)rfGainTrackBar.Value;
            }
            rfGainLabel.Text = rfGainTrackBar.Value.ToString();
        }

        private void displayStyleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            spectrumAnalyzer.SpectrumStyle = AvailableStyles[displayStyleComboBox.SelectedIndex];
        }

        /// <summary>
        /// The bitmap is captured before the dialog opens, so it shows the spectrum as it was at
        /// the click.
        /// </summary>
        private void screenshotButton_Click(object sender, EventArgs e)
        {
            var sfd = new SaveFileDialog { Filter = "PNG files|*.png" };
            sfd.FileName = "astrospy-" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".png";
            using (var bmp = new Bitmap(spectrumAnalyzer.Width, spectrumAnalyzer.Height))
            {
                spectrumAnalyzer.DrawToBitmap(bmp, spectrumAnalyzer.ClientRectangle);
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    bmp.Save(sfd.FileName, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Only works while running, because rows are built from the device's sample rate and
        /// frequency. Each usable bin becomes one "frequency,power" row, starting at center − bw/2
        /// and stepping bw/usableLength. Invariant culture keeps the decimal point from clashing
        /// with the comma separator.
        /// </summary>
        private unsafe void saveCSVButton_Click(object sender, EventArgs e)
        {
            if (_device == null)
            {
                return;
            }
            var sfd = new SaveFileDialog { Filter = "CSV files|*.csv" };
            sfd.FileName = "astrospy-" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".csv";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                using (var sw = new StreamWriter(sfd.FileName))
                {
                    var buffer = _power + (int) (SpectrumSize*0.5*(1d - _usableBandwidthRatio));
                    var usableLength = (int) (SpectrumSize*_usableBandwidthRatio);
                    var usableBandwidth = _device.SampleRate*0.5*_usableBandwidthRatio;
                    var step = usableBandwidth/usableLength;
                    var firstFrequency = _device.Frequency - usableBandwidth*0.5;
                    for (var j = 0; j < usableLength; j++)
                    {
                        var line = string.Format("{0},{1}", firstFrequency.ToString(CultureInfo.InvariantCulture), buffer[j].ToString(CultureInfo.InvariantCulture));
                        sw.WriteLine(line);
                        firstFrequency += step;
                    }
                }
            }
        }

        /// <summary>
        /// Only the last FFTSize samples of each block are used, so every block must hold at least
        /// 32768 samples.
        /// </summary>
        private unsafe void device_RealSamplesAvailable(object sender, RealSamplesEventArgs e)
        {
            // Get latest sample data
            var data = e.Buffer + e.Length - FFTSize;

            // Apply spectrum window and copy to FFT buffer
            for (var j = 0; j < FFTSize; j++)
            {
                _partialIQ[j] = data[j] * _window[j];
            }

            // Calculate usable band edges and a quarter of the sample rate
            var bw = _device.SampleRate * 0.5 * _usableBandwidthRatio;
            var lowerOffset = _device.Frequency - bw * 0.5;
            var upperOffset = _device.Frequency + bw * 0.5;
            // The band edges and this step drive the loop below, which notches every multiple of a
            // quarter of the sample rate that falls inside the usable band.
            var quarterSampleRate = _device.SampleRate / 4U;

            // Compute forward FFT
            Fourier.ForwardTransform(_partialIQ, FFTSize, false);

            // Get power spectrum
            Fourier.SpectrumPower(_partialIQ + SpectrumSize, _partialPower, SpectrumSize, FFTOffset);
            var usableOffset = (int) (SpectrumSize*0.5*(1d - _usableBandwidthRatio));
            var buffer = _partialPower + usableOffset;
            var usableLength = (int) (SpectrumSize*_usableBandwidthRatio);
            // The center of the usable band is always notched.
            Notch(buffer, usableLength/2);
            var harmonic = (uint) lowerOffset;
            while (harmonic < upperOffset)
            {
                // Rounds harmonic to the nearest multiple of quarterSampleRate, so each loop
                // pass notches at most one multiple that falls inside the usable band.
                var delta = (harmonic + (quarterSampleRate >> 1)) / quarterSampleRate * quarterSampleRate;
                if (delta >= lowerOffset && delta <= upperOffset)
                {
                    // Maps a frequency linearly onto the usable bins. lowerOffset gives bin 0, and
                    // the center frequency gives usableLength/2.
                    var index = (int) ((delta - lowerOffset)/bw*usableLength);
                    Notch(buffer, index);
                }
                harmonic += quarterSampleRate;
            }

            // Store FFT in result buffer
            if (integTimeNumericUpDown.Value == 0)
            {
                // Each bin is a 4-byte float, so SpectrumSize << 2 is 65536 bytes.
                Utils.Memcpy(_power, _partialPower, SpectrumSize << 2);
            }
            else if (_lineCount > MaxInitLines)
            {
                // Only apply specified time decimation after we have _lineCount > MaxInitLines
                var updatesPerSecond = (double) _device.SampleRate/e.Length;
                // The number of blocks in the integration time is updates per second × minutes ×
                // 60, and dec = 1 − exp(−1/N) gives an exponential average over about N blocks.
                // For example, N = 1000 gives dec ≈ 0.0009995.
                var dec = (float) (1.0 - Math.Exp(-1.0/(updatesPerSecond*(double) integTimeNumericUpDown.Value*60.0)));
                for (var k = 0; k < SpectrumSize; k++)
                {
                    _power[k] += dec*(_partialPower[k] - _power[k]);
                }
            }
            else
            {
                // Decimate using fixed interpolation factor until the buffer is full
                if (_lineCount == 0)
                {
                    Utils.Memcpy(_power, _partialPower, SpectrumSize << 2);
                }
                else
                {
                    // A fixed factor of 0.006 averages over roughly 167 blocks, so the trace
                    // settles quickly after a reset.
                    const float dec = 0.006f;
                    for (var k = 0; k < SpectrumSize; k++)
                    {
                        _power[k] += dec*(_partialPower[k] - _power[k]);
                    }
                }
                _lineCount++;
            }

            // Compute average power
            var avgPower = 0f;
            // Both the average power and the rendered trace use only the usable bins of the
            // averaged spectrum.
            var usbBuffer = _power + usableOffset;
            for (var j = 0; j < usableLength; j++)
            {
                avgPower += usbBuffer[j];
            }
            avgPower /= usableLength;
            spectrumAnalyzer.StatusText = "Average Power: " + avgPower.ToString("0.0000", CultureInfo.InvariantCulture) + " dBFS";

            // Render spectrum
            spectrumAnalyzer.Render(usbBuffer, usableLength);
        }
    }
}
