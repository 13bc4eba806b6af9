/*
 * Drives AiAgentConnection against a shell script written in place of the adapter, then checks the
 * status it parses and the notice AgentModeTexts builds from it. Each test writes the script into
 * its own temp folder and points the connection's adapter locations at that folder. The script
 * first records its arguments to an "args" file and then runs the given body, so a test can check
 * both the command line used and how the reply was read. Dispose deletes the folder and everything
 * in it.
 */
using Lormetra.Mcp.Connect;

namespace Lormetra.Mcp.Tests;

/// <summary>
/// The Agent Mode button's switch without its WPF parts: AiAgentConnection runs the adapter's CLI
/// through SystemProcessRunner (here a shell script in the adapter's place) and the notice is made
/// from what it answered.
/// </summary>
public sealed class AgentModeSwitchTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own adapter folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("lormetra-adapter").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private AiAgentConnection Adapter(string body, TimeSpan timeout)
    {
        var path = Path.Combine(_folder, AiAgentConnection.AdapterFileName);
        // The first script line writes every argument to the args file; body then supplies the
        // reply, the delay or the failure.
        File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(_folder, "args") + "\"\n" + body + "\n");
        // The runner can only start the script if it is executable. SetUnixFileMode and the
        // /bin/sh line tie these tests to a Unix host.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return new AiAgentConnection(new AiAgentConnectionOptions { AdapterLocations = [_folder], Timeout = timeout });
    }

    [Fact]
    public async Task Turning_on_registers_the_clients_and_asks_to_restart_a_running_one()
    {
        // One client is registered, changed and running, and the other is not installed. The
        // expected action asks only for the running client to restart.
        var connection = Adapter("""echo '{"cli":1,"adapterVersion":"1.2.0","agentMode":true,"clients":[{"client":"claudeCode","state":"registered","installed":true,"changed":true,"clientRunning":true},{"client":"antigravity","state":"notInstalled","installed":false}]}'""",
            TimeSpan.FromSeconds(20));

        var status = await connection.EnableAsync();

        // EnableAsync must call the adapter with "register --json". Trim drops the newline that
        // echo adds.
        Assert.Equal("register --json", File.ReadAllText(Path.Combine(_folder, "args")).Trim());
        Assert.Equal(AiAgentProblem.None, status.Problem);
        Assert.True(status.IsOn);
        Assert.Equal("1.2.0", status.AdapterVersion);
        var notice = AgentModeTexts.NoticeAfter(status, turningOn: true, russian: false);
        Assert.Equal(AgentModeNoticeKind.On, notice.Kind);
        Assert.Equal("Please restart Claude Code.", notice.Action);
    }

    [Fact]
    public async Task An_adapter_that_hangs_fails_or_answers_nonsense_is_a_problem_notice()
    {
        var started = DateTime.UtcNow;
        // A 300 ms timeout against a 30 s sleep must give Timeout. The 10 s bound shows the
        // process was not waited out.
        var hung = await Adapter("sleep 30", TimeSpan.FromMilliseconds(300)).DisableAsync();
        Assert.Equal(AiAgentProblem.Timeout, hung.Problem);
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(10));

        // Non-JSON output with exit code 2 gives Failed, and the message carries the exit code.
        var broken = await Adapter("echo 'not json'; exit 2", TimeSpan.FromSeconds(20)).GetStatusAsync();
        Assert.Equal(AiAgentProblem.Failed, broken.Problem);
        Assert.Contains("exit code 2", broken.Message);
        Assert.Equal(AgentModeNoticeKind.Error, AgentModeTexts.NoticeAfter(broken, turningOn: true, russian: false).Kind);

        // Well-formed JSON with an error field also gives Failed and not available, even though
        // the script exits with 0.
        var refused = await Adapter("""echo '{"cli":1,"error":"config locked","clients":[]}'""", TimeSpan.FromSeconds(20)).EnableAsync();
        Assert.Equal(AiAgentProblem.Failed, refused.Problem);
        Assert.False(refused.IsAvailable);
    }

    [Fact]
    public void The_flag_read_while_the_file_is_locked_is_read_again_once_it_is_free()
    {
        var flag = new AgentModeFile(Path.Combine(_folder, AgentModeFile.FileName));
        flag.Write(true, DateTimeOffset.Now);

        // While another handle holds the file with FileShare.None, IsEnabled returns false instead
        // of throwing. Once the handle is released, the same instance reads true again, so the
        // locked result is not kept.
        using (new FileStream(flag.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.False(flag.IsEnabled());

        Assert.True(flag.IsEnabled());
    }
}
