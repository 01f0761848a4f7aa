/*
 * Starts the Windows Forms application. It attaches to the parent console so the process's Console
 * output appears there, and forces Russian UI culture. It then installs handlers for UI-thread and
 * app-domain exceptions, initializes the shared AppInfrastructure and runs MainForm until it
 * closes. Exceptions escaping initialization or the message loop appear in an error box. A
 * GeneralException with a message, such as the connection failure raised by ServerFns, is shown as
 * its bare text, owned by the main form.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SSH.Eula.Util;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TallaNix
{
    public static class Program
    {
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);
        private const int ATTACH_PARENT_PROCESS = -1;

        [STAThread]
        static void Main(string[] args)
        {
            // When the process was not started from a console there is no parent to attach to, and
            // the unchecked result lets startup go on.
            AttachConsole(ATTACH_PARENT_PROCESS);
            Console.WriteLine("Redirect output");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru");
            RunCore();
        }
        
        public static void RunCore()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // This must happen before any form is created; with CatchException, UI-thread
            // exceptions go to Application_ThreadException instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // appInfr is disposed after Application.Run returns or after the error box closes.
            using (var appInfr = new AppInfrastructure())
            {
                try
                {
                    appInfr.Initialize();

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ExceptionFns.ParseException(ex, true), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private static string GetAssemblyName(ResolveEventArgs args)
        {
            int commaIndex = args.Name.IndexOf(",");
            return commaIndex > -1 ? args.Name.Substring(0, commaIndex) : args.Name;
        }

        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            Console.WriteLine("### Assembly Loaded: {0}", args.LoadedAssembly);
        }

        private static System.Reflection.Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {
            Console.WriteLine("Resolving resource: {0}", args.Name);
            // Returning null tells the runtime that this handler supplied no assembly.
            return null;
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            if ((args.Exception is GeneralException) && !string.IsNullOrEmpty(args.Exception.Message))
            {
                // Falls back to a null owner while the infrastructure is not yet set up.
                MainForm mf = AppInfrastructure.Instance != null ? AppInfrastructure.Instance.MainForm : null;
                XtraMessageBox.Show(mf, args.Exception.Message);
                return;
            }
            MessageBox.Show(ExceptionFns.ParseException(args.Exception, false), "Thread Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = args.ExceptionObject as Exception;
            if (exception != null)
            {
                MessageBox.Show(ExceptionFns.ParseException(exception, true), "Unhandled Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
