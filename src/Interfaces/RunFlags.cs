/*
 * Combinable bit flags, where each option occupies its own bit.
 */
using System;

namespace MelveRio.Interfaces
{
   [Flags]
   public enum RunFlags
   {
      None = 0,
      SilenceWarnings = 1 << 0
   }
}
