namespace DeviceDriverLib
{
    // The base class of every driver's device model; the DeviceManager finds models by Name.
    public abstract class DeviceModel
    {
        public abstract string Name { get; }
    }
}
