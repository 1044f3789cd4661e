namespace ObroTro
{
    /// <summary>
    /// A simple library class to encapsulate credentials for an HTTP POST/GET using
    /// Basic Authentication. Not intended for Digest or more advanced auth schemes.
    /// </summary>
    public class BasicAuthCredentials
    {
        public readonly string UserName;
        public readonly string Password;

        /// <summary>
        /// Values are stored as given with no checks; WebAPIClient joins them as "user:password"
        /// for the Basic header.
        /// </summary>
        public BasicAuthCredentials(string userName, string password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        public static BasicAuthCredentials Create(string userName, string password)
        {
            return new BasicAuthCredentials(userName, password);
        }
    }
}
