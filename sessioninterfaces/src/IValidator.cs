namespace sessioninterfaces
{
    /// <summary>
    /// Generic interface for all validators 
    /// </summary>
    public interface IValidator<T>
    {
        /// <summary>
        /// Validates item, item with incorrect values causes to return false result.
        /// See errorText parameter for information about exact error.
        /// </summary>
        /// <param name="errorText">Error description text that defines why the value is incorrect.</param>
        /// <returns>true if value is correct, otherwise false</returns>
        bool Validate(T item, out string errorText);
    }
}
