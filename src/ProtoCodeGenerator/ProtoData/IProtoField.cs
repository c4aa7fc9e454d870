/*
 * Describes a field or enum value as the generator reads it: its file and parent, name, number,
 * value, and its proto and C++ type codes.
 */
using System;

namespace ProtoCodeGenerator.ProtoData {
    public interface IProtoField {
        ProtoFile File { get; set; }
        AProtoBase Parent { get; set; }
        String Name { get; set; }
        String FullName { get; }
        Object Value { get; set; }
        int Number { get; set; }
        ValueTypes ValueType { get; }
        CppTypes CppType { get; }
        String ValueTypeName { get; }
        String CppTypeName { get; }
    }
}
