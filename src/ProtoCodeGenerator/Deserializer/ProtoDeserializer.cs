/*
 * Reads a protobuf file descriptor and builds a ProtoFile model from it. For text input,
 * DeserializeFrom finds the serialized_pb argument in a source file, GetNextAttrib and
 * ReadAttribValue cut out its escaped body, and DeserializeText turns the escapes into bytes.
 * DeserializeData then walks those bytes tag by tag, where each tag is a varint holding the field
 * number shifted left by three and the wire type in the low three bits. Each length-prefixed
 * sub-record goes to ParseMessage, ParseEnum, ParseField, ParseEnumField or ParseFileOption, which
 * fill the model the same way over their own MemoryStream and recurse for nested messages. Each
 * parser reports failure by returning false, and DeserializeData returns whatever it built before
 * a failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ProtoCodeGenerator.ProtoData;

namespace ProtoCodeGenerator.Deserializer
{
    /// <summary>
    /// Keeps no fields, so each call of a static Deserialize overload works on a fresh instance and
    /// calls share no state.
    /// </summary>
    public class ProtoDeserializer
    {

        /// <summary>
        /// Returns only the raw descriptor bytes; Deserialize(byte[]) must be called on them to get
        /// the model. Only the first line of the UTF-8 file that contains serialized_pb is used,
        /// even when later lines also contain it.
        /// </summary>
        public static byte[] DeserializeFrom(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            var line = File.ReadAllLines(filename, Encoding.UTF8).FirstOrDefault(k => k.Contains("serialized_pb"));
            if (line != null)
            {

                // The serialized_pb='...' argument is read from where it starts, so it may stand
                // on a line of its own or in a call written on one line; its quotes are trimmed,
                // leaving just the escaped body.
                return Deserialize(ReadAttribValue(GetNextAttrib(line, line.IndexOf("serialized_pb")).text));
            }
            else
                throw new NotSupportedException("Format not supported!");
        }


        /// <summary>
        /// Deserialize(string) and Deserialize(byte[]) form the two steps of the pipeline: escaped
        /// text to bytes, then bytes to ProtoFile.
        /// </summary>
        public static Byte[] Deserialize(string text)
        {
            var deserializer = new ProtoDeserializer();
            return deserializer.DeserializeText(text);
        }

        public static ProtoFile Deserialize(Byte[] data)
        {
            var deserializer = new ProtoDeserializer();
            return deserializer.DeserializeData(data);
        }


        /// <summary>
        /// Undoes backslash escaping so that the text becomes one byte per decoded character. The
        /// stream starts with the text length as capacity because the output is never longer than
        /// the input.
        /// </summary>
        public Byte[] DeserializeText(string text)
        {           

            var length = text.Length;
            var stream = new MemoryStream(length);
            // Each pass writes exactly one byte. An escape moves position past its extra
            // characters, so the loop's own increment lands on the next unread character.
            // Unescaped characters are cast to Byte, which keeps only their low eight bits.
            for (int position = 0; position < length; position++)
            {
                char c = text[position];
                if (c == '\\')
                {
                    // A backslash that is the last character has nothing to escape and is written
                    // as a plain backslash byte.
                    if (position + 1 < length)
                    {
                        switch (text[position + 1])
                        {
                            case 'n':
                                stream.WriteByte(Convert.ToByte('\n'));
                                position++;
                                break;
                            case 'r':
                                stream.WriteByte(Convert.ToByte('\r'));
                                position++;
                                break;
                            case 't':
                                stream.WriteByte(Convert.ToByte('\t'));
                                position++;
                                break;
                            // A "\x" escape stands for one byte, given by its two hex digits.
                            case 'x':
                                // The code expects exactly two hex digits after x. position += 3
                                // plus the loop increment moves past all four characters; for
                                // "\x41" the byte 0x41 is written and scanning resumes after the
                                // "1". Fewer than two characters left makes Substring throw, and
                                // non-hex text makes Byte.Parse throw.
                                stream.WriteByte(Byte.Parse(text.Substring(position + 2, 2), NumberStyles.AllowHexSpecifier));
                                position += 3;
                                break;
                            case '\\':
                                stream.WriteByte(Convert.ToByte('\\'));
                                position++;
                                break;
                            case '\'':
                                stream.WriteByte(Convert.ToByte('\''));
                                position++;
                                break;
                            case '"':
                                stream.WriteByte(Convert.ToByte('"'));
                                position++;
                                break;
                            // For any other escape only the backslash is written and position is
                            // not advanced, so the next character is read as plain text on the
                            // following pass. For example, "\q" yields the bytes for a backslash
                            // and for q.
                            default:
                                stream.WriteByte((Byte) text[position]);
                                break;
                        }
                    }
                    else
                        stream.WriteByte((Byte) text[position]);
                    continue;
                }
                else
                    stream.WriteByte((Byte) text[position]);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Reads top-level tags until the stream ends or a nested parser returns false. Any
        /// exception ends the loop through the empty catch: a short read, a negative length or an
        /// unknown tag. The caller then receives the ProtoFile as filled up to that point, with no
        /// exception.
        /// </summary>
        public ProtoFile DeserializeData(Byte[] data)
        {
            var result = new ProtoFile();
            // Set only by the nested parses of messages, enums, extensions and non-empty options.
            // A false value stops the do-while after the current tag, while string tags leave it
            // as it was.
            bool status = true;


            using (var stream = new MemoryStream(data))
            {
                try
                {
                    // The loop body runs before the length check, so empty data still reads one
                    // tag. That read gets -1 from ReadVarInt32, falls to default and throws, and
                    // an empty ProtoFile is returned.
                    do
                    {
                        // 0x0a is (1 << 3) | 2, field 1 with wire type 2, which is a varint length
                        // followed by that many bytes. Every tag in this switch has wire type 2.
                        int attr = ReadVarInt32(stream);
                        switch (attr)
                        {
                            case 0x0a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
	                                    throw new InvalidDataException();

                                    // Every string in these parsers is decoded with
                                    // Encoding.Default. A read shorter than len throws
                                    // InvalidDataException, which the catch turns into the end of
                                    // parsing.
                                    string filename = Encoding.Default.GetString(arr);

                                    result.Name = filename;
                                    break;
                                }
                            case 0x12:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string package = Encoding.Default.GetString(arr);
                                    // The package keeps a back-reference to the file through File,
                                    // like the imports, messages and enums built below.
                                    result.Package = new ProtoPackage() {File = result, Name = package };
                                    break;
                                }
                            case 0x1a:
                                {
                                    // Read imports
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string import = Encoding.Default.GetString(arr);
                                    // The Imports list is created only when the first import tag
                                    // arrives, as are Messages, Enums and Extensions. Code that
                                    // reads the model must therefore allow these lists to be null
                                    // when the descriptor has none.
                                    if (result.Imports == null)
                                        result.Imports = new List<ProtoImport>();

                                    result.Imports.Add(new ProtoImport(){File = result, Name = import});

                                    break;
                                }

                            case 0x22:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
                                    {
                                        throw new InvalidDataException("Warning: Message Length Mismatch!");
                                    }
                                    if (result.Messages == null)
                                        result.Messages = new List<ProtoMessage>();
                                    // The message is added before it is parsed, so a message whose
                                    // parse fails stays in the list with whatever was read. The
                                    // false result then stops the outer loop.
                                    result.Messages.Add(new ProtoMessage(){File = result});
                                    status = ParseMessage(arr, result.Messages[result.Messages.Count - 1]);
                                    break;
                                }
                            case 0x2a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);
                                    if (result.Enums == null)
                                        result.Enums = new List<ProtoEnum>();
                                    result.Enums.Add(new ProtoEnum(){File = result});
                                    status = ParseEnum(arr, result.Enums[result.Enums.Count - 1]);
                                    break;
                                }
                            case 0x3a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);
                                    if (result.Extensions == null)
                                        result.Extensions = new List<ProtoField>();
                                    // File-level extensions get File but no Parent; extensions
                                    // declared inside a message get both.
                                    result.Extensions.Add(new ProtoField(){File = result});
                                    status = ParseField(arr, result.Extensions[result.Extensions.Count - 1]);
                                    break;
                                }
                            case 0x42:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);
                                    // An empty options block creates no ProtoFileOptions, so
                                    // Options stays null and status keeps its previous value.
                                    if (len > 0)
                                    {
                                        result.Options = new ProtoFileOptions() { Parent = result };
                                        status = ParseFileOption(arr, result.Options);
                                    }
                                    break;
                                }
                            // Field 6, a service, and field 12, the syntax, which the model does
                            // not hold; they are skipped so that the fields after them are read.
                            case 0x32:
                            case 0x62:
                                    SkipLengthDelimited(stream);
                                    break;
                            default:
                                // The message text never reaches the caller, because the catch
                                // below discards it; the tags after this one are simply not read.
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }


                    } while (status && stream.Position < stream.Length);
                }
                catch  
                {
                }
            }


            return result;
        }

       



        /// <summary>
        /// Unlike the other parsers, this one loops on the tag itself and stops when ReadVarInt32
        /// returns -1 at the end of the slice, so an empty slice returns true with nothing added.
        /// Option.Code keeps the whole tag, such as 0x48, not the field number 9.
        /// </summary>
        bool ParseFileOption(Byte[] data, ProtoFileOptions fileoptions)
        {
            using (var stream = new MemoryStream(data))
            {
                try
                {
                    int attr = ReadVarInt32(stream);

                    while (attr != -1)
                    {
                        switch (attr)
                        {
                            // 0x0a and 0x42 are fields 1 and 8 with a length-prefixed string
                            // value; 0x48 below is field 9 with wire type 0, a bare varint stored
                            // as Int32.
                            case 0x0a:
                            case 0x42:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException("Warning: String length Mismatch!");
                                    string value = Encoding.Default.GetString(arr);

                                    // Options is added to directly and is never created here, so
                                    // ProtoFileOptions must supply the list itself.
                                    fileoptions.Options.Add(new ProtoFileOptions.Option(){Parent = fileoptions, Code = attr, Value = value});
                                    break;
                                }
                            case 0x48:
                                {
                                    Int32 value = ReadVarInt32(stream);
                                    fileoptions.Options.Add(new ProtoFileOptions.Option() { Parent = fileoptions, Code = attr, Value = value });
                                    break;
                                }
                            default:
                                // An unknown option throws, and the catch returns false. Options
                                // added before it stay in the list, and DeserializeData then stops
                                // reading the file.
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }

                        attr = ReadVarInt32(stream);
                    }
                }
                catch
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Reads one message body. Nested fields, messages and enums take File from this message
        /// and have Parent set to it, so the model forms a tree under each top-level message. An
        /// empty slice still runs the loop once, reads -1, throws and returns false.
        /// </summary>
        bool ParseMessage(Byte[] data, ProtoMessage message)
        {
            using (var stream = new MemoryStream(data))
            {
                try
                {
                    do
                    {
                        int attr = ReadVarInt32(stream);

                        switch (attr)
                        {
                            case 0x0a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string name = Encoding.Default.GetString(arr);
                                    message.Name = name;

                                    break;
                                }
                            case 0x12:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    if (message.Fields == null)
                                        message.Fields = new List<ProtoField>();
                                    message.Fields.Add(new ProtoField() { File = message.File, Parent = message });
                                    // The result of ParseField is not used. A field that fails
                                    // keeps its partly read values, and reading goes on with this
                                    // message's next tag.
                                    ParseField(arr, message.Fields[message.Fields.Count - 1]);
                                    break;
                                }
                            case 0x1a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    if (message.Messages == null)
                                        message.Messages = new List<ProtoMessage>();
                                    message.Messages.Add(new ProtoMessage() { File = message.File, Parent = message });
                                    // Recursion handles nesting to any depth. Each level parses
                                    // its own byte slice over its own MemoryStream, so the outer
                                    // stream position is not disturbed.
                                    ParseMessage(arr, message.Messages[message.Messages.Count - 1]);

                                    break;
                                }
                            case 0x22:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    if (message.Enums == null)
                                        message.Enums = new List<ProtoEnum>();
                                    message.Enums.Add(new ProtoEnum() { File = message.File, Parent = message });
                                    ParseEnum(arr, message.Enums[message.Enums.Count - 1]);

                                    break;
                                }
                            case 0x2a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);

                                    using (var substream = new MemoryStream(arr))
                                    {
                                        // A new range object replaces the previous one each time
                                        // this tag appears, so when several ranges occur only the
                                        // last is kept.
                                        message.ExtensionsRange = new ProtoExtensionsRange();
                                        // The sub-record must hold tag 0x08 and then tag 0x10, in
                                        // that order. For the bytes 08 64 10 C8 01, Start is 0x64
                                        // = 100 and End is (0xC8 & 0x7F) + (1 << 7) = 72 + 128 =
                                        // 200. Any other order throws, and the whole message parse
                                        // returns false.
                                        if (ReadVarInt32(substream) != 0x08)
                                            throw new InvalidDataException();
                                        message.ExtensionsRange.Start = ReadVarInt32(substream);

                                        if (ReadVarInt32(substream) != 0x10)
                                            throw new InvalidDataException();
                                        message.ExtensionsRange.End = ReadVarInt32(substream);
                                    }

                                    break;
                                }
                            case 0x32:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    stream.Read(arr, 0, len);

                                    if (message.Extensions == null)
                                        message.Extensions = new List<ProtoField>();
                                    message.Extensions.Add(new ProtoField() { File = message.File, Parent = message });
                                    // These extensions carry Parent = message, which is how they
                                    // differ from the file-level ones added in DeserializeData.
                                    ParseField(arr, message.Extensions[message.Extensions.Count - 1]);
                                    break;
                                }
                            // Fields 7 to 10: the message options, oneof declarations, reserved
                            // ranges and reserved names, which the model does not hold. They are
                            // skipped, so the message still reads as whole.
                            case 0x3a:
                            case 0x42:
                            case 0x4a:
                            case 0x52:
                                    SkipLengthDelimited(stream);
                                    break;
                            default:
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }


                    } while (stream.Position < stream.Length);
                }
                catch  
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Reads one enum body: its name and each of its values, which go through ParseEnumField.
        /// As in ParseMessage, an unknown tag or an empty slice returns false.
        /// </summary>
        bool ParseEnum(Byte[] data, ProtoEnum @enum)
        {
            using (var stream = new MemoryStream(data))
            {
                try
                {

                    do
                    {
                        int attr = ReadVarInt32(stream);

                        switch (attr)
                        {
                            case 0x0a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string name = Encoding.Default.GetString(arr);
                                    @enum.Name = name;

                                    break;
                                }
                            case 0x12:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    if (@enum.Fields == null)
                                       @enum.Fields = new List<ProtoEnumField>();
                                    // Enum values get Parent but not File, unlike the fields and
                                    // messages built in ParseMessage. The ParseEnumField result is
                                    // not used, so a value that fails stays in the list as far as
                                    // it was read.
                                    @enum.Fields.Add(new ProtoEnumField() { Parent = @enum });
                                    ParseEnumField(arr, @enum.Fields[@enum.Fields.Count - 1]);


                                    break;
                                }
                            // Fields 3 to 5: the enum options, reserved ranges and reserved names,
                            // which the model does not hold; they are skipped.
                            case 0x1a:
                            case 0x22:
                            case 0x2a:
                                    SkipLengthDelimited(stream);
                                    break;
                            default:
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }


                    } while (stream.Position < stream.Length);
                }
                catch  
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Reads one field description. Number, Label and ValueType come from varints, and Name,
        /// ExtendedType, ValueTypeName and DefaultValue come from length-prefixed strings. Label
        /// and ValueType are cast straight from the integer, so a number with no named enum member
        /// is kept as it is.
        /// </summary>
        bool ParseField(Byte[] data, ProtoField field)
        {
            using (var stream = new MemoryStream(data))
            {
                try
                {

                    do
                    {
                        int attr = ReadVarInt32(stream);

                        switch (attr)
                        {
                            case 0x0a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string name = Encoding.Default.GetString(arr);
                                    field.Name = name;

                                    break;
                                }
                            case 0x12:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];

                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string type = Encoding.Default.GetString(arr);
                                    // Tag 0x12 is field 2, a string kept as-is in ExtendedType; no
                                    // lookup is made to resolve it.
                                    field.ExtendedType = type;
                                    break;
                                }
                            case 0x18:
                                {
                                    field.Number = ReadVarInt32(stream);
                                    break;
                                }
                            // Label
                            case 0x20:
                                {
                                    field.Label = (LabelKinds) ReadVarInt32(stream);
                                    break;
                                }

                            case 0x28:
                                {
                                    field.ValueType = (ValueTypes) ReadVarInt32(stream);
                                    break;
                                }
                            case 0x32:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);

                                    string type = Encoding.Default.GetString(arr);
                                    field.ValueTypeName = type;
                                    break;
                                }
                            case 0x3a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    
                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException("Warning: DefaultValue Length Mismatch!");

                                    string value = Encoding.Default.GetString(arr);
                                    field.DefaultValue = value;

                                    break;
                                }
                            case 0x42:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    stream.Read(arr, 0, len);

                                    // An empty options slice leaves field.Options null. A
                                    // non-empty slice creates Options before any option is read,
                                    // so the list exists even when the first option fails.
                                    if (len > 0)
                                    {
                                        field.Options = new ProtoFieldOptions() {Parent = field};

                                        using (var optionsStream = new MemoryStream(arr))
                                        {
                                            // Any throw in here lands in the inner catch, whether
                                            // from a value other than 0 or 1 or from an unknown
                                            // code. Options read so far stay and later ones are
                                            // skipped. The field as a whole still counts as parsed
                                            // and its remaining tags are read.
                                            try
                                            {
                                                

                                                // Codes are read until the slice ends, when
                                                // ReadVarInt32 returns -1. Code holds the whole tag:
                                                // 0x10 is field 2 as a varint, and the two larger
                                                // cases are compared as whole tags in the same way.
                                                int code = ReadVarInt32(optionsStream);
                                                
                                                while (code != -1)
                                                {
                                                    int value;
                                                    switch (code)
                                                    {
                                                        case 0x10:
                                                            value = ReadVarInt32(optionsStream);
                                                            // Each accepted option must hold 0 or 1, and the
                                                            // value is stored as the integer read, not as a
                                                            // bool.
                                                            if (value == 0 || value == 1)
                                                            {
                                                                field.Options.Options.Add(new ProtoFieldOptions.Option() { Parent = field.Options, Code = code, Value = value });
                                                            }
                                                            else
                                                            {
                                                                throw new InvalidDataException("Error: Expected a boolean value (0 or 1)!");
                                                            }
                                                            break;

                                                        case 400000: // persist_for_new_game 
                                                            value = ReadVarInt32(optionsStream);
                                                            if (value == 0 || value == 1)
                                                            {
                                                                field.Options.Options.Add(new ProtoFieldOptions.Option() { Parent = field.Options, Code = code, Value = value, Name = "persist_for_new_game" });
                                                            }
                                                            else
                                                            {
                                                                throw new InvalidDataException("Error: Expected a boolean value (0 or 1)!");
                                                            }
                                                            break;
                                                        case 400008: // persist_for_cloned_sim
                                                            value = ReadVarInt32(optionsStream);
                                                            if (value == 0 || value == 1)
                                                            {
                                                                field.Options.Options.Add(new ProtoFieldOptions.Option() { Parent = field.Options, Code = code, Value = value, Name = "persist_for_cloned_sim" });
                                                            }
                                                            else
                                                            {
                                                                throw new InvalidDataException("Error: Expected a boolean value (0 or 1)!");
                                                            }
                                                            break;
                                                        default:
                                                            throw new Exception("Warning: 0x" + code.ToString("x2") + " is not handled!");

                                                    }

                                                    code = ReadVarInt32(optionsStream);
                                                }
                                                
                                            }
                                            catch 
                                            {
                                            }

                                           
                                        }
                                    }
                                    break;
                                }

                            default:
                                // An unknown field tag throws, and the outer catch returns false.
                                // The values set before it remain on the field, which stays in its
                                // parent's list.
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }


                    } while (stream.Position < stream.Length);
                }
                catch  
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Reads one enum value. Tag 0x0a sets Name, tag 0x10 (field 2, varint) sets Value and tag
        /// 0x18 (field 3, varint) sets Number. Any other tag returns false and leaves what was
        /// already set.
        /// </summary>
        bool ParseEnumField(Byte[] data, ProtoEnumField field)
        {
            using (var stream = new MemoryStream(data))
            {
                try
                {
                    do
                    {
                        int attr = ReadVarInt32(stream);

                        switch (attr)
                        {
                            case 0x0a:
                                {
                                    Int32 len = ReadVarInt32(stream);
                                    Byte[] arr = new Byte[len];
                                    if (stream.Read(arr, 0, len) != len)
                                        throw new InvalidDataException();

                                    string name = Encoding.Default.GetString(arr);
                                    field.Name = name;

                                    break;
                                }
                            case 0x10:
                                {
                                    field.Value = ReadVarInt32(stream);
                                    break;
                                }
                            case 0x18:
                                {
                                    field.Number = ReadVarInt32(stream);
                                    break;
                                }

                            default:
                                throw new Exception("Warning: 0x" + attr.ToString("x2") + " is not handled!");
                        }


                    } while (stream.Position < stream.Length);
                }
                catch 
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a varint straight from escaped text without converting the text to bytes first.
        /// char_count returns how many characters were used, so a caller can move past them. For
        /// example, the text "\x96\x01" gives 0x16 + (1 &lt;&lt; 7) = 150 with char_count 8.
        /// </summary>
        static int ReadVarInt32(string s, int start, out int char_count)
        {
            const int Mask7Bits = (1 << 7) - 1;
            const int HighBit = 1 << 7;

            int pos = start;
            int b;

            int result = 0;

            for (int i = 0; i < 5 * 7; i += 7)
            {

                // Each pass decodes one byte from its escaped form. \n, \r, \t, \' and \\ advance
                // pos by 2, \xHH advances it by 4, and a plain character advances it by 1. Any
                // other escape, including \" which DeserializeText accepts, throws
                // InvalidDataException.
                if ((s[pos] == '\\') && (s[pos + 1] == 'n'))
                {
                    b = 10;
                    pos += 2;
                }
                else if ((s[pos] == '\\') && (s[pos + 1] == 'r'))
                {
                    b = 13;
                    pos += 2;
                }
                else if ((s[pos] == '\\') && (s[pos + 1] == 't'))
                {
                    b = 9;
                    pos += 2;
                }
                else if ((s[pos] == '\\') && (s[pos + 1] == 'x'))
                {
                    b = int.Parse(s.Substring(pos + 2, 2), NumberStyles.AllowHexSpecifier);
                    pos += 4;

                }
                else if ((s[pos] == '\\') && (s[pos + 1] == '\''))
                {
                    b = 0x27;
                    pos += 2;
                }
                else if ((s[pos] == '\\') && (s[pos + 1] == '\\'))
                {
                    b = 0x5c;
                    pos += 2;
                }
                else if (s[pos] == '\\')
                {
                    throw new InvalidDataException();
                }
                else
                {
                    // A plain character is used as its own byte value, so its high bit decides
                    // whether more bytes follow.
                    b = s[pos++];
                }



                // Each byte contributes its low seven bits, placed seven bits above the previous
                // byte's bits, so the least significant group comes first.
                result |= (b & Mask7Bits) << i;

                if ((b & HighBit) == 0)
                {
                    char_count = pos - start;
                    return result;
                }
            }

            // After five bytes the loop ends even if the fifth still has its high bit set.
            // char_count still covers all the text that was read.
            char_count = pos - start;

            return result;
        }

        /// <summary>
        /// Writes the varint form of value in one call, with byte count given by GetVarInt64Bytes.
        /// </summary>
        static void WriteVarInt64(Stream s, long value)
        {
            Byte[] data = GetVarInt64Bytes(value);
            s.Write(data, 0, data.Length);
        }


        /// <summary>
        /// Encodes seven bits per byte, least significant group first, setting the high bit on
        /// every byte but the last. For example, 300 becomes AC 02: (300 | 0x80) cast to a byte
        /// gives 0xAC, then 300 &gt;&gt; 7 = 2 ends the loop. A negative value is treated as a
        /// 64-bit unsigned number and takes ten bytes.
        /// </summary>
        static Byte[] GetVarInt64Bytes(long value)
        {
            if (value == 0)
                return new Byte[1];
            const int Mask7Bits = (1 << 7) - 1;
            const int HighBit = 1 << 7;

            List<Byte> bytearray = new List<Byte>(9);

            ulong v = (ulong) value;


            do
            {

                // The cast to Byte keeps only the low seven bits of v plus the continuation bit
                // that was just set; the higher bits go out in later bytes after the shift.
                if (v >= HighBit)
                    bytearray.Add((Byte)(v | HighBit));
                else
                {

                    bytearray.Add((Byte)(v & Mask7Bits));
                    break;
                }



                v >>= 7;
            } while (true);

            return bytearray.ToArray();

        }

        /// <summary>
        /// Reads at most three bytes (21 bits) and casts the result to short, which keeps the low
        /// 16 bits. It returns -1 at end of stream, and the bytes FF FF 03 also give -1: 127 + (127
        /// &lt;&lt; 7) + (3 &lt;&lt; 14) = 65535, and 65535 cast to short is -1.
        /// </summary>
        static short ReadVarInt16(Stream s)
        {
            const int Mask7Bits = (1 << 7) - 1;
            const int HighBit = 1 << 7;

            int b;

            int result = 0;

            for (int i = 0; i < 3 * 7; i += 7)
            {
                b = s.ReadByte();
                if (b == -1)
                    return -1;
                result |= (b & Mask7Bits) << i;

                if ((b & HighBit) == 0)
                {
                    return (short)result;
                }
            }

            return (short)result;

        }

        /// <summary>
        /// Reads past a length-delimited field that the model does not hold.
        /// </summary>
        static void SkipLengthDelimited(Stream s)
        {
            // At end of stream ReadVarInt32 returns -1, so new Byte[-1] throws OverflowException.
            // The callers' catch blocks turn that into a failed parse, just like a short read.
            Int32 len = ReadVarInt32(s);
            if (s.Read(new Byte[len], 0, len) != len)
                throw new InvalidDataException();
        }

        /// <summary>
        /// Returns -1 when the stream ends before a byte is read. A value of -1 cannot be told
        /// apart from that, and callers treat -1 as the end. A negative value takes ten bytes;
        /// all of them are read, and the bits past the fifth byte are dropped.
        /// </summary>
        static int ReadVarInt32(Stream s)
        {
            const int Mask7Bits = (1 << 7) - 1;
            const int HighBit = 1 << 7;

            int b;

            int result = 0;

            // Up to ten bytes are consumed so that a negative value's full encoding leaves the
            // stream. For example, the bytes 96 01 give 0x16 + (1 << 7) = 150 after two reads.
            for (int i = 0; i < 10 * 7; i += 7)
            {
                b = s.ReadByte();
                if (b == -1)
                    return -1;
                // C# masks an int shift count to its low five bits, so without this check a sixth
                // byte would shift by 35 & 31 = 3 and mix its bits into the low end of result.
                if (i < 5 * 7)
                    result |= (b & Mask7Bits) << i;

                if ((b & HighBit) == 0)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads at most nine bytes (63 bits). Because b is a long, shifts of up to 56 keep their
        /// full width. A value that needs more than nine bytes stops after the ninth and leaves the
        /// rest of it in the stream. It returns -1 at end of stream.
        /// </summary>
        static long ReadVarInt64(Stream s)
        {
            const int Mask7Bits = (1 << 7) - 1;
            const int HighBit = 1 << 7;

            int i = 0;
            long b;
            long result = 0;

            for (; i < 9*7; i += 7)
            {
                b = s.ReadByte();
                if (b == -1)
                    return -1;

                result |= (b & Mask7Bits) << i;

                if ((b & HighBit) == 0)
                {
                    return result;
                }
            }

            return result;
        }





        /// <summary>
        /// A span of a source line with start inclusive and end exclusive, so Length and GetText
        /// agree with Substring. text is set by GetNextAttrib to the same span, and ToString shows
        /// it only when it is set.
        /// </summary>
        private class TextRange
        {
            public int start, end;
            public string text;

            public int Length { get { return end - start; } }
            public string GetText(string source)
            {
                return source.Substring(start, end - start);
            }
            public override string ToString()
            {
                if (text != null)
                    return $"start: {start}, end: {end}, text: '{text}'";
                else
                    return $"start: {start}, end: {end}";
            }
        }


        /// <summary>
        /// Cuts one argument out of a call written on a line, starting at start. It skips leading
        /// commas and spaces, then scans to the next comma that is outside brackets and quotes. For
        /// "f(name='a.proto', package='p')" starting at the n, it returns "name='a.proto'"; called
        /// again from that range's end, it skips ", " and returns "package='p'". It returns null at
        /// the end of the line or at a closing bracket.
        /// </summary>
        private static TextRange GetNextAttrib(string line, int start)
        {
            if (start < line.Length)
            {
                while ((start < line.Length) && ((line[start] == ',') || (line[start] == ' ')))
                    start++;

                if (start < line.Length)
                {
                    // A ')' or ']' right after the separators marks the end of the argument list,
                    // so there is no further argument.
                    if (line[start] == ')')
                        return null;
                    if (line[start] == ']')
                        return null;
                    bool quote = false;
                    int depth = 0;
                    int pos = start;
                    // The scan continues while inside brackets, inside a quote, or on any
                    // character that is not a comma. An argument with no comma and no closing
                    // bracket after it runs to the end of the line.
                    while ((depth > 0) || (line[pos] != ',') || quote)
                    {
                        if (!quote)
                        {
                            // A quote opens a string only when it comes right after '=', as in
                            // name='...'. Brackets inside an open string are not counted toward
                            // depth.
                            if ((line[pos] == '\'') && (line[pos - 1] == '='))
                                quote = true;

                            if (!quote)
                            {
                                if ((line[pos] == '[') || (line[pos] == '('))
                                    depth++;
                                else if ((line[pos] == ']') || (line[pos] == ')'))
                                    depth--;
                            }
                        }
                        else if (line[pos] == '\'')
                        {

                            // A quote closes the string unless a backslash precedes it, but a
                            // quote after an escaped backslash (\\') does close it. In 'a\'b' the
                            // middle quote stays inside the string.
                            if ((line[pos - 1] != '\\') || (line[pos - 2] == '\\'))
                            {
                                quote = false;
                                // At depth 0 the closing quote ends the argument and is included,
                                // so an argument like serialized_pb='...' comes back whole even
                                // when no comma follows it.
                                if (depth <= 0)
                                {
                                    pos++;
                                    break;
                                }
                            }

                        }
                        pos++;
                        // A closing bracket that was not opened inside this argument, such as the
                        // ')' ending the call, drops depth below zero. The scan then stops with
                        // that bracket included in the range.
                        if (depth < 0)
                            break;

                        if (pos >= line.Length)
                            break;
                    }

                    // Brackets still open at the end of the line mean the argument continues past
                    // this line, which is not supported, so an exception is thrown.
                    if (depth > 0)
                        throw new Exception("Missing closing brackets!");

                    // pos equals start only if nothing was scanned; otherwise the range is
                    // returned with its text copied out.
                    if (pos != start)
                        return new TextRange()
                        {
                            start = start,
                            end = pos,
                            text = line.Substring(start, pos - start)
                        };
                }

            }

            return null;
        }


        /// <summary>
        /// Returns the text before the first '=', for example "name" from "name='a.proto'", or null
        /// when there is no '='.
        /// </summary>
        static string ReadAttribName(string text)
        {
            int pos = text.IndexOf('=');
            if (pos != -1)
            {
                return text.Substring(0, pos);
            }

            return null;

        }

        /// <summary>
        /// Splits at the first '=', so an '=' inside the value stays in it. Trim then removes all
        /// leading and trailing single quotes, so "name='a.proto'" gives a.proto.
        /// </summary>
        static string ReadAttribValue(string text)
        {
            int pos = text.IndexOf('=');
            if (pos != -1)
            {
                return text.Substring(pos + 1).Trim('\'');
            }

            return null;

        }



    }
}
