/*
 * Holds what can nest inside a .proto file or a message: child messages, enums and extension
 * fields. It walks those trees lazily with yield iterators. Each Has* property treats a null list
 * and an empty list alike, so the walkers skip either without checks. The public enumerators start
 * from this container. With recursive false they stay at this level, and with recursive true they
 * descend depth-first through child messages.
 */
using System.Collections.Generic;

namespace ProtoCodeGenerator.ProtoData
{
    public abstract class AProtoContainer : AProtoBase
    {
        public virtual ProtoFile File { get; set; }
        public virtual ProtoMessage Parent { get; set; }

        public List<ProtoMessage> Messages { get; set; }

        public List<ProtoEnum> Enums { get; set; }

        public bool HasMessages
        {
            get { return (Messages != null && Messages.Count > 0); }
        }

        public bool HasEnums
        {
            get { return (Enums != null && Enums.Count > 0); }
        }

        public List<ProtoField> Extensions { get; set; }

        public bool HasExtensions
        {
            get { return (Extensions != null && Extensions.Count > 0); }
        }

        /// <summary>
        /// Yields this container's own enums first, then, for each child message in order, that
        /// message's enums and those of its descendants. With recursive false only the own enums
        /// are returned.
        /// </summary>
        public IEnumerable<ProtoEnum> EnumerateAllEnums(bool recursive = true)
        {
            foreach (var item in EnumerateAllEnums(this, recursive))
                yield return item;
        }

        private IEnumerable<ProtoEnum> EnumerateAllEnums(AProtoContainer message, bool recursive = true)
        {
            if (message.HasEnums)
            {
                foreach (var e in message.Enums)
                    yield return e; 
            }
            
            if (recursive)
            {
                if (message.HasMessages)
                {
                    foreach (var m in message.Messages)
                        foreach (var item in EnumerateAllEnums(m, true))
                            yield return item;
                }
            }
        }

        /// <summary>
        /// Pre-order walk: each message is followed by all of its nested messages before its next
        /// sibling. Enums are never returned.
        /// </summary>
        public IEnumerable<ProtoMessage> EnumerateAllMessages(bool recursive = true)
        {
            foreach (var item in EnumerateAllMessages(this, recursive))
                yield return item;
        }
        
        private IEnumerable<ProtoMessage> EnumerateAllMessages(AProtoContainer message, bool recursive = true)
        {
            if (message.HasMessages)
            {
                foreach (var m in message.Messages)
                {
                    yield return m;

                    if (recursive)
                    {
                        foreach (var submes in EnumerateAllMessages(m, true))
                            yield return submes;
                    }
                }
            }
        }

        /// <summary>
        /// At every level enums come before messages, and each message is followed by its own
        /// subtree. A file with enum E and message M, where M holds enum F and message N, yields E,
        /// M, F, N.
        /// </summary>
        public IEnumerable<IProtoMessage> EnumerateAll(bool recursive = true)
        {
            foreach (var item in EnumerateAll(this, recursive))
                yield return item;
        }

        private IEnumerable<IProtoMessage> EnumerateAll(AProtoContainer message, bool recursive = true)
        {
            if (message.HasEnums)
            {
                foreach (var e in message.Enums)
                    yield return e;
            }

            if (message.HasMessages)
            {
                foreach (var m in message.Messages)
                {
                    yield return m;

                    if (recursive)
                    {
                        foreach (var submes in EnumerateAll(m, true))
                            yield return submes;
                    }
                }
            }
        }
    }
}
