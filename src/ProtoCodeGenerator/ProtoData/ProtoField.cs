/*
 * Describes one field or extension of a message: its name, number, label, value, default and
 * options. It also describes how its protobuf value type maps to a C++ type. The C++ type follows
 * the value type automatically until it has been set once. FullName is qualified by the parent
 * message, or by the file's package when there is no parent.
 */
using System;

namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoField : AProtoBase, IProtoField
    {
        private ValueTypes _valueType;
        private CppTypes _cppType;
        private string _valueTypeName;

        public ProtoFile File { get; set; }
        public ProtoMessage Parent { get; set; }

        /// <summary>
        /// The explicit interface setter casts to ProtoMessage, so assigning any other AProtoBase
        /// through IProtoField throws InvalidCastException.
        /// </summary>
        AProtoBase IProtoField.Parent { get { return this.Parent; } set { this.Parent = (ProtoMessage)value; } }

        /// <summary>
        /// A top-level field with a package is qualified by the package name, for example "p.f".
        /// </summary>
        public override string FullName
        {
            get
            {
                // The parent message takes precedence over the package, and a field with neither
                // keeps its bare Name. A field f in message M gives M.FullName + ".f".
                if (this.File != null && this.File.Package != null)
                {
                    if (this.Parent != null)
                        return this.Parent.FullName + "." + this.Name;
                    else
                        return this.File.Package.Name + "." + this.Name;
                }
                else if (this.Parent != null)
                    return this.Parent.FullName + "." + this.Name;

                return base.FullName;
            }
        }

        public object Value { get; set; }
        public int Number { get; set; }
        public LabelKinds Label { get; set; }

        public ValueTypes ValueType
        {
            get { return _valueType; }
            set
            {
                _valueType = value;
                // The C++ type is derived only while CppType equals CppTypes.Unknown. Setting
                // ValueType to SInt32 gives Int32, and a later ValueType of UInt64 leaves Int32 in
                // place. An explicit CppType set beforehand is never overwritten. Value types not
                // listed leave CppType unchanged.
                if (_cppType == CppTypes.Unknown)
                {
                    switch (_valueType)
                    {
                        case ValueTypes.Bool:
                            _cppType = CppTypes.Bool;
                            break;
                        case ValueTypes.String:
                        // Both string and bytes map to CppTypes.String, and Group maps to Message
                        // like a nested message does.
                        case ValueTypes.Bytes:
                            _cppType = CppTypes.String;
                            break;
                        case ValueTypes.Enum:
                            _cppType = CppTypes.Enum;
                            break;
                        case ValueTypes.Double:
                            _cppType = CppTypes.Double;
                            break;
                        case ValueTypes.Float:
                            _cppType = CppTypes.Float;
                            break;
                        case ValueTypes.Fixed32:
                        case ValueTypes.UInt32:
                            _cppType = CppTypes.UInt32;
                            break;
                        case ValueTypes.Int32:
                        case ValueTypes.SFixed32:
                        case ValueTypes.SInt32:
                            _cppType = CppTypes.Int32;
                            break;
                        case ValueTypes.UInt64:
                        case ValueTypes.Fixed64:
                            _cppType = CppTypes.UInt64;
                            break;
                        case ValueTypes.Int64:
                        case ValueTypes.SFixed64:
                        case ValueTypes.SInt64:
                            _cppType = CppTypes.Int64;
                            break;
                        case ValueTypes.Group:
                        case ValueTypes.Message:
                            _cppType = CppTypes.Message;
                            break;
                    }
                }
            }
        }

        public CppTypes CppType
        {
            get { return _cppType; }
            set { _cppType = value; }
        }

        public string ValueTypeName
        {
            // An explicitly set name wins. Otherwise the enum name is lowercased, so
            // ValueTypes.Fixed32 gives "fixed32".
            get { return _valueTypeName ?? this.ValueType.ToString().ToLower(); }
            set { _valueTypeName = value; }
        }

        public string CppTypeName
        {
            // This getter also returns the explicit ValueTypeName when one is set, and only
            // otherwise the lowercased CppType, such as "uint32".
            get { return _valueTypeName ?? this.CppType.ToString().ToLower(); }
        }

        public object DefaultValue { get; set; }
        /// <summary>
        /// A null DefaultValue means the field has no default.
        /// </summary>
        public bool HasDefaultValue { get { return DefaultValue != null; } }

        public ProtoFieldOptions Options { get; set; }

        public bool HasOptions
        {
            get { return (Options != null && Options.HasOptions); }
        }

        public string ExtendedType { get; set; }

        /// <summary>
        /// A field counts as an extension exactly when ExtendedType, the type it extends, is set.
        /// </summary>
        public bool IsExtension { get { return ExtendedType != null; } }
    }
}
