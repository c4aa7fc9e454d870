/*
 * Type codes for fields. ValueTypes names the declared proto type, and CppTypes the C++ storage
 * kind that UnparseField checks first.
 */
namespace ProtoCodeGenerator.ProtoData {
    public enum ValueTypes {
        Unknown = 0,
        Double = 1,
        Float = 2,
        Int64 = 3,
        UInt64 = 4,
        Int32 = 5,
        Fixed64 = 6,
        Fixed32 = 7,
        Bool = 8,
        String = 9,
        Group = 10,
        Message = 11,
        Bytes = 12,
        UInt32 = 13,
        Enum = 14,
        SFixed32 = 15,
        SFixed64 = 16,
        SInt32 = 17,
        SInt64 = 18,
    }

    /// <summary>
    /// UnparseField quotes a string default only when CppType is String, and then escapes it only
    /// when ValueType is also String.
    /// </summary>
    public enum CppTypes {
        Unknown = 0,
        Int32 = 1,
        Int64 = 2,
        UInt32 = 3,
        UInt64 = 4,
        Double = 5,
        Float = 6,
        Bool = 7,
        Enum = 8,
        String = 9,
        Message = 10
    }
}
