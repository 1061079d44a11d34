/*
 * Keeps an INI file in memory as two parallel lists: index i holds section i's name and its
 * key-value dictionary. The constructor loads the whole file, ReadValue and WriteValue work only
 * on memory, and Save rewrites the whole file from the lists. Lines starting with ';', and lines
 * with neither a bracketed header nor '=', are dropped on load and so are gone after Save. Lookups
 * ignore the section argument and search the sections in file order.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace JiwaTransactionProcessor.Config
{
    /// <summary>
    /// Represents a ini (aka configuration) file, for ini-file API substitution.
    /// </summary>
    public class IniLight : IKeyValueStoreProvider
    {
        /// <summary>
        /// Opens with append set to false, so each IniWriter truncates the file and replaces its
        /// contents.
        /// </summary>
        class IniWriter : IDisposable
        {
            protected StreamWriter writer;

            public IniWriter(String path)
            {
                writer = new StreamWriter(path, false);
            }
            #region IDispose
            public void Dispose()
            {
                writer.Dispose();
            }
            #endregion

            public void Write(string s)
            {
                writer.WriteLine(s);
            }
        }

        class IniReader : IDisposable
        {
            protected StreamReader reader;

            public IniReader(String path)
            {
                reader = new StreamReader(path);
            }
            #region IDisposable
            public void Dispose()
            {
                reader.Dispose();
            }
            #endregion

            public TextReader TextReader
            {
                get
                {
                    return reader;
                }
            }
            /// <summary>
            /// Yields lines lazily, so it must be fully enumerated before the reader is disposed.
            /// </summary>
            public IEnumerable<string> ReadLines()
            {
                while (!reader.EndOfStream)
                {
                    yield return reader.ReadLine();
                }
            }
        }

        #region Members and constructor ---------------------
        /// <summary>
        /// StringDictionary stores keys in lowercase, so lookups are case-insensitive and keys are
        /// written back in lowercase.
        /// </summary>
        private List<StringDictionary> _keyvaluepair = new List<StringDictionary>();
        private List<string> _sectionnames = new List<string>();   // Name of each dictionary, by index
        private string _iFile = "";                     // Path to the IniFile

        /// <summary>
        /// Object constructor public prototype
        /// </summary>
        /// <param name="file">Path and name of ini file to use (create new one if not exist)</param>
        public IniLight(String file)
        {
            // A null or empty name becomes a new GUID file name in the current directory.
            // GetFullPath makes every path absolute.
            _iFile = Path.GetFullPath((file == "" || file == null) ? Guid.NewGuid().ToString() : file);            
            if (!File.Exists(_iFile))
            {
                //create file on demand.
                using (var writer = new IniWriter(_iFile))
                {
                    // The placeholder "_" line has no brackets and no '=', so Read skips it and
                    // the new store starts empty.
                    writer.Write("_");
                }                    
            }
            Read();
        }
        #endregion Members and constructor ------------------
        private string SectionKey(DictionaryEntry section)
        {
            // An unnamed section "" is written as "[]". On reload that header again becomes a
            // section named "".
            return string.Format("[{0}]", section.Key);
        }

        private string KeyValueString(DictionaryEntry kv)
        {
            return string.Format("{0}={1}", kv.Key, kv.Value);
        }

        private void writeSection(IniWriter writer, DictionaryEntry section)
        {            
            writer.Write(SectionKey(section));
            // Keys come out in the dictionary's enumeration order, which need not match their
            // order in the original file.
            foreach (DictionaryEntry k in section.Value as StringDictionary)
                writer.Write(KeyValueString(k));
            
        }

        /// <summary>
        /// Read and build a local list of key/value sections from the file.
        /// </summary>
        private void Read()
        {         
            using (var r = new IniReader(_iFile))
            {                
                foreach(var l in r.ReadLines())
                {
                    var line = l.Trim();
                    if (line.StartsWith(";"))
                        continue;

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // "[Server]" gives the section name "Server".
                        var section = line.Substring(1, line.Length - 2);
                        _keyvaluepair.Add(new StringDictionary());
                        _sectionnames.Add(section);
                        continue;
                    }                        
                    else if (line.Contains("="))
                    {
                        // The split is at the first '=' only, so "a=b=c" gives key "a" and value
                        // "b=c". Spaces around '=' are kept, so "a = b" gives key "a " and value "
                        // b".
                        var splat = line.Split(new[] { '=' }, 2);
                        // Keys that appear before any header go into an unnamed section, created
                        // on the first such key.
                        if (_keyvaluepair.Count == 0)
                        {
                            _keyvaluepair.Add(new StringDictionary());
                            _sectionnames.Add("");
                        }
                        // Add throws ArgumentException when the same key appears twice in one
                        // section.
                        _keyvaluepair.Last().Add(splat[0], splat[1]);
                        continue;
                    }
                        
                    else
                        continue;
                }   
            }
        }

        public String ReadValue(String section, String name)
        {
            var sec = _keyvaluepair.FirstOrDefault(t => t.ContainsKey(name));
            return sec == null ? null : sec[name];
        }

        /// <summary>
        /// An existing key is updated in the first section that holds it. A new key goes into the
        /// first section. A section named by the argument is created only when the store has no
        /// sections at all.
        /// </summary>
        public void WriteValue(String section, String name, String value)
        {
            var sec = _keyvaluepair.FirstOrDefault(t => t.ContainsKey(name));
            if (sec == null)
                sec = _keyvaluepair.FirstOrDefault();
            if (sec == null)
            {
                sec = new StringDictionary();
                _keyvaluepair.Add(sec);
                _sectionnames.Add(section);
            }
            if (sec.ContainsKey(name))
            {                
                sec[name] = value;
            }
            else
                sec.Add(name, value);
        }

        public void Save()
        {
            using (var writer = new IniWriter(_iFile))
            {
                for (var i = 0; i < _keyvaluepair.Count; i++)
                    writeSection(writer, 
                        new DictionaryEntry (
                            _sectionnames[i], 
                            _keyvaluepair[i])
                        );
            }                   
        }
    }
}
