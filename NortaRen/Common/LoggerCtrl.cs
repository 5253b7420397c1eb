/*
 * Loads an NLog configuration into LogManager, either from the assembly's embedded logger config
 * or from a supplied XML string, then makes sure the configured log folder exists. For a supplied
 * string, it first injects variables for the console levels, built from the static Show flags, and
 * for the log root path. GetLogPath and GetAllFileLogs read the LogPath variable of whatever
 * configuration is active, so they depend on Initialization having run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using NLog;
using NLog.Config;

namespace NortaRen.Common
{
    public class LoggerCtrl
    {
        private const byte SEPBYTE_SQ = (byte)'\'';

        private const string TAG_VARIABLE = "variable";
        private const string ATT_ROOTPATH = "LogRootPath";
        private const string ATT_LEVELS = "ConsoleLevels";

        public LoggerCtrl()
        {
            InitData();
        }

        ~LoggerCtrl()
        {
            DeinitData();
        }

        /// <summary>
        /// Every failure is swallowed by the outer catch, so a bad config leaves the previous
        /// LogManager configuration in place with no error reported.
        /// </summary>
        public static void Initialization(string config, string rootPath = null)
        {
            XmlReader reader = null;
            try
            {
                // The embedded config gets no injected variables, so the Show flags and rootPath
                // have no effect on this path.
                if (string.IsNullOrEmpty(config))
                {
                    var curAssem = Assembly.GetAssembly(typeof(LoggerCtrl));
                    const string cfgPath = "NortaRen.Resources.Config.Logger.config";
                    reader = XmlReader.Create(curAssem.GetManifestResourceStream(cfgPath), new XmlReaderSettings { CloseInput = true });
                }
                else
                {
                    XDocument xD = XDocument.Parse(config);
                    try
                    {
                        // Each element is inserted as the root's first child, so both come before
                        // the config's own entries; LogRootPath is added last and ends up above
                        // ConsoleLevels.
                        XElement xEle = new XElement(TAG_VARIABLE,
                            new XAttribute("name", ATT_LEVELS),
                            new XAttribute("value", GenLogLevels()));
                        xD.Root.AddFirst(xEle);
                        if (!string.IsNullOrEmpty(rootPath))
                        {
                            XElement xEle2 = new XElement(TAG_VARIABLE,
                                new XAttribute("name", ATT_ROOTPATH),
                                new XAttribute("value", rootPath));
                            xD.Root.AddFirst(xEle2);
                        }
                    }
                    catch
                    {
                    }
                    // MoveToContent puts the reader on the root element before NLog reads it.
                    reader = xD.CreateReader();
                    reader.MoveToContent();
                }

                if(reader != null)
                {
                    LogManager.Configuration = new XmlLoggingConfiguration(reader, null);
                    LogManager.ReconfigExistingLoggers();
                }

                // LogPath comes from the configuration just loaded, so the folder is created only
                // if that config defines the variable.
                var logPath = GetLogPath();
                try
                {
                    if (!string.IsNullOrEmpty(logPath) && !Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }
                }
                catch
                {

                }
            }
            catch
            {

            }
            finally
            {
                // With the embedded resource, CloseInput makes this also close the manifest
                // stream.
                reader?.Dispose();
            }
        }

        public static string GetLogPath()
        {
            var config = LogManager.Configuration;
            // The variable's string form may be wrapped in single quotes, which are trimmed off
            // below.
            string path = config?.Variables["LogPath"].ToString();
            if (!string.IsNullOrEmpty(path))
            {
                path = path.Trim((char)SEPBYTE_SQ);
            }
            return path;
        }

        /// <summary>
        /// Returns the full paths of top-level files in the log folder, or null when the folder is
        /// missing, holds no files or cannot be listed.
        /// </summary>
        public static List<string> GetAllFileLogs()
        {
            List<string> logList = null;
            var path = GetLogPath();
            if (Directory.Exists(path))
            {
                try
                {
                    string[] files = Directory.GetFiles(path);
                    if (files != null && files.Length > 0)
                    {
                        logList = new List<string>(files);
                    }
                }
                catch
                {

                }
            }
            return logList;
        }

        private void InitData()
        {

        }

        private void DeinitData()
        {

        }

        /// <summary>
        /// Builds the comma-separated value of the ConsoleLevels variable in the order Trace,
        /// Debug, Warn, Info, Error, Fatal; for example, ShowError and ShowWarn set gives
        /// "Warn,Error".
        /// </summary>
        private static string GenLogLevels()
        {
            List<string> arr = new List<string>();
            if (ShowTrace)
            {
                arr.Add("Trace");
            }
            if (ShowDebug)
            {
                arr.Add("Debug");
            }
            if (ShowWarn)
            {
                arr.Add("Warn");
            }
            if (ShowInfo)
            {
                arr.Add("Info");
            }
            if (ShowError)
            {
                arr.Add("Error");
            }
            if(ShowFatal)
            {
                arr.Add("Fatal");
            }

            if (arr.Count > 0)
            {
                return string.Join(",", arr);
            }
            else
            {
                // With no flag set, the value falls back to the two lowest levels.
                return "Trace,Debug";
            }
        }

        /// <summary>
        /// These flags are read only when Initialization is given a config string, so they must be
        /// set before that call.
        /// </summary>
        public static bool ShowTrace = false;
        public static bool ShowDebug = false;
        public static bool ShowInfo = false;
        public static bool ShowWarn = false;
        public static bool ShowError = false;
        public static bool ShowFatal = false;
    }
}
