/*
 * Computes MD5 digests of byte arrays, spans and streams, and each call creates and disposes its
 * own MD5 instance, so calls share no state. The Into variants hash first and then copy the
 * 16-byte digest into the caller's buffer.
 */
#pragma warning disable CS1591
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
namespace ServiceRegistration {
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal static class Md5Hash {
public static byte[] HashBytes(byte[] data) {
using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
return md5.ComputeHash(data);
}
}
public static byte[] HashStream(System.IO.Stream stream) {
using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
return md5.ComputeHash(stream);
}
}
/// <summary>
/// Hashing runs synchronously on the calling thread, and the token is checked only once, before the
/// stream is read.
/// </summary>
public static System.Threading.Tasks.ValueTask<byte[]> HashStreamAsync(System.IO.Stream stream,System.Threading.CancellationToken cancellationToken=default) {
cancellationToken.ThrowIfCancellationRequested();
using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
return new System.Threading.Tasks.ValueTask<byte[]>(md5.ComputeHash(stream));
}
}
/// <summary>
/// A destination shorter than 16 bytes makes CopyTo throw ArgumentException; otherwise this returns
/// 16.
/// </summary>
public static int HashStreamInto(System.IO.Stream stream,System.Span<byte> destination) {
byte[] hash=HashStream(stream);
hash.CopyTo(destination);
return hash.Length;
}
/// <summary>
/// The span is copied to a new array because this ComputeHash overload takes byte[].
/// </summary>
public static byte[] HashSpan(System.ReadOnlySpan<byte> data) {
using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
return md5.ComputeHash(data.ToArray());
}
}
public static System.Threading.Tasks.ValueTask<int> HashStreamIntoAsync(System.IO.Stream stream,System.Memory<byte> destination,System.Threading.CancellationToken cancellationToken=default) {
cancellationToken.ThrowIfCancellationRequested();
byte[] hash=HashStream(stream);
hash.CopyTo(destination);
return new System.Threading.Tasks.ValueTask<int>(hash.Length);
}
public static int HashSpanInto(System.ReadOnlySpan<byte> data,System.Span<byte> destination) {
byte[] hash=HashSpan(data);
hash.CopyTo(destination);
return hash.Length;
}
public static bool TryHashSpanInto(System.ReadOnlySpan<byte> data,System.Span<byte> destination,out int bytesWritten) {
using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
byte[] hash=md5.ComputeHash(data.ToArray());
// A destination under 16 bytes gives false with zero written instead of the exception HashSpanInto
// would throw.
if(destination.Length<hash.Length) {
bytesWritten=0;
return false;
}
hash.CopyTo(destination);
bytesWritten=hash.Length;
return true;
}
}
}
}
