/*
 * Three enforcement levels per policy; Disabled is zero and the default.
 */
namespace Lormetra.ModelGuard.Core.Configuration;

public enum PolicyMode
{
    Disabled = 0,
    Justify = 1,
    StrictBlock = 2
}
