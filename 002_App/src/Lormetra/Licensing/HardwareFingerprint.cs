/*
 * Builds a machine identifier from four sources: processor registry values, the SMBIOS system UUID
 * (with registry BIOS values as fallback), the system volume serial number and the Windows
 * MachineGuid. Each value is hashed to 16 hex characters and joined as "v2:CPU:BOARD:DISK:GUID".
 * IsMatch compares a stored identifier with a current one, accepting an exact match or, for two
 * five-part v2 strings, enough matching components, so replacing one part need not break a
 * binding. Each retrieval swallows exceptions and returns a fixed placeholder, so Generate yields
 * five parts even when a source is unreadable. GetMachineName and GetOsInfo are separate
 * descriptive helpers that the fingerprint does not use.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;

namespace Lormetra.Licensing
{
    public static class HardwareFingerprint
    {
        #region Native API Declarations

        /// <summary>
        /// Only the serial number output is used; the caller passes null buffers with size 0 for
        /// the volume and file system names.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string rootPathName,
            System.Text.StringBuilder volumeNameBuffer,
            int volumeNameSize,
            out uint volumeSerialNumber,
            out uint maximumComponentLength,
            out uint fileSystemFlags,
            System.Text.StringBuilder fileSystemNameBuffer,
            int fileSystemNameSize);

        /// <summary>
        /// Called twice: first with a null buffer and size 0 to learn the required size, then with
        /// a pinned buffer of that size.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(
            uint firmwareTableProviderSignature,
            uint firmwareTableID,
            IntPtr firmwareTableBuffer,
            uint bufferSize);

        #endregion

        /// <summary>
        /// IsMatch compares components by position, so this order must stay fixed or new
        /// identifiers stop matching stored ones. A placeholder hashes to a constant, so any two
        /// machines lacking the same source share that component.
        /// </summary>
        public static string Generate()
        {
            // v2:CPU:MOTHERBOARD:DISK:GUID (hashed components)
            string cpu = HashComponent(GetProcessorId());
            string baseboard = HashComponent(GetMotherboardUuid());
            string disk = HashComponent(GetSystemVolumeSerial());
            string guid = HashComponent(GetMachineGuid());

            return $"v2:{cpu}:{baseboard}:{disk}:{guid}";
        }

        /// <summary>
        /// Compares two v2 hardware fingerprints.
        /// </summary>
        /// <param name="storedHwid">License database string (e.g. "v2:A:B:C:D").</param>
        /// <param name="currentHwid">Computer's current hardware string.</param>
        /// <param name="minMatches">Minimum hardware bindings required to match (default is 3).</param>
        public static bool IsMatch(string storedHwid, string currentHwid, int minMatches = 3)
        {
            // A null or blank identifier on either side never matches.
            if (string.IsNullOrWhiteSpace(storedHwid) || string.IsNullOrWhiteSpace(currentHwid)) return false;

            // Uppercasing both sides makes the prefix and hex case irrelevant, so the lowercase
            // "v2:" produced by Generate compares as "V2:".
            storedHwid = storedHwid.Trim().ToUpperInvariant();
            currentHwid = currentHwid.Trim().ToUpperInvariant();

            // Exact string comparison
            if (string.Equals(storedHwid, currentHwid, StringComparison.OrdinalIgnoreCase)) return true;

            // V2 partial comparison (tolerates replaced hardware components)
            if (storedHwid.StartsWith("V2:", StringComparison.OrdinalIgnoreCase) && 
                currentHwid.StartsWith("V2:", StringComparison.OrdinalIgnoreCase))
            {
                string[] storedHardware = storedHwid.Split(':'); // ["V2", "CPU", "BOARD", "DISK", "GUID"]
                string[] currentHardware = currentHwid.Split(':'); // ["V2", "CPU_B", "BOARD_B", "DISK_B", "GUID_B"]

                // Only indexes 1 to 4 are counted, not the prefix. With the default of 3,
                // "V2:A:B:C:D" against "V2:A:B:X:D" gives 3 matches and returns true, while
                // "V2:A:X:Y:D" gives 2 and returns false.
                if (storedHardware.Length == 5 && currentHardware.Length == 5)
                {
                    int matchCount = 0;
                    for (int i = 1; i <= 4; i++)
                    {
                        if (string.Equals(storedHardware[i], currentHardware[i], StringComparison.OrdinalIgnoreCase))
                        {
                            matchCount++;
                        }
                    }
                    return matchCount >= minMatches;
                }
            }

            return false;
        }

        /// <summary>
        /// Hashes the trimmed UTF-8 input with SHA-256 and keeps only the first 8 bytes, giving 16
        /// uppercase hex characters with no colons, so the joined fingerprint always splits into
        /// five parts.
        /// </summary>
        private static string HashComponent(string raw)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(raw.Trim());
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(bytes);
                return BitConverter.ToString(hash, 0, 8).Replace("-", "").ToUpperInvariant();
            }
        }

        /// <summary>
        /// Falls back to "Unknown" if the machine name cannot be read.
        /// </summary>
        public static string GetMachineName()
        {
            try { return Environment.MachineName; }
            catch { return "Unknown"; }
        }

        /// <summary>
        /// Produces text such as the OS version string followed by "(64-bit)", or "Windows" if
        /// reading fails.
        /// </summary>
        public static string GetOsInfo()
        {
            try { return $"{Environment.OSVersion.VersionString} ({(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")})"; }
            catch { return "Windows"; }
        }

        #region Individual Hardware Component Retrievals

        /// <summary>
        /// Reads the first processor's key in the registry view matching the OS bitness and
        /// combines vendor, identifier and name. Any exception or a missing key yields the
        /// placeholder.
        /// </summary>
        private static string GetProcessorId()
        {
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey cpu = key.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                {
                    if (cpu != null)
                    {
                        string id = cpu.GetValue("Identifier") as string ?? "";
                        string vendor = cpu.GetValue("VendorIdentifier") as string ?? "";
                        string nameStr = cpu.GetValue("ProcessorNameString") as string ?? "";
                        string combined = (vendor + ":" + id + ":" + nameStr).Trim();
                        if (!string.IsNullOrWhiteSpace(combined))
                            return combined;
                    }
                }
            }
            catch { }
            return "NO-PROCESSOR-INFO";
        }

        /// <summary>
        /// Tries the raw SMBIOS table first, then registry BIOS values, then a fixed placeholder.
        /// Each stage is wrapped separately so a failure in one still lets the next run.
        /// </summary>
        private static string GetMotherboardUuid()
        {
            try
            {
                // Call 1: Get buffer size for SMBIOS ("RSMB")
                uint bufferSize = GetSystemFirmwareTable(0x52534D42, 0x00000000, IntPtr.Zero, 0);
                if (bufferSize > 0)
                {
                    byte[] buffer = new byte[bufferSize];
                    // The buffer is pinned so the garbage collector cannot move it while native
                    // code writes into it.
                    GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    try
                    {
                        uint actualSize = GetSystemFirmwareTable(0x52534D42, 0x00000000, handle.AddrOfPinnedObject(), bufferSize);
                        if (actualSize > 0)
                        {
                            // Loop through structures starting at offset 8
                            int offset = 8;
                            while (offset < buffer.Length - 4)
                            {
                                byte structType = buffer[offset];
                                byte structLength = buffer[offset + 1];

                                // Every structure header is 4 bytes (type, length, handle), so a
                                // shorter length means the data cannot be walked further and the
                                // scan stops.
                                if (structLength < 4) break; // Corrupted/EOF

                                if (structType == 1) // Type 1: System Information
                                {
                                    // Offset inside Type 1 structure:
                                    // 0x00: Type (1)
                                    // 0x01: Length
                                    // 0x02-0x03: Handle
                                    // 0x04: Manufacturer string index
                                    // 0x05: Product Name string index
                                    // 0x06: Version string index
                                    // 0x07: Serial Number string index
                                    // 0x08-0x17: UUID (16 bytes)
                                    // 0x18: Wake-up type
                                    
                                    if (offset + 24 <= buffer.Length && structLength >= 25)
                                    {
                                        byte[] uuidBytes = new byte[16];
                                        Array.Copy(buffer, offset + 8, uuidBytes, 0, 16);

                                        // Verify UUID is not zero or all 0xFF
                                        bool isZero = true, isFF = true;
                                        for (int i = 0; i < 16; i++)
                                        {
                                            if (uuidBytes[i] != 0x00) isZero = false;
                                            if (uuidBytes[i] != 0xFF) isFF = false;
                                        }

                                        if (!isZero && !isFF)
                                        {
                                            // Guid(byte[]) reads the first three fields as
                                            // little-endian, so the text form depends on that byte
                                            // order. It is uppercased to compare consistently.
                                            Guid parsedUuid = new Guid(uuidBytes);
                                            return parsedUuid.ToString().ToUpperInvariant();
                                        }
                                    }
                                }

                                // Move to next structure: skip formatted section + unstructured string section (terminated by double null)
                                offset += structLength;
                                // Skip strings until double-null (0x00 0x00)
                                while (offset < buffer.Length - 1 && (buffer[offset] != 0x00 || buffer[offset + 1] != 0x00))
                                {
                                    offset++;
                                }
                                // Example: a structure at offset 8 with length 25 ends its
                                // formatted part at 33. Strings "A\0B\0\0" occupy 33 to 37, the
                                // loop stops at 36 where two nulls meet, and the next structure
                                // starts at 38. With no strings the double null sits right at 33,
                                // giving 35.
                                offset += 2; // Advance past double null
                            }
                        }
                    }
                    finally
                    {
                        // Freed in finally so the pin is released even when parsing throws.
                        handle.Free();
                    }
                }
            }
            catch { }

            // Fallback: read registry BIOS SystemProductName / SystemManufacturer / BaseBoardProduct
            try
            {
                // Fallback combines manufacturer, product and baseboard names from the BIOS
                // registry key.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey bios = key.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    if (bios != null)
                    {
                        string product = bios.GetValue("SystemProductName") as string ?? "";
                        string vendor = bios.GetValue("SystemManufacturer") as string ?? "";
                        string board = bios.GetValue("BaseBoardProduct") as string ?? "";
                        string combined = (vendor + ":" + product + ":" + board).Trim();
                        if (!string.IsNullOrWhiteSpace(combined))
                            return combined;
                    }
                }
            }
            catch { }

            return "NO-MOTHERBOARD-UUID";
        }

        /// <summary>
        /// Takes the root of the drive holding the system directory, e.g. "C:\Windows\system32"
        /// gives "C:\". The trailing backslash is added because the API expects a root path ending
        /// in one.
        /// </summary>
        private static string GetSystemVolumeSerial()
        {
            try
            {
                string rootPath = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
                if (!rootPath.EndsWith("\\")) rootPath += "\\";

                if (GetVolumeInformation(rootPath, null, 0, out uint serialNumber, out _, out _, null, 0))
                {
                    // The serial is formatted as exactly 8 uppercase hex digits, e.g. 0x1A2B
                    // becomes "00001A2B".
                    return serialNumber.ToString("X8");
                }
            }
            catch { }
            return "NO-VOLUME-SERIAL";
        }

        private static string GetMachineGuid()
        {
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey crypt = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    // A missing Cryptography key or MachineGuid value gives null here, which falls
                    // through to the placeholder.
                    string guid = crypt?.GetValue("MachineGuid")?.ToString();
                    if (!string.IsNullOrWhiteSpace(guid))
                        return guid;
                }
            }
            catch { }
            return "NO-MACHINE-GUID";
        }

        #endregion
    }
}
