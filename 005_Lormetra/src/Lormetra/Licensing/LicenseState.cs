/*
 * Holds the license data shown to the user as observable properties, filled from a stored offline
 * token payload, an activation response or a validation response. ApplyFromToken is the only Apply
 * method that sets Status, DaysLeft and StatusMessage. The activation and validation variants copy
 * details and leave those three untouched. SetExpired and SetNotActivated change status without
 * touching dates or activation counts. The generated setters raise change notifications, and
 * Status also raises them for the three derived flags, so bound UI refreshes together.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lormetra.Licensing
{
    /// <summary>
    /// UI-facing observable state of the license. Bind from a menu/settings UI.
    /// </summary>
    public sealed partial class LicenseState : ObservableObject
    {
        /// <summary>
        /// Changing Status also notifies IsLicensed, IsTrial and IsSubscription, which have no
        /// backing fields and are computed from Status.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLicensed))]
        [NotifyPropertyChangedFor(nameof(IsTrial))]
        [NotifyPropertyChangedFor(nameof(IsSubscription))]
        private LicenseStatus _status = LicenseStatus.Unknown;
        [ObservableProperty] private string _productId = string.Empty;
        [ObservableProperty] private string _licenseKey;
        [ObservableProperty] private string _customerEmail;
        [ObservableProperty] private string _tier;
        [ObservableProperty] private DateTimeOffset? _expiresAt;
        [ObservableProperty] private DateTimeOffset? _graceUntil;
        [ObservableProperty] private int _activationsUsed;
        [ObservableProperty] private int _maxActivations;
        [ObservableProperty] private int _daysLeft;
        [ObservableProperty] private bool _isBusy;
        [ObservableProperty] private string _statusMessage = string.Empty;
        [ObservableProperty] private string _errorMessage;
        [ObservableProperty] private string _errorCode;

        /// <summary>
        /// Neither this nor ClearError touches Status, so an error can be shown alongside any
        /// license state.
        /// </summary>
        public void SetError(string errorCode, string message)
        {
            ErrorCode = errorCode;
            ErrorMessage = message;
        }

        public void ClearError()
        {
            ErrorCode = null;
            ErrorMessage = null;
        }

        /// <summary>
        /// Trial and Active both count as licensed; any other status does not.
        /// </summary>
        public bool IsLicensed
        {
            get { return Status == LicenseStatus.Trial || Status == LicenseStatus.Active; }
        }

        public bool IsTrial
        {
            get { return Status == LicenseStatus.Trial; }
        }

        public bool IsSubscription
        {
            get { return Status == LicenseStatus.Active; }
        }

        internal void ApplyFromToken(OfflineTokenPayload payload)
        {
            ProductId = payload.ProductId;
            LicenseKey = payload.LicenseKey;
            CustomerEmail = payload.CustomerEmail;
            Tier = payload.Tier;
            // A MaxActivations of zero or less leaves both counts at their previous values.
            // Otherwise ActivationsUsed is set to 1 rather than read from the payload.
            if (payload.MaxActivations > 0)
            {
                MaxActivations = payload.MaxActivations;
                ActivationsUsed = 1;
            }

            DateTimeOffset expiresAt;
            // A null or unparsable date keeps the earlier ExpiresAt instead of clearing it;
            // GraceUntil below behaves the same way.
            if (DateTimeOffset.TryParse(payload.ExpiresAt, out expiresAt))
            {
                ExpiresAt = expiresAt;
            }

            DateTimeOffset graceUntil;
            if (DateTimeOffset.TryParse(payload.GraceUntil, out graceUntil))
            {
                GraceUntil = graceUntil;
            }

            // Remaining days are rounded up and clamped to 0..14. For example, 2.1 days left gives
            // 3, a past GraceUntil gives 0 and 20 days gives 14. With no GraceUntil the result is
            // 0.
            DaysLeft = GraceUntil.HasValue
                ? Math.Min(14, Math.Max(0, (int)Math.Ceiling((GraceUntil.Value - DateTimeOffset.UtcNow).TotalDays)))
                : 0;
            // Any Type other than exactly "trial" is treated as an active subscription.
            Status = payload.Type == "trial" ? LicenseStatus.Trial : LicenseStatus.Active;
            ClearError();
            // The trial message shows DaysLeft; otherwise it shows ExpiresAt as dd.MM.yyyy, and a
            // null ExpiresAt formats as an empty string.
            StatusMessage = Status == LicenseStatus.Trial
                ? string.Format("Триальный период. Осталось дней: {0}", DaysLeft)
                : string.Format("Подписка активна до {0:dd.MM.yyyy}", ExpiresAt);
        }

        /// <summary>
        /// Copies strings and counts unconditionally, so nulls or zeros in the response overwrite
        /// existing values; only the two dates change just when they parse.
        /// </summary>
        internal void ApplyFromActivation(ActivateResponse response)
        {
            LicenseKey = response.LicenseKey;
            CustomerEmail = response.CustomerEmail;
            Tier = response.Tier;
            ActivationsUsed = response.ActivationsUsed;
            MaxActivations = response.MaxActivations;

            DateTimeOffset expiresAt;
            if (DateTimeOffset.TryParse(response.ExpiresAt, out expiresAt))
            {
                ExpiresAt = expiresAt;
            }

            DateTimeOffset graceUntil;
            if (DateTimeOffset.TryParse(response.GraceUntil, out graceUntil))
            {
                GraceUntil = graceUntil;
            }
        }

        internal void ApplyFromValidation(ValidateResponse response)
        {
            // Unlike activation, null or empty strings keep the previous value, so a partial
            // validation response does not erase known details.
            if (!string.IsNullOrEmpty(response.LicenseKey))
            {
                LicenseKey = response.LicenseKey;
            }

            if (!string.IsNullOrEmpty(response.CustomerEmail))
            {
                CustomerEmail = response.CustomerEmail;
            }

            if (!string.IsNullOrEmpty(response.Tier))
            {
                Tier = response.Tier;
            }

            if (response.MaxActivations > 0)
            {
                MaxActivations = response.MaxActivations;
                // A used count of zero or less becomes 1 whenever a positive maximum is given.
                ActivationsUsed = response.ActivationsUsed > 0 ? response.ActivationsUsed : 1;
            }

            DateTimeOffset expiresAt;
            if (DateTimeOffset.TryParse(response.ExpiresAt, out expiresAt))
            {
                ExpiresAt = expiresAt;
            }

            DateTimeOffset graceUntil;
            if (DateTimeOffset.TryParse(response.GraceUntil, out graceUntil))
            {
                GraceUntil = graceUntil;
            }
        }

        /// <summary>
        /// Only status, message and DaysLeft change; key, dates and counts stay for display.
        /// </summary>
        internal void SetExpired(string message)
        {
            Status = LicenseStatus.Expired;
            StatusMessage = message;
            DaysLeft = 0;
        }

        /// <summary>
        /// Clears key and email but keeps ProductId, Tier, dates and counts.
        /// </summary>
        internal void SetNotActivated()
        {
            Status = LicenseStatus.NotActivated;
            StatusMessage = "Лицензия не активирована. Введите ключ или начните триал.";
            LicenseKey = null;
            CustomerEmail = null;
            DaysLeft = 0;
        }
    }
}
