/*
 * Models one enum value. FullName is built from the parent enum's FullName or, without a parent,
 * from the package's Name, and every type member reports a fixed 32-bit integer.
 */
namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoEnumField : AProtoBase, IProtoField
    {
        public ProtoFile File { get; set; }

        public ProtoEnum Parent { get; set; }
        /// <summary>
        /// Setting Parent through IProtoField casts to ProtoEnum, so any other AProtoBase throws
        /// InvalidCastException, while null clears it.
        /// </summary>
        AProtoBase IProtoField.Parent
        {
            get { return Parent; }
            set { Parent = (ProtoEnum)value; }
        }

        public override string FullName
        {
            get
            {
                if (File != null && File.Package != null)
                {
                    if (Parent != null)
                        return Parent.FullName + "." + Name;

                    return File.Package.Name + "." + Name;
                }

                if (Parent != null)
                    return Parent.FullName + "." + Name;

                return base.FullName;
            }
        }

        public object Value { get; set; }

        public int Number { get; set; }

        /// <summary>
        /// These four members are constant and ignore Value: int32, Int32 and int for every entry.
        /// </summary>
        public ValueTypes ValueType {
            get { return ValueTypes.Int32; }
        }

        public CppTypes CppType {
            get { return CppTypes.Int32; }
        }

        public string ValueTypeName {
            get { return "int32"; }
        }

        public string CppTypeName {
            get { return "int"; }
        }
    }
}
