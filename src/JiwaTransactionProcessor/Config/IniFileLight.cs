/*
 * Keeps an INI-style file in memory as a map from section name to a key/value map, plus a separate
 * map of comments. The file is read once at construction and written back only when Save is
 * called. Load fills both maps line by line, tracking the current section and the last comment
 * seen. That comment is attached to the next pair (keyed "section.key") or section header, and one
 * left over at the end is stored under the empty key. ReadValue and WriteValue lock the section
 * map, and Populate and WriteBack use them to copy values between this store and properties marked
 * with IniAttribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace JiwaTransactionProcessor.Config
{
    class IniFileLight : IKeyValueStoreProvider
    {
        /// <summary>
        /// Path given to the constructor; Save() writes to this same file even when it did not
        /// exist when the object was built.
        /// </summary>
        private string fileName = null;

        /// <summary>
        /// Characters Load uses to classify a trimmed line; Save writes comments with CommentStart1
        /// and writes literal brackets and '=' for headers and pairs.
        /// </summary>
        internal static char EqualitySign = '=';
        internal static char SectionOpenBracket = '[';
        internal static char SectionCloseBracket = ']';
        internal static char CommentStart1 = ';';
        internal static char CommentStart2 = '#';

        /// <summary>
        /// Comment text without its leading symbol, keyed by section name for a header, by
        /// "section.key" for a pair, or by "" for a comment left at the end of the file.
        /// </summary>
        private readonly Dictionary<string, string> _comments = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A missing file is not an error: both maps start empty and the first Save creates the
        /// file.
        /// </summary>
        internal IniFileLight(string path)
        {
            fileName = path;
            if (!File.Exists(fileName))
                return;

            var reader = File.OpenText(fileName);
            Load(reader);
            reader.Close();
        }

        internal Dictionary<string, Dictionary<string, string>> Sections
        {
            get { return _sections; }
        }

        internal Dictionary<string, string> Comments
        {
            get { return _comments; }
        }

        /// <summary>
        /// Returns null when either the section or the key is absent; a pair read as "a=" gives an
        /// empty string instead.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            lock (_sections)
            {
                return Sections.ContainsKey(section) == false ? null :
                    Sections[section].ContainsKey(key) ? Sections[section][key] : null;
            }
        }

        /// <summary>
        /// Creates the section on first use and then adds or overwrites the key, so repeated writes
        /// keep one entry per name; nothing reaches disk until Save.
        /// </summary>
        public void WriteValue(string section, string name, string val)
        {
            lock (_sections)
            {
                if (!_sections.ContainsKey(section))
                    _sections.Add(section, new Dictionary<string, string>());
                if (!_sections[section].ContainsKey(name))
                    _sections[section].Add(name, val);
                else
                    _sections[section][name] = val;
            }
        }

        /// <summary>
        /// Single pass over the text. A comment line only remembers its text, so a later comment
        /// replaces an earlier unused one. A key=value line is stored only once a section header
        /// has been seen, and a bracketed line starts a new section. Any other line, including
        /// pairs before the first header, is dropped.
        /// </summary>
        private void Load(StreamReader reader)
        {
            if (reader == null)
                return;

            string currentSection = null;
            string comment = null;

            while (reader.Peek() != -1)
            {
                var line = reader.ReadLine();
                if (line == null)
                    continue;
                line = line.Trim();

                // Check for commented line
                if (line.Length > 0)
                {
                    // A lone ';' or '#' is skipped without setting or clearing the pending
                    // comment.
                    if (line[0] == CommentStart1 || line[0] == CommentStart2)
                    {
                        if (line.Length > 1)
                            // Remove leading comment symbol
                            comment = line.Substring(1);
                        continue;
                    }

                    // Check for key value pair
                    if (currentSection != null)
                    {
                        // Splits on the first '=', so "url=a=b" gives name "url" and value "a=b".
                        var i = line.IndexOf(EqualitySign);
                        var p = i;

                        // Needs a non-empty name: "a=" is read as an empty value, while "=b" is not
                        // read as a pair and falls through to the section check.
                        if (i > 0)
                        {
                            var name = line.Substring(0, p).TrimEnd();
                            var val = line.Substring(p + 1, line.Length - p - 1).TrimStart();

                            // read comment
                            if (comment != null)
                            {
                                // Same composite key that Save looks up to write this comment back
                                // above the pair.
                                var key = currentSection + "." + name;
                                if (_comments.ContainsKey(key))
                                    _comments[key] = comment;
                                else
                                    _comments.Add(key, comment);
                                comment = null;
                            }

                            // A key repeated within a section keeps the last value read.
                            if (_sections[currentSection].ContainsKey(name))
                                _sections[currentSection][name] = val;
                            else
                                _sections[currentSection].Add(name, val);

                            continue;
                        }
                    }

                    // Check for section name or section comment
                    if (line.Length > 2
                        && line[0] == SectionOpenBracket
                        && line[line.Length - 1] == SectionCloseBracket)
                    {
                        // new section found
                        currentSection = line.Substring(1, line.Length - 2).Trim();

                        // Add new section 
                        if (comment != null)
                        {
                            // The header check needs more than two characters, so "[]" is ignored;
                            // the name is trimmed, so "[ A ]" becomes section "A", and the pending
                            // comment is tied to that name.
                            var key = currentSection;
                            if (_comments.ContainsKey(key))
                                _comments[key] = comment;
                            else
                                _comments.Add(key, comment);
                            comment = null;
                        }

                        // A repeated header such as a second "[A]" reopens the existing section,
                        // so its earlier keys stay and new ones merge in.
                        if (!_sections.ContainsKey(currentSection))
                            _sections.Add(currentSection, new Dictionary<string, string>());
                    }
                }
            }

            // read last comment on file
            if (comment != null && !_comments.ContainsKey(""))
                _comments.Add("", comment);
        }

        /// <summary>
        /// Writes sections in dictionary enumeration order, each preceded by its comment, with each
        /// pair preceded by its own comment; the caller owns the writer and closes it.
        /// </summary>
        public void Save(StreamWriter writer)
        {
            lock (_sections)
            {
                foreach (var section in _sections)
                {
                    // write comment
                    if (_comments.ContainsKey(section.Key))
                        writer.WriteLine(CommentStart1 + _comments[section.Key]);

                    // write section name
                    writer.WriteLine("[" + section.Key + "]");

                    // write key-value pairs
                    foreach (var pairs in section.Value)
                    {
                        // write comment
                        if (_comments.ContainsKey(section.Key + "." + pairs.Key))
                            writer.WriteLine(CommentStart1 + _comments[section.Key + "." + pairs.Key]);

                        // write key-value pair
                        writer.WriteLine(pairs.Key + "=" + pairs.Value);
                    }
                }

                // write last comment
                if (_comments.ContainsKey(""))
                    writer.WriteLine(CommentStart1 + _comments[""]);
            }
        }

        /// <summary>
        /// Creates or truncates the constructor's file and writes the whole in-memory state to it.
        /// </summary>
        public void Save()
        {
            var writer = File.CreateText(fileName);
            Save(writer);
            writer.Close();
        }

        #region INI Attribute Mapping Methods

        /// <summary>
        /// Strings pass through unchanged, even when null. For any other type, a null or empty
        /// value, a parse failure or an unsupported type all return defaultValue. Parsing uses the
        /// current culture; for int, "42" gives 42 while "abc" gives defaultValue.
        /// </summary>
        private object ConvertTo(string value, Type t, object defaultValue)
        {
            try
            {
                if (t == typeof(string))
                    return value;

                if (string.IsNullOrEmpty(value))
                    return defaultValue;

                if (t == typeof(bool))
                    return bool.Parse(value);

                if (t == typeof(int))
                    return int.Parse(value);

                if (t == typeof(uint))
                    return uint.Parse(value);

                if (t == typeof(byte))
                    return byte.Parse(value);

                if (t == typeof(long))
                    return long.Parse(value);

                if (t == typeof(ulong))
                    return ulong.Parse(value);

                if (t == typeof(decimal))
                    return decimal.Parse(value);

                if (t == typeof(double))
                    return double.Parse(value);

                // DateTime is stored as an OLE Automation date number, the same form
                // ObjectToString produces.
                if (t == typeof(DateTime))
                    return DateTime.FromOADate(double.Parse(value));

                throw new Exception("Unsupported data type");

            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Null stays null, which Save then writes as "key="; a DateTime becomes its OLE Automation
        /// number so ConvertTo can read it back.
        /// </summary>
        private string ObjectToString(object value, Type t)
        {
            if (value == null)
                return null;

            if (t == typeof(DateTime))
                return ((DateTime)value).ToOADate().ToString();

            return value.ToString();
        }

        /// <summary>
        /// Sets each readable and writable property carrying an IniAttribute from the given
        /// section, using the attribute's Name or, when that is empty, the property name as key. A
        /// missing or unparsable value falls back to the attribute's DefaultValue, except for
        /// string properties, which receive null for a missing key.
        /// </summary>
        internal void Populate(object highLevelObject, string section)
        {
            var t = highLevelObject.GetType();

            foreach (var p in t.GetProperties())
            {
                // ReSharper disable once UsePatternMatching
                if (p.CanRead && p.CanWrite)
                    foreach (var a in Attribute.GetCustomAttributes(p))
                    {
                        var attribute = a as IniAttribute;
                        if (attribute != null)
                        {
                            var val = ReadValue(section, string.IsNullOrEmpty(attribute.Name) ? p.Name : attribute.Name);
                            var rv = ConvertTo(val, p.PropertyType, attribute.DefaultValue);
                            p.SetValue(highLevelObject, rv, null);
                        }
                    }
            }
        }

        /// <summary>
        /// Mirror of Populate: copies each such property's current value into the section in
        /// memory; Save must be called afterwards to persist it.
        /// </summary>
        internal void WriteBack(object highLevelObject, string section)
        {
            var t = highLevelObject.GetType();

            foreach (var p in t.GetProperties())
            {
                // ReSharper disable once UsePatternMatching
                if (p.CanRead && p.CanWrite)
                    foreach (var a in Attribute.GetCustomAttributes(p))
                    {
                        var attribute = a as IniAttribute;
                        if (attribute != null)
                        {
                            WriteValue(section, string.IsNullOrEmpty(attribute.Name) ? p.Name : attribute.Name,
                                ObjectToString(p.GetValue(highLevelObject, null), p.PropertyType));
                        }
                    }
            }
        }

        #endregion
    }
}
