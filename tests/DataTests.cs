/*
 * xUnit tests for the profile data layer: encryption round trips, JSON save and load with and
 * without encryption, profile copying and equality, efuse map merging, and the device-kind,
 * address and version queries on a profile. Sample builds one fixed profile with one image and one
 * efuse entry, and each call returns a new instance, so the tests compare separate objects by
 * value.
 */
using System;
using System.IO;
using System.Linq;
using VelteRex;
using Xunit;

public class DataTests
{
    static PrivevioDeviceProfile Sample()
    {
        var profile = new PrivevioDeviceProfile
        {
            Version = "1.1.1",
            DeviceName = "AmebaD",
            DeviceID = 0x6548,
            Floader = "flashloader.bin",
            FloaderAddress = 0x00082000,
            HandshakeBaudrate = 1500000,
            LogBaudrate = 115200
        };
        profile.Images.Add(new ImageInfo("km0_boot_all.bin", 0x08000000, 0x08003FFF, false, 1, true, "boot"));
        profile.DefaultEfuseMap.Add(Efuse(0x10, 0xA5));
        return profile;
    }

    /// <summary>
    /// Writes index 0 without creating Value, so EfuseData must allocate its Value array itself.
    /// </summary>
    static EfuseData Efuse(int offset, byte first)
    {
        var data = new EfuseData { Offset = offset };
        data.Value[0] = first;
        return data;
    }

    [Fact]
    public void EncryptRoundTripsBytesAndStrings()
    {
        // Twenty bytes, 1 to 20, a length that is not a whole number of 8-byte blocks.
        byte[] data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
        byte[] encrypted = EncryptUtils.Encrypt(data, 0x12345678);
        // The 20 bytes pad to 24, so Decrypt below returns the data plus four zero bytes; Take(20)
        // limits this comparison to the input's length.
        Assert.NotEqual(data, encrypted.Take(20));
        // zero padding to whole 8-byte blocks
        Assert.Equal(data.Concat(new byte[4]), EncryptUtils.Decrypt(encrypted, 0x12345678));

        // The string overloads return strings and must carry non-ASCII characters through
        // unchanged, with no padding left in the result.
        string secret = EncryptUtils.Encrypt("device 密码", 0x12345678);
        Assert.NotEqual("device 密码", secret);
        Assert.Equal("device 密码", EncryptUtils.Decrypt(secret, 0x12345678));

        // a key below 0x10000000 still gives eight hex digits
        Assert.Equal(data.Concat(new byte[4]), EncryptUtils.Decrypt(EncryptUtils.Encrypt(data, 0x1234), 0x1234));
        Assert.Equal("device", EncryptUtils.Decrypt(EncryptUtils.Encrypt("device", 0x1234), 0x1234));

        // An empty string gives null in both directions, not an empty string.
        Assert.Null(EncryptUtils.Encrypt("", 0x12345678));
        Assert.Null(EncryptUtils.Decrypt("", 0x12345678));
    }

    [Fact]
    public void JsonRoundTripsAProfilePlainAndEncrypted()
    {
        // A fresh directory per run; the profiles subfolder is never created here, so SaveToFile
        // must create missing directories.
        string root = Path.Combine(Path.GetTempPath(), "velterex-" + Guid.NewGuid().ToString("N"));
        string plain = Path.Combine(root, "profiles", "plain.json");
        string secret = Path.Combine(root, "profiles", "secret.json");
        try
        {
            JsonUtils.SaveToFile(plain, Sample(), false);
            JsonUtils.SaveToFile(secret, Sample(), true);

            // The plain form is indented with two spaces and has at least one property after
            // DeviceName.
            Assert.Contains("  \"DeviceName\": \"AmebaD\",", File.ReadAllText(plain));
            // The encrypted file must not hold the device name in readable form.
            Assert.DoesNotContain("AmebaD", File.ReadAllText(secret));
            Assert.Equal(Sample(), JsonUtils.LoadFromFile(plain, typeof(PrivevioDeviceProfile), false));
            Assert.Equal(Sample(), JsonUtils.LoadFromFile(secret, typeof(PrivevioDeviceProfile), true));
            // A file that does not exist gives null rather than an exception.
            Assert.Null(JsonUtils.LoadFromFile(Path.Combine(root, "missing.json"), typeof(PrivevioDeviceProfile), false));
        }
        finally
        {
            // Removes the whole temporary tree even when an assertion fails.
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void CopiedProfileEqualsItsSourceUntilAFieldChanges()
    {
        PrivevioDeviceProfile profile = Sample();
        // The copy must be deep: the edits below to the copy's image and efuse bytes must not
        // reach profile, or the NotEqual checks would fail.
        var copy = new PrivevioDeviceProfile(profile);
        Assert.Equal(profile, copy);

        copy.LogBaudrate = 921600;
        Assert.NotEqual(profile, copy);
        copy = new PrivevioDeviceProfile(profile);
        copy.Images[0].EndAddress = 0x08007FFF;
        Assert.NotEqual(profile, copy);
        copy = new PrivevioDeviceProfile(profile);
        copy.DefaultEfuseMap[0].Value[1] = 0xFF;
        Assert.NotEqual(profile, copy);
    }

    [Fact]
    public void EfuseAddRangeSkipsOffsetsAlreadyPresent()
    {
        var map = new EfuseDataList();
        map.Add(Efuse(0x10, 1));
        // The second 0x10 entry is skipped and the first kept, so the map ends as 0x10 with value
        // 1, then 0x20 with value 3.
        map.AddRange(new EfuseDataList { Efuse(0x10, 2), Efuse(0x20, 3) });

        Assert.Equal(new[] { 0x10, 0x20 }, map.Select(d => d.Offset));
        Assert.Equal(new byte[] { 1, 3 }, map.Select(d => d.Value[0]));
    }

    [Fact]
    public void ProfileTellsDeviceKindAddressesAndVersion()
    {
        var profile = new PrivevioDeviceProfile();
        // The kind follows DeviceID: 0x6548 gives AmebaD, 0x6547 gives AmebaZ, and the default
        // gives neither.
        Assert.False(profile.IsAmebaD() || profile.IsAmebaZ());
        profile.DeviceID = 0x6548;
        Assert.True(profile.IsAmebaD() && !profile.IsAmebaZ());
        profile.DeviceID = 0x6547;
        Assert.True(profile.IsAmebaZ() && !profile.IsAmebaD());

        // Each range is checked at its lower edge: the boundary address belongs to it and the
        // address just below does not.
        Assert.True(profile.IsRamAddress(0x20000000));
        Assert.False(profile.IsRamAddress(0x1FFFFFFF));
        Assert.True(profile.IsFlashAddress(0x08000000));
        Assert.False(profile.IsFlashAddress(0x07FFFFFF));

        // An unset or null Version string falls back to 1.0.0.
        Assert.Equal(new Version(1, 0, 0), profile.GetVersion());
        profile.Version = "1.1.1";
        Assert.Equal(new Version(1, 1, 1), profile.GetVersion());
        profile.Version = null;
        Assert.Equal(new Version(1, 0, 0), profile.GetVersion());
    }
}
