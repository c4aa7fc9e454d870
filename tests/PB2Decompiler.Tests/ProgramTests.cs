/*
 * Runs the built pb2dcmp.dll through the dotnet host, the way a user runs the tool. Each test gets
 * its own temporary folder: the constructor fills it with the Data modules and Dispose deletes it,
 * so tests can write .proto files without seeing each other's output. Run passes the arguments,
 * reads standard output, and requires exit code 0 and a final "done" line, even for runs that
 * report an error. Because of that, errors are checked as printed text. SampleProto is the full
 * expected output, compared by every test that produces sample.proto.
 */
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
        /// <summary>
        /// The initializer runs before the constructor body, so the folder already exists when the
        /// modules are copied into it. The prefix is followed by a random part, which keeps
        /// concurrent tests apart.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("pb2dcmp").FullName;

        public ProgramTests()
        {
            // The copies let the tool write its .proto files next to them instead of into the
            // build output.
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the generated protos and any subfolders a test
            // made, such as out or new/protos.
            Directory.Delete(dir, true);
        }

        string Run(params string[] args)
        {
            // With the working directory set to the temporary folder, relative arguments such as
            // "sample_pb2.py", "." and "-o:out" resolve inside it. Only standard output is
            // captured.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = dir };
            // The dll path must be the host's first argument; each ArgumentList entry is passed as
            // one argument without manual quoting.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "pb2dcmp.dll"));
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                // Every run, error or not, must end with this line, so a crash that prints a stack
                // trace still fails here.
                Assert.EndsWith("done" + Environment.NewLine, output);
                return output;
            }
        }

        /// <summary>
        /// Help appears for both spellings of the switch and for no arguments at all; the empty
        /// InlineData gives an empty params array.
        /// </summary>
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

            // With -w:n an existing sample.proto is left untouched, both for a single module and
            // for a folder run.
            Run("sample_pb2.py", "-w:n");
            Assert.Equal("old", File.ReadAllText(proto));
            Run(".", "-w:n");
            Assert.Equal("old", File.ReadAllText(proto));
            // In the folder run, modules whose proto does not exist yet are still written.
            Assert.True(File.Exists(Path.Combine(dir, "other.proto")));

            // Without -w the existing file is overwritten.
            Run("sample_pb2.py");
            Assert.Contains("message Outer {", File.ReadAllText(proto));
        }

        [Fact]
        public void MissingSourcePrintsAnError()
        {
            // A missing source is reported as text while the exit code stays 0.
            Assert.Contains("Could not find file", Run("missing_pb2.py"));
        }

        [Fact]
        public void OutputSpelledOtherwiseAsTheSourceIsRefused()
        {
            string module = Path.Combine(dir, "sample_pb2.py");
            string before = File.ReadAllText(module);

            // "./sample_pb2.py" is spelled differently but names the same file as the source, so
            // the tool must compare resolved paths and refuse, leaving the module unchanged.
            Assert.Contains("Source and Destination are same file.", Run("sample_pb2.py", "-o:./sample_pb2.py"));
            Assert.Equal(before, File.ReadAllText(module));
        }

        [Theory]
        [InlineData("sample_oneline_pb2.py")]
        [InlineData("sample_quotes_pb2.py")]
        public void OtherModuleLayoutsGiveTheSameProto(string module)
        {
            // A one-line layout and a different quoting style must give output identical to
            // SampleProto, character for character.
            Run(module);
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "sample.proto")));
        }

        /// <summary>
        /// In this raw string the indentation of the closing quotes is stripped from every line,
        /// and the empty line before them gives the trailing newline. Integer defaults get a hex
        /// comment padded to the type's width: 255 as uint32 is 0x000000ff with 8 digits, and 1000
        /// as uint64 is 0x00000000000003e8 with 16. The custom option is written in parentheses.
        /// The "// source: " line keeps its trailing space.
        /// </summary>
        const string SampleProto = """
            // THIS FILE WAS RESTORED USING PYTHON SOURCE CODE AND MAY CONTAIN ERRORS.
            // source: 
            
            // sample.proto
            
            syntax = "proto2";
            
            package sample.pkg;
            
            import "google/protobuf/descriptor.proto";
            
            extend .google.protobuf.FieldOptions {
                optional bool persist_for_new_game = 50000;
                optional bool persist_for_cloned_sim = 50001;
            }
            
            option java_package = "com.example.sample";
            option java_outer_classname = "SampleProtos";
            
            enum Color {
                RED = 0;
                GREEN = 1;
            }
            
            message Outer {
                enum Kind {
                    SMALL = 1;
                    LARGE = 2;
                }
                message Inner {
                    optional string text = 1;
                }
            
                required string name = 1;
                optional .sample.pkg.Outer.Kind kind = 2 [default = LARGE];
                repeated .sample.pkg.Outer.Inner items = 3;
                repeated int32 values = 4 [packed = true];
                // default = 0x000000ff
                optional uint32 small = 5 [default = 255];
                // default = 0x00000000000003e8
                optional uint64 big = 6 [default = 1000];
                optional bool saved = 7 [(persist_for_new_game) = true];
                optional .sample.pkg.Color color = 8;
            
                extend .sample.pkg.Outer {
                    optional int32 level = 100;
                }
            
                extensions 100 to 199;
            }
            
            message Open {
            
                extensions 1000 to max;
            }

            """;

        [Theory]
        [InlineData("sample_pb2.py")]
        [InlineData("-d", "sample_pb2.py")]
        [InlineData("-decompile", "sample_pb2.py")]
        public void DecompileWritesTheProtoBesideTheModule(params string[] args)
        {
            Assert.Contains("sample_pb2.py  -  decompiled", Run(args));
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "sample.proto")));
        }

        [Fact]
        public void OutputGoesIntoAFolderOrToAFile()
        {
            // The folder must exist so that "-o:out" is taken as a directory and the file is named
            // after the module. A path ending in a file name is used as given.
            Directory.CreateDirectory(Path.Combine(dir, "out"));

            Run("sample_pb2.py", "-o:out");
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "out", "sample.proto")));
            Run("sample_pb2.py", "-o:out/named.proto");
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "out", "named.proto")));
        }

        [Fact]
        public void DecompileFolderWritesEveryModule()
        {
            // The broken module is reported as an error, while the rest of the folder is still
            // converted and the run ends normally.
            File.WriteAllText(Path.Combine(dir, "broken_pb2.py"), "DESCRIPTOR = None\n");

            string output = Run(".");
            Assert.Contains("[done] sample_pb2.py", output);
            Assert.Contains("[done] other_pb2.py", output);
            Assert.Contains("[error] broken_pb2.py", output);
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "sample.proto")));
            // Another module that refers to sample's types gets an import of the generated
            // sample.proto.
            Assert.Contains("import \"sample.proto\";", File.ReadAllText(Path.Combine(dir, "other.proto")));

            // new/protos does not exist beforehand, so the tool must create both levels.
            Run(".", "-o:new/protos");
            Assert.Equal(SampleProto, File.ReadAllText(Path.Combine(dir, "new", "protos", "sample.proto")));
            Assert.Contains("message Holder {", File.ReadAllText(Path.Combine(dir, "new", "protos", "other.proto")));
        }

        /// <summary>
        /// The cases are -d with no source, -o with no value and -w with an unknown value.
        /// </summary>
        [Theory]
        [InlineData("Error: no source defined", "-d")]
        [InlineData("Invalid parameter. -o", "-o", "sample_pb2.py")]
        [InlineData("Invalid parameter. -w", "-w:x", "sample_pb2.py")]
        public void SwitchErrorsArePrinted(string message, params string[] args)
        {
            Assert.Contains(message, Run(args));
            // A switch error must stop the run before any proto is written.
            Assert.False(File.Exists(Path.Combine(dir, "sample.proto")));
        }
    }
}
