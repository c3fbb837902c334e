/*
 * Keeps a set of unique names as dictionary keys and makes new ones by adding a shared,
 * ever-growing counter to a base name. Each name it returns is stored before it is handed out.
 */
using System;
using System.Collections.Generic;

namespace Extended.Data
{
    public class SimpleNameSpace : INameSpace
    {
        public const int DefaultCapacity = 1023;
        public SimpleNameSpace()
            : this(DefaultCapacity, false)
        {
        }

        public SimpleNameSpace(int capacity)
            : this(capacity, false)
        {
        }
        public SimpleNameSpace(bool noCase)
            : this(DefaultCapacity, noCase)
        {
        }
        /// <summary>
        /// noCase picks the current-culture comparer with or without case, so "Name" and "name"
        /// clash only when noCase is true.
        /// </summary>
        public SimpleNameSpace(int capacity, bool noCase)
            : this(capacity, noCase ? System.StringComparer.CurrentCultureIgnoreCase : System.StringComparer.CurrentCulture)
        {
        }
        public SimpleNameSpace(int capacity, IEqualityComparer<string> comparer)
        {
            names = new Dictionary<string, bool>(capacity, comparer);
            DefaultBaseName = "Column";
        }
        private Dictionary<string, bool> names;
        private int tieBreaker;

        public string DefaultBaseName { get; protected set; }
        public int GeneratedCount { get; private set; }
        public ICollection<string> Names
        {
            get
            {
                return names.Keys;
            }
        }

        public virtual string CleanName(string name)
        {
            return name;
        }

        public bool ContainsName(string name)
        {
            return names.ContainsKey(name);
        }
        public string CreateName()
        {
            return CreateName(null);
        }
        /// <summary>
        /// Tries baseName as it is, then adds "-" and the next counter value until there is no
        /// clash; with null it starts at DefaultBaseName plus a suffix. On a fresh instance,
        /// CreateName("A") twice gives "A" then "A-1", and CreateName() next gives "Column-2"
        /// because the counter is shared.
        /// </summary>
        public virtual string CreateName(string baseName)
        {
            string key = baseName;
            if (baseName == null)
            {
                baseName = DefaultBaseName;
                key = string.Format("{0}-{1}", DefaultBaseName, ++tieBreaker);
            }
            while (names.ContainsKey(key))
            {
                key = string.Format("{0}-{1}", baseName, ++tieBreaker);
            }
            // The loop ensures the key is absent, so Add cannot throw on a duplicate.
            names.Add(key, true);
            GeneratedCount++;
            return key;
        }
    }
}
