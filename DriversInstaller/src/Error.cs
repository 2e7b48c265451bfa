namespace DriversInstaller
{
    /// <summary>
    /// One failure of the driver setup, as the user is told of it.
    /// </summary>
    public sealed class Error
    {
        public Error(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
