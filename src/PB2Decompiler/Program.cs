using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace PB2Decompiler
{
    class Params
    {
        /// <summary>
        /// '\0' means no command has been chosen yet. A Params returned by ParseCommands never
        /// holds '\0' here, because parsing ends by falling back to 'd'.
        /// </summary>
        public char action = '\0';
        /// <summary>
        /// Taken from the first argument that is not consumed as a command or option. Environment
        /// variables in it are expanded once parsing is done.
        /// </summary>
        public string source;
        public bool source_is_archive = false;
        /// <summary>
        /// Comes only from "-o:&lt;value&gt;". An empty value ("-o:") is kept as an empty string,
        /// which ConvertFileTo and ConvertFolderTo treat the same as no output.
        /// </summary>
        public string output_path;
        public OverwriteMode overwrite = OverwriteMode.Undefined;
    }
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(GetVersion());
            // Arguments containing a space are wrapped in quotes in the echo, so the arguments -d
            // and my dir print as: command: -d "my dir".
            Console.WriteLine("command: " + String.Join(" ", from k in args select k.IndexOf(' ') != -1 ? "\"" + k + "\"" : k));
            Params p = ParseCommands(args);

            // A null result means help or an error message was already printed, so no task runs
            // and only "done" follows.
            if (p != null)
            {
                if (p.action == 'd')
                {
                    Tasks.DecompileTask.Execute(p);
                }
                else
                {
                    Console.WriteLine("Error: command '-{0}' is not implemented", p.action);
                }
            }

            Console.WriteLine("done");
        }

        /// <summary>
        /// Makes one pass over the arguments. A dashed argument is split at its first colon into a
        /// key and an optional value. Commands are matched only while no action is set. The options
        /// -o and -w are matched after that. Anything else fills source if it is still empty.
        /// Returns null after printing help or an error, and otherwise a Params with action set and
        /// paths expanded.
        /// </summary>
        static Params ParseCommands(params string[] args)
        {
            Params p = new Params();
            // Holds the keys that were applied. At the end its Count decides whether an empty
            // source shows help (nothing recognized) or prints "no source defined".
            List<string> parsed = new List<string>();

            string[][] definedcommands = {
                new[] {"h", "help"},
                new[] {"d", "decompile"}
            };
            
            foreach (var arg in args)
            {
                if (arg.Length > 0)
                {
                    if (arg.Length > 1 && arg[0] == '-')
                    {
                        // The split is limited to two parts, so a Windows path keeps its own
                        // colon: "-o:C:\out" gives t = ["-o", "C:\out"].
                        var t = arg.Split(new[] {':'}, 2);

                        if (parsed.IndexOf(t[0]) == -1)
                        {
                            //commands
                            if (p.action == '\0')
                            {
                                if (CheckParams(t, 1))
                                {
                                    int index = -1;
                                    switch (t[0].Substring(1))
                                    {
                                        case "h": case "help":
                                        {
                                            Tasks.HelpTask.Execute();
                                            return null;
                                        }
                                        case "d": case "decompile":
                                        {
                                            index = 1;
                                            break;
                                        }
                                    }

                                    if (index != -1)
                                    {
                                        p.action = definedcommands[index][0][0];
                                        parsed.AddRange(definedcommands[index]);
                                        continue;
                                    }
                                }
                                else return null;
                            }

                            // Reached both when a command already exists and when the key matched
                            // no command. A dashed key that matches no case here drops through to
                            // the source assignment below.
                            switch (t[0].Substring(1))
                            {
                                case "o":
                                {
                                    if (p.output_path == null)
                                    {
                                        // "-o" with no colon has only one part, so CheckParams
                                        // fails, an error is printed and parsing aborts with null.
                                        if (CheckParams(t, 2))
                                        {
                                            p.output_path = t[1];
                                            parsed.Add(t[0]);
                                            continue;
                                        }
                                        return null;
                                    }
                                    break;
                                }
                                case "w":
                                {
                                    // Only the first -w is applied, and any later -w is consumed
                                    // by the continue without effect. The value is matched without
                                    // regard to case: "-w", "-w:", "-w:y" and "-w:YES" give
                                    // Replace, "-w:n" and "-w:No" give Skip, and any other value
                                    // aborts with an error.
                                    if (p.overwrite == OverwriteMode.Undefined)
                                    {
                                        if (t.Length > 1)
                                        {
                                            switch (t[1].ToLowerInvariant())
                                            {
                                                case "n": case "no":
                                                    p.overwrite = OverwriteMode.Skip;
                                                    break;
                                                case "y": case "yes": case "":
                                                    p.overwrite = OverwriteMode.Replace;
                                                    break;
                                                default:
                                                    ErrorInvalidParameter(t[0]);
                                                    return null;
                                            }
                                        }
                                        else
                                        {
                                            p.overwrite = OverwriteMode.Replace;
                                        }
                                        parsed.Add(t[0]);
                                    }
                                    continue;
                                }
                            }
                        }
                    }

                    // The first argument that reaches this point becomes the source, and later
                    // ones are ignored.
                    if (p.source == null)
                    {
                        p.source = arg;
                    }
                }
            }

            if (p.action == '\0')
            {
                p.action = 'd';
            }

            if (String.IsNullOrEmpty(p.source))
            {
                // An empty argument list or one with only a source-less path shows usage, while
                // recognized options without a source are reported as an error.
                if (parsed.Count == 0)
                {                    
                    Tasks.HelpTask.Execute();
                }
                else
                {
                    Console.WriteLine("Error: no source defined");
                }
                return null;
            }

            if (!String.IsNullOrWhiteSpace(p.source))
            {
                try
                {
                    // Expands %NAME% references, for example "%TEMP%\protos". If expansion throws,
                    // the value is kept exactly as typed.
                    p.source = Environment.ExpandEnvironmentVariables(p.source);
                }
                catch { }
            }
            if (!String.IsNullOrWhiteSpace(p.output_path))
            {
                try
                {
                    p.output_path = Environment.ExpandEnvironmentVariables(p.output_path);
                }
                catch { }
            }

            return p;
        }

        /// <summary>
        /// Returns true when the split argument has at least count parts. Otherwise it prints an
        /// invalid-parameter message naming the key and returns false.
        /// </summary>
        static bool CheckParams(string[] arr, int count)
        {
            if (arr.Length >= count)
                return true;

            ErrorInvalidParameter(arr.Length > 0 ? arr[0] : "");
            return false;
        }

        static void ErrorInvalidParameter(string name)
        {
            Console.WriteLine("Invalid parameter. {0}", name);
        }

        static string GetVersion()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            string version = info.FileVersion;
            while (version.EndsWith(".0") && version.Count(k => k == '.') > 1)
            {
                version = version.Substring(0, version.Length - 2);
            }

            return String.Format("PB2Decompiler Command Line Tool. ©{1}. Version {0}", version, info.LegalCopyright.Substring(info.LegalCopyright.IndexOf('©') + 1));
        }
    }
}
