/*
 * Models a message type: it is a container of nested messages, enums and extensions, and it also
 * has its own fields and an optional extension range. FullName joins the chain of parent messages,
 * and a top-level message in a packaged file is prefixed with the package name, so message A
 * nested in B under package p gives "p.B.A". The message is exposed through IProtoMessage with the
 * same parent and fields.
 */
using System.Collections.Generic;

namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoMessage : AProtoContainer, IProtoMessage
    {
        IProtoMessage IProtoMessage.Parent { get { return this.Parent; } }

        public override string FullName
        {
            get
            {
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

        public List<ProtoField> Fields { get; set; }

        public bool HasFields
        {
            get { return (Fields != null && Fields.Count > 0); }
        }

        public ProtoExtensionsRange ExtensionsRange { get; set; }

        public bool IsExtendable
        {
            // A message counts as extendable only when it has a range whose End is above zero.
            get { return (ExtensionsRange != null && ExtensionsRange.End > 0); }
        }

        IEnumerable<IProtoField> IProtoMessage.Fields { get { return Fields; } }

        public bool IsNested { get { return Parent != null; } }
    }
}
