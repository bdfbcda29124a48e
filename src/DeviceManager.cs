/*
 * Finds device driver assemblies under the deployment's data directory and keeps one shared,
 * cached list of device models built from them. The list is built on the first read of
 * DeviceModels. Setting PathToDrivers rescans only once the list exists. Each vendor subfolder
 * must hold a DLL named after that folder. GetDeviceModel searches the cached list, and
 * DisposeDrivers disposes the models but leaves them in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Deployment.Application;

using CommonLib;
using DeviceDriverLib;
namespace DeviceManager
{
    public class DeviceManager
    {
        static List<DeviceModel> deviceModels;
        /// <summary>
        /// Relative folder name, joined to the deployment data directory rather than to the working
        /// directory.
        /// </summary>
        protected static string pathToDrivers = "DeviceDrivers";
        public static string PathToDrivers
        {
            get { return DeviceManager.pathToDrivers; }
            set 
            { 
                DeviceManager.pathToDrivers = value;
                // Before the first load the new path is only stored, so the first scan still waits
                // until DeviceModels is read.
                if (deviceModels != null)
                    updateDrivers();
            }
        }
        /// <summary>
        /// This method updates loaded drivers or loads new.
        /// </summary>
        /// 
        protected static void updateDrivers()
        {
            try
            {
                // The list is cleared first, so an exception partway through leaves only the
                // models added before it.
                deviceModels.Clear();
                // This throws when the application is not network-deployed; the catch below then
                // swallows it and the list stays empty.
                string dataDirectory = ApplicationDeployment.CurrentDeployment.DataDirectory;
                string pathToRoot = Path.Combine(dataDirectory, DeviceManager.PathToDrivers);
                if (Directory.Exists(pathToRoot))
                {
                    string[] vendorDirs = Directory.GetDirectories(pathToRoot);
                    foreach (string vendorDir in vendorDirs)
                    {
                        //this holds the path to the driver.
                        string devDriver = string.Format(@"{0}\{1}.dll", vendorDir, Path.GetFileName(vendorDir));
                        // For vendorDir "...\DeviceDrivers\VendorA" the expected driver is
                        // "...\VendorA\VendorA.dll", and folders without it are skipped.
                        if (File.Exists(devDriver))
                        {
                            Assembly driver = Assembly.LoadFrom(devDriver);
                            if (driver != null)
                            {
                                Type[] types = driver.GetExportedTypes();
                                foreach (Type type in types)
                                    if (type.IsSubclassOf(typeof(DeviceModel)))
                                    {
                                        // CreateInstance needs a public parameterless constructor
                                        // and throws without one; it gives null when no type has
                                        // the name built here (a nested type), and the
                                        // loop then tries the next exported type.
                                        DeviceModel device = driver.CreateInstance(string.Format("{0}.{1}", type.Namespace, type.Name)) as DeviceModel;
                                        if (device != null)
                                        {
                                            deviceModels.Add(device);
                                            // Each assembly adds at most one model: the first
                                            // exported subclass that can be created.
                                            break;
                                        }
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // This is the mother of all exception handlers.
                new UnknownException(exception);
            }
        }
        public static List<DeviceModel> DeviceModels
        {
            get
            {
                // A null list means no scan has run yet; an empty list from a scan is not
                // rescanned on later reads.
                if (deviceModels == null)
                {
                    deviceModels = new List<DeviceModel>();
                    updateDrivers();
                }
                //returns the list of drivers.
                return DeviceManager.deviceModels;
            }
        }
        public static DeviceModel GetDeviceModel(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // The match is a case-sensitive ordinal comparison, and the first model with that name
            // is returned.
            foreach (DeviceModel device in DeviceManager.DeviceModels)
                if (device.Name.Equals(name))
                    return device;
            return null;
        }
        public static void DisposeDrivers()
        {
            // Nothing happens if no scan has run yet, and the disposed models stay in the list.
            if (deviceModels != null)
                foreach (DeviceModel device in deviceModels)
                {
                    IDisposable disposable = device as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
        }

    }
}
