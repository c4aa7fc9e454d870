/*
 * Describes a message or enum type by name and nesting, without holding its parsed definition.
 * FromMessage builds a chain of these from an IProtoMessage, outermost first. GetMessage walks the
 * chain back down through the file's Messages and Enums to find the definition again. FullName and
 * JavaFullName rebuild names from the same parent chain, prefixed with a package name derived from
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoMessageType
    {
        /// <summary>
        /// A type needs a file or a parent; when no file is given, File is taken from the parent.
        /// IsMessage is always the inverse of IsEnum.
        /// </summary>
        public ProtoMessageType(string name, ProtoFile file, ProtoMessageType parent, bool isEnum)
        {
            if (file == null && parent == null)
            {
                throw new ArgumentNullException("file", "'file' cannot be null if 'parent' is null.");
            }

            this.Name = name;
            this.File = file ?? parent.File;
            this.Parent = parent;
            this.IsEnum = isEnum;
            this.IsMessage = !isEnum;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Walks outward, prefixing each parent's name, then adds the package; e.g. package a.b,
        /// parent Outer and name Inner give a.b.Outer.Inner.
        /// </summary>
        public string FullName
        {
            get
            {
                string str = this.Name;
                for (ProtoMessageType parent = this.Parent; parent != null; parent = parent.Parent)
                {
                    str = parent.Name + "." + str;
                }
                if (File != null)
                {
                    str = PackageName + "." + str;
                }
                return str;
            }
        }

        /// <summary>
        /// Same walk, but nested names are joined with + and the prefix is JavaPackageName, e.g.
        /// a.b.Foo.Outer+Inner.
        /// </summary>
        public string JavaFullName
        {
            get
            {
                string str = this.Name;
                for (ProtoMessageType parent = this.Parent; parent != null; parent = parent.Parent)
                {
                    str = parent.Name + "+" + str;
                }
                if (File != null)
                {
                    str = JavaPackageName + "." + str;
                }
                return str;
            }
        }

        public ProtoFile File { get; private set; }

        public ProtoMessageType Parent { get; private set; }

        public string PackageName
        {
            get
            {
                if (File != null)
                {
                    return File.Package.Name;
                }
                return "";
            }
        }

        /// <summary>
        /// Uses the java outer class name option, or else the file name with every .proto removed.
        /// It appends that name to the package unless the package already ends with it as a whole
        /// segment. For package com.x and foo.proto this gives com.x.foo; for com.foo it gives
        /// com.foo; for com.myfoo it gives com.myfoo.foo.
        /// </summary>
        public string JavaPackageName
        {
            get
            {
                if (File != null)
                {
                    string str;
                    if (File.HasOptions && File.Options.JavaOuterClassName != null)
                    {
                        str = File.Options.JavaOuterClassName;
                    }
                    else
                    {
                        str = File.Name.Replace(".proto", "");
                    }
                    if (File.Package.Name.EndsWith(str))
                    {
                        // A suffix match counts only if it follows a dot; equal-length names
                        // return the package unchanged.
                        if ((str.Length < File.Package.Name.Length) && (File.Package.Name[File.Package.Name.Length - str.Length - 1] != '.'))
                        {
                            return (File.Package.Name + "." + str);
                        }
                    }
                    else if (str.Length > 0)
                    {
                        return (File.Package.Name + "." + str);
                    }
                    return File.Package.Name;
                }
                return "";
            }
        }

        public bool IsEnum { get; private set; }

        public bool IsMessage { get; private set; }

        public bool IsNested
        {
            get
            {
                return Parent != null;
            }
        }

        /// <summary>
        /// Collects the chain innermost to outermost by inserting at index 0, then creates each
        /// level with the previous one as parent and returns the innermost. The outermost message
        /// must have a File, or the constructor throws.
        /// </summary>
        public static ProtoMessageType FromMessage(IProtoMessage message)
        {
            List<IProtoMessage> messages = new List<IProtoMessage>();
            IProtoMessage p;
            for (p = message; p != null; p = p.Parent)
            {
                messages.Insert(0, p);
            }

            ProtoMessageType parentMessageType = null;
            foreach (var m in messages)
            {
                parentMessageType = new ProtoMessageType(m.Name, m.File, parentMessageType, m is ProtoEnum);
            }
            return parentMessageType;
        }

        /// <summary>
        /// Lists the chain outermost first by inserting at index 0, then returns the innermost
        /// definition found, taking the first name match at each level.
        /// </summary>
        public IProtoMessage GetMessage()
        {
            List<ProtoMessageType> messageTypes = new List<ProtoMessageType>();
            for (ProtoMessageType current = this; current != null; current = current.Parent)
            {
                messageTypes.Insert(0, current);
            }

            if (messageTypes.Count > 0)
            {
                // Resolution starts from the file's top-level messages or enums and then descends
                // through nested messages by name, taking an enum level from the Enums of the
                // enclosing message. It stops once an enum level is reached.
                IProtoMessage message = messageTypes[0].IsEnum ? (IProtoMessage)File.Enums.FirstOrDefault(x => x.Name == messageTypes[0].Name) : File.Messages.FirstOrDefault(x => x.Name == messageTypes[0].Name);
                if (!messageTypes[0].IsEnum)
                {
                    for (int i = 1; i < messageTypes.Count; i++)
                    {
                        message = messageTypes[i].IsEnum ? (IProtoMessage)(message as ProtoMessage).Enums.FirstOrDefault(x => x.Name == messageTypes[i].Name) : (message as ProtoMessage).Messages.FirstOrDefault(x => x.Name == messageTypes[i].Name);
                        if (messageTypes[i].IsEnum)
                        {
                            break;
                        }
                    }
                }
                return message;
            }
            return null;
        }

        public override string ToString()
        {
            return ("ProtoMessageType: " + this.FullName);
        }
    }
}
