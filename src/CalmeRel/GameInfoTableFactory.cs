/*
 * Builds a GameInfoTable from the TextAsset at Resources path Tables/<name>. When useCache is set,
 * the table is kept in a per-factory cache, so repeated requests return the same table object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// Makes game info tables from the TextAssets in Resources/Tables.
    /// </summary>
    public class GameInfoTableFactory
    {
        private const string TablePath = "Tables/";

        private Dictionary<string, GameInfoTable> _cachedTables = new Dictionary<string, GameInfoTable>();

        public GameInfoTable CreateGameInfoTable(string tableName, bool useCache)
        {
            GameInfoTable table;
            if (useCache && _cachedTables.TryGetValue(tableName, out table))
            {
                return table;
            }

            TextAsset tableText = Resources.Load<TextAsset>(TablePath + tableName);
            if (tableText == null)
            {
                Debug.LogError("[GameInfoTableFactory]not found table - " + tableName);
                // A missing asset is logged and returns an empty table that is never cached, so a
                // later call tries to load the asset again.
                return new GameInfoTable(tableName, string.Empty);
            }

            table = new GameInfoTable(tableName, tableText.text);
            if (useCache)
            {
                _cachedTables[tableName] = table;
            }
            return table;
        }
    }
}
