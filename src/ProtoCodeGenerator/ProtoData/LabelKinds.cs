/*
 * Field labels; UnparseField prints each member's name in lowercase.
 */
namespace ProtoCodeGenerator.ProtoData {
    public enum LabelKinds {
        Optional = 1,
        Required = 2,
        Repeated = 3
    }
}
