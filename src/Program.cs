/*
 * Starts the Windows Forms application. It parses name=value arguments into CommandLineParams,
 * hooks global exception logging, loads the XML configuration into the shared Config field
 * (writing a default file when loading fails), then runs MainForm, while other code reads settings
 * from that static field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.IO.Pipes;

namespace MelveRio
{
    static class Program
    {
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory, which
        /// LoadConfig logs in full.
        /// </summary>
        static string _cfgFile = "config.xml";
        /// <summary>
        /// Starts as a default instance so it is not null before LoadConfig runs; loading replaces
        /// the object, so references taken earlier keep the old settings.
        /// </summary>
        internal static Config Config = new Config();

        [STAThread]
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                // Convert name=value to { name,value }
                try
                {
                    // Splitting on every '=' means port=5000 gives {port, 5000} and debug gives
                    // {debug, ""}, but a=b=c yields three parts and is silently skipped.
                    string[] nameValue = arg.Split('=');
                    if (nameValue.Length == 2)
                    {
                        CommandLineParams.Add(new CommandLine(nameValue[0], nameValue[1]));
                    }
                    else if (nameValue.Length == 1)
                    {
                        CommandLineParams.Add(new CommandLine(nameValue[0], ""));
                    }
                }
                catch (Exception)
                {

                }  
            }

            // ThreadException receives exceptions from the UI loop started by Application.Run;
            // UnhandledException only logs, and the process still ends afterwards.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.InitLogger();

            // Both a missing file and unreadable XML land here, and SaveConfig then overwrites
            // config.xml with defaults.
            if (!LoadConfig())
            {
                Log.AddLog("Program:Main - No Config File exists, creating new one");
                Config = new Config();
                SaveConfig();
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.AddLog("[PROGRAM] CurrentDomain_UnhandledException: " + e.ExceptionObject);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log.AddLog("[PROGRAM] Application_ThreadException: ", e.Exception);
        }

        internal static bool LoadConfig()
        {
            try
            {
                FileInfo info = new FileInfo(_cfgFile);
                Log.AddLog("Program:LoadConfig - Config file " + info.FullName);
                if (File.Exists(_cfgFile) == false)
                {
                    return false;
                }

                using (Stream s = File.Open(_cfgFile, FileMode.Open))
                {
                    Log.AddLog("Loading Config..");
                    XmlSerializer x = new XmlSerializer(Config.GetType());
                    // If deserialization throws, the assignment never happens and Config keeps its
                    // previous object.
                    Config = (Config)x.Deserialize(s);
                    s.Close();
                    Log.AddLog("Config Loaded Successfully");
                    return true;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("LoadConfig Exception: " + e.Message);
                Log.AddLog("[PROGRAM] LoadConfig Exception: ", e);
                return false;
            }
        }

        internal static void SaveConfig()
        {
            try
            {
                // FileMode.Create truncates an existing file, so each save rewrites the whole
                // configuration; errors are logged and swallowed.
                using (Stream s = File.Open(_cfgFile, FileMode.Create))
                {
                    Log.AddLog("Saving Config..");

                    XmlSerializer x = new XmlSerializer(Config.GetType());
                    x.Serialize(s, Config);
                    s.Close();

                    Log.AddLog("Config Saved Successfully");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveConfig Exception: " + e.Message);
                Log.AddLog("[PROGRAM] SaveConfig Exception: ", e);
            }
        }


        #region CommandLineParams

        public class CommandLine
        {
            public string Name = "";
            public string Value = "";

            public CommandLine(string name, string value)
            {
                Name = name;
                Value = value;
            }
        }

        public static List<CommandLine> CommandLineParams = new List<CommandLine>();

        #endregion

    }
}
