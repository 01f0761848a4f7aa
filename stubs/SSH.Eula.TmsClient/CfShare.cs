// Stand-in for the maker's SSH.Eula.TmsClient library: only the members TallaNix calls.
namespace SSH.Eula.TmsClient.Misc
{
    public static class CfShare
    {
        internal static string UserName { get; private set; }
        internal static string Password { get; private set; }

        /// <summary>Remembers the credentials for later connections.</summary>
        public static void cfsSetUser(string user, string password)
        {
            UserName = user;
            Password = password;
        }
    }
}
