/*
 * Contract for a transmitter: report its game and port override, start, stop, and accept signals.
 */
using System.Text;

namespace MelveRio.Interfaces
{
   public interface ITransmitterDll
   {
      AvailableGame.Games GetGameType();      
      ushort PortOverride { get; }

      int Start(StringBuilder ipAddress, ushort port, int txDelay, int runFlags);
      void Stop();
      void Signal(int func, int group);
   }
}
