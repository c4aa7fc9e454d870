/*
 * Renders a ProtoFile model as proto2 schema text in one StringBuilder. ToString writes a fixed
 * comment header and the file name, then UnparseFile emits the syntax line, package, imports,
 * file-level extend blocks, options, enums and messages, in that order. UnparseMessage recurses
 * into nested enums and messages with level raised by one, and each level indents four spaces.
 * Each field goes through UnparseField, which gathers its default and options into one bracketed
 * list. ConvertToCode is a static shortcut that builds a new generator and calls ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoCodeGenerator.ProtoData;

namespace ProtoCodeGenerator.CodeGenerator {
    public class Proto2CodeGenerator : CodeGenerator {
        public Proto2CodeGenerator() {

        }

        public override string ToString(ProtoFile protofile) {
            var sb = new StringBuilder(2048);
            sb.AppendLine("// THIS FILE WAS RESTORED USING PYTHON SOURCE CODE AND MAY CONTAIN ERRORS.");
            sb.AppendLine("// source: ");
            sb.AppendLine();
        
            sb.AppendLine("// " + protofile.Name);

            UnparseFile(sb, protofile);

            return sb.ToString();
        }

        protected override void UnparseFile(StringBuilder sb, ProtoFile file, int level = 0) {
            sb.AppendLine();
            sb.AppendLine("syntax = \"proto2\";");

            if(file.Package != null) {
                sb.AppendLine();
                sb.AppendLine("package " + file.Package.Name + ";"); 
            }

            if(file.HasImports) {
                sb.AppendLine();

                foreach(ProtoImport import in file.Imports) {
                    sb.AppendLine("import \"" + import.Name + "\";");
                }
            }

            if(file.HasExtensions) {
                sb.AppendLine();

                // exType holds the extended type of the open extend block, and a null ExtendedType
                // counts as "". A new block opens only when a field's type differs from the
                // previous field's, so fields are grouped only while consecutive fields share a
                // type. A type that comes back after another type gets a second block.
                var exType = default(String);
                var hasExt = false;

                foreach(ProtoField field in file.Extensions) {
                    if(exType != (field.ExtendedType ?? "")) {
                        if(!string.IsNullOrEmpty(exType)) {
                            sb.AppendLine("}");
                            hasExt = false;
                        }

                        exType = field.ExtendedType ?? "";

                        sb.AppendLine("extend " + exType + " {");
                        hasExt = true;
                    }

                    UnparseField(sb, field, 1);
                }

                // Closes the last open block, since the loop only closes a block when the next
                // type begins.
                if(hasExt) {
                    sb.AppendLine("}");
                }
            }

            if(file.HasOptions) {
                sb.AppendLine();

                foreach(ProtoFileOptions.Option opt in file.Options.Options) {
                    // bool.ToString gives "True" or "False", so booleans are lowercased to match
                    // proto syntax; strings are quoted, and any other value is written through its
                    // ToString.
                    if(opt.Value is bool) {
                        sb.AppendLine(String.Format("option {0} = {1};", opt.Name, opt.Value.ToString().ToLower()));
                    } else if(opt.Value is string) {
                        sb.AppendLine(String.Format("option {0} = \"{1}\";", opt.Name, opt.Value));
                    } else {
                        sb.AppendLine(String.Format("option {0} = {1};", opt.Name, opt.Value));
                    }
                }
            }

            if(file.HasEnums) {
                foreach(ProtoEnum enumEntry in file.Enums) {
                    sb.AppendLine();
                    UnparseEnum(sb, enumEntry);
                }
            }

            if(file.HasMessages) {
                foreach(ProtoMessage message in file.Messages) {
                    sb.AppendLine();
                    UnparseMessage(sb, message);
                }
            }
        }

        protected override void UnparseEnum(StringBuilder sb, ProtoEnum @enum, int level = 0) {
            var pad = new String(' ', (level * 4));
            sb.Append(pad).AppendLine("enum " + @enum.Name + " {");

            if(@enum.Fields != null && @enum.Fields.Count > 0) {
                // Marks the spot just after the enum's opening line. Duplicate values are only
                // known once every field is written, so the allow_alias line is inserted back here
                // afterwards.
                var aliasOffset = sb.Length;
                var values = new List<Object>(@enum.Fields.Count);
                var hasAlias = false;

                foreach(ProtoEnumField field in @enum.Fields) {
                    UnparseEnumField(sb, field, level + 1);

                    if(!hasAlias) {
                        // Contains uses Equals, so boxed values compare by value. For A = 0, B =
                        // 1, C = 1, field C sets hasAlias, and after that the list stops growing.
                        if(!values.Contains(field.Value)) {
                            values.Add(field.Value);
                        } else {
                            hasAlias = true;
                        }
                    }
                }

                if(hasAlias) {
                    sb.Insert(aliasOffset, new String(' ', (level + 1) * 4) + "option allow_alias = true;" + Environment.NewLine + Environment.NewLine);
                }
            }

            sb.Append(pad).AppendLine("}");
        }

        protected override void UnparseEnumField(StringBuilder sb, IProtoField field, int level = 0) {
            sb.Append(new String(' ', (level * 4))).AppendLine(string.Format("{0} = {1};", field.Name, field.Value));
        }

        protected override void UnparseMessage(StringBuilder sb, ProtoMessage message, int level = 0) {
            var pad = new String(' ', (level * 4));
            var pad2 = new String(' ', (level + 1) * 4);

            sb.Append(pad).Append("message ").Append(message.Name).AppendLine(" {");

            if(message.HasEnums) {
                for(int i = 0; i < message.Enums.Count; i++) {
                    // Sibling enums, and below them sibling messages, are separated by blank
                    // lines, with none before the first.
                    if(i > 0)
                        sb.AppendLine();

                    UnparseEnum(sb, message.Enums[i], level + 1);
                }
            }

            if(message.HasMessages) {
                for(int i = 0; i < message.Messages.Count; i++) {
                    if(i > 0)
                        sb.AppendLine();

                    UnparseMessage(sb, message.Messages[i], level + 1);
                }
            }

            if(message.HasFields) {
                // AppendLine(pad) writes the padding spaces and then a newline. It separates
                // fields from nested types and is added only when nested enums or messages were
                // written.
                if((message.Messages != null && message.Messages.Count > 0) 
                || (message.Enums != null && message.Enums.Count > 0)) {
                    sb.AppendLine(pad);
                }

                foreach(ProtoField field in message.Fields) {
                    UnparseField(sb, field, level + 1);
                }
            }

            if(message.HasExtensions) {
                sb.AppendLine();

                var exType = default(String);
                var hasExt = false;

                // Same consecutive-type grouping as in UnparseFile. The extend lines are indented
                // one level inside the message and their fields two levels.
                foreach(ProtoField field in message.Extensions) {
                    if(exType != (field.ExtendedType ?? "")) {
                        if(!string.IsNullOrEmpty(exType)) {
                            sb.AppendLine(pad2 + "}");
                            hasExt = false;
                        }

                        exType = field.ExtendedType ?? "";

                        sb.AppendLine(pad2 + "extend " + exType + " {");
                        hasExt = true;
                    }

                    UnparseField(sb, field, level + 2);
                }

                if(hasExt) {
                    sb.AppendLine(pad2 + "}");
                }
            }

            if(message.IsExtendable) {
                sb.AppendLine();

                // End is one past the range's last number. 536870912 is 2^29, one past the largest
                // field number, so an end at or beyond it is written as "max".
                if(message.ExtensionsRange.End >= 536870912) {
                    sb.AppendLine(String.Format("{0}extensions {1} to max;", pad2, message.ExtensionsRange.Start));
                } else {
                    // End is exclusive, so Start 100 with End 200 prints "extensions 100 to 199;".
                    sb.AppendLine(String.Format("{0}extensions {1} to {2};", pad2, message.ExtensionsRange.Start, message.ExtensionsRange.End - 1));
                }
            }

            sb.AppendLine(pad + "}");
        }

        protected override void UnparseField(StringBuilder sb, IProtoField field, int level = 0) {
            var options = "";

            // Callers pass ProtoField instances; for any other IProtoField the cast yields null,
            // and the next member access throws.
            var fd = field as ProtoField;

            if(fd.HasDefaultValue) {
				if(fd.DefaultValue != null) {
					if(fd.DefaultValue is String) {
						// A string default on a non-string field, such as a number or an enum
						// name, is written unquoted.
						if(fd.CppType != CppTypes.String) {
                            options += "default = " + fd.DefaultValue + ", ";

                            try {
                                switch(fd.CppType) {
                                    case CppTypes.UInt32:
                                        // For UInt32 and UInt64 fields, a hex form of the default
                                        // is also written as a comment line above the field.
                                        // "4294967295" gives "// default = 0xffffffff". If parsing
                                        // fails, for example on an enum name, the catch drops only
                                        // this comment line.
                                        sb.AppendLine((new string(' ', (level * 4))) + "// " + "default = 0x" + uint.Parse(fd.DefaultValue as string).ToString("x8"));
                                        break;
                                    case CppTypes.UInt64:
                                        sb.AppendLine((new string(' ', (level * 4))) + "// " + "default = 0x" + ulong.Parse(fd.DefaultValue as string).ToString("x16"));
                                        break;
                                }
                            } catch { }

						} else {
							// A string default is raw text, so its backslashes, quotes and line
							// breaks are escaped; a bytes default arrives escaped already.
							options += "default = \"" + (fd.ValueType == ValueTypes.String ? ((string)fd.DefaultValue).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") : fd.DefaultValue) + "\", ";
						}
						
					} else {
						options += "default = " + fd.DefaultValue + ", ";

                        try {
                            // The unboxing cast succeeds only for a boxed int, so 255 gives "//
                            // default = 0x000000ff". Any other boxed type throws, and the catch
                            // leaves only the option in place.
                            sb.AppendLine((new string(' ', (level * 4))) + "// "+ "default = 0x" + ((int)fd.DefaultValue).ToString("x8"));
                        } catch { }				
					}
				} else {
					options += "default = null, ";
				}
            }
            
            // The bool-valued options are lowercased as in UnparseFile. Each piece ends in ", ",
            // which is stripped when the field line is written.
            if(fd.HasOptions) {
                if(fd.Options.CType.HasValue) {
                    options += "ctype = " + fd.Options.CType.Value + ", ";
                }

                if(fd.Options.IsPacked.HasValue) {
                    options += "packed = " + fd.Options.IsPacked.Value.ToString().ToLower() + ", ";
                }

                if(fd.Options.IsDeprecated.HasValue) {
                    options += "deprecated = " + fd.Options.IsDeprecated.Value.ToString().ToLower() + ", ";
                }

                if(fd.Options.HasOptions) {
                    foreach(ProtoFieldOptions.Option opt in fd.Options.Options) {
                        // Only options numbered above 10 are written from this list. Among them,
                        // an int of 0 or 1 is printed as false or true, so an integer option set
                        // to 1 appears as true.
                        if(opt.Number > 10) {
                            if(opt.Value is bool) {
                                options += String.Format("{0} = {1}, ", opt.Name, opt.Value.ToString().ToLower());
                            } else if(opt.Value is string) {
                                options += String.Format("{0} = \"{1}\", ", opt.Name, opt.Value);
                            } else if(opt.Value is int) {
                                var intVal = (int)opt.Value;
                                if(intVal == 1 || intVal == 0) {
                                    options += String.Format("{0} = {1}, ", opt.Name, (intVal == 1).ToString().ToLower());
                                } else {
                                    options += String.Format("{0} = {1}, ", opt.Name, intVal);
                                }
                            } else {
                                options += String.Format("{0} = {1}, ", opt.Name, opt.Value);
                            }

                        }
                    }
                }
            }

            LabelKinds label;
            // A required extension field is printed with the optional label.
            if(fd.IsExtension && fd.Label == LabelKinds.Required) {
                label = LabelKinds.Optional;
            } else {
                label = fd.Label;
            }

            if(options.Length > 0) {
                // The label is the lowercased enum name. TrimEnd and then TrimEnd(',') strip the
                // trailing ", ", so "default = 5, packed = true, " becomes "[default = 5, packed =
                // true]".
                sb.Append(new String(' ', (level * 4))).AppendLine(string.Format("{0} {1} {2} = {3} [{4}];", label.ToString().ToLower(), fd.ValueTypeName, field.Name, field.Number, options.TrimEnd().TrimEnd(',')));
            } else {
                sb.Append(new String(' ', (level * 4))).AppendLine(string.Format("{0} {1} {2} = {3};", label.ToString().ToLower(), fd.ValueTypeName, field.Name, field.Number));
            }
        }

        public static String ConvertToCode(ProtoFile protofile) {
            return new Proto2CodeGenerator().ToString(protofile);
        }
    }
}
