/*
 * Loads an XML config file through XmlHelper.Load, sets or inserts "add" entries under a parent
 * node, and saves the document back to the same path. The two path overloads differ only in
 * handling one pair or a collection, and both hand each pair to the XmlDocument overload. That
 * overload edits the in-memory document, and saving stays with the caller. An existing entry has
 * its value attribute overwritten, and a missing one is appended as a new "add" element with the
 * key and "value" attributes.
 */
using System.Collections.Specialized;
using System.Xml;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// 配置文件操作
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// 修改app.config文件中appSettings节点的值
        /// </summary>
        /// <param name="path">文件地址</param>
        /// <param name="name">要改变的文件节点key值</param>
        /// <param name="value">要改改变的文件节点value值</param>
        public static void ChangeAppSetting(string path, string name, string value)
        {
            XmlDocument doc = XmlHelper.Load(path);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            ChangeAppSetting(doc, name, value);

            // The whole document is written back even when the key matched nothing and no node was
            // added.
            doc.Save(path);
        }
        /// <summary>
        /// 修改config文件中appSettings节点的值
        /// </summary>
        /// <param name="path">文件地址</param>
        /// <param name="nameValues">要改变的文件节点值</param>
        public static void ChangeAppSetting(string path, NameValueCollection nameValues)
        {
            XmlDocument doc = XmlHelper.Load(path);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            // Keys are applied in order against the same document, so a later key sees entries
            // appended by earlier ones; a key holding several values gets them as one comma-joined
            // string from the indexer.
            foreach (string key in nameValues.AllKeys)
            {
                ChangeAppSetting(doc, key, nameValues[key]);
            }
            doc.Save(path);
        }

        /// <summary>
        /// 修改app.config文件中appSettings节点的值
        /// </summary>
        /// <param name="doc">文档</param>
        /// <param name="key">要改变的文件节点key值</param>
        /// <param name="value">要改改变的文件节点value值</param>
        /// <param name="parentPath">父路径</param>
        /// <param name="addAttr">放在add标签里的属性名</param>
        public static void ChangeAppSetting(XmlDocument doc, string key, string value, string parentPath = "configuration/appSettings", string addAttr = "key")
        {
            // The key is placed verbatim inside single quotes, e.g. key "Port" with the defaults
            // gives configuration/appSettings/add[@key='Port'].
            XmlNode config = doc.SelectSingleNode(string.Format("{0}/add[@{1}='{2}']", parentPath, addAttr, key));
            if (config == null)
            {
                // If the parent node is absent, nothing is added and no error is raised.
                XmlNode appConfig = doc.SelectSingleNode(parentPath);
                if (appConfig != null)
                {
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "add", null);
                    var attributeKey = doc.CreateAttribute(addAttr);
                    attributeKey.Value = key;
                    var attributeValue = doc.CreateAttribute("value");
                    attributeValue.Value = value;
                    if (node.Attributes != null)
                    {
                        node.Attributes.Append(attributeKey);
                        node.Attributes.Append(attributeValue);
                    }
                    appConfig.AppendChild(node);
                }
            }
            else
            {
                // An existing entry without a value attribute is left untouched rather than given
                // one.
                if (config.Attributes?["value"] != null)
                    config.Attributes["value"].Value = value;
            }
        }
    }
}
