/*
 * Builds the main window in code and ties it to Program.Config. The constructor lays out the
 * controls and fills the game and function lists. OnLoad shows the saved settings, joins the
 * handlers, enumerates and acquires the controllers and starts a 20 ms poll timer. Each edit to
 * the game, address, broadcast, rate or auto-transmit control is written to the config and saved,
 * and the config's address, broadcast and rate change events restart a running transmitter. The
 * transmit button starts or stops the selected game's transmitter, held in _transmitter only while
 * it runs. Each timer tick polls the controllers, then either records the next click as a mapping
 * after Learn or signals its mapped function to the transmitter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MelveRio.Interfaces;

namespace MelveRio
{
    /// <summary>
    /// The main window: the game, the dash's address and rate, transmitting, and the button mappings
    /// that turn controller presses into dash commands while transmitting.
    /// </summary>
    public class MainForm : Form
    {
        internal ComboBox comboGame = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 30), Width = 300 };
        internal PictureBox pictureGame = new PictureBox { Location = new Point(360, 16), Size = new Size(64, 64) };
        internal TextBox textIPAddress = new TextBox { Location = new Point(90, 25), Width = 150 };
        internal CheckBox checkBroadcast = new CheckBox { Text = "Broadcast", Location = new Point(260, 24) };
        internal NumericUpDown numericRate = new NumericUpDown { Minimum = 1, Maximum = 1000, Location = new Point(90, 57), Width = 80 };
        internal CheckBox checkAutoTransmit = new CheckBox { Text = "Transmit on load", Location = new Point(260, 56), Width = 150 };
        internal Button buttonTransmit = new Button { Location = new Point(12, 228), Size = new Size(436, 72), TextImageRelation = TextImageRelation.ImageBeforeText };
        internal ListBox listMappings = new ListBox { Location = new Point(10, 22), Size = new Size(416, 120) };
        internal ComboBox comboFunction = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 150), Width = 200 };
        internal Button buttonLearn = new Button { Text = "Learn", Location = new Point(220, 148), Size = new Size(100, 27) };
        internal Button buttonRemove = new Button { Text = "Remove", Location = new Point(326, 148), Size = new Size(100, 27) };
        /// <summary>
        /// This is the Windows Forms timer, so ticks run on the UI thread and PollControllers can
        /// touch controls directly; 20 ms gives about 50 polls a second.
        /// </summary>
        Timer timerPoll = new Timer { Interval = 20 };

        /// <summary>
        /// Diagnostics and ProjectCARS have no entry, so selecting either clears the picture
        /// through the TryGetValue in comboGame_SelectedIndexChanged.
        /// </summary>
        readonly Dictionary<AvailableGame.Games, Image> _gameIcons = new Dictionary<AvailableGame.Games, Image>
        {
            { AvailableGame.Games.RaceRoomExperience, Properties.Resources.r3e_64x64 },
            { AvailableGame.Games.AssettoCorsa, Properties.Resources.ac_64x64 },
            { AvailableGame.Games.F12016, Properties.Resources.f12016_64x64 },
            { AvailableGame.Games.RFactor2, Properties.Resources.rf2_64x64 },
            { AvailableGame.Games.ProjectCARS2, Properties.Resources.pcars2_64x64 },
            { AvailableGame.Games.IRacing, Properties.Resources.ir_64x64 },
            { AvailableGame.Games.AutoMobilista, Properties.Resources.ams_64x64 },
            { AvailableGame.Games.F12017, Properties.Resources.f12017_64x64 },
            { AvailableGame.Games.AssettoCorsaCompetizione, Properties.Resources.acc_64x64 },
            { AvailableGame.Games.F1201X, Properties.Resources.f1201x_64x64 },
            { AvailableGame.Games.AutoMobilista2, Properties.Resources.ams2_64x64 }
        };

        // The running transmitter, null while not transmitting.
        ITransmitterDll _transmitter;
        /// <summary>
        /// Created, enumerated and acquired in OnLoad; OnFormClosing calls UnAquireAll on it.
        /// </summary>
        GameControllers _gameControllers;
        /// <summary>
        /// Set by the Learn button and cleared by the next click PollControllers reads, which
        /// becomes a mapping instead of a signal.
        /// </summary>
        bool _learning;
        /// <summary>
        /// True when a command-line parameter named debug was given; it is passed to every poll to
        /// turn on update logging.
        /// </summary>
        bool _debug;

        public MainForm()
        {
            Text = "MelveRio";
            ClientSize = new Size(460, 520);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            GroupBox groupGame = new GroupBox { Text = "Game", Location = new Point(12, 12), Size = new Size(436, 90) };
            groupGame.Controls.AddRange(new Control[] { comboGame, pictureGame });
            GroupBox groupDash = new GroupBox { Text = "Dash", Location = new Point(12, 110), Size = new Size(436, 110) };
            groupDash.Controls.AddRange(new Control[] {
                new Label { Text = "IP address", Location = new Point(10, 28), AutoSize = true }, textIPAddress, checkBroadcast,
                new Label { Text = "Rate (Hz)", Location = new Point(10, 60), AutoSize = true }, numericRate, checkAutoTransmit });
            GroupBox groupMappings = new GroupBox { Text = "Button mappings", Location = new Point(12, 308), Size = new Size(436, 190) };
            groupMappings.Controls.AddRange(new Control[] { listMappings, comboFunction, buttonLearn, buttonRemove });
            Controls.AddRange(new Control[] { groupGame, groupDash, buttonTransmit, groupMappings });

            // OnLoad selects the item whose GameType matches the saved GameInterface.
            comboGame.Items.AddRange(new object[] {
                new AvailableGame(AvailableGame.Games.Diagnostics, "Diagnostics"),
                new AvailableGame(AvailableGame.Games.ProjectCARS, "Project CARS"),
                new AvailableGame(AvailableGame.Games.RaceRoomExperience, "RaceRoom Racing Experience"),
                new AvailableGame(AvailableGame.Games.AssettoCorsa, "Assetto Corsa"),
                new AvailableGame(AvailableGame.Games.F12016, "F1 2016"),
                new AvailableGame(AvailableGame.Games.RFactor2, "rFactor 2"),
                new AvailableGame(AvailableGame.Games.ProjectCARS2, "Project CARS 2"),
                new AvailableGame(AvailableGame.Games.IRacing, "iRacing"),
                new AvailableGame(AvailableGame.Games.AutoMobilista, "Automobilista"),
                new AvailableGame(AvailableGame.Games.F12017, "F1 2017"),
                new AvailableGame(AvailableGame.Games.AssettoCorsaCompetizione, "Assetto Corsa Competizione"),
                new AvailableGame(AvailableGame.Games.F1201X, "F1 201x"),
                new AvailableGame(AvailableGame.Games.AutoMobilista2, "Automobilista 2") });
            // Every function except None is offered, so a learnt mapping takes one of the real
            // functions, and index 0 preselects the first.
            foreach (ButtonFunctionTypes function in Enum.GetValues(typeof(ButtonFunctionTypes)))
            {
                if (function != ButtonFunctionTypes.None)
                {
                    comboFunction.Items.Add(function);
                }
            }
            comboFunction.SelectedIndex = 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Config config = Program.Config;

            // The handler is joined before the selection is set, so selecting the saved game also
            // shows its icon. It saves nothing, because the game already equals the config.
            comboGame.SelectedIndexChanged += comboGame_SelectedIndexChanged;
            foreach (AvailableGame game in comboGame.Items)
            {
                if (game.GameType == config.GameInterface)
                {
                    comboGame.SelectedItem = game;
                }
            }

            // The boxes show the saved values before their handlers are joined, so showing them saves nothing.
            textIPAddress.Text = config.TX_IPAdress;
            checkBroadcast.Checked = config.TX_Broadcast;
            numericRate.Value = config.TX_Rate;
            checkAutoTransmit.Checked = config.AutoTransmitOnLoad;
            textIPAddress.Leave += (s, ev) => TakeIPAddress();
            textIPAddress.KeyDown += textIPAddress_KeyDown;
            checkBroadcast.CheckedChanged += (s, ev) => { Program.Config.TX_Broadcast = checkBroadcast.Checked; Program.SaveConfig(); };
            numericRate.ValueChanged += (s, ev) => { Program.Config.TX_Rate = (int)numericRate.Value; Program.SaveConfig(); };
            checkAutoTransmit.CheckedChanged += (s, ev) => { Program.Config.AutoTransmitOnLoad = checkAutoTransmit.Checked; Program.SaveConfig(); };
            // A running transmitter is restarted when the config reports a new address, broadcast
            // setting or rate.
            config.OnTXIPAddressChanged += TransmitSettingChanged;
            config.OnTXBroadcastChanged += TransmitSettingChanged;
            config.OnTXRateChanged += TransmitSettingChanged;

            // One button toggles: whether _transmitter is null decides between starting and
            // stopping.
            buttonTransmit.Click += (s, ev) => { if (_transmitter == null) StartTransmitting(); else StopTransmitting(); };
            // Learning only arms a flag; PollControllers makes the mapping from the next click.
            buttonLearn.Click += (s, ev) => { _learning = true; buttonLearn.Text = "Press..."; };
            buttonRemove.Click += buttonRemove_Click;
            // Shows the idle Transmit state and lists the saved mappings before any polling
            // starts.
            ShowTransmitting();
            ShowMappings();

            _debug = Program.CommandLineParams.Exists(p => p.Name == "debug");
            // Writes the devices found to the log, one "Controller[type]: name" line each, before
            // the controllers are set up.
            GameControllers.LogControllers();
            _gameControllers = new GameControllers();
            _gameControllers.EnumerateControllers();
            _gameControllers.AquireAll();
            // Polling starts only after the devices are acquired. Because auto-transmit starts
            // after this, early ticks may read clicks with no transmitter, and those clicks are
            // not signalled.
            timerPoll.Tick += (s, ev) => PollControllers();
            timerPoll.Start();

            // Auto-transmit uses the game selected above and shows the same message boxes on
            // failure as a click would.
            if (config.AutoTransmitOnLoad)
            {
                StartTransmitting();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The timer stops first so no tick polls the controllers after they are released.
            // Transmission then stops before the devices are unacquired and the config is saved.
            timerPoll.Stop();
            StopTransmitting();
            _gameControllers.UnAquireAll();
            Program.SaveConfig();
            base.OnFormClosing(e);
        }

        void comboGame_SelectedIndexChanged(object sender, EventArgs e)
        {
            AvailableGame game = (AvailableGame)comboGame.SelectedItem;
            Image icon;
            pictureGame.Image = _gameIcons.TryGetValue(game.GameType, out icon) ? icon : null;
            // Saving only on a real change keeps the selection made in OnLoad from writing the
            // config.
            if (Program.Config.GameInterface != game.GameType)
            {
                Program.Config.GameInterface = game.GameType;
                Program.SaveConfig();
            }
        }

        void textIPAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // SuppressKeyPress keeps the Enter from going on to the text box as a key press.
                e.SuppressKeyPress = true;
                TakeIPAddress();
            }
        }

        void TakeIPAddress()
        {
            // Leaving the box and pressing Enter both come here; the comparison avoids saving when
            // the text is unchanged.
            if (textIPAddress.Text != Program.Config.TX_IPAdress)
            {
                Program.Config.TX_IPAdress = textIPAddress.Text;
                Program.SaveConfig();
            }
        }

        void TransmitSettingChanged(object sender, EventArgs e)
        {
            // Start receives the address and rate only when it is called, so a new setting takes
            // effect only through a restart. While stopped there is nothing to do.
            if (_transmitter != null)
            {
                StopTransmitting();
                StartTransmitting();
            }
        }

        void StartTransmitting()
        {
            // The game list is disabled while transmitting, so a restart reads the same game that
            // the running transmitter belongs to.
            AvailableGame game = (AvailableGame)comboGame.SelectedItem;
            ITransmitterDll transmitter = game.GetInterface();
            if (transmitter == null)
            {
                MessageBox.Show(this, game.Name + " has no transmitter.", Text);
                return;
            }

            string address = Program.Config.GetTXAddress();
            if (address == "")
            {
                MessageBox.Show(this, "Enter the dash's IPv4 address.", Text);
                return;
            }

            // The interval in milliseconds is 1000 / rate with integer division: 50 Hz gives 20,
            // 300 Hz gives 3 and 1000 Hz gives 1. The rate box allows only 1 to 1000.
            int result = transmitter.Start(new StringBuilder(address), transmitter.PortOverride, 1000 / Program.Config.TX_Rate, (int)RunFlags.None);
            Log.AddLog("MainForm:StartTransmitting - " + game.Name + " to " + address + " returned " + result);
            // Any non-zero result counts as failure; _transmitter stays null, so the button still
            // reads Transmit.
            if (result != 0)
            {
                MessageBox.Show(this, game.Name + "'s transmitter did not start (error " + result + ").", Text);
                return;
            }
            _transmitter = transmitter;
            ShowTransmitting();
        }

        void StopTransmitting()
        {
            if (_transmitter != null)
            {
                // Clearing _transmitter right after Stop means a second StopTransmitting call does
                // nothing.
                _transmitter.Stop();
                _transmitter = null;
                Log.AddLog("MainForm:StopTransmitting");
                ShowTransmitting();
            }
        }

        void ShowTransmitting()
        {
            bool transmitting = _transmitter != null;
            buttonTransmit.Text = transmitting ? "Stop" : "Transmit";
            buttonTransmit.Image = transmitting ? Properties.Resources.stoptx : Properties.Resources.tx;
            // The game cannot be changed while the selected game's transmitter runs.
            comboGame.Enabled = !transmitting;
        }

        /// <summary>
        /// The poll timer's work: learns the next click while Learn is on, else sends each mapped
        /// click to the transmitter.
        /// </summary>
        internal void PollControllers()
        {
            // Poll gathers every controller's new updates. The loop then drains them one click at
            // a time until GetControllerClick returns null.
            _gameControllers.Poll(_debug);
            GameControllers.ControllerClicks click;
            while ((click = _gameControllers.GetControllerClick()) != null)
            {
                // Learning consumes exactly one click; any later clicks in the same tick go on to
                // be matched and signalled.
                if (_learning)
                {
                    _learning = false;
                    buttonLearn.Text = "Learn";
                    // The mapping copies controller, code, value and group. A press and a release
                    // of one button, or a hat and a button with the same code, therefore make
                    // different mappings.
                    Program.Config.ButtonMappings.Add(new ButtonMapping
                    {
                        ControllerID = click.ControllerGuid,
                        ControllerName = click.ControllerName,
                        ButtonName = click.ButtonName,
                        ButtonCode = click.ButtonCode,
                        ButtonValue = click.ButtonValue,
                        ButtonValueName = click.ButtonValueName,
                        ButtonGroup = click.ButtonGroup,
                        Function = (ButtonFunctionTypes)comboFunction.SelectedItem
                    });
                    Program.SaveConfig();
                    ShowMappings();
                    continue;
                }

                ButtonFunctionTypes function = _gameControllers.GetFunctionFromClick(click);
                // Clicks without a mapping come back as None and are skipped, as are all clicks
                // while not transmitting. The click's group goes along as Signal's second
                // argument.
                if (_transmitter != null && function != ButtonFunctionTypes.None)
                {
                    _transmitter.Signal((int)function, click.ButtonGroup);
                }
            }
        }

        void buttonRemove_Click(object sender, EventArgs e)
        {
            if (listMappings.SelectedIndex >= 0)
            {
                // The list rows are added in ButtonMappings order, so the selected index is also
                // the mapping's index.
                Program.Config.ButtonMappings.RemoveAt(listMappings.SelectedIndex);
                Program.SaveConfig();
                ShowMappings();
            }
        }

        void ShowMappings()
        {
            // Rebuilds every row each time, keeping the list in step with ButtonMappings after any
            // add or remove.
            listMappings.Items.Clear();
            foreach (ButtonMapping mapping in Program.Config.ButtonMappings)
            {
                listMappings.Items.Add(mapping.ControllerName + ": " + mapping.ButtonName + " " + mapping.ButtonValueName + " -> " + mapping.Function);
            }
        }
    }
}
