/*
 * Holds a display value and its stored field value as an immutable pair.
 */
using System;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class FormItemValue
    {
        private readonly string _visualValue;

        private readonly string _fieldValue;

        public FormItemValue(string visualValue, string fieldValue)
        {
            _visualValue = visualValue;
            _fieldValue = fieldValue;
        }

        public string VisualValue
        {
            get => _visualValue;
            // Both setters exist but always throw InvalidOperationException. Assigning to them
            // compiles and then fails at run time.
            set => throw new InvalidOperationException();
        }

        public string FieldValue
        {
            get => _fieldValue;
            set => throw new InvalidOperationException();
        }
    }
}
