/*
 * Holds a device profile that can be copied, compared and serialized: memory start addresses,
 * Floader and its address, baud rates, efuse lengths, and two lists, one of images and one of
 * default efuse entries. The copy constructors of the profile, EfuseData, ImageInfo and both lists
 * build new objects down to the byte arrays, so a copy can be edited without changing its source.
 * Equals on each type requires the same runtime type and compares every stored value, with lists
 * compared in order. Each GetHashCode uses only values that Equals also compares, so equal objects
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace VelteRex
{
    // ---------------------------------------------

    [Serializable]
    public class PrivevioDeviceProfile
    {
        #region Predefined constants

        [NonSerialized]
        public const string Revision = "1.1.1";

        /// <summary>
        /// Default values that Initialize gives to FlashStartAddress and RamStartAddress.
        /// </summary>
        [NonSerialized]
        private const uint DefaultFlashStartAddr = 0x08000000;

        [NonSerialized]
        private const uint DefaultRamStartAddr = 0x20000000;

        /// <summary>
        /// IsAmebaD compares DeviceID with this value, and IsAmebaZ uses DeviceIDAmebaZ the same
        /// way.
        /// </summary>
        [NonSerialized]
        private const uint DeviceIDAmebaD = 0x6548;

        [NonSerialized]
        private const uint DeviceIDAmebaZ = 0x6547;

        #endregion

        #region Device profile

        public string Version { get; set; }
        public string DeviceName { get; set; }
        public ushort DeviceID { get; set; }
        public int MemoryType { get; set; }
        public bool SupportUsbDownload { get; set; }
        public uint FlashStartAddress { get; set; }
        public uint RamStartAddress { get; set; }
        public string Floader { get; set; }
        public uint FloaderAddress { get; set; }
        public int HandshakeBaudrate { get; set; }
        public int LogBaudrate { get; set; }
        public int LogicalEfuseLen { get; set; }
        public int PhysicalEfuseLen { get; set; }

        /// <summary>
        /// These are public fields rather than properties; every constructor leaves them holding a
        /// non-null list.
        /// </summary>
        public ImageInfoList Images;
        public EfuseDataList DefaultEfuseMap;

        public PrivevioDeviceProfile()
        {
            Initialize();
        }

        public PrivevioDeviceProfile(PrivevioDeviceProfile profile)
        {
            if (profile != null)
            {
                // An empty string becomes null in the copy; a non-empty one is copied.
                this.Version = string.IsNullOrEmpty(profile.Version) ? null : string.Copy(profile.Version);
                this.DeviceName = string.IsNullOrEmpty(profile.DeviceName) ? null : string.Copy(profile.DeviceName);
                this.DeviceID = profile.DeviceID;
                this.MemoryType = profile.MemoryType;
                this.SupportUsbDownload = profile.SupportUsbDownload;
                this.FlashStartAddress = profile.FlashStartAddress;
                this.RamStartAddress = profile.RamStartAddress;
                this.Floader = string.IsNullOrEmpty(profile.Floader) ? null : string.Copy(profile.Floader);
                this.FloaderAddress = profile.FloaderAddress;
                this.HandshakeBaudrate = profile.HandshakeBaudrate;
                this.LogBaudrate = profile.LogBaudrate;
                this.LogicalEfuseLen = profile.LogicalEfuseLen;
                this.PhysicalEfuseLen = profile.PhysicalEfuseLen;
                // The list copy constructors copy each element, and EfuseDataList also drops
                // entries whose offset repeats.
                this.Images = new ImageInfoList(profile.Images);
                this.DefaultEfuseMap = new EfuseDataList(profile.DefaultEfuseMap);
            }
            else
            {
                Initialize();
            }
        }

        public bool IsAmebaD()
        {
            return this.DeviceID == DeviceIDAmebaD;
        }

        public bool IsAmebaZ()
        {
            return DeviceID == DeviceIDAmebaZ;
        }

        /// <summary>
        /// Any address at or above RamStartAddress counts as RAM; there is no upper bound.
        /// </summary>
        public bool IsRamAddress(uint address)
        {
            return address >= RamStartAddress;
        }

        /// <summary>
        /// Example with the defaults: 0x08001000 is flash, 0x20000010 is RAM, and 0x07FFFFFF is
        /// neither. If RamStartAddress is not above FlashStartAddress, no address counts as flash.
        /// </summary>
        public bool IsFlashAddress(uint address)
        {
            return (address >= FlashStartAddress) && (address < RamStartAddress);
        }

        /// <summary>
        /// An empty Version is read as 1.0.0. Other text is parsed by System.Version, which throws
        /// on malformed text such as "1.x".
        /// </summary>
        public System.Version GetVersion()
        {
            if (string.IsNullOrEmpty(Version))
            {
                return new System.Version(1, 0, 0);
            }

            return new System.Version(Version);
        }

        #endregion

        #region Private operations

        /// <summary>
        /// Sets version 1.0.0, empty names, zero for IDs, lengths and baud rates, the default flash
        /// and RAM starts, and empty lists.
        /// </summary>
        private void Initialize()
        {
            this.Version = "1.0.0";
            this.DeviceName = "";
            this.DeviceID = 0;
            this.MemoryType = 0;
            this.SupportUsbDownload = false;
            this.FlashStartAddress = DefaultFlashStartAddr;
            this.RamStartAddress = DefaultRamStartAddr;
            this.Floader = "";
            this.FloaderAddress = 0;
            this.HandshakeBaudrate = 0;
            this.LogBaudrate = 0;
            this.LogicalEfuseLen = 0;
            this.PhysicalEfuseLen = 0;
            this.Images = new ImageInfoList();
            this.DefaultEfuseMap = new EfuseDataList();
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            // An instance of a subclass never equals a base instance, even when the values match.
            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            PrivevioDeviceProfile src = obj as PrivevioDeviceProfile;
            // Any differing value makes the negated OR true, so bRet is true only when every field
            // and both lists match, the lists in order.
            bool bRet = !(
                   !string.Equals(src.Version, this.Version) ||
                    !string.Equals(src.DeviceName, this.DeviceName) ||
                    !string.Equals(src.Floader, this.Floader) ||
                    (src.DeviceID != this.DeviceID) ||
                    (src.MemoryType != this.MemoryType) ||
                    (src.SupportUsbDownload != this.SupportUsbDownload) ||
                    (src.FlashStartAddress != this.FlashStartAddress) ||
                    (src.RamStartAddress != this.RamStartAddress) ||
                    (src.FloaderAddress != this.FloaderAddress) ||
                    (src.HandshakeBaudrate != this.HandshakeBaudrate) ||
                    (src.LogBaudrate != this.LogBaudrate) ||
                    (src.LogicalEfuseLen != this.LogicalEfuseLen) ||
                    (src.PhysicalEfuseLen != this.PhysicalEfuseLen) ||
                    !Images.Equals(src.Images) ||
                    !DefaultEfuseMap.Equals(src.DefaultEfuseMap));

            return bRet;
        }

        public override int GetHashCode()
        {
            // Every term is compared in Equals, so equal profiles hash alike; Images contributes
            // its Count.
            return this.DeviceID.GetHashCode() + this.MemoryType.GetHashCode() + this.Images.GetHashCode();
        }

        #endregion
    }

    // ---------------------------------------------

    [Serializable]
    public class EfuseData
    {
        /// <summary>
        /// Number of bytes in each entry; the constructors allocate and copy exactly this many.
        /// </summary>
        [NonSerialized]
        public const int Length = 16;

        public int Offset { get; set; }
        public byte[] Value;

        public EfuseData()
        {
            Initialize();
        }

        /// <summary>
        /// The source Value must hold at least Length bytes, and bytes past Length are not copied.
        /// </summary>
        public EfuseData(EfuseData data)
        {
            if (data != null)
            {
                this.Offset = data.Offset;
                this.Value = new byte[Length];
                for (int i = 0; i < Length; i++)
                {
                    this.Value[i] = data.Value[i];
                }
            }
            else
            {
                Initialize();
            }
        }

        #region Private operations

        private void Initialize()
        {
            this.Offset = 0;
            this.Value = new byte[Length];
            for (int i = 0; i < Length; i++)
            {
                this.Value[i] = 0x00;
            }
        }

        #endregion

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            EfuseData src = obj as EfuseData;
            // Arrays of different lengths are unequal; otherwise only the first Length bytes are
            // compared.
            if ((src.Offset != this.Offset) || (src.Value.Length != this.Value.Length))
            {
                return false;
            }

            for (int i = 0; i < Length; i++)
            {
                if (this.Value[i] != src.Value[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Offset is compared in Equals, so equal entries hash alike.
            return this.Offset;
        }
    }

    [Serializable]
    public class EfuseDataList : List<EfuseData>
    {
        public EfuseDataList() { }
        /// <summary>
        /// The copy goes through AddRange, so it holds new EfuseData objects and only the first
        /// entry for each offset.
        /// </summary>
        public EfuseDataList(EfuseDataList map)
        {
            this.Clear();
            AddRange(map);
        }

        /// <summary>
        /// Matches on Offset alone and ignores the stored bytes; calls made through an
        /// EfuseDataList reference reach this method rather than List.Contains.
        /// </summary>
        public bool Contains(EfuseData data)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Offset == data.Offset)
                {
                    return true;
                }
            }
            
            return false;
        }

        public void AddRange(EfuseDataList map)
        {
            if ((null != map) && (map.Count > 0))
            {
                // add new data if offset is not presented
                for (int i = 0; i < map.Count; i++)
                {
                    // this.Contains also sees entries added earlier in the same loop. Offsets
                    // 0x10, 0x20, 0x10 added to an empty list therefore give two entries, 0x10 and
                    // 0x20.
                    if (!this.Contains(map[i]))
                    {
                        this.Add(new EfuseData(map[i]));
                    }
                }
            }
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            EfuseDataList src = obj as EfuseDataList;
            if (src.Count != this.Count)
            {
                return false;
            }
            
            // Order matters: the same entries in a different order are unequal.
            for (int i = 0; i < this.Count; i++)
            {
                if (!this[i].Equals(src[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Count is checked first in Equals, so equal lists hash alike.
            return this.Count;
        }
    }

    // ---------------------------------------------

    [Serializable]
    public class ImageInfo
    {
        public string ImageName { get; set; }
        public uint StartAddress { get; set; }
        public uint EndAddress { get; set; }
        public bool FullErase { get; set; }
        public int MemoryType { get; set; }
        public bool Mandatory { get; set; }
        public string Description { get; set; }

        public ImageInfo()
        {
            this.ImageName = "";
            this.StartAddress = 0;
            this.EndAddress = 0;
            this.FullErase = false;
            this.MemoryType = 0;
            this.Mandatory = false;
            this.Description = "";
        }

        /// <summary>
        /// As in the profile copy constructor, empty strings become null; info must not be null.
        /// </summary>
        public ImageInfo(ImageInfo info)
        {
            this.ImageName = string.IsNullOrEmpty(info.ImageName) ? null : string.Copy(info.ImageName);
            this.StartAddress = info.StartAddress;
            this.EndAddress = info.EndAddress;
            this.FullErase = info.FullErase;
            this.MemoryType = info.MemoryType;
            this.Mandatory = info.Mandatory;
            this.Description = string.IsNullOrEmpty(info.Description) ? null : string.Copy(info.Description);
        }

        public ImageInfo(string imageName, uint startAddress, uint endAddress, bool eraseAll, int memoryType, bool mandatory, string description)
        {
            this.ImageName = string.IsNullOrEmpty(imageName) ? null : string.Copy(imageName);
            this.StartAddress = startAddress;
            this.EndAddress = endAddress;
            this.FullErase = eraseAll;
            this.MemoryType = memoryType;
            this.Mandatory = mandatory;
            this.Description = string.IsNullOrEmpty(description) ? null : string.Copy(description);
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            ImageInfo src = obj as ImageInfo;
            bool bRet = !(
                   !string.Equals(src.ImageName, this.ImageName) ||
                    !string.Equals(src.Description, this.Description) ||
                    (src.StartAddress != this.StartAddress) ||
                    (src.EndAddress != this.EndAddress) ||
                    (src.FullErase != this.FullErase) ||
                    (src.MemoryType != this.MemoryType) ||
                    (src.Mandatory != this.Mandatory));

            return bRet;
        }

        public override int GetHashCode()
        {
            // Leaving Description out of the hash only lets some unequal objects share a hash. The
            // ?? covers the null ImageName that a copy can hold.
            return (this.ImageName ?? string.Empty).GetHashCode() + 
                   this.StartAddress.GetHashCode() + 
                   this.EndAddress.GetHashCode() + 
                   this.FullErase.GetHashCode() +
                   this.MemoryType.GetHashCode() +
                   this.Mandatory.GetHashCode();
        }
    }

    [Serializable]
    public class ImageInfoList : List<ImageInfo>
    {
        public ImageInfoList() { }

        public ImageInfoList(ImageInfoList list)
        {
            this.Clear();
            this.AddRange(list);
        }

        /// <summary>
        /// Unlike EfuseDataList.AddRange, this copies every element, duplicates included.
        /// </summary>
        public void AddRange(ImageInfoList list)
        {
            if ((null != list) && (list.Count > 0))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    this.Add(new ImageInfo(list[i]));
                }
            }
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            ImageInfoList src = obj as ImageInfoList;
            if (src.Count != this.Count)
            {
                return false;
            }

            // Compares elements in order, like EfuseDataList.Equals.
            for (int i = 0; i < this.Count; i++)
            {
                if (!this[i].Equals(src[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return this.Count;
        }
    }

    // ---------------------------------------------
}
