using System;
using System.Diagnostics;
using DeviceDriverLib;
using Manager = DeviceManager.DeviceManager;

// Lists the drivers' models, looks up the model named by the first argument, switches to the
// drivers folder named by the second argument, if any, and disposes the drivers.
class Program
{
    static void PrintModels()
    {
        Console.WriteLine("Models in {0}:", Manager.PathToDrivers);
        foreach (DeviceModel model in Manager.DeviceModels)
            Console.WriteLine("  {0}", model.Name);
    }

    static void Main(string[] args)
    {
        Trace.Listeners.Add(new ConsoleTraceListener());
        PrintModels();
        string name = args.Length > 0 ? args[0] : "";
        Console.WriteLine(Manager.GetDeviceModel(name) != null ? "Found {0}" : "{0} not found", name);
        if (args.Length > 1)
        {
            Manager.PathToDrivers = args[1];
            PrintModels();
        }
        Manager.DisposeDrivers();
        Console.WriteLine("Drivers disposed.");
    }
}
