/*
 * Static trace entry points taking a format string and arguments; both bodies are empty, so calls
 * do nothing.
 */
using System.Security;
using System.Windows;
using System.Windows.Threading;

namespace VelroRio.Updater
{
    class TraceUtil
    {
        public static void OutLine(string format, params object[] args)
        {
        }

        public static void FileOutLine(string format, params object[] args)
        {
        }


    }
}
