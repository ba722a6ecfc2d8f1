/*
 * Tests AstroSpy's MainForm against the AirspyDevice in stubs. The constructor writes a recording
 * of two 65536-sample blocks of a 4 MHz sine, the second ten times weaker, points
 * AIRSPY_SAMPLE_FILE at it and opens the form; Dispose closes the form and deletes the recording.
 * Each test finds controls by name anywhere in the form's tree and drives them by setting values,
 * clicking, or calling protected handlers through reflection. It then pumps Windows messages so
 * that replayed blocks and posted repaints reach the form. Results come from the controls or, by
 * reflection, from MainForm's private fields _powerBuffer and _device.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AstroSpy;
using SDRSharp.FrontEnds.Airspy;
using SDRSharp.PanView;
using SDRSharp.Radio;
using Xunit;

namespace ScientificComputing.Tests
{
    /// <summary>
    /// Drives MainForm as Program creates it, its controls found by name, with a recording of
    /// real samples at 20 MS/s that the test writes and hands to the receiver stand-in.
    /// </summary>
    [Collection("Forms")]
    public class AstroSpyTests : IDisposable
    {
        /// <summary>
        /// Equals AirspyDevice's block length, and the recording is exactly two blocks, so each
        /// replayed block is wholly one of the two amplitudes; replay wraps from the recording's
        /// end back to the loud block.
        /// </summary>
        private const int BlockLength = 65536;
        // The usable band: 13107 bins from 1416 to 1424 MHz, as Save CSV writes them.
        private const int UsableOffset = 1638;
        private const int UsableLength = 13107;
        private const int BinOf1421MHz = 8192;

        /// <summary>
        /// GetTempFileName already creates an empty file; File.Create below truncates and rewrites
        /// it.
        /// </summary>
        private readonly string _recording = Path.GetTempFileName();
        private MainForm _form;

        public AstroSpyTests()
        {
            // A 4 MHz sine, which shows at 1421 MHz, one block loud, the next block 20 dB softer.
            using (var writer = new BinaryWriter(File.Create(_recording)))
            {
                foreach (var amplitude in new[] { 0.05, 0.005 })
                {
                    for (var i = 0; i < BlockLength; i++)
                    {
                        // 4e6 / 20e6 = 1/5, so the sine repeats every five samples exactly; i
                        // restarts at zero for the second block, so both blocks begin at phase
                        // zero, and the amplitude ratio of 10 gives 20·log10(10) = 20 dB.
                        writer.Write((float) (amplitude * Math.Sin(2 * Math.PI * 4e6 * i / 20e6)));
                    }
                }
            }
            // AirspyDevice reads this variable in its constructor and throws "No Airspy device
            // found" if the file is absent, so it must be set before any Play click.
            Environment.SetEnvironmentVariable("AIRSPY_SAMPLE_FILE", _recording);
            Open();
        }

        public void Dispose()
        {
            // The form is closed here rather than just disposed, and
            // StartRestoresTheSettingsSavedAtTheLastClose shows that closing keeps settings for
            // the next start, so a test's final values can carry into the next form opened.
            _form.Close();
            _form.Dispose();
            File.Delete(_recording);
        }

        private void Open()
        {
            // Show creates the window handle, which SpectrumAnalyzer.Render needs before it posts
            // a repaint; DoEvents handles the messages that showing queued.
            _form = new MainForm();
            _form.Show();
            Application.DoEvents();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches all nested controls and takes the first match; a name that is not found
            // throws IndexOutOfRangeException.
            return (T) _form.Controls.Find(name, true)[0];
        }

        private object Field(string name)
        {
            // Reads a private instance field of MainForm; a field name that does not exist makes
            // GetField return null and this throws.
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        /// <summary>
        /// Keeps the test thread, which is the form's UI thread, handling messages, so that
        /// repaints posted with BeginInvoke from the replay thread run; at AirspyDevice's pace of
        /// one block per 50 ms plus handling, one second is at most about twenty blocks.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private unsafe float* UsablePower()
        {
            // The stub's explicit operator turns the UnsafeBuffer into a float*, and adding
            // UsableOffset moves it 1638 floats in.
            return (float*) (UnsafeBuffer) Field("_powerBuffer") + UsableOffset;
        }

        private unsafe float PeakAfterPlaying(int integrationMinutes)
        {
            // The integration time is set before Play, so it applies to the whole 3000 ms run,
            // about sixty blocks at most.
            Find<NumericUpDown>("integTimeNumericUpDown").Value = integrationMinutes;
            Find<Button>("playStopButton").PerformClick();
            Pump(3000);
            Find<Button>("playStopButton").PerformClick();
            // Read after the second click has stopped playback, so the value is the last one left
            // in the buffer.
            return UsablePower()[BinOf1421MHz];
        }

        [Fact]
        public unsafe void PlayShowsTheAveragedSpectrumWithItsPeakAt1421MHzAndStopEndsIt()
        {
            var spectrum = Find<SpectrumAnalyzer>("spectrumAnalyzer");
            Find<Button>("playStopButton").PerformClick();
            Pump(1000);

            // Four decimals and a minus sign: a value such as -23.4567 dBFS matches, but a
            // positive value or a rounded one does not.
            Assert.Matches(@"^Average Power: -\d+\.\d{4} dBFS$", spectrum.StatusText);
            var power = UsablePower();
            var peak = 0;
            for (var i = 0; i < UsableLength; i++)
            {
                // Strict > keeps the earlier bin on a tie, so equal levels cannot move the peak
                // away from a lower index.
                peak = power[i] > power[peak] ? i : peak;
            }
            Assert.Equal(BinOf1421MHz, peak);

            Find<Button>("playStopButton").PerformClick();
            // With playback stopped, nothing should write StatusText again; a non-null value after
            // the 300 ms pump would show that blocks still arrive.
            spectrum.StatusText = null;
            Pump(300);
            Assert.Null(spectrum.StatusText);
            Assert.Null(Field("_device"));
        }

        [Fact]
        public void IntegrationTimeZeroShowsEachBlockAsItComes()
        {
            var peak = PeakAfterPlaying(0);

            // The loud block gives -13.2 dB at the peak, the soft one 20 dB less.
            Assert.True(Math.Abs(peak + 13.2) < 0.5 || Math.Abs(peak + 33.2) < 0.5, "peak " + peak);
        }

        [Fact]
        public void AnIntegrationTimeAveragesTheBlocks()
        {
            var peak = PeakAfterPlaying(5);

            // The bounds sit just inside the single-block levels of -13.2 and -33.2 dB, so a lone
            // block fails. An equal mix averaged as power gives about -16.2 dB, and averaged in dB
            // gives -23.2 dB, so both pass.
            Assert.InRange(peak, -32.5, -13.7);
        }

        [Fact]
        public void MinAndMaxYSnapToTensAndStayTenApart()
        {
            var minY = Find<NumericUpDown>("minYNumericUpDown");
            var maxY = Find<NumericUpDown>("maxYNumericUpDown");
            var spectrum = Find<SpectrumAnalyzer>("spectrumAnalyzer");
            // Dropping min to -90 first makes max's lower limit (min + 10) at most -80, whatever
            // pair an earlier test left, so -25 is accepted in the next step.
            minY.Value = -90;

            maxY.Value = -25;
            minY.Value = -47;

            // Both expected values equal the input rounded up to a multiple of ten: -25 becomes
            // -20, and -47 becomes -40, not the nearer -50. DisplayRange 20 is max minus min.
            Assert.Equal(-20, maxY.Value);
            Assert.Equal(-40, minY.Value);
            Assert.Equal(-30, minY.Maximum);
            Assert.Equal(-30, maxY.Minimum);
            Assert.Equal(-20, spectrum.DisplayOffset);
            Assert.Equal(20, spectrum.DisplayRange);
        }

        [Fact]
        public void TheRfGainSliderSetsTheReceiverGainAndItsLabel()
        {
            var slider = Find<TrackBar>("rfGainTrackBar");
            // Play comes first because _device is null while stopped, as the first test asserts.
            Find<Button>("playStopButton").PerformClick();

            slider.Value = 12;
            // Setting Value raises ValueChanged but not Scroll, so OnScroll is called through
            // reflection to raise the Scroll event that user dragging would.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });

            Assert.Equal("12", Find<Label>("rfGainLabel").Text);
            Assert.Equal(12, ((AirspyDevice) Field("_device")).LinearityGain);
            // Stops playback before Dispose closes the form.
            Find<Button>("playStopButton").PerformClick();
        }

        [Fact]
        public void TheStyleListSetsTheSpectrumStyle()
        {
            Find<ComboBox>("displayStyleComboBox").SelectedIndex = 3;

            Assert.Equal(SpectrumStyle.OldSchool, Find<SpectrumAnalyzer>("spectrumAnalyzer").SpectrumStyle);
        }

        [Fact]
        public void DraggingTheSpectrumDoesNotRetuneIt()
        {
            var spectrum = Find<SpectrumAnalyzer>("spectrumAnalyzer");
            var mouse = BindingFlags.NonPublic | BindingFlags.Instance;

            // MouseEventArgs takes button, clicks, x, y and wheel delta, so this is a left press
            // at x = 100 followed by a left-button move to x = 400.
            typeof(Control).GetMethod("OnMouseDown", mouse).Invoke(spectrum, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0) });
            typeof(Control).GetMethod("OnMouseMove", mouse).Invoke(spectrum, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 400, 100, 0) });

            // In the SpectrumAnalyzer stub, a 300-pixel drag moves CenterFrequency by 300 ×
            // SpectrumWidth / width Hz unless a CenterFrequencyChanged handler sets Cancel, so an
            // unchanged 1420 MHz needs MainForm to cancel it or to leave SpectrumWidth at zero.
            Assert.Equal(1420000000L, spectrum.CenterFrequency);
        }

        [Fact]
        public void StartRestoresTheSettingsSavedAtTheLastClose()
        {
            Find<NumericUpDown>("integTimeNumericUpDown").Value = 7;
            // Min goes to -90 before max is set, so max's lower limit of min + 10 cannot reject
            // -30; then -60 is within min's upper limit of -30 - 10 = -40.
            Find<NumericUpDown>("minYNumericUpDown").Value = -90;
            Find<NumericUpDown>("maxYNumericUpDown").Value = -30;
            Find<NumericUpDown>("minYNumericUpDown").Value = -60;
            Find<TrackBar>("rfGainTrackBar").Value = 9;
            Find<ComboBox>("displayStyleComboBox").SelectedIndex = 2;
            _form.SetBounds(40, 30, 1010, 820);
            // Lets the new bounds and control values settle before Close, so the values that are
            // kept are these ones.
            Application.DoEvents();
            _form.Close();
            _form.Dispose();

            Open();

            Assert.Equal(7, Find<NumericUpDown>("integTimeNumericUpDown").Value);
            Assert.Equal(-60, Find<NumericUpDown>("minYNumericUpDown").Value);
            Assert.Equal(-30, Find<NumericUpDown>("maxYNumericUpDown").Value);
            Assert.Equal(9, Find<TrackBar>("rfGainTrackBar").Value);
            // The label is checked apart from the slider because restoring Value raises no Scroll.
            Assert.Equal("9", Find<Label>("rfGainLabel").Text);
            Assert.Equal(2, Find<ComboBox>("displayStyleComboBox").SelectedIndex);
            Assert.Equal(new System.Drawing.Rectangle(40, 30, 1010, 820), _form.Bounds);
        }
    }
}
