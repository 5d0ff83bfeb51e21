/*
 * Loads an XML file, optionally under a schema read first, and returns filtered copies of its
 * tables.
 */
using System.Data;
using System.Text.RegularExpressions;

namespace GARRERIA.Base.Utilities
{
    // Queries a DataSet read from an XML file, as "select * from TABLE where CONDITION".
    public class XmlQuery
    {
        DataSet mDataSet = new DataSet();

        public XmlQuery(string xmlFile, string schemaFile, bool readSchema)
        {
            if (readSchema)
                mDataSet.ReadXmlSchema(schemaFile);
            mDataSet.ReadXml(xmlFile);
        }

        public DataTable GetDataTableByQuery(string query)
        {
            // Only the from and where parts count: from SYS_MENU where MENU_ID='M1' gives table
            // SYS_MENU and Select filter MENU_ID='M1'. Without a where part no table is found, and
            // Clone throws.
            Match m = Regex.Match(query, @"\bfrom\s+(\w+)\s+where\s+(.*)$", RegexOptions.IgnoreCase);
            DataTable source = mDataSet.Tables[m.Groups[1].Value];
            DataTable result = source.Clone();
            foreach (DataRow r in source.Select(m.Groups[2].Value))
                result.ImportRow(r);
            return result;
        }
    }
}
