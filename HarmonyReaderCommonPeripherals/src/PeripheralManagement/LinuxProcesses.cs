/*
 * Runs an external program in a given working directory and returns its standard output with
 * trailing whitespace trimmed, or null when it cannot start or the token is cancelled. Both
 * streams are redirected, and the exit wait and the output read are each raced against
 * cancellation. Any started process is killed and disposed in the finally block. ExecuteNtpQ uses
 * this to ask ntpq whether a time peer is selected.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HarmonyCommon.Models;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement;

public static class LinuxProcesses<T>
{
    #region Logging Properties

    /// <summary>
    /// Log entries are tagged with the type argument T rather than this class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<T>();

    #endregion

    public static async Task<string> Execute(string path, string filename, string arguments,
        CancellationToken cancellationToken)
    {
        Process? process = null;
        var standardOutput = string.Empty;
        try
        {
            process = Process.Start(new ProcessStartInfo(filename, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = path
            });
            if (process != null)
            {
                // This task is the cancellation side of both WhenAny races below.
                var cancellationTask = Task.Run(async () => await cancellationToken, cancellationToken);

                // Both redirected streams are drained while the tool runs so it cannot block on a
                // full pipe.
                var readingTask = process.StandardOutput.ReadToEndAsync();
                _ = process.StandardError.ReadToEndAsync();

                // WaitForExit runs on a pool thread so the wait can be abandoned when cancellation
                // wins; errors from the wait are ignored.
                await Task.WhenAny(Task.Run(() =>
                {
                    try
                    {
                        process.WaitForExit();
                    }
                    catch (Exception)
                    {
                    }
                }, cancellationToken), cancellationTask);

                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // Standard error is drained but discarded, so only standard output is
                // returned.
                await Task.WhenAny(readingTask, cancellationTask);

                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                standardOutput = readingTask.Result.TrimEnd();
                return standardOutput;
            }

            return null;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Failed to execute {Path} {Filename} with arguments {Arguments}", path, filename, arguments);
            // If the failure came before any output was read, this is still the empty string.
            return standardOutput;
        }
        finally
        {
            process?.Kill();
            process?.Dispose();
        }
    }

    public static async Task<bool> ExecuteNtpQ(string path, CancellationToken cancellationToken)
    {
        var output = await Execute(path, "ntpq", "-p", cancellationToken);
        if (string.IsNullOrEmpty(output))
        {
            return false;
        }

        Log.Debug("NTPq output: {NtpQOutput}", output);
        // Blank lines are dropped first, so a trailing newline adds no extra frame.
        var frames = output.Split('\n').Where(s => s.Length > 0).ToArray();
        // The first two lines are the ntpq header and separator; a peer line starting with '*' is
        // the selected sync source, so a lone header gives false.
        return frames.Length > 2 && frames[2..].Any(l => l.StartsWith('*'));
    }
}
