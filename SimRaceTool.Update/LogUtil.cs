/*
 * Appends an exception's message, inner exception and stack trace, framed by a timestamped header
 * and a footer line, to a daily error log under the user's Documents folder. The static lock
 * serializes writers within this process.
 */
using System;
using System.IO;
using System.Threading;

namespace SimRaceTool.Update;

internal class LogUtil
{
    private static readonly ReaderWriterLockSlim LogWriteLock = new();

    public static void LogWrite(Exception ex)
    {
        string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\TorneRa\\SimRaceTool\\Log";
        if (!Directory.Exists(rootPath))
        {
            Directory.CreateDirectory(rootPath);
        }
        // The yyyyMMdd stamp gives one file per local calendar day, so all errors of that day
        // share a file.
        string filePath = $@"{rootPath}\error_{DateTime.Now:yyyyMMdd}.log";

        string content = "\r\n----------------------" + DateTime.Now + " --------------------------\r\n" + ex.Message + "\r\n" +
                         ex.InnerException + "\r\n" + ex.StackTrace + "\r\n" +
                         "----------------------footer--------------------------" + "\r\n";
        try
        {
            LogWriteLock.EnterWriteLock();
            File.AppendAllText(filePath, content);
        }
        finally
        {
            LogWriteLock.ExitWriteLock();
        }
    }
}
