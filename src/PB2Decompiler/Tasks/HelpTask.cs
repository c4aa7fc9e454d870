/*
 * Prints the fixed usage text to the console. The Params argument is ignored, which lets Program
 * call Execute() with no argument for -h and for an empty command line.
 */
using System;

namespace PB2Decompiler.Tasks
{
    sealed class HelpTask
    {
        private HelpTask(Params p) { }

        public static void Execute(Params p = null)
        {
            Console.WriteLine(@"usage: pb2dcmp -[h|d] <source> [-o:<destination>]


-d[ecompile] (default)     Decompile all _pd2.py files from a directory or from the specified file.
<source>                   Source path. Supports directory and file.

-o:<destination>           Path to destination output. Supports folder or file.

-h[elp]                    Show this help.
");
        }
    }
}
