/*
 * Holds the application's settings: the transmit target, rate and broadcast flag, the game
 * installation folders, the port overrides, the selected game and the saved button mappings. The
 * three transmit setters raise change events so listeners can react. GetTXAddress combines the IP
 * string and the broadcast flag into the address to send to.
 */
using System;
using System.Collections.Generic;

namespace MelveRio
{
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Starts empty, which GetTXAddress cannot parse, so until it is set that method returns an
        /// empty string.
        /// </summary>
        private string _tx_IPAdress = "";
        private bool _tx_Broadcast = false;
        private int _tx_Rate = 25;

        private string _rf2_InstallationFolder = "";
        private string _ams_InstallationFolder = "";

        private ushort _pc2_PortOverride = 0;
        private ushort _ams2_PortOverride = 0;

        public event EventHandler OnTXIPAddressChanged;
        public event EventHandler OnTXRateChanged;
        public event EventHandler OnTXBroadcastChanged;

        public bool AutoTransmitOnLoad = false;
        public AvailableGame.Games GameInterface = AvailableGame.Games.Diagnostics;

        public string TX_IPAdress
        {
            // Raises OnTXIPAddressChanged on every assignment, even when the new value equals the
            // old one; the rate and broadcast setters behave the same way.
            set
            {                
                _tx_IPAdress = value;
                OnTXIPAddressChanged?.Invoke(this, new EventArgs());
            }
            get
            {                
                return _tx_IPAdress;
            }
        }

        public bool TX_Broadcast
        {
            set
            {
                _tx_Broadcast = value;
                OnTXBroadcastChanged?.Invoke(this, new EventArgs());
            }
            get
            {
                return _tx_Broadcast;
            }
        }

        public int TX_Rate
        {
            set
            {
                _tx_Rate = value;
                OnTXRateChanged?.Invoke(this, new EventArgs());
            }
            get
            {
                return _tx_Rate;
            }
        }

        public string RF2_InstallationFolder
        {
            get
            {
                return _rf2_InstallationFolder;
            }
            set
            {
                _rf2_InstallationFolder = value;
            }
        }

        public string AMS_InstallationFolder
        {
            get
            {
                return _ams_InstallationFolder;
            }
            set
            {
                _ams_InstallationFolder = value;
            }
        }

        public ushort PCARS2_PortOverride
        {
            get
            {
                return _pc2_PortOverride;
            }
            set
            {
                _pc2_PortOverride = value;
            }
        }

        public ushort AMS2_PortOverride
        {
            get
            {
                return _ams2_PortOverride;
            }
            set
            {
                _ams2_PortOverride = value;
            }
        }  
        
        //-------------------------------------
        // Calculates the correct broadcast address based on the Broadcast bool and TXIPAddress string       
        public string GetTXAddress()
        {
            // Any parse failure, including an empty or malformed string, is caught below and turns
            // into an empty string, and an IPv6 address gives an empty string too.
            try
            {
                System.Net.IPAddress IPAddress = System.Net.IPAddress.Parse(TX_IPAdress);
                if (IPAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // returning v6 address, no good.
                    return "";
                }

                // Without broadcast the string is returned exactly as stored, not in the parsed
                // form.
                if (TX_Broadcast == false)
                {
                    return TX_IPAdress;
                }


                string[] sOctets = IPAddress.ToString().Split('.');
                return sOctets[0] + "." + sOctets[1] + "." + sOctets[2] + ".255";
            }
            catch (Exception ex)
            {
                Console.WriteLine("Config:GetTXAddress Exception - " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Lookup returns the first matching entry, so later entries with the same controller, group,
        /// code and value are never reached.
        /// </summary>
        public List<ButtonMapping> ButtonMappings = new List<ButtonMapping>();
    }

}
