/*
 * Builds an editable form for a MeteorGIS ini file from the template defaultENG_configurator.mgis,
 * whose lines give each option's section, description, default and input kind, the kind marked by
 * a character in the value. run clears the four tab pages, parses the template and the ini into
 * parallel lists, and lets compareIni drop ini options the template lacks, add missing ones with
 * defaults and put them in template order; createBoxs then builds one GroupBox per option.
 * writeIni turns the tab pages back into ini text, taking each key from a GroupBox title and each
 * value through extractValue, then appends per-shape sections from the loaded file or from a
 * bundled resource. The lists and loadedIni are shared state rebuilt on every run, so a save
 * reflects the last run. With one path argument the form opens that file, with "/auto" and a path
 * it rewrites the file without showing anything and exits, and with anything else it asks for a
 * file.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using MeteorGIS_Configurator.Properties;



namespace MeteorGIS_Configurator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set when the ini being edited was created empty at startup; writeIni then appends the
        /// bundled default shapes instead of copying shape sections from the file. loadFile sets it
        /// back to false.
        /// </summary>
        bool isIniCreation;

        /// <summary>
        /// Template data as four parallel lists sharing one index: option name, raw value spec with
        /// its marker, section name, and the comment lines gathered above that option.
        /// </summary>
        private List<string> readConfOptions = new List<string>();
        private List<string> readConfValues = new List<string>();
        private List<string> readConfTabs = new List<string>();
        private List<string> readConfDescriptions = new List<string>();
        /// <summary>
        /// Ini data as three parallel lists; readIni fills them in file order and compareIni
        /// replaces them with copies in template order, per-shape sections last.
        /// </summary>
        private List<string> readIniOptions = new List<string>();
        private List<string> readIniValues = new List<string>();
        private List<string> readIniTabs = new List<string>();
        /// <summary>
        /// Names that compareIni had to add from the template; createBoxs paints their boxes red.
        /// </summary>
        private List<string> missingIniOptions = new List<string>();
        /// <summary>
        /// Parallel lists holding the comment text gathered before each template section header and
        /// that header's name.
        /// </summary>
        private List<string> sectionComments = new List<string>();
        private List<string> sectionCommentsSectionName = new List<string>();
        /// <summary>
        /// Path given to the last run; Save writes back to it and writeIni copies shape sections
        /// from it. Empty means nothing has been loaded.
        /// </summary>
        private string loadedIni = "";
        private string meteorgisVersion = "";
        private const string configuratorVersion = "1.22";

        /// <summary>
        /// Gap in pixels used for every inset and spacing between generated controls.
        /// </summary>
        private const int marge = 20;

        /// <summary>
        /// True in "/auto" mode, where the notice about missing options is not shown.
        /// </summary>
        private bool isAutoMode = false;

        public Form1()
        {
            InitializeComponent();

            // An empty default.ini is created in the working directory when it is absent.
            if (!File.Exists("default.ini"))
            {
                File.WriteAllText("default.ini", "");
            }

            string[] arguments = Environment.GetCommandLineArgs();
            if (arguments.Length == 2)
            {
                // A missing target is created empty so readIni can read it; isIniCreation then
                // makes the save use the default shapes.
                if (!File.Exists(arguments[1]))
                {
                    File.WriteAllText(arguments[1], "");                    
                    isIniCreation = true;
                }
                Show();
                run(arguments[1]);
            }
            else if (arguments.Length == 3 && arguments[1] == "/auto")
            {

                // In "/auto" mode the form is built in memory and written straight back, so the
                // file ends up holding every template option in template order with defaults for
                // the missing ones; the process then exits with code 1.
                isAutoMode = true;
                Hide();
                //check the args
                if (!File.Exists(arguments[2]))
                {                
                    File.WriteAllText(arguments[2], "");
                    isIniCreation = true; 
                }
                run(arguments[2]);
                //create the file
                writeIni(arguments[2]);
                Close();
                Environment.Exit(1);
            }
            else
            {
                Show();
                loadFile();
            }
        }

        private void run(string file)
        {
            loadedIni = file;

            //clear
            for (int i = tabControl1.TabPages["tabPageProgram"].Controls.Count - 1; i >= 0; i--)
            {
                 // Disposing a control removes it from its parent's Controls collection, so each
                 // loop walks backwards to keep the remaining indices valid.
                 tabControl1.TabPages["tabPageProgram"].Controls[i].Dispose();
            }
            for (int i = tabControl1.TabPages["tabPageM2_LRPT_Decoder"].Controls.Count - 1; i >= 0; i--)
            {
                tabControl1.TabPages["tabPageM2_LRPT_Decoder"].Controls[i].Dispose();
            }
            for (int i = tabControl1.TabPages["tabPageTreatment"].Controls.Count - 1; i >= 0; i--)
            {
                tabControl1.TabPages["tabPageTreatment"].Controls[i].Dispose();
            }
            for (int i = tabControl1.TabPages["tabPageShapes"].Controls.Count - 1; i >= 0; i--)
            {
                tabControl1.TabPages["tabPageShapes"].Controls[i].Dispose();
            }

            // Every list is replaced rather than cleared because each parse step only appends to
            // them.
            readConfOptions = new List<string>(); readConfValues = new List<string>(); readConfTabs = new List<string>(); readConfDescriptions = new List<string>();
            readIniOptions = new List<string>(); readIniValues = new List<string>(); readIniTabs = new List<string>(); missingIniOptions = new List<string>();
            sectionComments = new List<string>(); sectionCommentsSectionName = new List<string>();

            // The title is rebuilt here; readConfigurationFile and readIni each append to it.
            Text = "MeteorGIS Configurator v" + configuratorVersion;

            Refresh();
            // The order matters: compareIni needs both parsed lists, and createBoxs needs
            // compareIni's ordering and its list of missing names.
            readConfigurationFile();
            if (file != "")
            {
                readIni(file);
            }            
            compareIni();
            if (missingIniOptions.Count > 0 && !isAutoMode)
            {
                MessageBox.Show("Some options in your ini file are missing compared to the version of MeteorGIS.\r\nThey will be added with default value and paint in red.", "Notice :");
            }                                                          
            createBoxs();
        }

        /// <summary>
        /// Each "key=value" line that is not a ";" comment becomes one entry tagged with the most
        /// recent section header.
        /// </summary>
        private void readIni(string file)
        {
            string[] lines = File.ReadAllLines(file);
            Text = Text + " ["+file+"]";
            string currentSection = "";
            foreach (string l in lines)
            {
                // Lines containing "[GEO]" or "[]" are skipped whole, so they neither change the
                // section nor add an option; options below "[GEO]" stay tagged with the section
                // before it.
                if (!l.Contains("[GEO]") && !l.Contains("[]"))
                {
                    if (l.Contains("[") && l.Contains("]"))
                    {
                        // Any line with both brackets becomes the section name once every bracket
                        // is removed, e.g. "[Treatment]" gives "Treatment".
                        currentSection = l.Replace("[", "").Replace("]", "");
                    }
                    if (l.Contains("=") && !l.StartsWith(";"))
                    {
                        // Tabs are removed before splitting, and only the text between the first
                        // and second "=" is kept, so "a=b=c" stores "b" and "key=" stores an empty
                        // value.
                        string[] opt = l.Replace("\t", "").Split('=');
                        readIniOptions.Add(opt[0]);
                        readIniValues.Add(opt[1]);
                        readIniTabs.Add(currentSection);
                    }
                }
            }
        }

        private void readConfigurationFile()
        {
            if (!File.Exists("defaultENG_configurator.mgis"))
            {
                MessageBox.Show("No file");
                Environment.Exit(0);
            }
            string[] lines = File.ReadAllLines("defaultENG_configurator.mgis");
            // The first template line must contain "programVersion"; the text between its first
            // and any second "=" is shown in the title as the MeteorGIS version.
            if (!lines[0].Contains("programVersion"))
            {
                MessageBox.Show("defaultENG_configurator.mgis is not a MeteorGIS valid configuration file", "Fatal Error");
                Environment.Exit(0);
            }
            else
            {
                meteorgisVersion = lines[0].Split('=')[1];
            }
            Text = Text + " for MeteorGIS v" + meteorgisVersion;

            string currentSection = "";
            string description = "";
            bool isInBody = false;
            //SECTION KEY=OPTION!CHECKBOX$BOXES£BAR*RADIO
            foreach (string l in lines)
            {
                // "NEWLINE" is turned into the four literal characters backslash, r, backslash, n,
                // not into a real line break.
                string line = l.Replace("NEWLINE", "\\r\\n");
                // Lines before the first one containing thirteen underscores form the header that
                // only the About box shows; from that line on, every line is parsed.
                if (line.Contains("_____________")) { isInBody = true; }
                if (isInBody)
                {
                    if (line.Contains("[") && line.Contains("]"))
                    {
                        // The comment text gathered since the last option becomes the comment of
                        // the section starting here, so comment lines placed just above a header
                        // describe that section.
                        currentSection = line.Replace("[", "").Replace("]", "");
                        sectionComments.Add(description);
                        sectionCommentsSectionName.Add(currentSection);
                        description = "";
                    }
                    else if (currentSection != "" && line.StartsWith(";")) //WE ARE IN A SECTION
                    {
                        // A leading ";" plus tab is removed and other tabs become five spaces;
                        // lines left with one character or less, such as a bare ";", are dropped.
                        // Both comment branches do the same whether or not a section has started.
                        string k = line.Replace(";\t", "").Replace("\t", "     ");
                        if (k.Length > 1)
                        {
                            description += k + "\r\n";
                        }
                    }
                    else if (currentSection == "" && line.StartsWith(";")) //WE ARE IN THE GENERAL COMMENT HAT (no section YEt)
                    {
                        string k = line.Replace(";\t", "").Replace("\t", "     ");
                        if (k.Length > 1)
                        {
                            description += k + "\r\n";
                        }
                    }

                    if (line.Contains("=") && !line.StartsWith(";"))
                    {
                        // Each option takes the comment lines gathered since the previous option
                        // or header, and the buffer is cleared so the next option starts fresh.
                        readConfDescriptions.Add(description);
                        description = "";
                        string[] opt = line.Split('=');
                        // The name loses its tabs, but the value is kept raw with its marker,
                        // since remplaceOption and returnObject read the marker later.
                        readConfOptions.Add(opt[0].Replace("\t", ""));
                        readConfValues.Add(opt[1]);
                        readConfTabs.Add(currentSection);
                    }
                }
            }
        }
        
        /// <summary>
        /// Sections whose name contains "Shape" but not "Shapes", such as "Shape1", are left out of
        /// matching in both directions and appended unchanged at the end. Matching is by option
        /// name only, not by section.
        /// </summary>
        private void compareIni()
        {
            int i;
            for (i = 0; i < readIniOptions.Count; i++) //remove if doesn't exist
                {
                    if (!readIniTabs[i].Contains("Shape") || readIniTabs[i].Contains("Shapes"))
                    {
                        // List<string>.Find gives null when nothing matches, so an ini option the
                        // template does not know is removed; i-- makes the loop recheck the entry
                        // that slid into slot i.
                        if (readConfOptions.Find(x => x == readIniOptions[i]) == null)
                        {
                            readIniOptions.RemoveAt(i);
                            readIniValues.RemoveAt(i);
                            readIniTabs.RemoveAt(i);
                            i--;
                        }
                    }
                }

            for (i = 0; i < readConfOptions.Count; i++) //add if doesn't exist
                {
                if (!readConfTabs[i].Contains("Shape") || readConfTabs[i].Contains("Shapes"))
                {
                    if (readIniOptions.Find(x => x == readConfOptions[i]) == null)
                    {
                        // A missing option is inserted with the default derived from its template
                        // spec and recorded for red painting; where it is inserted matters little
                        // because the next loop reorders everything.
                        readIniOptions.Insert(i, readConfOptions[i]);
                        readIniValues.Insert(i, remplaceOption(readConfValues[i]));
                        readIniTabs.Insert(i, readConfTabs[i]);
                        missingIniOptions.Add(readConfOptions[i]);
                    }
                }
            }


            var orderedIniOptions = new List<string>();
            var orderedIniValues = new List<string>();
            var orderedIniTabs = new List<string>();
            for (i = 0; i < readConfOptions.Count; i++) //reorder foreach in ini
            {
                if (!readConfTabs[i].Contains("Shape") || readConfTabs[i].Contains("Shapes"))
                {
                    // Rebuilds the ini lists in template order; FindIndex takes the first ini
                    // entry with that name, so a name repeated in the ini keeps only its first
                    // value. After the add loop every template option here has an ini entry.
                    int idx = readIniOptions.FindIndex(x => x == readConfOptions[i]);

                    orderedIniOptions.Add(readIniOptions[idx]);
                    orderedIniValues.Add(readIniValues[idx]);
                    orderedIniTabs.Add(readIniTabs[idx]);
                }
            }

            for (i = 0; i < readIniOptions.Count; i++) 
            {
                // Per-shape entries follow in the order they had in the file.
                if (readIniTabs[i].Contains("Shape") && !readIniTabs[i].Contains("Shapes"))
                {
                    orderedIniOptions.Add(readIniOptions[i]);
                    orderedIniValues.Add(readIniValues[i]);
                    orderedIniTabs.Add(readIniTabs[i]);
                }
            }

            readIniOptions = orderedIniOptions;
            readIniValues = orderedIniValues;
            readIniTabs = orderedIniTabs;
        }

        /// <summary>
        /// Turns a template value spec into the plain default written for a missing option; the
        /// first marker found, in the order checked here, wins. For "!", "§" and "~" the default is
        /// the text after the marker; for "£", "$", "|" and "*" the spec holds two fields after the
        /// marker and the default is the second, e.g. "|a/b/c|b" splits into "", "a/b/c" and "b"
        /// and gives "b". A spec with no marker is returned unchanged.
        /// </summary>
        private string remplaceOption(string confVal)
        {
            if (confVal.Contains("!")) { confVal = confVal.Split('!')[1]; }
            else if (confVal.Contains("£")) { confVal = confVal.Split('£')[2]; }
            else if (confVal.Contains("$")) { confVal = confVal.Split('$')[2]; }
            else if (confVal.Contains("|")) { confVal = confVal.Split('|')[2]; }
            else if (confVal.Contains("*")) { confVal = confVal.Split('*')[2]; }
            else if (confVal.Contains("§")) { confVal = confVal.Split('§')[1]; }
            else if (confVal.Contains("~")) { confVal = confVal.Split('~')[1]; }
            return confVal;
        }

        private void createBoxs()
        {

            // Next free top position for each tab, in the order Program, M2_LRPT_Decoder,
            // Treatment and the Shapes page, all starting at marge.
            int[] tops = { marge, marge, marge, marge};

            bool first = true;
            string previous = "";
            string previousLabel = "";
            bool labelDrawn = true;
            for (int i = 0; i < readIniOptions.Count; i++)
            {
                string tabName = readIniTabs[i];
                // The first and last template index of this option's section bound the search for
                // its template entry, so a name also used in another section resolves to the entry
                // of this one. Options whose section is not in the template get no box.
                int idxOptionConf = readConfTabs.FindIndex(x => x == tabName);
                int lastindex = readConfTabs.FindLastIndex(x => x == tabName);
                if (idxOptionConf >= 0 && lastindex >= 0)
                {
                    int idxConf = readConfOptions.FindIndex(idxOptionConf, lastindex - idxOptionConf + 1, x => x == readIniOptions[i]);

                    //first box for shapes
                    if (tabName.Contains("Shape") && tabName != "Shapes")
                    {
                        // For a per-shape section only its first option goes on; the box-building
                        // block below excludes these sections, so they get no controls here.
                        if (previous != tabName) { first = true; previous = tabName; }
                        else { continue; }
                    }
                    else
                    {
                        // labelDrawn is true only for the first option of each section in
                        // iteration order; compareIni grouped options by template order, so the
                        // section comment is drawn once, above the first box of that section.
                        if (previousLabel != tabName) { labelDrawn = true; previousLabel = tabName; }
                        else { labelDrawn = false; }
                    }


                    int topBox = marge;
                    if (tabName == "Program") { topBox = tops[0]; }
                    else if (tabName == "M2_LRPT_Decoder") { topBox = tops[1]; }
                    else if (tabName == "Treatment") { topBox = tops[2]; }
                    else if (tabName.Contains("Shape")) { topBox = tops[3]; }

                    //label for comments on the first one
                    var l = new Label();
                    if (labelDrawn)
                    {
                        l.Top = topBox;
                        l.AutoSize = true;
                        l.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
                        // The section comment is found by section name; its first character is
                        // dropped and any ";" right after a line break is removed, so
                        // ";Intro\r\n;More" shows as "Intro\r\nMore".
                        string descriptionSection = sectionComments[sectionCommentsSectionName.FindIndex(x => x == tabName)];
                        if (descriptionSection.Length > 1)
                        {
                            l.Text = descriptionSection.Substring(1, descriptionSection.Length - 1).Replace("\r\n;", "\r\n");
                        }
                    }

                    //only for prog m2_lrpt and treatment and shapes
                    if (!tabName.Contains("Shape") || tabName == "Shapes") //ON cree pas les box Shape1 par exemple.
                    {
                        var gb = createOption(i, idxConf);

                        if (labelDrawn)
                        {
                            // The page is looked up as "tabPage" plus the section name, so only
                            // sections named Program, M2_LRPT_Decoder, Treatment or Shapes can be
                            // placed; the first box then goes one margin below the label.
                            tabControl1.TabPages["tabPage" + tabName].Controls.Add(l);
                            topBox = l.Bottom + marge;

                        }

                        if (missingIniOptions.Find(x => x == readIniOptions[i]) != null)
                        {
                            // A red ForeColor on the GroupBox marks options filled in from
                            // template defaults; child controls that set no ForeColor of their own
                            // inherit it.
                            gb.ForeColor = Color.FromArgb(200, 0, 0);
                        }
                        gb.Top = topBox;
                        // The width fills the page minus both margins, and the Top, Left and Right
                        // anchor set in createOption keeps the box stretching with the page.
                        gb.Width = tabControl1.TabPages["tabPage" + tabName].Width - marge * 2;
                        gb.Left = marge;

                        tabControl1.TabPages["tabPage" + tabName].Controls.Add(gb);
                        gb.Show();
                        // The next top is stored per tab so the following box on the same tab
                        // stacks below, e.g. a box at 20 that is 80 high puts the next one at 120.
                        topBox = gb.Bottom + marge;

                        if (tabName == "Program") { tops[0] = topBox; }
                        else if (tabName == "M2_LRPT_Decoder") { tops[1] = topBox; }
                        else if (tabName == "Treatment") { tops[2] = topBox; }
                        else if (tabName.Contains("Shape")) { tops[3] = topBox; }
                    }

                }
            }
        }

        private GroupBox createShape(string shape)
        {
            GroupBox mat = new GroupBox();
            mat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            mat.Width = tabControl1.TabPages["tabPageShapes"].Width - marge * 2;
            mat.BackColor = Color.Beige;
            mat.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
            mat.Text = shape;

            int top = marge * 2;
            for (int i = 0; i < readIniOptions.Count; i++)
            {
                string tabName = readIniTabs[i];
                if (tabName == shape)
                {
                    if (tabName.Contains("Shape") && !tabName.Contains("Shapes"))
                    {
                        tabName = "Shape";
                    }
                    int idxConf = readConfTabs.FindIndex(x => x.Contains(tabName));
                    int lastIdxConf = readConfTabs.FindLastIndex(x => x.Contains(tabName));
                    int optionidx = readConfOptions.FindIndex(idxConf, lastIdxConf - idxConf + 1, x => x == readIniOptions[i]);
                    var gb = createOption(i, optionidx);
                    gb.Top = top;
                    gb.Left = marge;
                    gb.Width = mat.Width - marge * 2;
                    mat.Controls.Add(gb);
                    mat.Height = gb.Bottom + marge;
                    top = gb.Bottom + marge;
                }
            }
            return mat;

        }
        /// <summary>
        /// Builds the box for ini entry idx using template entry idx Conf. Its title is the option
        /// name, which writeIni writes as the key, so the title must stay the bare name. The
        /// description label sits at the top, the input control one margin below it, and the box
        /// height fits the control.
        /// </summary>
        private GroupBox createOption(int idx, int idxConf)
        {
            GroupBox gb = new GroupBox();
            gb.BackColor = Color.Ivory;
            gb.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
            gb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            gb.Text = readIniOptions[idx];
            gb.Left = marge;

            Label description = new Label();
            description.Left = marge;
            description.AutoSize = true;
            description.Top = marge;
            description.Text = readConfDescriptions[idxConf];
            description.Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
            gb.Controls.Add(description);
            description.Show();

            // returnObject picks the control kind from the template spec and fills it from the ini
            // value.
            Control opt = returnObject(readIniValues[idx], readConfValues[idxConf]);
            opt.Left = marge;
            opt.Top = description.Bottom + marge;
            gb.Height = opt.Bottom + marge;
            opt.Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
            gb.Controls.Add(opt);
            opt.BringToFront();
            opt.Show();

            return gb;
        }

        /// <summary>
        /// The first marker checked wins, in the order "!", "|", "$", "*", "£", "§", "~", which
        /// differs from the order used by remplaceOption; the type of the returned control decides
        /// how extractValue reads it back.
        /// </summary>
        private Control returnObject(string iniVal, string confVal)
        {
            Control opt = new Control();
            opt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            //CHECKBOX
            if (confVal.Contains("!"))
            {
                CheckBox cb = new CheckBox();
                // The "yesno" tag tells extractValue to write "yes" or "no"; only an ini value of
                // exactly "yes" checks the box.
                cb.Tag = "yesno";
                cb.Text = "Yes";
                cb.Checked = (iniVal == "yes") ? true : false;
                opt = cb;
            }
            //COMBOBOX
            else if (confVal.Contains("|"))
            {
                ComboBox cmb = new ComboBox();
                string[] possibilities = confVal.Split('|')[1].Split('/');
                foreach (string p in possibilities)
                {
                    cmb.Items.Add(p);
                }
                // FindString matches the start of an item, ignoring case, and takes the first.
                // With no match it gives -1, nothing is selected and the ini value stays as text.
                int idx = cmb.FindString(iniVal);
                cmb.SelectedIndex = idx;
                if (idx < 0) { cmb.Text = iniVal; }
                opt = cmb;
            }
            //MULTI CHECKBOX
            else if (confVal.Contains("$"))
            {
                // Choices are the comma list after the first "$"; each one found exactly, case
                // included, in the comma-split ini value is checked, and extractValue later joins
                // the texts of the checked boxes with commas.
                string[] possibilities = confVal.Split('$')[1].Split(',');
                string[] values = iniVal.Split(',');
                Panel p = new Panel();
                p.AutoSize = true;
                p.Height = 30;
                int left = 0;
                foreach (string po in possibilities)
                {
                    CheckBox cb = new CheckBox();
                    cb.AutoSize = true;
                    cb.Top = 0;
                    cb.Left = left;
                    cb.Text = po;
                    if (values.Contains(po))
                    {
                        cb.Checked = true;
                    }
                    else
                    {
                        cb.Checked = false;
                    }
                    p.Controls.Add(cb);
                    cb.BringToFront();
                    // Boxes are laid out left to right with a marge gap between them.
                    left += cb.Width + marge;
                }
                opt = p;
            }
            //Radio BOXES
            else if (confVal.Contains("*"))
            {
                // Same layout as the multi checkbox but with radio buttons in one panel;
                // extractValue writes the texts of the checked ones.
                string[] possibilities = confVal.Split('*')[1].Split(',');
                string[] values = iniVal.Split(',');
                Panel p = new Panel();
                p.AutoSize = true;
                p.Height = 30;
                int left = 0;
                foreach (string po in possibilities)
                {
                    RadioButton cb = new RadioButton();
                    cb.AutoSize = true;
                    cb.Top = 0;
                    cb.Left = left;
                    cb.Text = po;
                    if (values.Contains(po))
                    {
                        cb.Checked = true;
                    }
                    else
                    {
                        cb.Checked = false;
                    }
                    p.Controls.Add(cb);
                    cb.BringToFront();
                    left += cb.Width + marge;
                }
                opt = p;
            }
            //TrackBar !!
            else if (confVal.Contains("£"))
            {
                Panel p = new Panel();
                p.Width = 800;
                p.Height = 30;
                // The field after "£" is "min/max"; Int32.Parse throws on text that is not an
                // integer, here and for the ini value below.
                string[] possibilities = confVal.Split('£')[1].Split('/');
                TrackBar trckb = new TrackBar();
                // Wheel events are marked handled so scrolling the page over a bar does not change
                // its value.
                trckb.MouseWheel += DoNothing_MouseWheel;
                trckb.Top = 0;
                trckb.Left = 0;
                trckb.Width = 300;
                trckb.Minimum = Int32.Parse(possibilities[0]);
                trckb.Maximum = Int32.Parse(possibilities[1]);
                int amplitude = trckb.Maximum - trckb.Minimum;
                // Tick and step sizes follow the range: 0/100 gives 10 and 1, 0/300 gives 50 and
                // 5, 0/1000 gives 100 and 10.
                if (amplitude <= 100)
                {
                    trckb.TickFrequency = 10;
                    trckb.SmallChange = 1;
                }
                else if (amplitude <= 500)
                {
                    trckb.TickFrequency = 50;
                    trckb.SmallChange = 5;
                }
                else
                {
                    trckb.TickFrequency = 100;
                    trckb.SmallChange = 10;
                }
                int iniValInt = Int32.Parse(iniVal);
                // The range widens to take an ini value outside it rather than failing on Value,
                // e.g. 150 with 0/100 sets Maximum to 150.
                if (iniValInt > trckb.Maximum) { trckb.Maximum = iniValInt; }
                if (iniValInt < trckb.Minimum) { trckb.Minimum = iniValInt; }
                trckb.Value = iniValInt;
                p.Controls.Add(trckb);

               
                // The label shows the current number; extractValue gives an empty string for the
                // bar itself and reads this label instead, so the label text is what gets saved.
                Label l = new Label();
                l.Text = iniVal;
                l.Top = 0;
                l.Left = trckb.Width + 10;
                p.Controls.Add(l);

                trckb.ValueChanged += delegate (object s, EventArgs ee)
                {
                    trckb_ValueChanged(trckb, l);
                };



                opt = p;
            }
            //COLOR picker !
            else if (confVal.Contains("§"))
            {                
                // Each comma-separated ini entry becomes a swatch plus a text box; "#" is removed
                // and the first six hex digits give red, green and blue, e.g. "#1E90FF" gives 30,
                // 144 and 255. An entry with fewer than six digits makes Substring throw.
                string[] values = iniVal.Split(',');
                Panel p = new Panel();
                p.AutoSize = true;
                int left = 0;
                foreach (string po in values)
                {
                    string po2 = po.Replace("#", "");
                    int r = int.Parse(po2.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int g = int.Parse(po2.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int b = int.Parse(po2.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                    PictureBox pictb = new PictureBox();
                    pictb.Width = 30;
                    pictb.Height = 30;
                    pictb.Top = marge/2;
                    pictb.Left = left;
                    pictb.BackColor = System.Drawing.Color.FromArgb(r, g, b);
                    p.Controls.Add(pictb);
                    
                    TextBox txtb = new TextBox();
                    txtb.Text = "#" + po2;
                    // The width grows with the text: "#1E90FF" has 7 characters, so Math.Max(50,
                    // 7*6+20) gives 62.
                    txtb.Width = Math.Max(50, txtb.Text.Length * 6 + marge);
                    txtb.Top = marge/2;
                    txtb.Left = left+pictb.Width+10;
                    p.Controls.Add(txtb);
                    
                    left = txtb.Right + marge;

                    // Clicking a swatch opens a color picker and typing in the box recolors the
                    // swatch; extractValue skips PictureBox controls, so only the texts are saved,
                    // comma-joined.
                    pictb.MouseClick += delegate (object s, MouseEventArgs ee)
                    {
                        pictb_Click(pictb, txtb);
                    };
                    txtb.TextChanged += delegate (object s, EventArgs ee)
                    {
                        txtb_Validated(pictb, txtb);
                    };
                }                
                opt = p;
            }
            // Folder !
            else if (confVal.Contains("~"))
            {
                Panel p = new Panel();
                p.AutoSize = true;
                TextBox txtb = new TextBox();
                txtb.Top = marge;
                // The text box holds the ini path; the button opens a folder browser that starts
                // at the template's path after "~" is removed, not at the current text.
                txtb.Text = iniVal;
                txtb.Width = Math.Max(200, txtb.Text.Length * 6 + marge);
                p.Controls.Add(txtb);

                Button buttonFolder = new Button();
                buttonFolder.BackColor = Color.LightGray;
                buttonFolder.ForeColor = Color.Black;
                buttonFolder.Text = "...";
                buttonFolder.Top = txtb.Bottom - buttonFolder.Height;
                buttonFolder.Left = txtb.Right + marge;
                buttonFolder.Click += delegate (object s, EventArgs ee)
                {
                    buttonFolder_Click(buttonFolder, txtb, confVal.Replace("~", ""));
                };
                p.Controls.Add(buttonFolder);
                buttonFolder.BringToFront();

                opt = p;
            }

            //TEXTBOX
            else
            {
                // The width grows by 8 pixels a character with a 200 minimum, e.g. 30 characters
                // give 260.
                TextBox cb = new TextBox();
                cb.Text = iniVal;
                cb.Width = Math.Max(200, cb.Text.Length * 8 + marge);
                opt = cb;
            }

            return opt;
        }

        /// <summary>
        /// A chosen folder replaces the text with a backslash appended; Cancel or a blank path
        /// leaves the text unchanged.
        /// </summary>
        private void buttonFolder_Click(Button b, TextBox txtb, string actualFolder)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
              
                dialog.SelectedPath = actualFolder;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (!String.IsNullOrWhiteSpace(dialog.SelectedPath))
                    {
                        txtb.Text = dialog.SelectedPath + @"\";
                    }
                }
            }
        }
        /// <summary>
        /// Runs on every text change; text that ColorTranslator.FromHtml cannot parse, such as a
        /// half-typed code, throws and is ignored, so the swatch keeps its last color.
        /// </summary>
        private void txtb_Validated(PictureBox pictb, TextBox txtb)
        {
            try
            {
                pictb.BackColor = ColorTranslator.FromHtml(txtb.Text);
            }
            catch (Exception)
            {
            }
        }
        private void DoNothing_MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }
        private void trckb_ValueChanged(TrackBar trckb, Label lab)
        {
            lab.Text = trckb.Value.ToString();
        }
        /// <summary>
        /// On OK both the swatch and the text change, and the text change also runs txtb_Validated.
        /// </summary>
        private void pictb_Click(PictureBox pictb, TextBox textb)
        {
            ColorDialog colorDialog1 = new ColorDialog();
            if (colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                pictb.BackColor = colorDialog1.Color;
                textb.Text = HexConverter(colorDialog1.Color);
            }
        }
        /// <summary>
        /// Formats red, green and blue as two uppercase hex digits each, e.g. 30, 144, 255 gives
        /// "#1E90FF"; alpha is left out.
        /// </summary>
        private static String HexConverter(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        private void writeIni(string file)
        {
            if (File.Exists(file))
            {
                // An existing target is first copied to the same name plus ".bak", replacing any
                // older backup.
                File.Copy(file, file + ".bak", true);
            }
            string output = "";

            // Pages are written in tab order, each headed by its Text, e.g. "[Program]"; only
            // GroupBox children become lines, so the section comment labels are skipped.
            foreach (TabPage page in tabControl1.TabPages)
            {
                output += "[" + page.Text + "]" + "\r\n";
                if (!page.Text.Contains("Shape"))
                {
                    foreach (Control gb in page.Controls)
                    {
                        if (gb.GetType() == typeof(GroupBox))
                        {
                            output += gb.Text + "=" + extractValue(gb) + "\r\n";
                        }
                    }
                }
                else
                {
                    foreach (Control gb in page.Controls)
                    {
                        // On the Shapes page, group boxes whose title contains "Shape" are skipped
                        // and only per-option boxes are written.
                        if (gb.GetType() == typeof(GroupBox) && !gb.Text.Contains("Shape"))
                        {
                            output += gb.Text + "=" + extractValue(gb) + "\r\n";
                        }
                    }
                }
            }

            //for shapes

            if (isIniCreation || loadedIni == "")
            {
                // A new file, or none loaded, gets the bundled default shapes.
                output += Resources.DefaultShapes;
            }
            else
            {
                // The loaded file is read before WriteAllText, so saving over it still copies its
                // own shape sections. Copying starts at the first line anywhere in the file that
                // contains "Shape" but not "Shapes" and runs verbatim to the end.
                string[] loades = File.ReadAllLines(loadedIni);
                bool first = false;
                foreach (string s in loades)
                {
                    if (s.Contains("Shape") && !s.Contains("Shapes"))
                    {
                        first = true;
                    }
                    if (first)
                    {
                        output += s + "\r\n";
                    }
                }
            }            

            // The whole file is replaced in a single write.
            File.WriteAllText(file, output);
        }

        /// <summary>
        /// Works recursively: on a GroupBox it takes the last child that is neither a Label nor a
        /// Button, which is the input control, and a control without such a child is read itself. A
        /// Panel recurses into its children except PictureBox swatches, joins the non-empty results
        /// with commas and drops the trailing comma, e.g. checked "a" and "c" give "a,c".
        /// </summary>
        private string extractValue(Control gb)
        {

            string value;

            Control opt = null;

            foreach (Control c in gb.Controls)
            {
                if (c.GetType() != typeof(Label) && c.GetType() != typeof(Button))
                {
                    opt = c;
                }
            }
            if (opt == null) { opt = gb; }

            if (opt.GetType() == typeof(CheckBox))
            {
                CheckBox cb = (CheckBox)opt;
                // Only the single yes/no checkbox carries the tag; a multi-choice checkbox gives
                // its text when checked and "" otherwise, and the panel skips the empty ones.
                if ((string)cb.Tag == "yesno")
                {
                    value = (cb.Checked) ? "yes" : "no";                                            
                }
                else
                {
                     value = (cb.Checked) ? cb.Text : "";
                }
            }
            else if (opt.GetType() == typeof(ComboBox))
            {
                ComboBox cmb = (ComboBox)opt;
                // Text is used, so a value typed in that is not one of the items is saved as
                // typed.
                value = cmb.Text;
            }
            else if (opt.GetType() == typeof(TrackBar))
            {
                value = "";
            }
            else if (opt.GetType() == typeof(Button))
            {
                value = "";
            }
            else if (opt.GetType() == typeof(RadioButton))
            {
                RadioButton rdb = (RadioButton)opt;
                value = (rdb.Checked) ? rdb.Text : "";
            }
            else if (opt.GetType() == typeof(Panel))
            {
                Panel p = (Panel)opt;
                value = "";
                foreach (Control c in p.Controls)
                {
                    if (c.GetType() != typeof(PictureBox))
                    {
                        string ext = extractValue(c);
                        if (ext != "")
                        {
                            value += ext + ",";
                        }
                    }
                }
                if (value.Contains(","))
                {
                    value = value.Substring(0, value.Length - 1);
                }
            }
            else
            {
                // TextBox, Label and any other control save their Text, which is how a trackbar's
                // label and the path box are read.
                value = opt.Text;
            }
            return value;
        }

        /// <summary>
        /// Writes to the chosen path, but loadedIni stays the same, so shape sections still come
        /// from the originally loaded file and a later Save targets that file.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.InitialDirectory = Application.StartupPath;
            saveFileDialog1.Title = "Save MeteorGis ini file";
            saveFileDialog1.CheckFileExists = false;
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.DefaultExt = "ini";
            saveFileDialog1.Filter = "ini files (*.ini)|*.ini|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 0;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                writeIni(saveFileDialog1.FileName);
            }
        }    

        /// <summary>
        /// A file counts as a MeteorGIS ini if any line contains "[Program]" or "Shapes"; otherwise
        /// an error is shown and the current form is kept. Cancelling the dialog changes nothing.
        /// </summary>
        private void loadFile()
        {
            string filePath = string.Empty;
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.InitialDirectory = Application.StartupPath;
                openFileDialog1.Filter = "ini files (*.ini)|*.ini|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 0;
                openFileDialog1.RestoreDirectory = true;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //Get the path of specified file
                    filePath = openFileDialog1.FileName;
                    string[] lines = File.ReadAllLines(filePath);
                    bool valid = false;
                    foreach (string s in lines)
                    {
                        if (s.Contains("[Program]") || s.Contains("Shapes"))
                        {
                            valid = true;
                            break;
                        }
                    }
                    if (!valid)
                    {
                        MessageBox.Show("Selected file is not a MeteorGIS valid ini file", "Error");
                        return;
                    }

                    // This file now exists, so a save copies its shape sections rather than the
                    // bundled defaults.
                    isIniCreation = false;
                    run(filePath);
                }
            }
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            loadFile();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Shows the template header as the About text, dropping the first character of each line
        /// and stopping at the first line that contains fourteen underscores.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string message = "";
            string[] lines = File.ReadAllLines("defaultENG_configurator.mgis");
            
            foreach (string line in lines)
            {
                // The check compares text, so any later line identical to the first one is left
                // out too.
                if (line != lines[0])
                {
                    if (line.Contains("______________")) { break; }
                    message += (line.Length > 0 ? line.Substring(1, line.Length - 1) : "") + "\r\n";
                }
            }
           

            MessageBox.Show(message, "About MeteorGIS");
        }

        private void saveToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // With no file loaded, Save behaves like Save as.
            if (loadedIni == "") { saveToolStripMenuItem_Click(sender, e); return; }
            writeIni(loadedIni);
        }
    }
}
