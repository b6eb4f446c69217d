namespace OpenDrive
{
    /// <summary>
    /// Texts the OpenDrive provider shows.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Shown when the login answers without a session ID.</summary>
        public const string ConnectionTestInvalidTokenError = "OpenDrive did not accept the user name and password.";
    }
}
