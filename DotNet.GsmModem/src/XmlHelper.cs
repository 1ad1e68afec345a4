/*
 * Static helpers that edit an XML file in place by XPath. Each call loads the file, acts on the
 * first node that matches the XPath and, for edits, saves the whole document back. No state is
 * kept between calls, so every call rereads the file. Failures are rethrown to the caller, except
 * in GetChildNodeNum, which returns 0. The comment cleanup walks the tree recursively. Serialize
 * and DeSerialize store a whole BindingList<T> as one file through XmlSerializer.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DotNet.GsmModem
{
    /// <summary>
    /// xml帮助类
    /// </summary>
    [Serializable]
    public class XmlHelper
    {
        #region 读取XML文件

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="path">XML文件路径</param>
        /// <param name="node">节点路径(如：root/item)</param>
        /// <param name="attribute">属性名</param>
        /// <returns>读取属性值，如果node为空读取文本</returns>
        public static string Read(string path, string node, string attribute)
        {
            String value = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                // SelectSingleNode returns only the first match, or null when nothing matches.
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
                // An empty attribute name reads the node's text; otherwise the attribute value. A
                // missing node or attribute, or a null attribute name, throws
                // NullReferenceException.
                value = attribute.Equals("") ? xmlNode.InnerText : xmlNode.Attributes[attribute].Value;
            }
            catch (Exception ex) { throw ex; }
            return value;
        }

        #endregion

        #region 新增XML节点

        /// <summary>
        /// 新增节点，或者增加一个属性
        /// </summary>
        /// <param name="path">XML文件路径</param>
        /// <param name="node">节点路径(如：root/item)</param>
        /// <param name="element">子节点名(如果此项为空则是添加属性)</param>
        /// <param name="attribute">属性名</param>
        /// <param name="value">值</param>
        /// <returns>是否成功</returns>
        public static bool Insert(string path, string node, string element, string attribute, string value)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
                // An empty element name sets an attribute on the node itself; with both names
                // empty nothing changes, yet the file is still saved and true returned. Otherwise
                // a new child is appended: Insert(p, "root", "item", "id", "1") adds <item
                // id="1"/>.
                if (element.Equals(""))
                {
                    if (!attribute.Equals(""))
                        ((XmlElement)xmlNode).SetAttribute(attribute, value);
                }
                else
                {
                    XmlElement xe = xmlDoc.CreateElement(element);
                    if (attribute.Equals(""))
                        xe.InnerText = value;
                    else
                        xe.SetAttribute(attribute, value);
                    // A missing node throws here, before anything is saved.
                    xmlNode.AppendChild(xe);
                }
                xmlDoc.Save(path);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 创建具有多个属性的节点
        /// </summary>
        /// <param name="path"></param>
        /// <param name="node"></param>
        /// <param name="elementName"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Add(string path, string node, string elementName, string[] attribute, string[] value)
        {
            try
            {
                // This check sits inside the try, so its exception is rethrown by the catch like
                // any other.
                if (attribute == null || attribute.Length < 1 || value == null || value.Length < 1 || attribute.Length != value.Length)
                {
                    throw new Exception("属性与值的个数必须大于0且相等。");
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);

                XmlElement ele = xmlDoc.CreateElement(elementName);
                for (int i = 0; i < attribute.Length; i++)
                {
                    ele.SetAttribute(attribute[i], value[i]);
                }
                // The element is built before the node is looked up; a missing node throws and the
                // file is left unchanged.
                xmlDoc.SelectSingleNode(node).AppendChild(ele);

                xmlDoc.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 修改XML特定节点的内容

        /// <summary>
        /// 修改节点
        /// </summary>
        /// <param name="path">XML文件路径</param>
        /// <param name="node">节点路径(如：root/item)</param>
        /// <param name="attribute">属性名(如果为空则是修改节点文本)</param>
        /// <param name="value">值</param>
        /// <returns>是否成功</returns>
        public static bool Update(string path, string node, string attribute, string value)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                // A match that is not an element, such as an attribute, throws
                // InvalidCastException; a missing node throws when it is used below.
                XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(node);
                if (attribute.Equals(""))
                    xNode.InnerText = value;
                else
                    xNode.SetAttribute(attribute, value);
                xmlDoc.Save(path);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        #endregion

        #region 删除XML特定节点和属性

        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="path">XML文件路径</param>
        /// <param name="node">节点路径(如：root/item)如果节点下存在子节点也会删除</param>
        /// <param name="attribute">属性名(如果为空则删除节点，否则删除节点的此属性)</param>
        /// <returns>是否成功</returns>
        public static bool Delete(string path, string node, string attribute)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                XmlNode clears = xmlDoc.SelectSingleNode(node);
                XmlElement xe1 = (XmlElement)clears;
                // An empty attribute name removes the node with its whole subtree; otherwise only
                // that attribute goes, and a missing attribute is ignored by RemoveAttribute.
                if (attribute.Equals(""))
                    clears.ParentNode.RemoveChild(clears);
                else
                    xe1.RemoveAttribute(attribute);
                xmlDoc.Save(path);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 获取节点下子节点的数量
        /// </summary>
        /// <param name="path"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int GetChildNodeNum(string path, string node)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
                // ChildNodes counts every node type, including text and comments, not just
                // elements.
                return xmlNode.ChildNodes.Count;
            }
            catch
            {
                // Any failure, including a missing file or node, gives 0 instead of an exception.
                return 0;
            }
        }

        #endregion

        #region 判断XML中某节点是否存在

        /// <summary>
        /// 判断某个节点是否存在
        /// </summary>
        /// <param name="path">XML文件路径</param>
        /// <param name="node">节点路径(如：root/item)</param>
        /// <param name="attribute">属性名(如果为空则判断节点的值是否等于value，否则判断节点的此属性是否等于value)</param>
        /// <param name="value">值</param>
        /// <returns>是否存在</returns>
        public static bool Exists(string path, string node, string attribute, string value)
        {
            bool isExit = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);
                XmlNode n = doc.SelectSingleNode(node);
                // A missing node returns false without throwing.
                if (n == null)
                    return false;
                XmlElement xe = (XmlElement)n;
                // A null attribute only tests that the node exists, "" compares the node text, and
                // any other name compares that attribute's value. A missing attribute throws
                // NullReferenceException.
                switch (attribute)
                {
                    case null:
                        isExit = true;
                        break;
                    case "":
                        if (xe.InnerText == value)
                            isExit = true;
                        else
                            isExit = false;
                        break;
                    default:
                        if (xe.Attributes[attribute].Value.Equals(value))
                            isExit = true;
                        else
                            isExit = false;
                        break;
                }
            }
            catch (Exception ex) { throw ex; }
            return isExit;
        }
        #endregion

        #region 删除所有的注释

        /// <summary>
        /// 删除所有的注释
        /// </summary>
        /// <param name="path"></param>
        public static void DelAllComment(string path)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);

                // After a removal i steps back, because the next sibling shifts into slot i.
                // Example: top-level [comment, comment, root] removes index 0 twice, then recurses
                // into root.
                for (int i = 0; xmlDoc.ChildNodes != null && i < xmlDoc.ChildNodes.Count; i++)
                {
                    if (xmlDoc.ChildNodes[i].NodeType == XmlNodeType.Comment)
                    {
                        xmlDoc.RemoveChild(xmlDoc.ChildNodes[i]);
                        i--;
                    }
                    else
                    {
                        //删除子节点中的注释
                        DelCommentChildNodes(xmlDoc.ChildNodes[i]);
                    }
                }

                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when the node passed in, or a comment directly under it, was removed, or
        /// when the last call on a grandchild reported a removal. Each call strips its own comment
        /// children and hands every grandchild to a recursive call, so comments at every depth are
        /// reached.
        /// </summary>
        private static bool DelCommentChildNodes(XmlNode node)
        {
            bool bIsDel = false;

            if (node.NodeType == XmlNodeType.Comment)
            {
                // A comment passed in removes itself from its parent.
                node.ParentNode.RemoveChild(node);

                bIsDel = true;
            }
            else
            {
                for (int i = 0; node.ChildNodes != null && i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].NodeType == XmlNodeType.Comment)
                    {
                        node.RemoveChild(node.ChildNodes[i]);
                        i--;

                        bIsDel = true;
                    }
                    else
                    {
                        // When a recursive call reports a removal, j steps back. If the grandchild
                        // itself was removed, that slot now holds its next sibling; otherwise the
                        // same grandchild is scanned again.
                        for (int j = 0; node.ChildNodes[i].ChildNodes != null && j < node.ChildNodes[i].ChildNodes.Count; j++)
                        {
                            bIsDel = DelCommentChildNodes(node.ChildNodes[i].ChildNodes[j]);

                            if (bIsDel)
                            {
                                j--;
                            }
                        }
                    }
                }
            }

            return bIsDel;
        }

        #endregion

        #region 读取元素节点的值

        /// <summary> 
        /// 读取元素节点的值
        /// </summary>
        /// <param name="parent">元素</param>
        /// <param name="name">子节点名</param>
        /// <returns></returns>
        public static string ReadChild(XmlElement parent, string name)
        {
            XmlElement child = (XmlElement)parent.SelectSingleNode(name);
            // A missing child throws NullReferenceException; a match that is not an element throws
            // InvalidCastException.
            return child.InnerText;
        }

        #endregion

        #region 序列化

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="xmlFile">xml文件流串</param>
        /// <param name="list">待序列化实体</param>
        public static void Serialize<T>(string xmlFile, BindingList<T> list)
        {
            // FileMode.Create truncates an existing file, so the list replaces all previous
            // contents.
            using (System.IO.FileStream fs = new System.IO.FileStream(xmlFile, System.IO.FileMode.Create))
            {
                // XmlSerializer needs T to be public with a parameterless constructor.
                System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(BindingList<T>));
                writer.Serialize(fs, list);
            }
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="xmlFile">xml文件流串</param>
        /// <param name="returnList">反序列化链表</param>
        public static void DeSerialize<T>(string xmlFile, out BindingList<T> returnList)
        {
            // An empty list is assigned first, so a missing file gives an empty list rather than
            // null.
            returnList = new BindingList<T>();
            if (File.Exists(xmlFile))
            {
                using (System.IO.FileStream writer = new System.IO.FileStream(xmlFile, System.IO.FileMode.Open))
                {
                    System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(BindingList<T>));
                    // Content that does not match BindingList<T> makes Deserialize throw
                    // InvalidOperationException.
                    returnList = (BindingList<T>)reader.Deserialize(writer);   //反序列化
                }
            }
        }

        #endregion

    }
}
