/*
 * Two interface languages, with English as zero and therefore the default.
 */
namespace Lormetra.ModelGuard.Core.Localization;

public enum UiLanguage
{
    English = 0,
    Russian = 1
}
