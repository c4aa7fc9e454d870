using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PB2Decompiler.Tests
{
    /// <summary>
    /// Runs the built pb2dcmp.dll as a user does, in a temporary folder that holds copies of the
    /// sample modules.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("pb2dcmp").FullName;

        public ProgramTests()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Run(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = dir };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "pb2dcmp.dll"));
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.EndsWith("done" + Environment.NewLine, output);
                return output;
            }
        }

        [Theory]
        [InlineData("-h")]
        [InlineData("-help")]
        [InlineData()]
        public void HelpPrintsVersionAndUsage(params string[] args)
        {
            string output = Run(args);

            Assert.StartsWith("PB2Decompiler Command Line Tool. © 2026. Version 1.0" + Environment.NewLine, output);
            Assert.Contains("usage: pb2dcmp -[h|d] <source> [-o:<destination>]", output);
        }

        [Fact]
        public void OverwriteNoLeavesAnExistingProtoAlone()
        {
            string proto = Path.Combine(dir, "sample.proto");
            File.WriteAllText(proto, "old");

            Run("sample_pb2.py", "-w:n");
            Assert.Equal("old", File.ReadAllText(proto));
            Run(".", "-w:n");
            Assert.Equal("old", File.ReadAllText(proto));
            Assert.True(File.Exists(Path.Combine(dir, "other.proto")));

            Run("sample_pb2.py");
            Assert.Contains("message Outer {", File.ReadAllText(proto));
        }

        [Fact]
        public void MissingSourcePrintsAnError()
        {
            Assert.Contains("Could not find file", Run("missing_pb2.py"));
        }

        [Fact]
        public void OutputSpelledOtherwiseAsTheSourceIsRefused()
        {
            string module = Path.Combine(dir, "sample_pb2.py");
            string before = File.ReadAllText(module);

            Assert.Contains("Source and Destination are same file.", Run("sample_pb2.py", "-o:./sample_pb2.py"));
            Assert.Equal(before, File.ReadAllText(module));
        }

        [Theory]
        [InlineData("sample_oneline_pb2.py")]
        [InlineData("sample_quotes_pb2.py")]
        public void OtherModuleLayoutsGiveTheSameProto(string module)
        {
            Run("sample_pb2.py", "-o:plain.proto");
            Run(module, "-o:other.proto");

            Assert.Contains("message Outer {", File.ReadAllText(Path.Combine(dir, "plain.proto")));
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "plain.proto")), File.ReadAllText(Path.Combine(dir, "other.proto")));
        }
    }
}
