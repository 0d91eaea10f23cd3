/*
 * Parses tab-separated text into records kept in file order and indexed by their integer ID. The
 * constructor takes the first non-blank line as the header and hands each later line to AddRecord.
 * AddRecord pairs cells with header names by position and builds a GameInfoRecord. Enumeration
 * walks the records in file order, and GetRecord looks one up by ID.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// A table read from tab-separated text: a header row of field names (the first is ID),
    /// then one record per line.
    /// </summary>
    public class GameInfoTable : IEnumerable<GameInfoRecord>
    {
        private List<GameInfoRecord> _records = new List<GameInfoRecord>();
        private Dictionary<int, GameInfoRecord> _recordsByID = new Dictionary<int, GameInfoRecord>();

        public string Name { get; private set; }

        public GameInfoTable(string name, string text)
        {
            Name = name;

            string[] header = null;
            // A leading byte order mark is removed so it does not stick to the first header name;
            // empty text yields no header and no records.
            foreach (string rawLine in text.TrimStart('\uFEFF').Split('\n'))
            {
                // Dropping a trailing carriage return lets files with Windows line endings parse
                // the same as files with plain line feeds.
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                string[] cells = line.Split('\t');
                if (header == null)
                {
                    header = cells;
                    continue;
                }

                AddRecord(header, cells);
            }
        }

        public GameInfoRecord GetRecord(int id)
        {
            GameInfoRecord record;
            if (_recordsByID.TryGetValue(id, out record))
            {
                return record;
            }
            // An unknown ID returns null rather than throwing.
            return null;
        }

        // The records are read once, so there is nothing to rewind.
        public void ReadyToForeach()
        {
        }

        public IEnumerator<GameInfoRecord> GetEnumerator()
        {
            return _records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void AddRecord(string[] header, string[] cells)
        {
            int id;
            // A row whose first cell is not an integer is logged and skipped entirely.
            if (!int.TryParse(cells[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                Debug.LogError(string.Format("[GameInfoTable]{0}: bad ID - {1}", Name, cells[0]));
                return;
            }

            var fields = new Dictionary<string, string>();
            // Only as many fields as both rows have are stored, so a short row lacks its trailing
            // fields, and a repeated header name keeps the later cell; the ID cell is stored too,
            // under the first header name.
            for (int n = 0; n < header.Length && n < cells.Length; ++n)
            {
                fields[header[n]] = cells[n];
            }

            var record = new GameInfoRecord(Name, id, fields);
            _records.Add(record);
            // A repeated ID keeps both records for enumeration, but GetRecord returns the later
            // one.
            _recordsByID[id] = record;
        }
    }
}
