/*
 * xUnit tests for serial-port discovery against the device inventory read from the file that
 * WMI_DEVICE_FILE names. xUnit builds a new instance per test, so the constructor writes the six
 * lines and sets the variable before each test, and Dispose clears it and deletes the file after.
 * Every test therefore sees four Win32_PnPEntity lines, three with a COM port in their name and
 * one without, plus two Win32_SerialPort lines.
 */
using System;
using System.IO;
using System.IO.Ports;
using VelteRex;
using Xunit;

public class HwInfoTests : IDisposable
{
    private readonly string m_DeviceFile = Path.GetTempFileName();

    public HwInfoTests()
    {
        File.WriteAllLines(m_DeviceFile, new[]
        {
            @"Win32_PnPEntity|Name=USB Serial Device (COM3)|Caption=USB Serial Device (COM3)|PNPDeviceID=USB\VID_0BDA&PID_8722\5&1F2",
            @"Win32_PnPEntity|Name=USB-SERIAL CH340 (COM4)|Caption=USB-SERIAL CH340 (COM4)|PNPDeviceID=USB\VID_1A86&PID_7523\6&2A1",
            @"Win32_PnPEntity|Name=Communications Port (COM1)|Caption=Communications Port (COM1)|PNPDeviceID=ACPI\PNP0501\1",
            @"Win32_PnPEntity|Name=USB Input Device|Caption=USB Input Device|PNPDeviceID=USB\VID_0BDA&PID_0001\7&3B",
            @"Win32_SerialPort|Caption=USB Serial Device (COM3)|PNPDeviceID=USB\VID_0BDA&PID_8722\5&1F2",
            @"Win32_SerialPort|Caption=USB-SERIAL CH340 (COM4)|PNPDeviceID=USB\VID_1A86&PID_7523\6&2A1",
        });
        Environment.SetEnvironmentVariable("WMI_DEVICE_FILE", m_DeviceFile);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("WMI_DEVICE_FILE", null);
        File.Delete(m_DeviceFile);
    }

    [Fact]
    public void ListsSerialPortsAndFindsTheVendorsPort()
    {
        var ports = HwInfoUtils.GetSerialPortInfo();
        // Only COM3 and COM4 are expected, by full caption; COM1 and the input device with no port
        // are not listed.
        Assert.Equal(new[] { "USB Serial Device (COM3)", "USB-SERIAL CH340 (COM4)" }, ports);
        Assert.Equal("COM3", HwInfoUtils.GetSerialPortName(ports[0]));
        // Matches by vendor ID alone or by vendor and product; the COM3 line carries VID_0BDA and
        // PID_8722.
        Assert.True(HwInfoUtils.CheckSerialPortID("COM3", 0x0BDA));
        Assert.True(HwInfoUtils.CheckSerialPortID("COM3", 0x0BDA, 0x8722));
        Assert.True(HwInfoUtils.IsDaltazoUsbPort(ports[0]));
        // The SerialPort overload gives the same answer for a port named COM3, which the test
        // never opens.
        Assert.True(new SerialPort("COM3").IsDaltazoUsbPort());
    }

    [Fact]
    public void OtherVendorsWrongProductsAndPortlessDevicesDoNotMatch()
    {
        // COM4 has another vendor ID and COM9 is in no line, so both give false rather than
        // throwing.
        Assert.False(HwInfoUtils.CheckSerialPortID("COM4", 0x0BDA));
        Assert.False(HwInfoUtils.CheckSerialPortID("COM9", 0x0BDA));
        // Right vendor, wrong product: the file has PID_8722 and the call asks for 0x8723.
        Assert.False(HwInfoUtils.CheckSerialPortID("COM3", 0x0BDA, 0x8723));
        Assert.False(HwInfoUtils.IsDaltazoUsbPort("USB-SERIAL CH340 (COM4)"));
        Assert.False(new SerialPort("COM4").IsDaltazoUsbPort());

        // A name with no COM port in parentheses gives null.
        Assert.Null(HwInfoUtils.GetSerialPortName("USB Input Device"));
        Assert.False(HwInfoUtils.IsDaltazoUsbPort("USB Input Device"));
    }
}
