// Stand-in of the instrument SDK: firmware packages are files in a folder, one package a file,
// named by the file name without extension, each line a platform it supports.
using System;
using System.IO;
using System.Linq;

namespace OlympusNDT.Instrumentation.NET
{
    public static class IFirmwarePackageScanner
    {
        /// <summary>
        /// Reads the folder named by FIRMWARE_PACKAGES, else the firmware folder beside this
        /// assembly.
        /// </summary>
        public static IFirmwarePackageCollection GetFirmwarePackageCollection()
        {
            string folder = Environment.GetEnvironmentVariable("FIRMWARE_PACKAGES")
                ?? Path.Combine(Path.GetDirectoryName(typeof(IFirmwarePackageScanner).Assembly.Location), "firmware");
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            return new IFirmwarePackageCollection(files.Select(file => new IFirmwarePackage(
                Path.GetFileNameWithoutExtension(file),
                File.ReadAllLines(file).Select(line => line.Trim()).ToArray())).ToArray());
        }
    }

    public class IFirmwarePackageCollection : IDisposable
    {
        private readonly IFirmwarePackage[] _packages;

        internal IFirmwarePackageCollection(IFirmwarePackage[] packages)
        {
            this._packages = packages;
        }

        public uint GetCount() => (uint)this._packages.Length;

        public IFirmwarePackage GetFirmwarePackage(uint index) => this._packages[index];

        public void Dispose()
        {
        }
    }

    public class IFirmwarePackage : IDisposable
    {
        private readonly string _name;
        private readonly string[] _platforms;

        internal IFirmwarePackage(string name, string[] platforms)
        {
            this._name = name;
            this._platforms = platforms;
        }

        public string GetName() => this._name;

        public bool Support(IDeviceInfo.Platform platform) => this._platforms.Contains(platform.ToString());

        public void Dispose()
        {
        }
    }
}
