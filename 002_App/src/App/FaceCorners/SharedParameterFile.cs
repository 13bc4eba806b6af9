using System;
using System.IO;

namespace App.FaceCorners
{
    /// <summary>
    /// The add-in's own shared parameter file, from which its parameters are bound: a file of the
    /// parameter group's name in the user's application data folder.
    /// </summary>
    internal static class SharedParameterFile
    {
        public static string GetPath() => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SegmentParameters.GroupName,
            SegmentParameters.GroupName + ".SharedParameters.txt");

        public static bool Exists() => File.Exists(GetPath());

        /// <summary>Creates the file (empty) when it is missing, so the host can open it.</summary>
        public static void EnsureCurrent()
        {
            string path = GetPath();
            if (File.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, string.Empty);
        }
    }
}
