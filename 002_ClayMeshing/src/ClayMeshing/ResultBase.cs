namespace ClayMeshing
{
    /// <summary>
    /// Base for operation results: an empty message means success.
    /// </summary>
    internal abstract class ResultBase
    {
        internal string ErrorMessage2;

        internal string ErrorMessage
        {
            get { return ErrorMessage2; }
            set { ErrorMessage2 = value; }
        }
        internal ResultBase()
        {
            ErrorMessage2 = string.Empty;
        }

        internal ResultBase(ResultBase other)
        {
            ErrorMessage2 = other.ErrorMessage2;
        }

        internal virtual bool HasError
        {
            get
            {
                // Null and empty both count as no error.
                return !string.IsNullOrEmpty(ErrorMessage2);
            }
        }
    }
}
