// Stand-in for the Windows service manager (System.ServiceProcess), which these machines lack:
// Mono's ServiceController throws NotImplementedException on Linux. Only the members that the
// tray program and the installer stand-in call. Installed services and their states live in
// services.txt in the working folder, one "name|state" line each, so that one process can
// register a service and another see and change it. No service program is run: Start and Stop
// only record the new state.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private const string ServicesFile = "services.txt";
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public string ServiceName
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// As on Windows, throws InvalidOperationException when the service is not installed.
        /// </summary>
        public string DisplayName
        {
            get
            {
                ReadStatus();
                return name;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                return ReadStatus();
            }
        }

        public void Start()
        {
            WriteStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            WriteStatus(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            foreach (string serviceName in ReadAll().Keys)
                services.Add(new ServiceController(serviceName));
            return services.ToArray();
        }

        /// <summary>
        /// Registers a service, stopped, as an installer does on Windows.
        /// </summary>
        public static void Install(string serviceName)
        {
            new ServiceController(serviceName).Save(ServiceControllerStatus.Stopped);
        }

        private ServiceControllerStatus ReadStatus()
        {
            ServiceControllerStatus status;
            if (!ReadAll().TryGetValue(name, out status))
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            return status;
        }

        private void WriteStatus(ServiceControllerStatus status)
        {
            ReadStatus();
            Save(status);
        }

        private void Save(ServiceControllerStatus status)
        {
            Dictionary<string, ServiceControllerStatus> all = ReadAll();
            all[name] = status;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, ServiceControllerStatus> service in all)
                lines.Add(service.Key + "|" + service.Value);
            File.WriteAllLines(ServicesFile, lines);
        }

        private static Dictionary<string, ServiceControllerStatus> ReadAll()
        {
            Dictionary<string, ServiceControllerStatus> all = new Dictionary<string, ServiceControllerStatus>();
            if (File.Exists(ServicesFile))
            {
                foreach (string line in File.ReadAllLines(ServicesFile))
                {
                    string[] parts = line.Split('|');
                    all[parts[0]] = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), parts[1]);
                }
            }
            return all;
        }
    }
}
