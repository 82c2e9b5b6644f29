/*
 * Declares what a game controller must offer: an identity, polling, a list of button presses,
 * raw-input filters, and acquire and release calls.
 */
using System;
using System.Collections.Generic;

namespace MelveRio
{
   public interface IController
   {
      List<ControllerUpdate> ButtonPresses { get; }
      Guid ControllerGuid { get; }
      string ControllerName { get; }

      int Poll(bool bLogUpdates);
      void AddFilter(int rawButton, int rawValue, int rawGroup);
      void ClearFilters();
      bool Aquire();
      bool UnAquire();
   }
}
