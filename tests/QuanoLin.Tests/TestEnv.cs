using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NortaRen.Common;
using PhoneStandIn;
using QuanoLin;
using QuanoLin.Definition;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuanoLin.Tests
{
    /// <summary>
    /// The app keeps its state in singletons, as on a phone: each test starts from a new data
    /// folder and an emptied CommonSource.
    /// </summary>
    public static class TestEnv
    {
        public static string NewDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "quanolin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CommRes.RootPath = dir + "/TokenPro/";
            return dir;
        }

        public static void ResetSource()
        {
            CommonSource.Instance.Clear();
            CommonSource.Instance.BrokerListState = NetState.None;
        }

        /// <summary>
        /// Starts the App on the phone stand-in and lets the splash pass.
        /// </summary>
        public static Phone StartPhone(string dataDir, bool passSplash = true)
        {
            ResetSource();
            Phone phone = new Phone(dataDir);
            if (passSplash)
                phone.Execute("wait 4");
            return phone;
        }

        /// <summary>
        /// Types commands into the phone; none of them may end it.
        /// </summary>
        public static void Run(Phone phone, params string[] commands)
        {
            foreach (string command in commands)
                Assert.True(phone.Execute(command), command);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
