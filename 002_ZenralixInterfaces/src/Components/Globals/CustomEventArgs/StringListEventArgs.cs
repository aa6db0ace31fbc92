/*
 * Event arguments that carry a list of strings through Data. The constructor keeps the reference
 * it is given, so later changes to that list are seen by handlers.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
   {
   /// <summary>
   /// Аргументы события.
   /// </summary>
   public class StringListEventArgs:System.EventArgs
      {
      /// <summary>
      /// Данные.
      /// </summary>
      public IList<string> Data { get; }
      #region Constructions

      public StringListEventArgs(IList<string> data)
         {
         Data = data;
         }
      #endregion Constructions
      }
   }
