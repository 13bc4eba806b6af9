/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns 64 uppercase hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lormetra.WhatsChanged.Core;

internal static class HashHelper
{
    public static string Sha256Hex(string input)
    {
        var bytes = Encoding.UTF8.GetBytes(input);
        return Convert.ToHexString(SHA256.HashData(bytes));
    }
}
