/*
 * Name and value pair. Under nullable annotations the value may be null, even though the
 * constructor declares it non-nullable.
 */
#nullable enable

namespace Zenralix.Interfaces.DependencyInjection
{
    public class Parameter
    {
        public Parameter(string parameterName, object parameterValue)
        {
            ParameterName = parameterName;
            ParameterValue = parameterValue;
        }
        
        public string ParameterName { get; set; }

        public object? ParameterValue { get; set; }
    }
}
