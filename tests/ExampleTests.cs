/*
 * Runs the built example as separate dotnet processes and checks what each one prints. StartFirst
 * waits for the primary line, and Close ends a process by closing its standard input and collects
 * its remaining output. Within bounds every read to ten seconds, so a hung process fails the test
 * instead of blocking it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace ApplicationServices.Tests
{
    // The example holds one fixed named Mutex, so these tests run one after another in their own processes.
    public class ExampleTests
    {
        [Fact]
        public void FirstStartIsPrimaryAndEndsWithItsMainForm()
        {
            Process first = ExampleTests.StartFirst("");
            // Nothing follows the primary line. Closing input makes ReadLine return null, the form
            // handler returns and the process exits with code 0.
            Assert.Equal("", ExampleTests.Close(first));
        }

        [Fact]
        public void LaterStartsSendTheirWordsToTheFirstInOrder()
        {
            Process first = ExampleTests.StartFirst("");
            // A later start prints nothing of its own and exits by itself, so Close has no form to
            // end. Its two words arrive at the first process as one message.
            Assert.Equal("", ExampleTests.Close(ExampleTests.Start("hello world")));
            Assert.Equal("", ExampleTests.Close(ExampleTests.Start("again")));
            Assert.Equal("Received: hello world", ExampleTests.Within(first.StandardOutput.ReadLineAsync()));
            Assert.Equal("Received: again", ExampleTests.Within(first.StandardOutput.ReadLineAsync()));
            Assert.Equal("", ExampleTests.Close(first));
        }

        [Fact]
        public void LaterBackgroundStartSendsToTheFirstBackgroundInstance()
        {
            Process first = ExampleTests.StartFirst("--background");
            Assert.Equal("", ExampleTests.Close(ExampleTests.Start("--background hello")));
            Assert.Equal("Received: hello", ExampleTests.Within(first.StandardOutput.ReadLineAsync()));
            Assert.Equal("", ExampleTests.Close(first));
        }

        [Fact]
        public void LaterStartWithNewWindowOpensItsOwnAndSendsNothing()
        {
            Process first = ExampleTests.StartFirst("");
            // With --new-window the start gets its own form and reports that it is not primary.
            // Its word hello never reaches the first process, whose next line is the later
            // "after".
            Assert.Equal("Primary instance: False" + Environment.NewLine, ExampleTests.Close(ExampleTests.Start("--new-window hello")));
            Assert.Equal("", ExampleTests.Close(ExampleTests.Start("after")));
            Assert.Equal("Received: after", ExampleTests.Within(first.StandardOutput.ReadLineAsync()));
            Assert.Equal("", ExampleTests.Close(first));
        }

        private static Process Start(string arguments)
        {
            // Runs from the test output directory, where Example.dll must be. Both streams are
            // redirected so the test can read the output and end the form by closing input.
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "Example.dll " + arguments);
            startInfo.WorkingDirectory = AppContext.BaseDirectory;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo);
        }

        private static Process StartFirst(string arguments)
        {
            Process first = ExampleTests.Start(arguments);
            Assert.Equal("Primary instance: True", ExampleTests.Within(first.StandardOutput.ReadLineAsync()));
            return first;
        }

        // Closes the process's main form, if it has one, and gives what it printed until it ended.
        private static string Close(Process process)
        {
            // Closing input lets a waiting Console.ReadLine return null. A process without a form
            // has already finished or finishes on its own.
            process.StandardInput.Close();
            string rest = ExampleTests.Within(process.StandardOutput.ReadToEndAsync());
            Assert.True(process.WaitForExit(10000));
            Assert.Equal(0, process.ExitCode);
            return rest;
        }

        private static string Within(Task<string> output)
        {
            // Wait returns false after ten seconds instead of throwing, and the assertion turns
            // that into a failure with this message.
            Assert.True(output.Wait(10000), "the example printed nothing in time");
            return output.Result;
        }
    }
}
