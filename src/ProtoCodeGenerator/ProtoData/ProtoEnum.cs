/*
 * Models a protobuf enum at file level or nested in a message. FullName tries the enclosing
 * message's FullName, then the package's FullName, then the base name, and the IProtoMessage
 * members let code walk enums and messages alike.
 */
using System.Collections.Generic;

namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoEnum : AProtoBase, IProtoMessage
    {
        public ProtoFile File { get; set; }

        public ProtoMessage Parent { get; set; }
        /// <summary>
        /// ProtoMessageType.FromMessage climbs this chain to rebuild the enum's nesting.
        /// </summary>
        IProtoMessage IProtoMessage.Parent
        {
            get { return Parent; }
        }

        public override string FullName
        {
            get
            {
                if (File != null && File.Package != null)
                {
                    if (Parent != null)
                        return Parent.FullName + "." + Name;

                    return File.Package.FullName + "." + Name;
                }

                if (Parent != null)
                    return Parent.FullName + "." + Name;

                return base.FullName;
            }
        }

        public List<ProtoEnumField> Fields { get; set; }
        IEnumerable<IProtoField> IProtoMessage.Fields
        {
            get { return Fields; }
        }

        public bool IsNested
        {
            get
            {
                return Parent != null;
            }
        }
    }
}
