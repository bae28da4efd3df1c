/*
 * Base for result types that carry an error message, where an empty message means success.
 */
namespace ClayMeshing
{
    internal abstract class ResultBase
    {
        internal string errorMessage;

        internal string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
        internal ResultBase()
        {
            errorMessage = string.Empty;
        }

        internal ResultBase(ResultBase other)
        {
            errorMessage = other.errorMessage;
        }

        /// <summary>
        /// Any non-empty message counts as an error; empty and null both mean none.
        /// </summary>
        internal virtual bool HasError
        {
            get
            {
                return !string.IsNullOrEmpty(errorMessage);
            }
        }
    }
}
