/*
 * Starts each program as a separate `dotnet` process, captures everything it writes to standard
 * output, then counts its critical-section and collision lines. `Run` returns the output lines and
 * the exit code, and the two helpers count lines that match exactly. Each test checks one program
 * for entry order, entry counts, collisions or exit code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MutualExclusion.Tests
{
    /// <summary>
    /// Runs each program as its users do, as its own process, and reads what it prints. The tests
    /// share one class so that they run one after another.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Each program run gets two minutes.
        /// </summary>
        private const int TimeoutMilliseconds = 120000;

        private static (string[] Lines, int ExitCode) Run(string name, string arguments = null)
        {
            // With null arguments this runs the test folder's `{name}.dll`; any other arguments
            // replace that command entirely, so `name` then only labels the timeout message.
            var start = new ProcessStartInfo("dotnet", arguments ?? $"{name}.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(start);
            // Output is read asynchronously before waiting, so a full output pipe cannot stall the
            // child while the test waits for it.
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(TimeoutMilliseconds))
            {
                // Passing true ends the whole process tree, including anything the child started,
                // before the test fails.
                process.Kill(true);
                Assert.Fail($"{name} did not end within {TimeoutMilliseconds} ms");
            }
            process.WaitForExit();
            // Trimming '\r' lets exact line matches work with either line ending; a trailing
            // newline leaves an empty last line that no counter matches.
            return (output.Result.Split('\n').Select(line => line.TrimEnd('\r')).ToArray(), process.ExitCode);
        }

        /// <summary>
        /// The anchored pattern counts "12:Eskimo 1 is in the critical section" for eskimo 1 but
        /// never counts an "Eskimo 12" line as eskimo 1.
        /// </summary>
        private static int Entries(string[] lines, int eskimo) =>
            lines.Count(line => Regex.IsMatch(line, $"^\\d+:Eskimo {eskimo} is in the critical section$"));

        private static int Collisions(string[] lines) =>
            lines.Count(line => line == "OMG! We have collision!!!");

        [Fact]
        public void MutualExclusion1AlternatesStrictlyStartingWithEskimo1()
        {
            var (lines, exitCode) = Run("MutualExclusion1");

            var entries = lines.Where(line => line.Contains("is in the critical section"))
                .Select(line => Regex.Match(line, @"Eskimo (\d)").Groups[1].Value).ToArray();
            // Twenty entries are expected in the order 1,2,1,2 and so on, always starting with
            // eskimo 1.
            Assert.Equal(Enumerable.Range(0, 20).Select(i => i % 2 == 0 ? "1" : "2"), entries);
            Assert.Equal(0, Collisions(lines));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void MutualExclusion0CollidesAndEnds()
        {
            var (lines, _) = Run("MutualExclusion0");

            Assert.Equal(10, Entries(lines, 1));
            Assert.Equal(10, Entries(lines, 2));
            Assert.True(Collisions(lines) >= 1);
        }

        [Fact]
        public void MutualExclusion2CollidesAndThenEnds()
        {
            var (lines, exitCode) = Run("MutualExclusion2");

            Assert.True(Collisions(lines) >= 1);
            Assert.Equal(0, exitCode);
        }

        [Theory]
        [InlineData("Dekker", null)]
        [InlineData("Dekker", "run -c Release --project ../../../../004_Dekker/src")]
        [InlineData("MutualExclusion4", null)]
        public void LetsEachEskimoIn100TimesWithoutCollision(string name, string arguments)
        {
            var (lines, exitCode) = Run(name, arguments);

            Assert.Equal(100, Entries(lines, 1));
            Assert.Equal(100, Entries(lines, 2));
            Assert.Equal(0, Collisions(lines));
            Assert.Equal(0, exitCode);
        }
    }
}
