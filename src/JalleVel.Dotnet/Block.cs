/*
 * Holds one block's string values by key; DataStore enumerates Values directly when saving, so
 * every key, even one left empty, gets written.
 */
using System.Collections.Generic;

namespace JalleVel.Dotnet
{
    public class Block
    {
        internal readonly Dictionary<string, string> Values = new();

        internal Block(string[] keys)
        {
            foreach (string key in keys)
            {
                Values[key] = string.Empty;
            }
        }

        public void WriteValue(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that was neither given to the constructor nor
        /// written since.
        /// </summary>
        public string GetValue(string key)
        {
            return Values[key];
        }
    }
}
