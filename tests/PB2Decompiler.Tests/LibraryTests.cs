/*
 * Checks the library directly, in two halves. Python modules from the Data folder beside the test
 * assembly are read into a ProtoFile, and the tests check its names, nesting, walk order and
 * options. Hand-written escape strings are turned into bytes and then into descriptors, which
 * shows how text is decoded and how far the reader gets past unknown or extra tags. Hand-built
 * ProtoFile models are rendered with Proto2CodeGenerator to check enum aliases and extend blocks.
 * The tests share nothing but Load's Data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoCodeGenerator.CodeGenerator;
using ProtoCodeGenerator.Deserializer;
using ProtoCodeGenerator.ProtoData;
using Xunit;

namespace PB2Decompiler.Tests
{
    /// <summary>
    /// Calls the library as pb2dcmp joins it: ProtoDeserializer, then the ProtoData model.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The reader works in two steps: DeserializeFrom reads the module at the path, and
        /// Deserialize builds the ProtoFile model from that result.
        /// </summary>
        static ProtoFile Load(string module)
        {
            return ProtoDeserializer.Deserialize(ProtoDeserializer.DeserializeFrom(Path.Combine(AppContext.BaseDirectory, "Data", module)));
        }

        [Fact]
        public void DecompiledTypesAndFieldsAreNamed()
        {
            ProtoFile file = Load("sample_pb2.py");
            // These indexes depend on the sample module declaring Outer as its first message and
            // Inner as Outer's first nested message.
            ProtoMessage outer = file.Messages[0];
            ProtoMessage inner = outer.Messages[0];

            Assert.Equal("sample.pkg.persist_for_new_game", file.Extensions[0].FullName);
            Assert.Equal("sample.pkg.Outer.Inner", ProtoMessageType.FromMessage(inner).FullName);
            // JavaFullName puts the outer class name after the proto package and joins nested
            // types with '+' rather than '.'.
            Assert.Equal("sample.pkg.SampleProtos.Outer+Inner", ProtoMessageType.FromMessage(inner).JavaFullName);
            // The enums sit at two levels and Inner is a message; for each of them the round trip
            // through ProtoMessageType must hand back the very same instance, since Assert.Same
            // checks reference identity.
            foreach (IProtoMessage type in new IProtoMessage[] { file.Enums[0], outer.Enums[0], inner })
            {
                Assert.Same(type, ProtoMessageType.FromMessage(type).GetMessage());
            }
            // The field's packed flag is kept as an option named "packed", which the generator
            // prints as [packed = true].
            Assert.Equal("packed", outer.Fields.Single(k => k.Name == "values").Options.Options[0].Name);
        }

        [Fact]
        public void EnumerateAllWalksEnumsBeforeMessages()
        {
            // At each level enums come before messages, and a message's nested types follow it
            // before its next sibling: Outer is followed by its Kind and Inner, and only then by
            // Open.
            Assert.Equal(new[] { "Color", "Outer", "Kind", "Inner", "Open" }, Load("sample_pb2.py").EnumerateAll().Select(k => k.Name));
        }

        [Fact]
        public void DeserializeTextDecodesPythonEscapes()
        {
            // Each \x escape is one byte; µ is a plain character, 0xb5.
            Assert.Equal(new byte[] { 10, 13, 9, 0x5c, 0x27, 0x22, 0x41, 0x96, 0x01, 0xb5, 0x7a }, ProtoDeserializer.Deserialize(@"\n\r\t\\\'\""\x41\x96\x01µz"));
            // "€€" in UTF-8, as a module writes it: five bytes with the high bit set in a row.
            Assert.Equal(new byte[] { 0xe2, 0x82, 0xac, 0xe2, 0x82, 0xac }, ProtoDeserializer.Deserialize(@"â\x82¬â\x82¬"));
        }

        [Fact]
        public void UnknownTagKeepsWhatCameBeforeIt()
        {
            // Tag 0x50 (field 10) is not handled, so the message after it is not read.
            ProtoFile file = ProtoDeserializer.Deserialize(ProtoDeserializer.Deserialize(@"\n\x07a.proto\x12\x01p""\x06\n\x04Keep\x50\x01""\x06\n\x04Lost"));

            Assert.Equal("a.proto", file.Name);
            Assert.Equal("p", file.Package.Name);
            // The name and package read before the unknown tag survive, and Single shows that only
            // the message in front of it is kept, while the read does not fail.
            Assert.Equal("Keep", Assert.Single(file.Messages).Name);
        }

        [Fact]
        public void MessageOptionsAndOneofsDoNotStopTheRead()
        {
            // protoc's descriptor of First, with a oneof and option deprecated = true, then Second.
            ProtoFile file = ProtoDeserializer.Deserialize(ProtoDeserializer.Deserialize(@"\n\x07a.proto""""\n\x05First\x12\x0b\n\x01a\x18\x01 \x01(\x05H\x00:\x02\x18\x01B\x08\n\x06choice""\x08\n\x06Second"));

            // Both messages arrive, so the oneof and the message option inside First do not cut
            // the read short.
            Assert.Equal(new[] { "First", "Second" }, file.Messages.Select(k => k.Name));
            // The oneof declaration does not become a field of its own.
            Assert.Equal("a", Assert.Single(file.Messages[0].Fields).Name);
        }

        [Fact]
        public void RepeatedEnumValuesAllowAliases()
        {
            // B and C share value 1, which makes C an alias.
            var values = new List<ProtoEnumField> { new ProtoEnumField { Name = "A", Value = 0 }, new ProtoEnumField { Name = "B", Value = 1 }, new ProtoEnumField { Name = "C", Value = 1 } };
            var file = new ProtoFile { Name = "e.proto", Enums = new List<ProtoEnum> { new ProtoEnum { Name = "E", Fields = values } } };

            // A repeated value makes the generator add option allow_alias followed by a blank
            // line. EndsWith skips the file header above the enum.
            Assert.EndsWith("\nenum E {\n    option allow_alias = true;\n\n    A = 0;\n    B = 1;\n    C = 1;\n}\n", Proto2CodeGenerator.ConvertToCode(file));
        }

        [Fact]
        public void ExtensionsOfOneTypeShareAnExtendBlock()
        {
            var file = new ProtoFile { Name = "x.proto", Extensions = new List<ProtoField>() };
            // Although a is marked Required, the expected block prints it as optional, while b
            // stays repeated.
            file.Extensions.Add(new ProtoField { Name = "a", Number = 1, Label = LabelKinds.Required, ValueType = ValueTypes.Int32, ExtendedType = "A" });
            file.Extensions.Add(new ProtoField { Name = "b", Number = 2, Label = LabelKinds.Repeated, ValueType = ValueTypes.Int32, ExtendedType = "A" });
            file.Extensions.Add(new ProtoField { Name = "c", Number = 3, Label = LabelKinds.Optional, ValueType = ValueTypes.Bool, ExtendedType = "B" });

            // Extensions are grouped by ExtendedType in the order they were added: a and b share
            // "extend A", and c gets its own block.
            Assert.EndsWith("\nextend A {\n    optional int32 a = 1;\n    repeated int32 b = 2;\n}\nextend B {\n    optional bool c = 3;\n}\n", Proto2CodeGenerator.ConvertToCode(file));
        }
    }
}
