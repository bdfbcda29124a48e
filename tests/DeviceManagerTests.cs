/*
 * Tests the static device manager against driver assemblies compiled at run time into a fresh
 * temporary data folder. The constructor points the deployment data directory at that folder,
 * clears the manager's cached model list by reflection and resets the drivers folder, so each test
 * starts before the first read. Trace output goes into a StringWriter so tests can check which
 * failures were reported.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceDriverLib;
using Microsoft.CSharp;
using Xunit;
using Manager = DeviceManager.DeviceManager;

// The manager is static: all its tests stay in this one class, so they run one after another.
public class DeviceManagerTests
{
    /// <summary>
    /// A random name under the temp path, so each test instance gets its own data folder and never
    /// sees drivers compiled by other tests.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly StringWriter trace = new StringWriter();

    public DeviceManagerTests()
    {
        Trace.Listeners.Add(new TextWriterTraceListener(trace));
        Environment.SetEnvironmentVariable("CLICKONCE_DATA_DIRECTORY", data);
        // Back to the state before the first read of DeviceModels.
        typeof(Manager).GetField("deviceModels", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Manager.PathToDrivers = "Drivers";
    }

    /// <summary>
    /// After VENDOR is replaced, only First's Name returns the vendor name and Second always
    /// returns "Second", so a listed vendor name shows that First was the class picked.
    /// </summary>
    const string Source = @"namespace Drivers {
        public class First : DeviceDriverLib.DeviceModel, System.IDisposable {
            public bool Disposed;
            public void Dispose() { Disposed = true; }
            public override string Name { get { return ""VENDOR""; } }
        }
        public class Second : DeviceDriverLib.DeviceModel {
            public override string Name { get { return ""Second""; } }
        }
    }";

    // Compiles Source into <data>/<folder>/<vendor>/<vendor>.dll.
    void Driver(string folder, string vendor)
    {
        string dir = Path.Combine(data, folder, vendor);
        Directory.CreateDirectory(dir);
        // The reference to DeviceModel's assembly lets the driver classes derive from it.
        var options = new CompilerParameters(new[] { typeof(DeviceModel).Assembly.Location }, Path.Combine(dir, vendor + ".dll"));
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, Source.Replace("VENDOR", vendor));
        Assert.Empty(result.Errors);
    }

    string[] Names()
    {
        return Manager.DeviceModels.Select(m => m.Name).ToArray();
    }

    [Fact]
    public void LoadsFirstModelOfEachVendor()
    {
        Driver("Drivers", "AcmeLoad");
        Driver("Drivers", "ZetaLoad");
        // A vendor folder holding no dll is expected to add no model.
        Directory.CreateDirectory(Path.Combine(data, "Drivers", "NoDll"));
        Assert.Equal(new[] { "AcmeLoad", "ZetaLoad" }, Names().OrderBy(n => n));
    }

    [Fact]
    public void FindsModelByName()
    {
        Driver("Drivers", "AcmeFind");
        Assert.Equal("AcmeFind", Manager.GetDeviceModel("AcmeFind").Name);
        Assert.Null(Manager.GetDeviceModel(""));
        Assert.Null(Manager.GetDeviceModel("Unknown"));
    }

    [Fact]
    public void SwitchingFolderAfterFirstReadReloads()
    {
        Driver("Old", "AcmeOld");
        Driver("New", "AcmeNew");
        Manager.PathToDrivers = "Old";
        Assert.Equal(new[] { "AcmeOld" }, Names());
        Assert.Equal("", trace.ToString());
        Manager.PathToDrivers = "New";
        Assert.Equal(new[] { "AcmeNew" }, Names());
    }

    [Fact]
    public void DisposeKeepsModelsListed()
    {
        Driver("Drivers", "AcmeDispose");
        DeviceModel model = Manager.DeviceModels.Single();
        Manager.DisposeDrivers();
        // The same instance is still listed after disposal, and First's Disposed flag shows
        // Dispose ran on it.
        Assert.Same(model, Manager.DeviceModels.Single());
        Assert.True((bool)model.GetType().GetField("Disposed").GetValue(model));
    }

    [Fact]
    public void FailedLoadsAreReported()
    {
        // With the variable unset, the deployment lookup throws, so the manager is expected to
        // trace that error and list no models.
        Environment.SetEnvironmentVariable("CLICKONCE_DATA_DIRECTORY", null);
        Assert.Empty(Manager.DeviceModels);
        Assert.Contains("not deployed", trace.ToString());

        Environment.SetEnvironmentVariable("CLICKONCE_DATA_DIRECTORY", data);
        Directory.CreateDirectory(Path.Combine(data, "Broken", "Broken"));
        File.WriteAllText(Path.Combine(data, "Broken", "Broken", "Broken.dll"), "not an assembly");
        // A file that is not an assembly should likewise give no models and a traced
        // BadImageFormatException.
        Manager.PathToDrivers = "Broken";
        Assert.Empty(Manager.DeviceModels);
        Assert.Contains("BadImageFormatException", trace.ToString());
    }
}
