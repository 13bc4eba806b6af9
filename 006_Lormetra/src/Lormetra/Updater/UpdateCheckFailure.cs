namespace Lormetra.Updater
{
    /// <summary>
    /// Detail of a failed update check.
    /// </summary>
    public enum UpdateCheckFailure
    {
        /// <summary>No failure.</summary>
        None = 0,

        /// <summary>The network could not be reached.</summary>
        NoNetwork = 1,

        /// <summary>The fetch took too long.</summary>
        Timeout = 2,

        /// <summary>The server answered with an error status.</summary>
        HttpError = 3,

        /// <summary>The response body exceeded the size cap.</summary>
        TooLarge = 4,

        /// <summary>The manifest could not be parsed or validated.</summary>
        BadManifest = 5,

        /// <summary>The manifest URL was not usable.</summary>
        InvalidUrl = 6,

        /// <summary>Any other, unexpected error.</summary>
        Unexpected = 7,
    }
}
