/*
 * A read-only view of a message: its file, enclosing message, names, whether it is nested, and its
 * fields.
 */
using System;
using System.Collections.Generic;

namespace ProtoCodeGenerator.ProtoData {
    public interface IProtoMessage {
        ProtoFile File { get; }
        IProtoMessage Parent { get; }
        String Name { get; }
        String FullName { get; }
        Boolean IsNested { get; }
        IEnumerable<IProtoField> Fields { get; }
    }
}
