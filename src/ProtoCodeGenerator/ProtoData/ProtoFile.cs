/*
 * Models a whole .proto file: a root container that has a package, imports and file-level options.
 * ProtoFileOptions keeps options in one list of Option entries found by field number. The typed
 * properties read and write that list through GetOption and SetOption. Setting a typed property to
 * null removes its entry. An Option with no explicit Number takes it from Code divided by 8, and
 * takes its printed name from a table of known numbers.
 */
using System;
using System.Collections.Generic;

namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoFile : AProtoContainer
    {
        /// <summary>
        /// A file is the root of the tree: it reports no owning file and no parent, and assigning
        /// either throws NotSupportedException.
        /// </summary>
        public override ProtoFile File
        {
            get { return null; }
            set { throw new NotSupportedException(); }
        }

        public override ProtoMessage Parent
        {
            get { return null; }
            set { throw new NotSupportedException(); }
        }

        public ProtoPackage Package { get; set; }

        public List<ProtoImport> Imports { get; set; }

        public bool HasImports
        {
            get { return (Imports != null && Imports.Count > 0); }
        }

        public ProtoFileOptions Options { get; set; }

        public bool HasOptions
        {
            get { return (Options != null && Options.HasOptions); }
        }
    }

    public class ProtoFileOptions
    {
        public class Option
        {
            private string _name;
            private int number;

            public ProtoFileOptions Parent { get; set; }

            public string Name
            {
                // A known number gives its option name, so 9 gives "optimize_for". Any other
                // number gives the stored name in parentheses, such as "(my.opt)". With no stored
                // name it gives the number itself, such as "(50000)".
                get { return GetName(this.Number) ?? "(" + (_name ?? this.Number.ToString()) + ")"; }
                set { _name = value; }
            }

            public object Value { get; set; }

            public int Code { get; set; }
            public int Number
            { 
                // When no number was set, Code / 8 is used, which drops the low three bits that
                // hold the wire type in a protobuf tag. Code 74 gives 9, that is optimize_for. A
                // number set explicitly always wins.
                get { return number == 0 && this.Code != 0 ? this.Code / 8 : number; }
                set { number = value; }
            }

            private static string GetName(int number)
            {
                switch ((FieldNumbers)number)
                {
                    case FieldNumbers.OPTIMIZE_FOR:
                        return "optimize_for";
                    case FieldNumbers.JAVA_PACKAGE:
                        return "java_package";
                    case FieldNumbers.GO_PACKAGE:
                        return "go_package";
                    case FieldNumbers.JAVA_OUTER_CLASSNAME:
                        return "java_outer_classname";
                    case FieldNumbers.JAVA_MULTIPLE_FILES:
                        return "java_multiple_files";
                    case FieldNumbers.CC_GENERIC_SERVICES:
                        return "cc_generic_services";
                    case FieldNumbers.JAVA_GENERIC_SERVICES:
                        return "java_generic_services";
                    case FieldNumbers.PY_GENERIC_SERVICES:
                        return "py_generic_services";
                    case FieldNumbers.JAVA_GENERATE_EQUALS_AND_HASH:
                        return "java_generate_equals_and_hash";
                    case FieldNumbers.UNINTERPRETED_OPTION:
                        return "uninterpreted_option";
                    default:
                        return null;
                }
            }
            

            public override string ToString()
            {
                return "Option: " + Name;
            }
        }

        public enum OptimizeMode : int
        {
            SPEED = 1,
            CODE_SIZE = 2,
            LITE_RUNTIME = 3
        }

        private List<Option> _options;

        public ProtoFile Parent { get; set; }

        /// <summary>
        /// Each typed getter returns null when the option is missing. The string getters also
        /// return null when the stored Value is not a string.
        /// </summary>
        public string JavaPackage
        { 
            get { return HasOptions && GetOption(FieldNumbers.JAVA_PACKAGE) != null ? GetOption(FieldNumbers.JAVA_PACKAGE).Value as string : null; }
            set { this.SetOption(FieldNumbers.JAVA_PACKAGE, value); }
        }

        public string JavaOuterClassName
        { 
            get { return HasOptions && GetOption(FieldNumbers.JAVA_OUTER_CLASSNAME) != null ? GetOption(FieldNumbers.JAVA_OUTER_CLASSNAME).Value as string : null; }
            set { this.SetOption(FieldNumbers.JAVA_OUTER_CLASSNAME, value); }
        }

        public OptimizeMode? OptimizeFor
        {
            // The stored Value is unboxed with an (int) cast and converted to OptimizeMode. A
            // Value of 1 gives SPEED.
            get { return HasOptions && GetOption(FieldNumbers.OPTIMIZE_FOR) != null ? (OptimizeMode?)(OptimizeMode)(int)GetOption(FieldNumbers.OPTIMIZE_FOR).Value : null; }
            set { this.SetOption(FieldNumbers.OPTIMIZE_FOR, value); }
        }

        //uninterpreted_option
        public byte[] UninterpretedOption
        {
            get { return HasOptions && GetOption(FieldNumbers.UNINTERPRETED_OPTION) != null ? GetOption(FieldNumbers.UNINTERPRETED_OPTION).Value as byte[] : null; }
            set { this.SetOption(FieldNumbers.UNINTERPRETED_OPTION, value); }
        }

        /// <summary>
        /// Reading Options creates an empty list on demand. HasOptions stays false until an entry
        /// is actually added.
        /// </summary>
        public List<Option> Options
        {
            get
            {
                if (this._options == null)
                    this._options = new List<Option>();

                return this._options;
            }
        }

        public bool HasOptions
        {
            get { return _options != null && _options.Count > 0; }
        }

        #region Options

        private enum FieldNumbers : int
        {
            JAVA_PACKAGE = 1,
            GO_PACKAGE = 11,
            OPTIMIZE_FOR = 9,
            JAVA_OUTER_CLASSNAME = 8,   // Controls the name of the wrapper Java class generated for the .proto file.
            JAVA_MULTIPLE_FILES = 10,
            CC_GENERIC_SERVICES = 16,
            JAVA_GENERIC_SERVICES = 17,
            PY_GENERIC_SERVICES = 18,
            JAVA_GENERATE_EQUALS_AND_HASH = 20,   // Generate equals() and hashCode() for all messages defined in the .proto file.
            UNINTERPRETED_OPTION = 999,   // The parser stores options it doesn't recognize here.
        }

        /// <summary>
        /// A linear scan that returns the first entry whose Number, explicit or derived from Code,
        /// equals fieldnum, or null if there is none.
        /// </summary>
        private Option GetOption(FieldNumbers fieldnum)
        {
            return GetOption((int)fieldnum);
        }
        private Option GetOption(int fieldnum)
        {
            if (_options != null && _options.Count > 0)
            {
                for (int i = 0; i < _options.Count; i++)
                {
                    if (_options[i].Number == fieldnum)
                        return _options[i];
                }
            }
            return null;
        }

        private void SetOption(FieldNumbers fieldnum, object value)
        {
            SetOption((int)fieldnum, value);
        }

        private void SetOption(int fieldnum, object value)
        {
            // Null means remove, so assigning null to a typed property deletes its entry instead
            // of storing null.
            if (value == null)
            {
                RemoveOption(fieldnum);
                return;
            }

            if (_options == null)
                _options = new List<Option>();

            if (_options != null)
            {
                var option = GetOption(fieldnum);
                // A missing entry is created with the number set directly, so its Number does not
                // depend on Code.
                if (option == null)
                    _options.Add(option = new Option() { Parent = this, Number = fieldnum });

                switch ((FieldNumbers)fieldnum)
                {
                    case FieldNumbers.CC_GENERIC_SERVICES:
                    case FieldNumbers.JAVA_GENERATE_EQUALS_AND_HASH:
                    case FieldNumbers.JAVA_GENERIC_SERVICES:
                    case FieldNumbers.JAVA_MULTIPLE_FILES:
                    case FieldNumbers.PY_GENERIC_SERVICES:
                    {
                        // Boolean options are stored as the integers 1 and 0, not as bool. Numbers
                        // outside both case groups get an entry with no Value assigned.
                        option.Value = ((bool)value) ? 1 : 0;
                        break;
                    }
                    case FieldNumbers.JAVA_PACKAGE:
                    case FieldNumbers.JAVA_OUTER_CLASSNAME:
                    case FieldNumbers.OPTIMIZE_FOR:
                    case FieldNumbers.UNINTERPRETED_OPTION:
                    {
                        option.Value = value;
                        break;
                    }
                }
            }
        }

        private void RemoveOption(int fieldnum)
        {
            if (_options != null && _options.Count > 0)
            {
                for (int i = 0; i < _options.Count; i++)
                {
                    if (_options[i].Number == fieldnum)
                    {
                        // Every matching entry is removed, not only the first one. The i-- step
                        // keeps the scan from skipping the element that moves into the freed slot.
                        _options.RemoveAt(i--);
                    }
                }
            }
        }
        #endregion

        public override string ToString()
        {
            if (this.HasOptions)
                return "Count: " + this.Options.Count;
            return base.ToString();
        }
    }

    public class ProtoImport : AProtoBase
    {
        public ProtoFile File { get; set; }
        /// <summary>
        /// Starts as null and is filled by Converter.ResolveReferences once the imported module is
        /// found and its declared name matches the import.
        /// </summary>
        public ProtoFile Imported { get; set; }
    }

    public class ProtoPackage : AProtoBase
    {
        public ProtoFile File { get; set; }
    }
}
