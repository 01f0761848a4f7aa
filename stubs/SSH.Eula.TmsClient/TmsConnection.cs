// Stand-in for the maker's SSH.Eula.TmsClient library: only the members TallaNix calls.
using System;
using System.IO;
using SSH.Eula.Util;

namespace SSH.Eula.TmsClient.Wraps
{
    /// <summary>
    /// A server stand-in: the folder %TALLANIX_TMS_ROOT%\Server\Pipe, with Server "local" when
    /// empty. The setpoint configuration is the file setpoints.xml in that folder.
    /// </summary>
    public class TmsConnection
    {
        private const string RootVariable = "TALLANIX_TMS_ROOT";
        private const string SetpointsFileName = "setpoints.xml";

        public string Server { get; set; }
        public string Pipe { get; set; }
        public string User { get; set; }

        /// <summary>Throws when the server folder cannot be found.</summary>
        public void EnsureConnected()
        {
            GetServerFolder();
        }

        /// <summary>Copies the server's setpoint configuration to filePath, overwriting it.</summary>
        public void DownloadSetpoints(string filePath)
        {
            string path = Path.Combine(GetServerFolder(), SetpointsFileName);
            if (!File.Exists(path))
                throw new GeneralException("На сервере нет конфигурации уставок: " + path);
            File.Copy(path, filePath, true);
        }

        /// <summary>Copies filePath over the server's setpoint configuration.</summary>
        public void UploadSetpoints(string filePath)
        {
            File.Copy(filePath, Path.Combine(GetServerFolder(), SetpointsFileName), true);
        }

        private string GetServerFolder()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException("Не задана переменная окружения " + RootVariable + " (папка серверов).");
            string server = string.IsNullOrEmpty(Server) ? "local" : Server;
            string folder = Path.Combine(root, server, Pipe ?? "");
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Папка сервера не найдена: " + folder);
            return folder;
        }
    }
}
