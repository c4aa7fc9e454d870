/*
 * Holds the options set on one protobuf field as a list of Option entries keyed by field number.
 * Each typed property reads through GetOption and writes through SetOption. SetOption stores
 * booleans as 1 or 0 and the ctype as an int, and it removes the entry when given null. The list
 * is created lazily: HasOptions never allocates it while Options does, so the getters test
 * HasOptions first. Option.Number can also be derived from a wire-style Code when no number is
 * set.
 */
namespace ProtoCodeGenerator.ProtoData
{
    using System.Collections.Generic;

    /// <summary>
    /// https://developers.google.com/protocol-buffers/docs/proto#options
    /// </summary>
    public class ProtoFieldOptions
    {
        /// <summary>
        /// Numbers are the option field tags, listed out of numeric order.
        /// </summary>
        private enum FieldNumbers
        {
            CTYPE = 1,
            PACKED = 2,
            DEPRECATED = 3,
            EXPERIMENTAL_MAP_KEY = 9,
            LAZY = 5,
            WEAK = 10,
            UNINTERPRETED_OPTION = 999,
        }

        public enum CTypes
        {
            STRING = 0,
            CORD = 1,
            STRING_PIECE = 2
        }

        /// <summary>
        /// One option entry; SetOption sets Parent to the owning ProtoFieldOptions when it creates
        /// the entry.
        /// </summary>
        public class Option
        {
            private string _name;
            private int _code;
            private int number;
            public ProtoFieldOptions Parent { get; set; }
            /// <summary>
            /// Known numbers map to their option names; any other number shows as its stored name
            /// or its number in parentheses, e.g. Number 50000 with no name gives (50000).
            /// </summary>
            public string Name
            {
                get
                {
                    string result = GetName(this.Number);
                    if (result == null)
                    {
                        result = "(" + (this._name ?? this.Number.ToString()) + ")";
                    }
                    return result;
                }
                set { this._name = value; }
            }
            public object Value { get; set; }
            public int Code
            {
                get { return _code; }
                set { _code = value; }
            }
            /// <summary>
            /// When number is 0 but Code is not, the number is Code divided by 8, which drops the
            /// low three wire-type bits of a protobuf key, so Code 17 gives 2 (packed); a nonzero
            /// number set directly takes precedence.
            /// </summary>
            public int Number
            {
                get
                {
                    if (number == 0 && _code != 0)
                    {
                        return (_code / 8);
                    }
                    return number;
                }
                set { number = value; }
            }

            /// <summary>
            /// Returns null for numbers outside FieldNumbers, which Name uses to fall back to the
            /// parenthesized form.
            /// </summary>
            private static string GetName(int number)
            {
                switch ((FieldNumbers)number)
                {
                    case FieldNumbers.UNINTERPRETED_OPTION:
                        return "uninterpreted_option";
                    case FieldNumbers.CTYPE:
                        return "ctype";
                    case FieldNumbers.PACKED:
                        return "packed";
                    case FieldNumbers.DEPRECATED:
                        return "deprecated";
                    case FieldNumbers.EXPERIMENTAL_MAP_KEY:
                        return "experimental_map_key";
                    case FieldNumbers.LAZY:
                        return "lazy";
                    case FieldNumbers.WEAK:
                        return "weak";
                    default:
                        return null;
                }
            }

            public override string ToString()
            {
                return ("Option: " + this.Name);
            }
        }

        /// <summary>
        /// Stays null until Options is read or a non-null value is set, so an options object with
        /// nothing set allocates no list.
        /// </summary>
        private List<Option> _options;

