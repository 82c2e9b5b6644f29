/*
 * Lists button actions: opening a specific page, or stepping between pages and layouts.
 */
namespace MelveRio
{
   public enum ButtonFunctionTypes
   {
      None = 0,
      VehiclePage,
      RacePage,
      LiteHUDPage,
      TimingPage,
      GraphPage,
      MapPage,

      /// <summary>
      /// The stepping actions start at 200, so they stay apart from the page values.
      /// </summary>
      NextPage = 200,
      PreviousPage,
      NextLayout,
      PreviousLayout
   }
}
