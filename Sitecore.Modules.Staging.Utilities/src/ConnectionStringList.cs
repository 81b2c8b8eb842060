/*
 * Keeps an ordered list of ConnectionString objects. The list is built either from
 * connectionstring elements in an XML document or by adding publish target names, which are
 * resolved against the configured connection strings. Callers read entries by position or
 * enumerate them with a typed enumerator over the underlying ArrayList.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using Sitecore.Configuration;

namespace Sitecore.Modules.Staging.Utilities
{
    public class ConnectionStringList : IEnumerable
    {
        #region Constructors

        public ConnectionStringList(XmlNode node)
        {
            // The XPath starts with '/', so it searches from the root of the node's owning
            // document rather than below the node, and matches only elements at
            // /root/databases/connectionstring.
            XmlNodeList nList = node.SelectNodes("/root/databases/connectionstring");
            foreach (XmlNode n in nList)
            {
                m_ConnectionStrings.Add(new ConnectionString(n));
            }
        }
        public ConnectionStringList()
        {
        }

        #endregion

        public void Add(string PublishTarget)
        {
            // The name is resolved against configuration immediately, so an unknown target throws
            // here and nothing is added.
            m_ConnectionStrings.Add(new ConnectionString(PublishTarget));
        }

        #region ConnectionStrings

        /// <summary>
        /// Wraps the ArrayList enumerator. Current casts each item to ConnectionString, which holds
        /// because every add in this class stores a ConnectionString. Changing the list while
        /// enumerating makes the ArrayList enumerator throw on the next MoveNext.
        /// </summary>
        public class ConnectionStringListEnumerator : IEnumerator
        {
            private ArrayList m_List;
            protected IEnumerator m_enum;

            internal ConnectionStringListEnumerator(
                ArrayList List)
            {
                m_List = List;
                m_enum = List.GetEnumerator();
            }

            public void Reset()
            {
                m_enum.Reset();
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public ConnectionString Current
            {
                get
                {
                    return (ConnectionString)m_enum.Current;
                }
            }

            public bool MoveNext()
            {
                return m_enum.MoveNext();
            }

        }
        #endregion

        #region Index

        public ConnectionString this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from ArrayList.
            get { return m_ConnectionStrings[index] as ConnectionString; }
        }

        #endregion

        #region Variables

        private ArrayList m_ConnectionStrings = new ArrayList();

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new ConnectionStringListEnumerator(m_ConnectionStrings);
        }

        #endregion

    }
}
