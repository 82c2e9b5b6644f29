/*
 * xUnit tests that drive MainForm through clicks and property changes, then read the ASCII lines
 * its transmitter sends as UDP datagrams to a socket bound on loopback port 5700. xUnit builds a
 * new instance for each test, so the constructor replaces the static Program.Config before any
 * test shows the form, and Dispose releases the form, socket and devices file afterwards. Tests
 * rely on that shared static config both to set up the game and to check saved settings.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MelveRio.Tests
{
    /// <summary>
    /// The window with the stand-ins: the transmitter plug-ins send their lines to 127.0.0.1:5700,
    /// where each test listens.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        readonly DevicesFile _devices = new DevicesFile();
        /// <summary>
        /// Binding here means port 5700 must be free when each test instance is created; Dispose
        /// closes it so the next test can bind again.
        /// </summary>
        readonly UdpClient _dash = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5700));
        MainForm _form;

        public MainFormTests()
        {
            Program.Config = new Config { TX_IPAdress = "127.0.0.1" };
            // With a 2000 ms timeout, Receive throws a SocketException instead of hanging when the
            // form sends nothing.
            _dash.Client.ReceiveTimeout = 2000;
        }

        public void Dispose()
        {
            _form.Close();
            _form.Dispose();
            _dash.Close();
            _devices.Dispose();
        }

        void ShowForm()
        {
            _form = new MainForm();
            _form.Show();
        }

        /// <summary>
        /// The next line from the plug-in that isn't a frame.
        /// </summary>
        string Receive()
        {
            IPEndPoint from = null;
            string line;
            // Frames keep arriving while transmitting, so this skips any line containing " frame "
            // and returns the next run or signal line.
            do
            {
                line = Encoding.ASCII.GetString(_dash.Receive(ref from));
            } while (line.Contains(" frame "));
            return line;
        }

        [Fact]
        public void TransmitSendsTheGamesFramesUntilStop()
        {
            ShowForm();
            _form.buttonTransmit.PerformClick();
            IPEndPoint from = null;
            // Reads raw datagrams here to check order: the run line comes first, then frame 1.
            Assert.Equal("Diagnostics run 0 40 0", Encoding.ASCII.GetString(_dash.Receive(ref from)));
            Assert.Equal("Diagnostics frame 1", Encoding.ASCII.GetString(_dash.Receive(ref from)));
            Assert.Equal("Stop", _form.buttonTransmit.Text);
            Assert.False(_form.comboGame.Enabled);

            _form.buttonTransmit.PerformClick();
            Assert.Equal("Transmit", _form.buttonTransmit.Text);
            // Drains datagrams already queued, then waits 200 ms; any datagram arriving after that
            // means the transmitter kept sending after Stop.
            while (_dash.Available > 0)
            {
                _dash.Receive(ref from);
            }
            Thread.Sleep(200);
            Assert.Equal(0, _dash.Available);
        }

        [Fact]
        public void ProjectCARS2TransmitsOnItsPortOverride()
        {
            Program.Config.GameInterface = AvailableGame.Games.ProjectCARS2;
            Program.Config.PCARS2_PortOverride = 5607;
            ShowForm();
            _form.buttonTransmit.PerformClick();
            Assert.Equal("ProjectCARS2 run 5607 40 0", Receive());
        }

        [Fact]
        public void RateChangeRestartsTheTransmitter()
        {
            ShowForm();
            _form.buttonTransmit.PerformClick();
            Assert.Equal("Diagnostics run 0 40 0", Receive());

            _form.numericRate.Value = 50;
            // Changing the rate from its default to 50 restarts the transmitter, and its third
            // field drops from 40 to 20.
            Assert.Equal("Diagnostics run 0 20 0", Receive());
            Assert.Equal(50, Program.Config.TX_Rate);
        }

        [Fact]
        public void LearnedButtonSignalsItsFunctionWhileTransmitting()
        {
            ShowForm();
            _form.comboFunction.SelectedItem = ButtonFunctionTypes.NextPage;
            _form.buttonLearn.PerformClick();
            // Press (128) and release (0) are both queued before one poll; the mapping keeps the
            // pressed value 128 and button 3.
            _devices.Input(DevicesFile.Wheel, "Buttons3", 128);
            _devices.Input(DevicesFile.Wheel, "Buttons3", 0);
            _form.PollControllers();

            ButtonMapping mapping = Assert.Single(Program.Config.ButtonMappings);
            Assert.Equal(new Guid(DevicesFile.Wheel), mapping.ControllerID);
            Assert.Equal(3, mapping.ButtonCode);
            Assert.Equal(128, mapping.ButtonValue);
            Assert.Equal(ButtonFunctionTypes.NextPage, mapping.Function);
            Assert.Single(_form.listMappings.Items);
            // Learning also saves the mapping to config.xml in the working directory.
            Assert.Contains("<Function>NextPage</Function>", File.ReadAllText("config.xml"));

            _form.buttonTransmit.PerformClick();
            Assert.Equal("Diagnostics run 0 40 0", Receive());
            // A later press while transmitting sends a signal line instead of creating another
            // mapping.
            _devices.Input(DevicesFile.Wheel, "Buttons3", 128);
            _form.PollControllers();
            Assert.Equal("Diagnostics signal 200 0", Receive());
        }
    }
}
