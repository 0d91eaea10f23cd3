/*
 * Holds one row of a table as raw strings keyed by field name and converts them on request. Each
 * getter looks the field up and parses it as the requested type. On a missing field or text that
 * does not parse, it logs an error naming the table, record ID and field, and returns default(T).
 * GetResourcePath is the string case of GetFieldData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// One record of a game info table: field values by field name.
    /// </summary>
    public class GameInfoRecord
    {
        private string _tableName;
        private Dictionary<string, string> _fields;

        public int ID { get; private set; }

        public GameInfoRecord(string tableName, int id, Dictionary<string, string> fields)
        {
            _tableName = tableName;
            ID = id;
            _fields = fields;
        }

        // T: int, float, string or Color (#RRGGBBAA or #RRGGBB).
        public T GetFieldData<T>(string field)
        {
            string text;
            if (!TryGetText(field, out text))
            {
                // A missing field gives default(T): 0, null, or a Color with all channels 0.
                return default(T);
            }

            try
            {
                // Any T other than the four handled types makes ParseValue throw
                // NotSupportedException, which the catch below turns into default(T).
                return (T)ParseValue(typeof(T), text);
            }
            catch (Exception e)
            {
                LogBadValue(field, text, e);
                return default(T);
            }
        }

        // Enum value by member name.
        public T GetEnumData<T>(string field) where T : struct
        {
            string text;
            if (!TryGetText(field, out text))
            {
                return default(T);
            }

            try
            {
                // Enum.Parse is case-sensitive here and also accepts a number in the text.
                return (T)Enum.Parse(typeof(T), text);
            }
            catch (Exception e)
            {
                LogBadValue(field, text, e);
                return default(T);
            }
        }

        // Resources-relative path.
        public string GetResourcePath(string field)
        {
            return GetFieldData<string>(field);
        }

        private bool TryGetText(string field, out string text)
        {
            if (_fields.TryGetValue(field, out text))
            {
                return true;
            }

            Debug.LogError(string.Format("[GameInfoRecord]{0}({1}): not found field - {2}", _tableName, ID, field));
            return false;
        }

        private void LogBadValue(string field, string text, Exception e)
        {
            Debug.LogError(string.Format("[GameInfoRecord]{0}({1}): bad value of {2} - '{3}' ({4})", _tableName, ID, field, text, e.Message));
        }

        private static object ParseValue(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(int))
            {
                return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                // The invariant culture keeps parsing the same on every device, so 1.5 reads as
                // one and a half even where the local decimal mark is a comma.
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            throw new NotSupportedException("unsupported type " + type.Name);
        }

        private static Color ParseColor(string text)
        {
            // TrimStart removes every leading #, so the # is optional.
            string hex = text.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new FormatException("not a #RRGGBB(AA) color");
            }

            // For #FF8000 the channels are 255/255 = 1, 128/255 ≈ 0.502 and 0, and alpha is 1
            // because only six digits were given.
            float alpha = (hex.Length == 8) ? HexToUnit(hex, 6) : 1f;
            return new Color(HexToUnit(hex, 0), HexToUnit(hex, 2), HexToUnit(hex, 4), alpha);
        }

        private static float HexToUnit(string hex, int index)
        {
            // Convert.ToByte with base 16 throws FormatException on non-hex digits, and the
            // caller's catch turns that into default(T).
            return Convert.ToByte(hex.Substring(index, 2), 16) / 255f;
        }
    }
}
