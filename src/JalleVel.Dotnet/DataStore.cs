/*
 * Reads every block from the file once, in the constructor, and WriteToFile rewrites the whole
 * file from _blocks. Blocks parsed from the file and blocks added through NewBlock share that
 * dictionary, so both kinds are saved together.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JalleVel.Dotnet
{
    // A store of named blocks of key/value pairs, kept in the plain text file "<name>.txt":
    // a line "[block]" starts a block, and each "key=value" line below it belongs to that block.
    public class DataStore
    {
        private readonly string _path;
        private readonly Dictionary<string, Block> _blocks = new();

        /// <summary>
        /// A missing file leaves the store empty, and the first WriteToFile then creates the file.
        /// </summary>
        public DataStore(string name)
        {
            _path = name + ".txt";
            if (!File.Exists(_path))
            {
                return;
            }

            Block block = null;
            foreach (string line in File.ReadAllLines(_path))
            {
                // A header that repeats an earlier one replaces that block, so its earlier values
                // are dropped; lines before the first header are ignored.
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    block = NewBlock(Array.Empty<string>(), line[1..^1]);
                }
                else if (block != null && line.Contains('='))
                {
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c".
                    int split = line.IndexOf('=');
                    block.WriteValue(line[..split], line[(split + 1)..]);
                }
            }
        }

        public bool BlockExists(string name) => _blocks.ContainsKey(name);

        public Block GetBlock(string name) => _blocks[name];

        public Block NewBlock(string[] keys, string name)
        {
            // Replaces any existing block of the same name.
            return _blocks[name] = new Block(keys);
        }

        public void WriteToFile()
        {
            using StreamWriter writer = new(_path);
            foreach (var (name, block) in _blocks)
            {
                writer.WriteLine($"[{name}]");
                foreach (var (key, value) in block.Values)
                {
                    writer.WriteLine($"{key}={value}");
                }
            }
        }
    }
}
