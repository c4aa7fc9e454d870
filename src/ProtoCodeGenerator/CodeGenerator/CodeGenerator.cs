/*
 * Turns a parsed ProtoFile into source text. Subclasses supply the Unparse methods, which share
 * one StringBuilder and an indent level. ToString first writes HeaderMessage as comment lines
 * followed by a blank line, then calls UnparseFile at level 0.
 */
using System;
using System.Text;
using ProtoCodeGenerator.ProtoData;

namespace ProtoCodeGenerator.CodeGenerator
{


    public abstract class CodeGenerator
    {
        protected abstract void UnparseFile(StringBuilder sb, ProtoFile file, int level = 0);
        protected abstract void UnparseEnum(StringBuilder sb, ProtoEnum @enum, int level = 0);
        protected abstract void UnparseEnumField(StringBuilder sb, IProtoField field, int level = 0);
        protected abstract void UnparseMessage(StringBuilder sb, ProtoMessage message, int level = 0);
        protected abstract void UnparseField(StringBuilder sb, IProtoField field, int level = 0);

        protected virtual string CommentPrefix => "// ";


        public virtual string HeaderMessage { get; set; }

        public virtual string ToString(ProtoFile protofile)
        {
            var sb = new StringBuilder(2048);
            if (!string.IsNullOrWhiteSpace(HeaderMessage))
            {
                // The two-character separators come first, and Split uses the first listed
                // separator that matches at a position, so "\r\n" counts as one break rather than
                // two breaks with an empty line between.
                foreach (var line in HeaderMessage.Split(new string[] { "\r\n", "\n\r", "\r", "\n" }, StringSplitOptions.None))
                {
                    sb.Append(CommentPrefix).Append(line).AppendLine();
                }
                sb.AppendLine();
            }
            UnparseFile(sb, protofile);
            return sb.ToString();
        }
    }
}
