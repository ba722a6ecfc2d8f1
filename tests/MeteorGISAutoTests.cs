/*
 * Each test gets a new folder under the temp path, named by a GUID, which Dispose deletes with
 * everything in it. RunAuto starts the configurator as a separate mono process in that folder with
 * the ini name as its argument, waits up to 60 s and returns the exit code, which every /auto test
 * expects to be 1. The tests compare written files as exact text. Defaults is the full text
 * expected for untouched options, with CRLF line ends and a fixed order of sections and keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MeteorGIS_Configurator;
using Xunit;

namespace ScientificComputing.Tests
{
    /// <summary>
    /// Runs the built MeteorGIS_Configurator.exe with /auto under mono, in a temporary folder
    /// that holds a copy of the definition file, as a user starts it from a script; Save with
    /// no file loaded runs Form1 in this process, so it never runs beside AstroSpy's forms.
    /// </summary>
    [Collection("Forms")]
    public class MeteorGISAutoTests : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so each instance gets its own folder and
        /// parallel or leftover runs do not share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mgis-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Serves both as input and as expected output, so a file that already holds exactly these
        /// options must come back byte for byte.
        /// </summary>
        private const string Defaults =
            "[Program]\r\nlanguage=English\r\ncheckUpdates=yes\r\noutputFolder=C:\\MeteorGIS\\output\\\r\nstationName=MyStation\r\n" +
            "[M2_LRPT_Decoder]\r\napids=66,65,64\r\nsymbolRate=72k\r\nquality=90\r\n" +
            "[Treatment]\r\ngridColors=#FFFF00,#00FFFF\r\nprojection=Mercator\r\nsharpen=128\r\nenhance=none\r\n" +
            "[Shapes]\r\ndrawOverlays=yes\r\noverlayFolder=C:\\MeteorGIS\\maps\\\r\ncityNames=no\r\n";

        public MeteorGISAutoTests()
        {
            Directory.CreateDirectory(_folder);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The definition file is taken from the test binaries' folder, and File.Copy throws if
            // it is not there, before any test runs.
            File.Copy(Path.Combine(bin, "defaultENG_configurator.mgis"), Path.Combine(_folder, "defaultENG_configurator.mgis"));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private int RunAuto(string ini)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeteorGIS_Configurator.exe");
            // The exe path is quoted for spaces; the ini name is passed as given and is found
            // relative to WorkingDirectory, which is why the tests read the result from _folder.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" /auto " + ini) { WorkingDirectory = _folder, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                // WaitForExit returns false after 60 s, and the assertion then fails instead of
                // reading ExitCode from a running process, which would throw.
                Assert.True(process.WaitForExit(60000), "the configurator did not exit");
                return process.ExitCode;
            }
        }

        [Fact]
        public void AutoOnANewFileWritesEveryDefaultAndTheDefaultShapes()
        {
            Assert.Equal(1, RunAuto("new.ini"));

            var written = File.ReadAllText(Path.Combine(_folder, "new.ini"));
            // With no existing file, Shape1 carries only its file line while Shape2 has all four
            // keys, so the two default shapes differ in how much they write.
            Assert.StartsWith(Defaults + "[Shape1]\r\nfile=coastline.shp\r\n", written);
            Assert.Contains("[Shape2]\r\nfile=borders.shp\r\ncolor=#FF0000\r\nthickness=1\r\nvisible=yes\r\n", written);
        }

        [Fact]
        public void AutoOnAnExistingFileFillsMissingOptionsDropsUnknownOnesAndKeepsShapes()
        {
            // A folder the configurator has not run in before: this start creates default.ini.
            var old = Defaults.Replace("quality=90\r\n", "").Replace("stationName=MyStation", "stationName=Paris\r\nretired=1")
                + "[Shape1]\r\nfile=rivers.shp\r\ncolor=#0000FF\r\nthickness=2\r\nvisible=no\r\n";
            var ini = Path.Combine(_folder, "station.ini");
            File.WriteAllText(ini, old);

            Assert.Equal(1, RunAuto("station.ini"));

            // The backup holds the file exactly as it was before the run, with the missing and
            // unknown options still in it.
            Assert.Equal(old, File.ReadAllText(ini + ".bak"));
            Assert.Equal(Defaults.Replace("MyStation", "Paris") + "[Shape1]\r\nfile=rivers.shp\r\ncolor=#0000FF\r\nthickness=2\r\nvisible=no\r\n",
                File.ReadAllText(ini));
        }

        [Fact]
        public void AutoOnAFileWithoutTheIniExtensionKeepsABackup()
        {
            var ini = Path.Combine(_folder, "station.cfg");
            File.WriteAllText(ini, Defaults);

            Assert.Equal(1, RunAuto("station.cfg"));

            // A name ending in .cfg still gets ".bak" appended to its full name, and content that
            // already equals Defaults is written back unchanged.
            Assert.Equal(Defaults, File.ReadAllText(ini + ".bak"));
            Assert.Equal(Defaults, File.ReadAllText(ini));
        }

        [Fact]
        public void SaveWithNoFileLoadedAsksWhereToSave()
        {
            // The start's open dialog and the one Save shows are cancelled as soon as they open.
            var dialogs = 0;
            // This is the Windows Forms timer, so Tick runs on this thread inside the modal loop
            // of whichever dialog is open. Only Form instances appear in Application.OpenForms, so
            // a dialog that is not a Form would be neither counted nor closed.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        dialogs++;
                        form.Close();
                        // Closes one modal form per tick, so two dialogs need at least two ticks
                        // of 200 ms.
                        break;
                    }
                }
            };
            timer.Start();
            using (var configurator = new Form1())
            {
                // Lookups by name give null when a control or item is missing, and the next member
                // access then throws.
                var file = (ToolStripMenuItem) ((MenuStrip) configurator.Controls["menuStrip2"]).Items["fileToolStripMenuItem"];
                file.DropDownItems["saveToolStripMenuItem1"].PerformClick();
            }
            timer.Dispose();

            Assert.Equal(2, dialogs);
        }

        [Fact]
        public void AutoKeepsTheValueOfEachKindOfControl()
        {
            // An empty default.ini already exists here, unlike in the test above, whose start
            // creates it.
            File.WriteAllText(Path.Combine(_folder, "default.ini"), "");
            var ini = Path.Combine(_folder, "values.ini");
            // The input uses bare \n line ends while the expected text below has \r\n throughout,
            // so line ends are rewritten as well as values.
            File.WriteAllText(ini,
                "[Program]\nlanguage=French\ncheckUpdates=no\noutputFolder=D:\\out\\\nstationName=Lyon\n" +
                "[M2_LRPT_Decoder]\napids=64,68\nsymbolRate=80k\nquality=55\n" +
                "[Treatment]\ngridColors=#112233,#445566,#778899\nprojection=stereo\nsharpen=300\nenhance=thermal\n" +
                "[Shapes]\ndrawOverlays=no\noverlayFolder=D:\\maps\\\ncityNames=yes\n");

            Assert.Equal(1, RunAuto("values.ini"));

            // Check boxes come back in the panel's order, a list takes the first item the value
            // begins, ignoring case, and a track bar widens its range to an outside value.
            Assert.Equal(
                "[Program]\r\nlanguage=French\r\ncheckUpdates=no\r\noutputFolder=D:\\out\\\r\nstationName=Lyon\r\n" +
                "[M2_LRPT_Decoder]\r\napids=68,64\r\nsymbolRate=80k\r\nquality=55\r\n" +
                "[Treatment]\r\ngridColors=#112233,#445566,#778899\r\nprojection=Stereographic\r\nsharpen=300\r\nenhance=thermal\r\n" +
                "[Shapes]\r\ndrawOverlays=no\r\noverlayFolder=D:\\maps\\\r\ncityNames=yes\r\n",
                File.ReadAllText(ini));
        }
    }
}
