/*
 * Opens a connection to the TMS server and identifies the client by a user string built from
 * either the given account or the current Windows login. Any failure to connect is rethrown as a
 * GeneralException carrying the server location and pipe name, which the UI shows as plain text.
 */
using System;
using System.Linq;
using System.Text;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.Util;
using SSH.Eula.TmsClient.Wraps;

namespace TallaNix
{
    public static class ServerFns
    {
        public static TmsConnection CreateConnection(string serverLocation, string serverName, string cfsUser, string cfsPassword)
        {
            // When no name is given, the pipe defaults to "TMS".
            if (string.IsNullOrEmpty(serverName)) serverName = "TMS";

            var sb = new StringBuilder();

            sb.Append("SETPOINT:");
            // Gives "SETPOINT:U:name" for an explicit user, otherwise "SETPOINT:W:DOMAIN\login",
            // with the domain part dropped when it is empty.
            if (!string.IsNullOrEmpty(cfsUser))
            {
                sb.Append("U:");
                sb.Append(cfsUser);
            }
            else
            {
                sb.Append("W:");
                if (!string.IsNullOrEmpty(Environment.UserDomainName))
                {
                    sb.Append(Environment.UserDomainName);
                    sb.Append("\\");
                }
                sb.Append(Environment.UserName);
            }

            CfShare.cfsSetUser(cfsUser, cfsPassword);

            var conn = new TmsConnection { Server = serverLocation, Pipe = serverName, User = sb.ToString() };
            try
            {
                conn.EnsureConnected();
            }
            catch (Exception ex)
            {
                throw new GeneralException(string.Format("Нет соединения с сервером {0}\\{1}", serverLocation, serverName), ex);
            }

            return conn;
        }
    }
}
