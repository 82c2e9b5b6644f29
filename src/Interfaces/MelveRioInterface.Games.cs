/*
 * Wraps one native telemetry library per supported game behind the ITransmitterDll interface, so
 * callers can start, stop and signal any of them the same way. Each class binds three cdecl
 * exports (run, stop, signal) from its own DLL and forwards its public methods to them one-to-one.
 * GetGameType reports which AvailableGame.Games value the wrapper stands for. The classes hold no
 * instance fields, so any state lives in the loaded native library and is shared by every instance
 * of the same class. Only AutoMobilista2 and ProjectCARS2 pass runFlags to native code and read
 * their port override from Program.Config; the other six drop runFlags and report an override of
 * 0.
 */
using MelveRio;
using System;
using System.Runtime.InteropServices;
using System.Text;



namespace MelveRio.Interfaces {
    public class AssettoCorsaCompetizione : MelveRio.Interfaces.ITransmitterDll {

        /// <summary>
        /// Each DllImport is resolved lazily: the library is located and loaded on the first call
        /// to run, stop or signal, so a missing DLL or export surfaces as an exception from that
        /// call rather than when the wrapper is constructed. The Cdecl convention must match how
        /// the export was built, or the stack is left unbalanced after the call.
        /// </summary>
        [DllImport("AssettoCorsaCompetizione.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("AssettoCorsaCompetizione.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("AssettoCorsaCompetizione.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.AssettoCorsaCompetizione;
        }

        /// <summary>
        /// Fixed at 0 for this game; unlike AutoMobilista2 and ProjectCARS2, nothing is read from
        /// the configuration.
        /// </summary>
        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        /// <summary>
        /// runFlags is accepted to satisfy the interface but not forwarded, because this library's
        /// run is declared with only three arguments; its Int32 result is handed back to the caller
        /// unchanged.
        /// </summary>
        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Same three-export pattern as AssettoCorsaCompetizione, bound to AssettoCorsa.dll; Start
    /// likewise discards runFlags.
    /// </summary>
    public class AssettoCorsa : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("AssettoCorsa.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("AssettoCorsa.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("AssettoCorsa.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.AssettoCorsa;
        }

        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Binds Diagnostics.dll with the same three-argument run as the other wrappers that take no
    /// flags, and reports AvailableGame.Games.Diagnostics.
    /// </summary>
    public class Diagnostics : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("Diagnostics.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("Diagnostics.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("Diagnostics.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.Diagnostics;
        }

        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Loads iRacing.dll; apart from the library name and the game value, it behaves the same as
    /// the AssettoCorsa wrapper.
    /// </summary>
    public class IRacing : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("iRacing.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("iRacing.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("iRacing.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.IRacing;
        }

        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// One of the two wrappers whose native run takes a fourth runFlags argument and whose port
    /// override comes from the configuration.
    /// </summary>
    public class AutoMobilista2 : MelveRio.Interfaces.ITransmitterDll {

        /// <summary>
        /// The four-parameter signature must stay in step with the native export, because under
        /// cdecl a mismatch in argument count is not detected at call time.
        /// </summary>
        [DllImport("AutoMobilista2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags);

        [DllImport("AutoMobilista2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("AutoMobilista2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.AutoMobilista2;
        }

        /// <summary>
        /// Read from Program.Config on every access, so a value reloaded after startup is seen by
        /// the next caller; as a UInt16 it ranges from 0 to 65535.
        /// </summary>
        public UInt16 PortOverride {
            get {
                return Program.Config.AMS2_PortOverride;
            }
        }

        /// <summary>
        /// Forwards runFlags unchanged, so what the flags mean is decided entirely by the native
        /// library.
        /// </summary>
        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay, runFlags);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Mirrors AutoMobilista2: a four-argument run and a port override taken from
    /// PCARS2_PortOverride.
    /// </summary>
    public class ProjectCARS2 : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("ProjectCARS2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags);

        [DllImport("ProjectCARS2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("ProjectCARS2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.ProjectCARS2;
        }

        public UInt16 PortOverride {
            get {
                return Program.Config.PCARS2_PortOverride;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay, runFlags);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Unlike ProjectCARS2, this binding's run has no runFlags parameter, so the flags passed to
    /// Start are lost.
    /// </summary>
    public class ProjectCARS : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("ProjectCARS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("ProjectCARS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("ProjectCARS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.ProjectCARS;
        }

        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
namespace MelveRio.Interfaces {
    /// <summary>
    /// Binds RaceRoomExperience.dll with the three-argument run; Start ignores runFlags and
    /// PortOverride stays 0.
    /// </summary>
    public class RaceRoomExperience : MelveRio.Interfaces.ITransmitterDll {

        [DllImport("RaceRoomExperience.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 run(StringBuilder ipAddress, UInt16 port, Int32 txDelay);

        [DllImport("RaceRoomExperience.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stop();

        [DllImport("RaceRoomExperience.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void signal(Int32 func, Int32 group);

        public AvailableGame.Games GetGameType() {
            return AvailableGame.Games.RaceRoomExperience;
        }

        public UInt16 PortOverride {
            get {
                return 0;
            }
        }

        public Int32 Start(StringBuilder ipAddress, UInt16 port, Int32 txDelay, Int32 runFlags) {
            return run(ipAddress, port, txDelay);
        }

        public void Stop() {
            stop();
        }

        public void Signal(Int32 func, Int32 group) {
            signal(func, group);
        }
    }
}
