/*
 * Turns Python protobuf modules (*_pb2.py) back into .proto source text. Each module is read by
 * ProtoDeserializer into a ProtoFile. ResolveReferences then links its imports by loading sibling
 * modules from the same directory. Proto2CodeGenerator renders the text and WriteProto writes it.
 * The dictionary passed through ResolveReferences, keyed by proto file name, both marks files
 * already visited and supplies already-loaded imports. Failures are printed to the console rather
 * than thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ProtoCodeGenerator.Deserializer;
using ProtoCodeGenerator.CodeGenerator;
using ProtoCodeGenerator.ProtoData;

namespace PB2Decompiler.Tasks
{
    static class Converter
    {
        /// <summary>
        /// Converts one module. When output is empty the result goes next to the source. When
        /// output is an existing folder the result goes inside it. Any other output value is used
        /// as the file path. Every exception, including the same-file check, ends up as a printed
        /// message.
        /// </summary>
        public static void ConvertFileTo(string path, string output = null, bool overwrite = true)
        {
            try
            {
                // The full paths are compared, so a different spelling of the same path is caught.
                if (!String.IsNullOrEmpty(output) && Path.GetFullPath(output) == Path.GetFullPath(path))
                {
                    throw new Exception("Source and Destination are same file.");
                }

                ProtoFile protofile = ProtoDeserializer.Deserialize(ProtoDeserializer.DeserializeFrom(path)); 
                Console.WriteLine(Path.GetFileName(path) + "  -  decompiled");

                if (protofile != null)
                {
                    Dictionary<string, ProtoFile> map = new Dictionary<string, ProtoFile>();
                    // The map starts empty for each call, so every import is loaded from the
                    // source file's directory.
                    ResolveReferences(Path.GetDirectoryName(path), protofile, map);

                    if (String.IsNullOrEmpty(output))
                    {
                        // For example, source "C:\m\a_pb2.py" with protofile.Name "a.proto" gives
                        // output "C:\m\a.proto".
                        output = Path.Combine(Path.GetDirectoryName(path), protofile.Name);
                    }
                    else if (Directory.Exists(output))
                    {
                        output = Path.Combine(output, protofile.Name);
                    }

                    WriteProto(output, protofile, overwrite);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static void ConvertFolderTo(string path, string output = null, bool overwrite = true)
        {
            // Only the top level of the folder is searched, and only names ending in "_pb2.py".
            var files = Directory.EnumerateFiles(path, "*_pb2.py", SearchOption.TopDirectoryOnly);
            Dictionary<string, ProtoFile> proto_files = new Dictionary<string, ProtoFile>(50);

            foreach (var file in files)
            {
                try
                {
                    ProtoFile protofile = ProtoDeserializer.Deserialize(ProtoDeserializer.DeserializeFrom(file));
                    // Modules are keyed by the proto name they declare, not by file name. A later
                    // module declaring the same name replaces the earlier one. A module that fails
                    // to deserialize is reported and left out.
                    proto_files[protofile.Name] = protofile;
                    Console.WriteLine("[done] " + Path.GetFileName(file));
                }
                catch (Exception e)
                {
                    Console.WriteLine("[error] " + Path.GetFileName(file));
                    Console.WriteLine(e.Message);
                }
            }

            if (proto_files.Count > 0)
            {
                try
                {
                    if (String.IsNullOrEmpty(output))
                    {
                        // Without an output the .proto files are written beside the modules. A
                        // missing output folder is created first.
                        output = path;
                    }
                    if (!Directory.Exists(output))
                    {
                        Directory.CreateDirectory(output);
                    }

                    // Shared across the whole loop, so a module already pulled in as an import of
                    // an earlier module is not resolved a second time. Imports are still looked up
                    // in the source folder, not in output.
                    Dictionary<string, ProtoFile> resolved_files = new Dictionary<string, ProtoFile>();
                    foreach (var protofile_pair in proto_files)
                    {
                        // Each module has its own try, so one that fails does not stop the
                        // modules after it from being written.
                        try
                        {
                            ProtoFile protofile;
                            // If the module was already resolved, the instance stored in
                            // resolved_files is written. That instance may be the copy loaded from
                            // disk as an import rather than the one in proto_files.
                            if (!resolved_files.TryGetValue(protofile_pair.Key, out protofile))
                            {
                                ResolveReferences(path, protofile_pair.Value, resolved_files);
                                protofile = protofile_pair.Value;
                            }

                            WriteProto(Path.Combine(output, protofile.Name), protofile, overwrite);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// An existing file is deleted when overwrite is true, and otherwise left as it is.
        /// </summary>
        static void WriteProto(string output, ProtoFile protofile, bool overwrite)
        {
            if (File.Exists(output) && overwrite)
            {
                File.Delete(output);
            }
            // Tested again after a possible delete, so one check covers a new path, a replaced
            // file, and a kept file when overwrite is false.
            if (!File.Exists(output))
                File.WriteAllText(output, Proto2CodeGenerator.ConvertToCode(protofile));
        }

        /// <summary>
        /// Walks the import graph depth-first. Each import whose Imported is still null is filled
        /// from references or from a module file under path. Each newly linked file is then
        /// resolved in turn. A file that cannot be found is skipped silently. Deserialize errors
        /// propagate to the caller's catch.
        /// </summary>
        static void ResolveReferences(string path, ProtoFile protofile, Dictionary<string, ProtoFile> references)
        {
            if (references.ContainsKey(protofile.Name))
            {
                return;
            }
            // The file is recorded before its imports are visited, so a cycle such as a importing
            // b importing a stops at the second visit.
            references[protofile.Name] = protofile;

            if (protofile.HasImports)
            {
                foreach (var imp in protofile.Imports)
                {
                    if (imp.Imported == null)
                    {
                        ProtoFile referenced_file;
                        if (!references.TryGetValue(imp.Name, out referenced_file))
                        {
                            // An import named "x.proto" is looked for first as "x.py" and then as
                            // "x_pb2.py" in the same directory.
                            string file_path = Path.Combine(path, imp.Name.Replace(".proto", ".py"));
                            if (!File.Exists(file_path))
                            {
                                file_path = Path.Combine(path, imp.Name.Replace(".proto", "_pb2.py"));
                                if (!File.Exists(file_path))
                                {
                                    // Neither file exists, so this import keeps Imported as null
                                    // and the loop moves on.
                                    continue;
                                }
                            }
                            referenced_file = ProtoDeserializer.Deserialize(ProtoDeserializer.DeserializeFrom(file_path));
                        }
                        // A loaded module is linked only if the name it declares matches the
                        // import. A mismatched module is not recorded in references and may be
                        // loaded again for another import.
                        if (referenced_file != null && referenced_file.Name == imp.Name)
                        {
                            imp.Imported = referenced_file;
                            ResolveReferences(path, referenced_file, references);
                        }
                    }
                }
            }
        }
    }
}