        /// <summary>
        /// Typ Chars stored as std::string
        /// </summary>
        public CTypes? CType
        {
            // Value holds the enum as a boxed int, written by SetOption, and is cast back here; an
            // absent option yields null rather than STRING.
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.CTYPE);
                    if (option != null)
                    {
                        return (CTypes)(int)option.Value;
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.CTYPE, value);
            }
        }

        /// <summary>
        /// The boolean options are stored as 1 or 0; any stored int other than 1 reads as false,
        /// and an absent option reads as null.
        /// </summary>
        public bool? IsPacked
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.PACKED);
                    if (option != null)
                    {
                        return ((int)option.Value == 1);
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.PACKED, value);
            }
        }

        public bool? IsDeprecated
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.DEPRECATED);
                    if (option != null)
                    {
                        return ((int)option.Value == 1);
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.DEPRECATED, value);
            }
        }
        
        public bool? IsLazy
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.LAZY);
                    if (option != null)
                    {
                        return ((int)option.Value == 1);
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.LAZY, value);
            }
        }

        /// <summary>
        /// Returns null when the stored value is not a string, since as does not throw.
        /// </summary>
        public string ExperimentalMapKey
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.EXPERIMENTAL_MAP_KEY);
                    if (option != null)
                    {
                        return option.Value as string;
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.EXPERIMENTAL_MAP_KEY, value);
            }
        }

        public bool? IsWeak
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.WEAK);
                    if (option != null)
                    {
                        return ((int)option.Value == 1);
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.WEAK, value);
            }
        }

        /// <summary>
        /// SetOption stores the array reference itself, so this returns the same array that was
        /// assigned.
        /// </summary>
        public byte[] UninterpretedOption
        {
            get
            {
                if (HasOptions)
                {
                    Option option = GetOption(FieldNumbers.UNINTERPRETED_OPTION);
                    if (option != null)
                    {
                        return option.Value as byte[];
                    }
                }
                return null;
            }
            set
            {
                SetOption(FieldNumbers.UNINTERPRETED_OPTION, value);
            }
        }

        /// <summary>
        /// Reading this creates an empty list if none exists, which GetOption and SetOption then
        /// use; entries added here bypass SetOption's value conversion.
        /// </summary>
        public List<Option> Options
        {
            get
            {
                if (this._options == null)
                {
                    this._options = new List<Option>();
                }
                return this._options;
            }
        }

        /// <summary>
        /// Unlike Options, this never allocates, so it is the check to use before reading.
        /// </summary>
        public bool HasOptions
        {
            get
            {
                return (this._options != null && this._options.Count > 0);
            }
        }

        public ProtoField Parent { get; set; }

        #region Options Accessors
        private Option GetOption(FieldNumbers fieldnum)
        {
            return this.GetOption((int)fieldnum);
        }

        /// <summary>
        /// Linear scan comparing each entry's derived Number, so an entry given only a Code matches
        /// too; returns the first match, or null when the list is null or empty.
        /// </summary>
        private Option GetOption(int fieldnum)
        {
            if (this._options != null && this._options.Count > 0)
            {
                for (int i = 0; i < this._options.Count; i++)
                {
                    if (this._options[i].Number == fieldnum)
                    {
                        return this._options[i];
                    }
                }
            }
            return null;
        }

        private void SetOption(FieldNumbers fieldnum, object value)
        {
            this.SetOption((int)fieldnum, value);
        }

        /// <summary>
        /// A null value removes every entry with this number; otherwise the entry is found or
        /// appended with Parent and Number set, and its Value is then converted by option kind,
        /// e.g. IsPacked = true stores 1.
        /// </summary>
        private void SetOption(int fieldnum, object value)
        {
            if (value == null) {
                this.RemoveOption(fieldnum);
            }
            else
            {
                if (_options == null)
                {
                    this._options = new List<Option>();
                }
                if (this._options != null)
                {
                    Option option = GetOption(fieldnum);
                    if (option == null)
                    {
                        option = new Option
                        {
                            Parent = this,
                            Number = fieldnum
                        };
                        this._options.Add(option);
                    }
                    // bool values are stored as 1 or 0 and the ctype enum as its int, so the typed
                    // getters can cast Value back to int; a value of the wrong type throws
                    // InvalidCastException here.
                    switch ((FieldNumbers)fieldnum)
                    {
                        case FieldNumbers.UNINTERPRETED_OPTION:
                        case FieldNumbers.EXPERIMENTAL_MAP_KEY:
                            option.Value = value;
                            break;
                        case FieldNumbers.CTYPE:
                            option.Value = (int)value;
                            break;
                        case FieldNumbers.PACKED:
                        case FieldNumbers.DEPRECATED:
                        case FieldNumbers.LAZY:
                        case FieldNumbers.WEAK:
                            option.Value = ((bool)value) ? 1 : 0;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all matching entries, not just the first.
        /// </summary>
        private void RemoveOption(int fieldnum)
        {
            if (_options != null && _options.Count > 0)
            {
                for (int i = 0; i < _options.Count; i++)
                {
                    if (_options[i].Number == fieldnum)
                    {
                        // i-- steps back after RemoveAt so the element that shifted into slot i is
                        // checked next; with matches at 0 and 1, both are removed.
                        _options.RemoveAt(i--);
                    }
                }
            }
        } 
        #endregion

        /// <summary>
        /// Reports the entry count only when there are options; otherwise it falls back to object's
        /// default, the type name.
        /// </summary>
        public override string ToString()
        {
            if (HasOptions)
            {
                return "Count: " + Options.Count;
            }
            return base.ToString();
        }
    }
}
