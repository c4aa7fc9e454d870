using System;
using System.IO;
using System.Linq;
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
        static ProtoFile Load(string module)
        {
            return ProtoDeserializer.Deserialize(ProtoDeserializer.DeserializeFrom(Path.Combine(AppContext.BaseDirectory, "Data", module)));
        }

        [Fact]
        public void DecompiledTypesAndFieldsAreNamed()
        {
            ProtoFile file = Load("sample_pb2.py");
            ProtoMessage outer = file.Messages[0];
            ProtoMessage inner = outer.Messages[0];

            Assert.Equal("sample.pkg.persist_for_new_game", file.Extensions[0].FullName);
            Assert.Equal("sample.pkg.Outer.Inner", ProtoMessageType.FromMessage(inner).FullName);
            Assert.Equal("sample.pkg.SampleProtos.Outer+Inner", ProtoMessageType.FromMessage(inner).JavaFullName);
            foreach (IProtoMessage type in new IProtoMessage[] { file.Enums[0], outer.Enums[0], inner })
            {
                Assert.Same(type, ProtoMessageType.FromMessage(type).GetMessage());
            }
            Assert.Equal("packed", outer.Fields.Single(k => k.Name == "values").Options.Options[0].Name);
        }
    }
}
