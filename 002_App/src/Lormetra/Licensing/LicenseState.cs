/*
 * Holds observable licensing state for UI binding: status, key, customer data, expiry and grace
 * dates, activation counts, devices and the latest error. ApplyFromToken, ApplyFromActivation and
 * ApplyFromValidation copy fields from an offline token payload or from server responses, while
 * SetExpired and SetNotActivated switch the status directly. Of these, only ApplyFromToken,
 * SetExpired and SetNotActivated set Status, and every Status change also notifies the three
 * derived flags. Errors are set and cleared separately and never change Status.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lormetra.Licensing
{
    // ── Состояние лицензии ────────────────────────────────────────────────────

    public sealed partial class LicenseState : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field generates a public property (Status, ProductId and so
        /// on) that raises PropertyChanged on change; set the property, not the field, or bindings
        /// miss the update.
        /// </summary>
        [ObservableProperty]
        private LicenseStatus _status = LicenseStatus.Unknown;

        [ObservableProperty]
        private string _productId = string.Empty;

        [ObservableProperty]
        private string? _licenseKey;

        [ObservableProperty]
        private string? _customerEmail;

        [ObservableProperty]
        private string? _tier;

        [ObservableProperty]
        private DateTimeOffset? _expiresAt;

        [ObservableProperty]
        private DateTimeOffset? _graceUntil;

        [ObservableProperty]
        private int _activationsUsed;

        [ObservableProperty]
        private int _maxActivations;

        [ObservableProperty]
        private int _daysLeft;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        [ObservableProperty]
        private bool _isBusy;

        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>Machine-readable код ошибки с сервера.</summary>
        [ObservableProperty]
        private string? _errorCode;

        /// <summary>Расширенные данные ошибки (в том числе устройства).</summary>
        [ObservableProperty]
        private ApiErrorDetails? _errorDetails;

        /// <summary>
        /// Most updates replace this collection with a new instance, while SetNotActivated clears
        /// the current one.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<DeviceInfo> _devices = new ObservableCollection<DeviceInfo>();

        /// <summary>Устанавливает состояние ошибки.</summary>
        public void SetError(string? errorCode, string? message = null, ApiErrorDetails? details = null)
        {
            ErrorCode = errorCode;
            ErrorMessage = message;
            ErrorDetails = details;

            // Devices is replaced only when the details carry a device list; otherwise the
            // previous list stays.
            if (details?.Devices != null)
            {
                Devices = new ObservableCollection<DeviceInfo>(details.Devices);
            }
        }

        /// <summary>Сбрасывает ошибку (но не меняет Status).</summary>
        public void ClearError()
        {
            ErrorCode = null;
            ErrorMessage = null;
            ErrorDetails = null;
        }

        public bool IsLicensed => Status == LicenseStatus.Trial || Status == LicenseStatus.Active;
        public bool IsTrial => Status == LicenseStatus.Trial;
        public bool IsSubscription => Status == LicenseStatus.Active;

        /// <summary>
        /// Generated hook that runs after Status changes; the three flags have no fields of their
        /// own, so without these calls bound views would not refresh them.
        /// </summary>
        partial void OnStatusChanged(LicenseStatus value)
        {
            OnPropertyChanged(nameof(IsLicensed));
            OnPropertyChanged(nameof(IsTrial));
            OnPropertyChanged(nameof(IsSubscription));
        }

        internal void ApplyFromToken(OfflineTokenPayload payload)
        {
            ProductId = payload.ProductId;
            LicenseKey = payload.LicenseKey;
            CustomerEmail = payload.CustomerEmail;
            Tier = payload.Tier;

            // With a positive MaxActivations, ActivationsUsed is raised to 1 only if it is not
            // already positive, so an earlier count is kept; otherwise both counts stay as they
            // were.
            if (payload.MaxActivations > 0)
            {
                MaxActivations = payload.MaxActivations;
                if (ActivationsUsed <= 0)
                    ActivationsUsed = 1;
            }

            // An unparseable date leaves the previous ExpiresAt unchanged, and the same holds for
            // GraceUntil below.
            if (DateTimeOffset.TryParse(payload.ExpiresAt, out var expiresAt))
                ExpiresAt = expiresAt;

            if (DateTimeOffset.TryParse(payload.GraceUntil, out var graceUntil))
                GraceUntil = graceUntil;

            // Days until GraceUntil, rounded up and clamped to 0..14: 3.2 days ahead gives 4, and
            // a past date gives a negative value that Math.Max turns into 0.
            DaysLeft = GraceUntil.HasValue
                ? Math.Min(14, Math.Max(0, (int)Math.Ceiling((GraceUntil.Value - DateTimeOffset.UtcNow).TotalDays)))
                : 0;

            // Only the exact string "trial" yields Trial; any other type, including null, yields
            // Active.
            Status = payload.Type == "trial" ? LicenseStatus.Trial : LicenseStatus.Active;
            ClearError();
            StatusMessage = Status == LicenseStatus.Trial
                ? $"Триальный период. Осталось дней: {DaysLeft}"
                : $"Подписка активна до {ExpiresAt:dd.MM.yyyy}";
        }

        /// <summary>
        /// Copies counts and strings as received, including zeros and nulls, and leaves Status,
        /// StatusMessage and DaysLeft unchanged.
        /// </summary>
        internal void ApplyFromActivation(ActivateResponse response)
        {
            LicenseKey = response.LicenseKey;
            CustomerEmail = response.CustomerEmail;
            Tier = response.Tier;
            ActivationsUsed = response.ActivationsUsed;
            MaxActivations = response.MaxActivations;

            if (response.Devices != null)
                Devices = new ObservableCollection<DeviceInfo>(response.Devices);

            if (DateTimeOffset.TryParse(response.ExpiresAt, out var expiresAt))
                ExpiresAt = expiresAt;

            if (DateTimeOffset.TryParse(response.GraceUntil, out var graceUntil))
                GraceUntil = graceUntil;
        }

        /// <summary>Обновляет состояние из ответа проверки лицензии.</summary>
        internal void ApplyFromValidation(ValidateResponse response)
        {
            // Null or empty values keep what is already stored, unlike ApplyFromActivation.
            if (!string.IsNullOrEmpty(response.LicenseKey))
                LicenseKey = response.LicenseKey;

            if (!string.IsNullOrEmpty(response.CustomerEmail))
                CustomerEmail = response.CustomerEmail;

            if (!string.IsNullOrEmpty(response.Tier))
                Tier = response.Tier;

            if (response.MaxActivations > 0)
            {
                MaxActivations = response.MaxActivations;
                // For example, ActivationsUsed 0 with MaxActivations 3 stores 1 of 3.
                ActivationsUsed = response.ActivationsUsed > 0 ? response.ActivationsUsed : 1;
            }

            if (response.Devices != null)
                Devices = new ObservableCollection<DeviceInfo>(response.Devices);

            if (DateTimeOffset.TryParse(response.ExpiresAt, out var expiresAt))
                ExpiresAt = expiresAt;

            if (DateTimeOffset.TryParse(response.GraceUntil, out var graceUntil))
                GraceUntil = graceUntil;
        }

        internal void SetExpired(string message)
        {
            Status = LicenseStatus.Expired;
            StatusMessage = message;
            DaysLeft = 0;
        }

        internal void SetNotActivated()
        {
            Status = LicenseStatus.NotActivated;
            StatusMessage = "Лицензия не активирована. Введите ключ или начните триал.";
            LicenseKey = null;
            CustomerEmail = null;
            DaysLeft = 0;
            // Clears in place, so views bound to the current instance see it empty; Tier, dates
            // and activation counts are not reset here.
            Devices.Clear();
        }
    }
}
