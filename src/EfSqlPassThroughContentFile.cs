/*
 * Loads SQL text from an XML file. By default the file is named after the runtime type plus
 * -sql.xml, sits in the directory of the assembly holding this code, and supplies its
 * Root/SqlTemplate element. Sql ignores its arguments and always uses these defaults. Derived
 * classes call LoadSqlContentFile to choose another directory, file or custom template.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;


namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    public class EfSqlPassThroughContentFile : EfSqlPassThrough
    {
        public override string Sql(params object[] sqlArgs)
        {
            return LoadSqlContentFile();
        }

        protected string LoadSqlContentFile(string contentPath = null, string sqlFileName = null, string customKey = null)
        {
            return LoadSql(contentPath, sqlFileName, customKey);
        }

        /// <summary>
        /// loadArgs are positional: directory, file name, then custom key, each a string; a null
        /// entry keeps the default. For a class named OrderReport with no arguments, the file is
        /// OrderReport-sql.xml.
        /// </summary>
        protected override string LoadSql(params object[] loadArgs)
        {
            var contentDataSqlPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var contentDataSqlFileName = GetType().Name + "-sql.xml";

            if (loadArgs.Length > 0)
                contentDataSqlPath = (string)loadArgs[0] ?? contentDataSqlPath;
            
            if (loadArgs.Length > 1)
                contentDataSqlFileName = (string)loadArgs[1] ?? contentDataSqlFileName;

            string customKey = null;
            if (loadArgs.Length > 2)
                customKey = (string)loadArgs[2];

            var contentDataSql = Path.Combine(contentDataSqlPath, contentDataSqlFileName);
            var xdoc = XDocument.Load(contentDataSql);
            XElement rootSqlTemplate;
            // With a custom key, the template is the first SqlTemplate under
            // Root/SqlTemplateCustoms whose customKey attribute equals that key.
            if (string.IsNullOrWhiteSpace(customKey))
                rootSqlTemplate = xdoc.XPathSelectElement("Root/SqlTemplate");
            else
                rootSqlTemplate = xdoc.XPathSelectElements("Root/SqlTemplateCustoms/SqlTemplate")
                    .FirstOrDefault(element => (string)element.Attribute("customKey") == customKey);

            // The text is prefixed with a SQL comment line naming the file. The result is null
            // when no template matched.
            if (rootSqlTemplate != null)
                return string.Format("-- ContentResource: {0}\n{1}", contentDataSql ,rootSqlTemplate.Value);
            return null;
        }
    }
}
