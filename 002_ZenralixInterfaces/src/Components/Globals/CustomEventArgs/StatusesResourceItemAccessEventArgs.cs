/*
 * Event arguments that wrap one ResourceOperationResult, set once in the constructor. Its id,
 * status and error message are reached through Value.
 */
using System;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
    {
    //Событие статуса для списка ресурсов
    public class StatusesResourceItemAccessEventArgs:EventArgs
        {
        //Статус и результат
        public ResourceOperationResult Value { get; }

        public StatusesResourceItemAccessEventArgs(ResourceOperationResult val)
            {
            Value = val;
            }       
        }
    }
