namespace Lormetra.Licensing
{
    /// <summary>
    /// Запрос активации лицензии. Первый шаг для нового ключа.
    /// HardwareId — отпечаток железа, сформированный HardwareFingerprint.Generate().
    /// MachineName и OsInfo описывают устройство.
    /// PluginVersion — опциональное поле.
    /// </summary>
    public sealed class ActivateRequest
    {
        /// <summary>
        /// Normalised by the caller before sending: LicenseManager trims and upper-cases the key,
        /// so "ab-12 " goes out as "AB-12".
        /// </summary>
        public string LicenseKey { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        /// <summary>
        /// Must be the same fingerprint used for validation and deactivation, or the server sees a
        /// different device.
        /// </summary>
        public string HardwareId { get; set; } = string.Empty;
        public string? MachineName { get; set; }
        public string? OsInfo { get; set; }
        /// <summary>Версия клиента (AssemblyVersion плагина). Опционально.</summary>
        public string? PluginVersion { get; set; }
    }

    /// <summary>
    /// Запрос фоновой проверки существующей лицензии.
    /// </summary>
    public sealed class ValidateRequest
    {
        /// <summary>
        /// All three fields default to empty rather than null, so the body always carries them.
        /// </summary>
        public string LicenseKey { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string HardwareId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Запрос деактивации текущего устройства.
    /// </summary>
    public sealed class DeactivateRequest
    {
        public string LicenseKey { get; set; } = string.Empty;
        public string HardwareId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Запрос удаления одного устройства из списка активированных слотов.
    /// В отличие от DeactivateRequest (текущее устройство),
    /// удаляет конкретный slot по ActivationId.
    /// </summary>
    public sealed class DeactivateDeviceRequest
    {
        public string LicenseKey { get; set; } = string.Empty;
        /// <summary>
        /// Identifies one slot, so a device other than this one can be freed.
        /// </summary>
        public string ActivationId { get; set; } = string.Empty;
    }
}
