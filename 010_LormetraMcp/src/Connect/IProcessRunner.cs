/*
 * Abstraction for running an external program with arguments, a timeout and cancellation, yielding
 * a ProcessRunResult asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Connect;

internal interface IProcessRunner
{
    Task<ProcessRunResult> RunAsync(
        string fileName,
        string arguments,
        TimeSpan timeout,
        CancellationToken cancellationToken);
}
