/*
 * Tests the config's round trip through config.xml, the logging of unhandled exceptions and how
 * the transmit address is formed, all against Program's shared static state. The first test saves
 * a config with one mapping, replaces it with an empty config and checks that LoadConfig restores
 * every field. The second writes text that is not a config to config.xml and checks that
 * LoadConfig fails and leaves Program.Config as it was. The third calls Program's two private
 * exception handlers and reads MelveRio.log for their messages. The last test traces GetTXAddress
 * through plain, broadcast and invalid addresses.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace MelveRio.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SavedConfigLoadsBackWithItsMappings()
        {
            Guid wheel = Guid.NewGuid();
            Program.Config = new Config { GameInterface = AvailableGame.Games.ProjectCARS2, AutoTransmitOnLoad = true, TX_IPAdress = "127.0.0.1", TX_Broadcast = true, TX_Rate = 50, PCARS2_PortOverride = 5607 };
            Program.Config.ButtonMappings.Add(new ButtonMapping { ControllerID = wheel, ControllerName = "Test Wheel", ButtonName = "Button 3", ButtonCode = 3, ButtonValue = 128, ButtonValueName = "Pressed", ButtonGroup = 1, Function = ButtonFunctionTypes.NextPage });
            Program.SaveConfig();
            // Replacing the config before loading makes the asserts prove the values came from the
            // file, not from the object still in memory.
            Program.Config = new Config();

            Assert.True(Program.LoadConfig());
            Config config = Program.Config;
            Assert.Equal(AvailableGame.Games.ProjectCARS2, config.GameInterface);
            Assert.True(config.AutoTransmitOnLoad);
            Assert.Equal("127.0.0.1", config.TX_IPAdress);
            Assert.True(config.TX_Broadcast);
            Assert.Equal(50, config.TX_Rate);
            Assert.Equal(5607, config.PCARS2_PortOverride);
            ButtonMapping mapping = Assert.Single(config.ButtonMappings);
            Assert.Equal(wheel, mapping.ControllerID);
            Assert.Equal("Test Wheel", mapping.ControllerName);
            Assert.Equal("Button 3", mapping.ButtonName);
            Assert.Equal(3, mapping.ButtonCode);
            Assert.Equal(128, mapping.ButtonValue);
            Assert.Equal("Pressed", mapping.ButtonValueName);
            Assert.Equal(1, mapping.ButtonGroup);
            Assert.Equal(ButtonFunctionTypes.NextPage, mapping.Function);
        }

        [Fact]
        public void UnreadableConfigFailsToLoadAndKeepsTheCurrentConfig()
        {
            Config current = new Config();
            Program.Config = current;
            // This overwrites the config.xml in the working directory, which other tests also use;
            // the assembly runs its tests one at a time.
            File.WriteAllText("config.xml", "not a config");

            Assert.False(Program.LoadConfig());
            Assert.Same(current, Program.Config);
        }

        [Fact]
        public void UnhandledExceptionsAreLoggedWithTheirDetails()
        {
            BindingFlags privateStatic = BindingFlags.NonPublic | BindingFlags.Static;
            // The handlers are private, so reflection reaches them, with null as the sender.
            typeof(Program).GetMethod("Application_ThreadException", privateStatic).Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("handler failed")) });
            typeof(Program).GetMethod("CurrentDomain_UnhandledException", privateStatic).Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("worker failed"), true) });

            string log = File.ReadAllText("MelveRio.log");
            Assert.Contains("Application_ThreadException: System.InvalidOperationException: handler failed", log);
            Assert.Contains("CurrentDomain_UnhandledException: System.InvalidOperationException: worker failed", log);
        }

        [Fact]
        public void TXAddressIsTheIPv4AddressOrItsBroadcastOrEmpty()
        {
            Config config = new Config { TX_IPAdress = "127.0.0.1" };
            Assert.Equal("127.0.0.1", config.GetTXAddress());
            config.TX_Broadcast = true;
            // Broadcasting replaces the last octet with 255.
            Assert.Equal("127.0.0.255", config.GetTXAddress());
            config.TX_IPAdress = "not an address";
            Assert.Equal("", config.GetTXAddress());
            config.TX_IPAdress = "::1";
            // An IPv6 address gives an empty string, the same as text that isn't an address.
            Assert.Equal("", config.GetTXAddress());
        }
    }
}
