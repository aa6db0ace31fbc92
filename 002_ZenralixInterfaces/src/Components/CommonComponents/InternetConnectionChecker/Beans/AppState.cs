/*
 * Byte enum of the two app modes, passed to the connection checker's SetAppMode.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Beans
{
   public enum AppState: byte
   {
      Foreground = 0,
      Background = 1,
   }
}
