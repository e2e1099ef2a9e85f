// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Cursors: MatrixCursor keeps its rows for real; ContentObserver is told of NotifyChange.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Database
{
    public enum FieldType
    {
        Null = 0,
        Integer = 1,
        Float = 2,
        String = 3,
        Blob = 4,
    }

    public interface ICursor : IJavaObject, Java.Interop.IJavaPeerable
    {
        int Count { get; }
        int Position { get; }
        int ColumnCount { get; }
        bool IsClosed { get; }
        bool IsAfterLast { get; }
        bool IsBeforeFirst { get; }
        bool IsFirst { get; }
        bool IsLast { get; }
        Android.Net.Uri NotificationUri { get; }

        bool Move(int offset);
        bool MoveToPosition(int position);
        bool MoveToFirst();
        bool MoveToLast();
        bool MoveToNext();
        bool MoveToPrevious();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetColumnName(int columnIndex);
        string[] GetColumnNames();
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        short GetShort(int columnIndex);
        float GetFloat(int columnIndex);
        double GetDouble(int columnIndex);
        byte[] GetBlob(int columnIndex);
        bool IsNull(int columnIndex);
        FieldType GetType(int columnIndex);
        void SetNotificationUri(ContentResolver cr, Android.Net.Uri notifyUri);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<Java.Lang.Object[]> _rows = new List<Java.Lang.Object[]>();
        int _position = -1;
        bool _closed;

        public MatrixCursor(string[] columnNames) : this(columnNames, 16)
        {
        }

        public MatrixCursor(string[] columnNames, int initialCapacity)
        {
            _columns = columnNames ?? throw new ArgumentNullException(nameof(columnNames));
        }

        public int Count => _rows.Count;
        public int Position => _position;
        public int ColumnCount => _columns.Length;
        public bool IsClosed => _closed;
        public bool IsAfterLast => _rows.Count == 0 || _position >= _rows.Count;
        public bool IsBeforeFirst => _rows.Count == 0 || _position < 0;
        public bool IsFirst => _position == 0 && _rows.Count > 0;
        public bool IsLast => _rows.Count > 0 && _position == _rows.Count - 1;
        public Android.Net.Uri NotificationUri { get; private set; }

        /// <summary>A builder for a new row at the end; values go in column order or by column name.</summary>
        public RowBuilder NewRow()
        {
            var row = new Java.Lang.Object[_columns.Length];
            _rows.Add(row);
            return new RowBuilder(this, row);
        }

        public void AddRow(Java.Lang.Object[] columnValues)
        {
            if (columnValues.Length != _columns.Length)
            {
                throw new Java.Lang.IllegalArgumentException("columnNames.length = " + _columns.Length + ", columnValues.length = " + columnValues.Length);
            }

            _rows.Add((Java.Lang.Object[])columnValues.Clone());
        }

        public void AddRow(IEnumerable<Java.Lang.Object> columnValues) => AddRow(columnValues.ToArray());

        public bool Move(int offset) => MoveToPosition(_position + offset);

        public bool MoveToPosition(int position)
        {
            if (position >= _rows.Count)
            {
                _position = _rows.Count;
                return false;
            }

            if (position < 0)
            {
                _position = -1;
                return false;
            }

            _position = position;
            return true;
        }

        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToLast() => MoveToPosition(_rows.Count - 1);
        public bool MoveToNext() => MoveToPosition(_position + 1);
        public bool MoveToPrevious() => MoveToPosition(_position - 1);

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var index = GetColumnIndex(columnName);
            if (index < 0)
            {
                throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist. Available columns: [" + string.Join(", ", _columns) + "]");
            }

            return index;
        }

        public string GetColumnName(int columnIndex) => _columns[columnIndex];
        public string[] GetColumnNames() => (string[])_columns.Clone();

        Java.Lang.Object Value(int column)
        {
            if (_closed)
            {
                throw new Java.Lang.IllegalStateException("Cursor is closed");
            }

            if (_position < 0 || _position >= _rows.Count)
            {
                throw new CursorIndexOutOfBoundsException("Index " + _position + " requested, with a size of " + _rows.Count);
            }

            if (column < 0 || column >= _columns.Length)
            {
                throw new CursorIndexOutOfBoundsException("Requested column: " + column + ", # of columns: " + _columns.Length);
            }

            return _rows[_position][column];
        }

        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();

        public long GetLong(int columnIndex)
        {
            var value = Value(columnIndex);
            switch (value)
            {
                case null:
                    return 0;
                case Java.Lang.Number number:
                    return number.LongValue();
                case Java.Lang.Boolean b:
                    return b.BooleanValue() ? 1 : 0;
                default:
                    // Booleans become 1 or 0, and a text such as "1.5" is parsed as a double and
                    // cut to 1 in this stub. Android's MatrixCursor parses any non-Number value
                    // with Long.parseLong and throws NumberFormatException for both.
                    return long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l
                        : (long)double.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// This stub casts the long, so an out-of-range value wraps silently, while Android parses
        /// non-Number values with Integer.parseInt and throws for them.
        /// </summary>
        public int GetInt(int columnIndex) => (int)GetLong(columnIndex);
        public short GetShort(int columnIndex) => (short)GetLong(columnIndex);

        public double GetDouble(int columnIndex)
        {
            var value = Value(columnIndex);
            switch (value)
            {
                case null:
                    return 0;
                case Java.Lang.Number number:
                    return number.DoubleValue();
                default:
                    return double.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
        }

        public float GetFloat(int columnIndex) => (float)GetDouble(columnIndex);

        /// <summary>
        /// Only bytes added through RowBuilder.Add(string, byte[]) come back here, and any other
        /// value gives null. Android casts the stored value to byte[] and throws ClassCastException
        /// when it is not one.
        /// </summary>
        public byte[] GetBlob(int columnIndex) => Value(columnIndex) is BlobValue blob ? blob.Bytes : null;

        public bool IsNull(int columnIndex) => Value(columnIndex) == null;

        public FieldType GetType(int columnIndex)
        {
            switch (Value(columnIndex))
            {
                case null: return FieldType.Null;
                case Java.Lang.Float _:
                case Java.Lang.Double _: return FieldType.Float;
                case Java.Lang.Number _: return FieldType.Integer;
                case BlobValue _: return FieldType.Blob;
                default: return FieldType.String;
            }
        }

        /// <summary>
        /// This stub only stores the uri and ignores the resolver, while Android registers the
        /// cursor with the resolver for change notifications on that uri.
        /// </summary>
        public void SetNotificationUri(ContentResolver cr, Android.Net.Uri notifyUri)
        {
            NotificationUri = notifyUri;
        }

        public void Close()
        {
            _closed = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }

        public override string ToString() =>
            string.Join(System.Environment.NewLine, new[] { string.Join(" | ", _columns) }.Concat(_rows.Select(r => string.Join(" | ", r.Select(v => v?.ToString() ?? "null")))));

        public class RowBuilder : Java.Lang.Object
        {
            readonly MatrixCursor _cursor;
            readonly Java.Lang.Object[] _row;
            int _index;

            internal RowBuilder(MatrixCursor cursor, Java.Lang.Object[] row)
            {
                _cursor = cursor;
                _row = row;
            }

            /// <summary>Sets the next column in order.</summary>
            public RowBuilder Add(Java.Lang.Object columnValue)
            {
                if (_index >= _row.Length)
                {
                    throw new CursorIndexOutOfBoundsException("No more columns left.");
                }

                _row[_index++] = columnValue;
                return this;
            }

            /// <summary>Sets the named column; a name the cursor does not have is ignored, as on Android.</summary>
            public RowBuilder Add(string columnName, Java.Lang.Object value)
            {
                var index = _cursor.GetColumnIndex(columnName);
                if (index >= 0)
                {
                    _row[index] = value;
                }

                return this;
            }

            public RowBuilder Add(string columnName, byte[] value) => Add(columnName, value == null ? null : new BlobValue(value));
        }

        sealed class BlobValue : Java.Lang.Object
        {
            public BlobValue(byte[] bytes)
            {
                Bytes = bytes;
            }

            public byte[] Bytes { get; }
        }
    }

    public class CursorIndexOutOfBoundsException : Java.Lang.Throwable
    {
        public CursorIndexOutOfBoundsException(string message) : base(message)
        {
        }
    }

    public abstract class ContentObserver : Java.Lang.Object
    {
        readonly Handler _handler;

        protected ContentObserver(Handler handler)
        {
            _handler = handler;
        }

        protected ContentObserver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool DeliverSelfNotifications() => false;

        public virtual void OnChange(bool selfChange)
        {
        }

        public virtual void OnChange(bool selfChange, Android.Net.Uri uri) => OnChange(selfChange);

        public void DispatchChange(bool selfChange, Android.Net.Uri uri)
        {
            if (_handler == null)
            {
                OnChange(selfChange, uri);
            }
            else
            {
                _handler.Post(() => OnChange(selfChange, uri));
            }
        }
    }
}
