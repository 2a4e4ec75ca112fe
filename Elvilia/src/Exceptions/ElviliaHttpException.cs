/*
 * Wraps HttpException so that the status code shows up in the exception's string form.
 */
using System.Web;

namespace Elvilia.Exceptions
{
    /// <summary>
    /// Implements the app's specific HttpException
    /// </summary>
    public class ElviliaHttpException : HttpException
    {
        #region Constructors

        /// <summary>
        /// Takes the message first and passes the pair in reverse order to the base constructor.
        /// </summary>
        public ElviliaHttpException(string message, int statusCode): base(statusCode, message) {}

        #endregion


        #region Methods

        public override string ToString()
        {
            return string.Format("Elvilia.Exceptions.ElviliaHttpException (Status {0}). {1}", GetHttpCode(), base.ToString());
        }

        #endregion
    }
}
