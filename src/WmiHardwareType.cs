namespace VelteRex
{
    // WMI class names: HwInfoUtils queries "select * from " + name
    public enum WmiHardwareType
    {
        Win32_PnPEntity
    }
}
