/*
 * Starts a local mongod server through a hidden cmd.exe shell and, separately, keeps asking it to
 * close all databases. StartMongoDB resolves the mongod folder and the data folder and works out a
 * drive letter. It does nothing if any process named mongod is already running; otherwise it
 * deletes a leftover mongod.lock and launches mongod. Every shell command goes through Cmd, which
 * writes a queue of lines to the standard input of one shared static Process. ClearMemory loops
 * forever and never returns, so it needs its own thread; its object parameter matches
 * ParameterizedThreadStart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

// ReSharper disable CheckNamespace
namespace MongoDB
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Summary:
    ///     启动数据一个MongoDB协议的数据库(版本3.4.2)
    /// </summary>
    public static class MongoDBStart
    {
        /// <summary>
        /// 启动MongoDB
        /// </summary>
        /// <param name="mongoPath">mongod.exe 的文件夹路径[如此软件所在文件夹，可以是网络路径]</param>
        public static void StartMongoDB(string mongoPath)
        {
            // The default "Data" is relative to the current directory, so the mongoPath\data
            // fallback below is reached only when a caller passes null or empty to the
            // two-argument overload.
            StartMongoDB(mongoPath, "Data");
        }

        /// <summary>
        /// 启动MongoDB
        /// </summary>
        /// <param name="mongoPath">mongod.exe 的文件夹路径[如此软件所在文件夹，可以是网络路径]</param>
        /// <param name="dataPath">mongoDB 数据文件夹路径[使用相对路径是相对当前目录,默认路径为Data文件夹(目录没有会自动创建)]</param>
        public static void StartMongoDB(string mongoPath, string dataPath)
        {
            if (!Directory.Exists(mongoPath)) throw new Exception("mongoPath 路径不存在");
            DirectoryInfo mongodDirectoryInfo = new DirectoryInfo(mongoPath);
            string mongoDataFullName;
            if (!string.IsNullOrEmpty(dataPath))
            {
                // Surrounding spaces and slashes are stripped, so " D:\db\ " becomes "D:\db"; a
                // relative result is resolved against the current directory further down.
                mongoDataFullName = dataPath.Trim().Trim('\\').Trim('/').Trim();
            }
            else
            {
                mongoDataFullName = mongoPath.Trim().Trim('\\').Trim('/').Trim() + "\\data";
            }
            // Drive letter is everything before the first ':' of the full path, so "D:\mongo"
            // gives "D". A network path has no ':' and no drive to select.
            string mongodDrive = mongodDirectoryInfo.FullName.IndexOf(':') < 0 ? string.Empty : mongodDirectoryInfo.FullName.Trim().Trim('\\').Trim('/').Trim().Substring(0, mongodDirectoryInfo.FullName.IndexOf(':'));
            //如果服务未启动则启动。先判断是否已经启动，已经启动则不启动。
            if (Process.GetProcessesByName("mongod").Length == 0)
            {
                if (!Directory.Exists(mongoDataFullName))
                {
                    Directory.CreateDirectory(mongoDataFullName);
                    // Both branches resolve to FullName, so the lock file path and the -dbpath
                    // argument are always absolute.
                    mongoDataFullName = new DirectoryInfo(mongoDataFullName).FullName;
                }
                else
                    mongoDataFullName = new DirectoryInfo(mongoDataFullName).FullName;
                // 删除 mongod.lock
                Queue<string> cmdQueue = new Queue<string>(2);
                // This first shell only deletes the lock file and exits; startDB is false, so none
                // of its output is read.
                string lockFileFullName = mongoDataFullName + "\\mongod.lock";
                cmdQueue.Enqueue("if exist \"" + lockFileFullName + "\" del \"" + lockFileFullName + "\"");
                cmdQueue.Enqueue("exit");
                Cmd(cmdQueue, false);

                //启动数据库
                cmdQueue = new Queue<string>(4);
                // cmd's cd does not switch drives, so the drive is selected first, e.g. "D:" and
                // then cd "D:\mongo".
                if (mongodDrive.Length > 0)
                    cmdQueue.Enqueue(mongodDrive + ":");
                cmdQueue.Enqueue("cd \"" + mongodDirectoryInfo.FullName + "\"");
                cmdQueue.Enqueue("mongod.exe -dbpath \"" + mongoDataFullName + "\"");
                cmdQueue.Enqueue("exit");
                // Passing true makes Cmd read mongod's output until the startup line naming a port
                // appears.
                Cmd(cmdQueue, true);
            }
        }

        /// <summary>
        /// 清空内存
        /// </summary>
        /// <param name="mongoPathObj"></param>
        public static void ClearMemory(object mongoPathObj)
        {
            string mongodPath = mongoPathObj.ToString();
            string mongodDrive = mongodPath.IndexOf(':') < 0 ? string.Empty : mongodPath.Trim().Trim('\\').Trim('/').Trim().Substring(0, mongodPath.IndexOf(':'));
            while (true)
            {
                // Waits 300 seconds (five minutes) before every round, including the first.
                Thread.Sleep(300 * 1000);

                Queue<string> cmdQueue = new Queue<string>(6);
                if (mongodDrive.Length > 0)
                    cmdQueue.Enqueue(mongodDrive + ":");
                cmdQueue.Enqueue("cd \"" + mongodPath + "\"");
                // The lines after "mongo" are read by the mongo shell from the same input; the
                // first exit leaves mongo and the second closes cmd.
                cmdQueue.Enqueue("mongo");
                cmdQueue.Enqueue("use admin");
                cmdQueue.Enqueue("db.runCommand({closeAllDatabases:1})");
                cmdQueue.Enqueue("exit");
                cmdQueue.Enqueue("exit");
                Cmd(cmdQueue, false);
            }
        }

        /// <summary>
        /// A single Process is shared by every Cmd call; its StartInfo is set again and Start is
        /// called again each time, including calls from the ClearMemory thread.
        /// </summary>
        static readonly Process p = new Process();

        /// <summary>
        /// cmd的所有操作
        /// </summary>
        /// <param name="commandQueue">command队列</param>
        /// <param name="startDB"></param>
        public static void Cmd(Queue<string> commandQueue, bool startDB)
        {
            // A null or empty queue returns without starting a shell.
            if (commandQueue == null || commandQueue.Count == 0) return;
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.ErrorDialog = true;
            p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            p.Start();
            p.StandardInput.AutoFlush = true;
            string command;
            // Writes the lines in order. The break after the last line keeps Dequeue from being
            // called on an empty queue, which would throw. An empty string stops the loop early.
            while (!string.IsNullOrEmpty(command = commandQueue.Dequeue()))
            {
                p.StandardInput.WriteLine(command);
                if (commandQueue.Count == 0)
                {
                    break;
                }
            }
            if (startDB)
            {
                string lineString;
                StringBuilder sb = new StringBuilder();
                while (!p.StandardOutput.EndOfStream)
                {
                    lineString = p.StandardOutput.ReadLine();
                    if (!String.IsNullOrEmpty(lineString))
                    {
                        sb.AppendLine(lineString);
                    }
                    // 27017 is MongoDB's default port. A line ending in it, or in 28017, is taken
                    // as a sign that mongod is ready, and reading stops.
                    if (lineString.Trim().EndsWith("28017") || lineString.Trim().EndsWith("27017"))
                    {
                        break;
                    }
                }
                // mongod goes on writing its log; the rest of its output is read and dropped, so
                // that it never blocks on a full pipe.
                p.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                p.StandardError.BaseStream.CopyToAsync(Stream.Null);
                DateTime nowDateTime = DateTime.Now;
                // Year, month and day are written without padding, so month 3 and day 5 give a
                // name ending in 35.log.
                string errorPath = string.Format("C:\\DrugSupervise\\DrugSuperviseLog\\InitDBError_{0}{1}{2}.log", nowDateTime.Year, nowDateTime.Month, nowDateTime.Day);
                if (!new FileInfo(errorPath).Directory.Exists)
                    new FileInfo(errorPath).Directory.Create();
                string strForWin = sb.ToString().Trim();
                try
                {
                    // The log is written only when the collected text does not end with a port
                    // number, meaning the output ended before mongod reported a port; IOException
                    // while writing it is ignored.
                    if (!strForWin.EndsWith("28017") && !strForWin.EndsWith("27017"))
                    {
                        Encoding encoding = p.StandardOutput.CurrentEncoding;
                        strForWin = Encoding.Default.GetString(encoding.GetBytes(strForWin));
                        File.AppendAllText(errorPath, "\r\n------------------------" + DateTime.Now.ToString() + "-----------------------------\r\n\r\n");
                        File.AppendAllText(errorPath, sb.ToString());
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
