/*
 * Holds monitor parameters in one DataTable keyed by Num and fills it from a parameter file.
 * ReadXml walks the file by hand: each ListCommands element becomes a new row, plain child
 * elements are converted to their column's type, and a Value element goes to ReadValue, which
 * creates the named custom type and lets it read itself. The nested table and row classes give
 * typed access, and the table's overrides make every row the DataTable machinery creates, in
 * copies too, a ListCommandsRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using PM5000ET.Core.Types;

namespace PM5000ET.Core
{
    /// <summary>
    /// Typed data set behind Commands: one table, ListCommands, of monitor parameters keyed by Num.
    /// A parameter file holds one ListCommands element per row, for example
    /// <code>
    /// &lt;CommandSet&gt;
    ///   &lt;ListCommands&gt;
    ///     &lt;Num&gt;P68&lt;/Num&gt;
    ///     &lt;Name&gt;Scan sample interval&lt;/Name&gt;
    ///     &lt;Read&gt;true&lt;/Read&gt;
    ///     &lt;Write&gt;true&lt;/Write&gt;
    ///     &lt;ReplyType&gt;Single&lt;/ReplyType&gt;
    ///     &lt;Value Type="IntValue"&gt;...the type's own elements...&lt;/Value&gt;
    ///   &lt;/ListCommands&gt;
    /// &lt;/CommandSet&gt;
    /// </code>
    /// The Type attribute names a class of PM5000ET.Core.Types whose ReadXml reads the element.
    /// </summary>
    public class CommandSet : DataSet
    {
        #region Fields
        private ListCommandsDataTable _listCommands;
        #endregion

        #region Constructors
        public CommandSet()
        {
            // The root element's name is not checked when reading; ReadXml below accepts any root.
            DataSetName = "CommandSet";
            _listCommands = new ListCommandsDataTable();
            Tables.Add(_listCommands);
        }
        #endregion

        public ListCommandsDataTable ListCommands
        {
            get { return _listCommands; }
        }

        /// <summary>
        /// GetChanges and Copy build the copy through Clone, which re-creates the tables; the field
        /// is pointed at the copy's own table.
        /// </summary>
        public override DataSet Clone()
        {
            var clone = (CommandSet)base.Clone();
            // The field is re-read from the copy's own Tables by name, so ListCommands on the copy
            // returns the copy's table rather than this set's.
            clone._listCommands = (ListCommandsDataTable)clone.Tables["ListCommands"];
            return clone;
        }

        /// <summary>
        /// Loads the rows of a parameter file; a missing file throws FileNotFoundException.
        /// </summary>
        public new void ReadXml(string fileName)
        {
            using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true }))
            {
                // MoveToContent skips the XML declaration; ReadStartElement then consumes the root
                // whatever its name, leaving the reader on the first row.
                reader.MoveToContent();
                reader.ReadStartElement();
                // MoveToContent returns EndElement at the root's end tag and None at the end of
                // the file, and either ends the loop.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    var row = ListCommands.NewListCommandsRow();
                    // Every row element must be named ListCommands, or ReadStartElement throws an
                    // XmlException.
                    reader.ReadStartElement("ListCommands");
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        if (reader.Name == "Value")
                            row.Value = ReadValue(reader);
                        else
                        {
                            // An element with no matching column is read and dropped, so unknown
                            // fields do not stop the load. A known one is converted to its
                            // column's type, e.g. the text "true" becomes bool true for Read.
                            var column = ListCommands.Columns[reader.Name];
                            var text = reader.ReadElementString();
                            if (column != null)
                                row[column] = Convert.ChangeType(text, column.DataType);
                        }
                    }
                    reader.ReadEndElement();
                    // Rows.Add enforces the Num primary key: a duplicate Num, or a row with none,
                    // throws and stops the load, and the rows added before it stay in the table.
                    ListCommands.Rows.Add(row);
                }
            }
        }

        private static ICustomType ReadValue(XmlReader reader)
        {
            // The Type attribute is joined to ICustomType's namespace and looked up in that
            // interface's assembly. The true argument makes an unknown name throw a
            // TypeLoadException instead of returning null.
            var type = typeof(ICustomType).Assembly.GetType(typeof(ICustomType).Namespace + "." + reader.GetAttribute("Type"), true);
            var value = (ICustomType)Activator.CreateInstance(type);
            // An empty Value element has no content to read, so the reader steps past it and the
            // type's new instance is returned as it was created.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return value;
            }
            value.ReadXml(reader);
            return value;
        }

        #region Table
        public class ListCommandsDataTable : DataTable, IEnumerable<ListCommandsRow>
        {
            public ListCommandsDataTable() : base("ListCommands")
            {
                Columns.Add("Num", typeof(string));
                Columns.Add("Name", typeof(string));
                // Defaults fill the columns a file leaves out: Read and Write false, ReplyType
                // "Single", Error false. This keeps the direct bool casts in the row's getters
                // from meeting DBNull.
                Columns.Add("Read", typeof(bool)).DefaultValue = false;
                Columns.Add("Write", typeof(bool)).DefaultValue = false;
                Columns.Add("ReplyType", typeof(string)).DefaultValue = "Single";
                Columns.Add("Value", typeof(object));
                Columns.Add("Error", typeof(bool)).DefaultValue = false;
                // The key makes Num unique and non-null, and FindByNum searches it.
                PrimaryKey = new[] { Columns["Num"] };
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public ListCommandsRow NewListCommandsRow()
            {
                return (ListCommandsRow)NewRow();
            }

            public ListCommandsRow FindByNum(string num)
            {
                // Rows.Find returns null when no row has that Num, and the cast keeps the null.
                return (ListCommandsRow)Rows.Find(num);
            }

            public IEnumerator<ListCommandsRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                    yield return (ListCommandsRow)row;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// This and the two overrides below make NewRow and clones produce this table and
            /// ListCommandsRow. The casts in NewListCommandsRow, FindByNum and the enumerator rely
            /// on that.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new ListCommandsDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ListCommandsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ListCommandsRow);
            }
        }
        #endregion

        #region Row
        public class ListCommandsRow : DataRow
        {
            internal ListCommandsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Num
            {
                get { return (string)this["Num"]; }
                set { this["Num"] = value; }
            }

            public string Name
            {
                // A row with no Name shows its Num instead.
                get { return IsNull("Name") ? Num : (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public bool Read
            {
                get { return (bool)this["Read"]; }
                set { this["Read"] = value; }
            }

            public bool Write
            {
                get { return (bool)this["Write"]; }
                set { this["Write"] = value; }
            }

            public string ReplyType
            {
                get { return (string)this["ReplyType"]; }
                set { this["ReplyType"] = value; }
            }

            public object Value
            {
                get { return IsValueNull() ? null : this["Value"]; }
                // Null is stored as DBNull, so IsValueNull and the getter agree that the row has
                // no value.
                set { this["Value"] = value ?? (object)DBNull.Value; }
            }

            public bool Error
            {
                get { return (bool)this["Error"]; }
                set { this["Error"] = value; }
            }

            public bool IsValueNull()
            {
                return IsNull("Value");
            }
        }
        #endregion
    }
}
