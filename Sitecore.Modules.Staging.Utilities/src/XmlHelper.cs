/*
 * Wraps an XmlDocument and a chosen root node to build or extend XML. Each add method creates the
 * node in XmlDoc, appends it under the given parent, and records it in LastNode. The string
 * constructors start an empty document whose only element is the root, and the other constructors
 * adopt an existing document. Save writes UTF-8, indented by two spaces by default.
 */
using System;
using System.Text;
using System.Xml;
using Sitecore.Configuration;
using Sitecore;

namespace Sitecore.Modules.Staging.Utilities
{ 
	public class XmlHelper
	{

		#region Constructors
		public XmlHelper()
			: this("root") { }

		public XmlHelper(string rootName)
		{
			XmlDoc = new XmlDocument();
			// LastNode stays null here until the first add, unlike the document-based
			// constructors, which set it to the root.
			RootNode = XmlDoc.CreateElement(rootName);
			XmlDoc.AppendChild(RootNode);
		}

		public XmlHelper(XmlDocument xmlDocument)
		{
			XmlDoc = xmlDocument;
			RootNode = XmlDoc.DocumentElement;
			LastNode = RootNode;
		}

		public XmlHelper(XmlDocument xmlDocument, XmlNode rootNode)
		{
			XmlDoc = xmlDocument;
			RootNode = rootNode;
			LastNode = RootNode;
		}
		#endregion

		public XmlNode AddNode(XmlNode node, string name, string text)
		{
			// Null, empty or whitespace text appends nothing, returns null and leaves LastNode
			// unchanged.
			if (text == null || text.Trim().Equals(""))
				return null;
			XmlElement NewNode = XmlDoc.CreateElement(name);
			NewNode.InnerText = text;
			LastNode = node.AppendChild(NewNode);
			return LastNode;
		}

		public XmlNode AddNode(XmlNode node, string name)
		{
			XmlElement NewNode = XmlDoc.CreateElement(name);
			LastNode = node.AppendChild(NewNode);
			return LastNode;
		}

		public XmlNode AddNode(XmlNode node, XmlNode nodeToAdd)
		{
			// ImportNode makes a deep copy owned by XmlDoc, so nodes from another document can be
			// appended while the original stays where it was.
			System.Xml.XmlNode theNewNode = XmlDoc.ImportNode(nodeToAdd, true);
			LastNode = node.AppendChild(theNewNode);
			return LastNode;
		}

		public void AddAttribute(XmlNode node, string name, string text)
		{
			XmlAttribute a = XmlDoc.CreateAttribute(name);
			a.InnerText = text;
			node.Attributes.Append(a);
		}

		public void Save(string fileName)
		{
			// pretty formatted
			Save(fileName, Formatting.Indented, ' ', 2);
		}

		public void Save(string fileName, Formatting formatting, char indentChar, int indentation)
		{
			XmlTextWriter xtw = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			try
			{
				xtw.Formatting = formatting;
				xtw.IndentChar = indentChar;
				xtw.Indentation = indentation;
				this.XmlDoc.Save(xtw);
			}
			finally
			{
				// Runs even when Save throws, so the file handle is always released.
				xtw.Flush();
				xtw.Close();
				xtw = null;
			}
		}

		// Element variables accesible sto the other classes 
		public XmlDocument XmlDoc;
		public XmlNode RootNode;
		public XmlNode LastNode;
	}
}
