/*
 * Normalizes, compares and checks file paths. A blank path counts as no path, comparison ignores
 * case after resolving to a full path, and validation checks the extension before checking that
 * the file exists.
 */
namespace App.Segments
{
public static class FilePathValidator
{
 static readonly System.Collections.Generic.HashSet<string> AllowedExtensionSet=new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase){".dwg",".dxf",".rvt",".rfa",".txt"};
 public static System.Collections.Generic.IReadOnlyCollection<string> AllowedExtensions=>AllowedExtensionSet;
 /// <summary>
 /// Null or blank input maps to null, which PathsEqual treats as equal to another blank path.
 /// </summary>
 public static string NormalizePath(string path){if(path==null||string.IsNullOrWhiteSpace(path))return null;return System.IO.Path.GetFullPath(path.Trim());}
 public static bool PathsEqual(string first,string second){var firstPath=NormalizePath(first);var secondPath=NormalizePath(second);if(firstPath==null&&secondPath==null)return true;if(firstPath==null||secondPath==null)return false;return System.String.Equals(firstPath,secondPath,System.StringComparison.OrdinalIgnoreCase);}
 /// <summary>
 /// A blank path counts as Valid. A path with no extension yields an empty string, which is not in
 /// the set, so it is InvalidFormat.
 /// </summary>
 public static global::Core.FileValidationStatus ValidateFilePath(string path){if(string.IsNullOrWhiteSpace(path))return global::Core.FileValidationStatus.Valid;var extension=System.IO.Path.GetExtension(path);if(!AllowedExtensionSet.Contains(extension))return global::Core.FileValidationStatus.InvalidFormat;if(!System.IO.File.Exists(path))return global::Core.FileValidationStatus.FileNotFound;return global::Core.FileValidationStatus.Valid;}
}
}
