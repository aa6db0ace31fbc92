/*
 * Holds the outcome of an operation: a success flag, error text and a duration. It is built
 * through the public constructor or the Success and Error factories, and read back through its
 * getter methods.
 */
namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Beans
{
    public class MassResult
    {
        private bool isSuccess = false;
        private string errors;
        private float duration;

        /// <summary>
        /// Lets the static factories build instances with object initializers.
        /// </summary>
        private MassResult()
        {
        }

        public MassResult(bool isSuccess, string errors, float duration)
        {
            this.isSuccess = isSuccess;
            this.errors = errors;
            this.duration = duration;
        }
        
        public static MassResult Success(float duration = 0.0f) => new MassResult { isSuccess = true, duration = duration };

        /// <summary>
        /// Failed results get a duration of -1, so a negative duration marks a failure; Success
        /// leaves errors null.
        /// </summary>
        public static MassResult Error(string errors) => new MassResult { isSuccess = false, errors = errors, duration = -1 };

        public bool getResult()=>isSuccess;

        public string getErrors()=>errors;

        public float getDuration()=> duration;
    }
}
