/*
 * A value type that pairs a success flag with a response string.
 */
namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Beans
{
    public struct RestServiceResponse
    {
        public bool isSuccess { get; set; }
        public string response { get; set; }
    }
}
