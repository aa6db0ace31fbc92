/*
 * Event arguments that carry one string, set once in the constructor and read through Data. A null
 * string is stored as given.
 */
namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
   {
   public class StringEventArgs:System.EventArgs
      {
      /// <summary>
      /// Данные.
      /// </summary>
      public string Data { get; }
      #region Constructions

      public StringEventArgs(string data)
         {
         Data = data;
         }
      #endregion Constructions
      }
   }
