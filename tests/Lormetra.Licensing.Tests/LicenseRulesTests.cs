/*
 * Covers two rules that run without a server. The first is the v2 hardware-id comparison, which
 * accepts a drifted id when enough of its four parts still match but needs an exact match for
 * other formats. The second is the mapping of error codes and messages to Russian and English
 * text.
 */
using Lormetra.Licensing;
using Lormetra.Licensing.Localization;

namespace Lormetra.Licensing.Tests;

public sealed class LicenseRulesTests
{
    /// <summary>
    /// A v2 id: the version followed by four parts, compared part by part.
    /// </summary>
    private const string Stored = "v2:AAAA:BBBB:CCCC:DDDD";

    [Theory]
    [InlineData("v2:AAAA:BBBB:CCCC:DDDD", true)]
    [InlineData(" V2:aaaa:bbbb:cccc:dddd ", true)]   // case and spaces ignored
    [InlineData("v2:AAAA:BBBB:CCCC:XXXX", true)]     // one part replaced: 3 of 4 still match
    [InlineData("v2:XXXX:BBBB:CCCC:XXXX", false)]    // two parts replaced
    [InlineData("v2:AAAA:BBBB:CCCC", false)]         // wrong shape
    [InlineData("v1:AAAA:BBBB:CCCC:XXXX", false)]    // not v2: exact match only
    [InlineData("", false)]
    public void Hardware_id_matches_on_three_of_four_parts(string current, bool match)
    {
        // With a threshold of 3, "XXXX" in one part leaves 3 equal parts and matches, while two
        // replaced parts leave 2 and fail.
        Assert.Equal(match, HardwareFingerprint.IsMatch(Stored, current, 3));
    }

    [Fact]
    public void This_machine_has_a_stable_v2_hardware_id()
    {
        var id = HardwareFingerprint.Generate();
        // "v2" followed by exactly four parts of 16 uppercase hex digits.
        Assert.Matches("^v2(:[0-9A-F]{16}){4}$", id);
        // Two Generate calls must match under the default threshold.
        Assert.True(HardwareFingerprint.IsMatch(id, HardwareFingerprint.Generate()));
    }

    [Theory]
    [InlineData("DEVICE_LIMIT_EXCEEDED", null, "Превышен лимит устройств. Деактивируйте лицензию на другом ПК.", "Device limit exceeded. Deactivate the license on another PC.")]
    [InlineData("ACTIVATE_FAILED", null, "Не удалось активировать лицензию.", "Failed to activate license.")]
    [InlineData("NETWORK_ERROR", "Network error: Connection refused", "Нет связи с сервером: Connection refused", "Network error: Connection refused")]
    [InlineData("NETWORK_ERROR", " ", "Нет связи с сервером лицензий.", "No connection to license server.")]
    [InlineData("CLIENT_ERROR", "Client error: bad json", "Ошибка клиента: bad json", "Client error: bad json")]
    [InlineData("UNKNOWN_ERROR", "HTTP 503", "HTTP 503", "HTTP 503")]
    [InlineData(null, null, "Неизвестная ошибка.", "An unknown error occurred.")]
    [InlineData(null, "Ошибка клиента: x", "Ошибка клиента: x", "Client error: x")]
    [InlineData(null, "Ошибка деактивации", "Ошибка деактивации", "Failed to deactivate license.")]
    public void Error_codes_map_to_russian_and_english_text(string? code, string? message, string russian, string english)
    {
        // Per the rows, a known prefix such as "Network error: " is cut and the rest kept. A blank
        // message falls back to the generic text, and UNKNOWN_ERROR passes its message through.
        Assert.Equal(russian, LicenseStrings.FormatError(code, message, useRussian: true));
        Assert.Equal(english, LicenseStrings.FormatError(code, message, useRussian: false));
    }
}
