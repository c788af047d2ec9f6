/*
 * Parses layout XML into a list of LayoutSet objects and finds a set by its access ID or name. A
 * hash of the exact source text serves as an identifier for the dictionary, so identical XML gives
 * an identical UniqueID.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Linq;
using System.Security.Cryptography;


namespace BelveTor.Model.Layouts
{
    // ********************************************************************
    public class LayoutDictionary
    {
        private readonly string _sourceXml;
        private readonly string _UniqueID;
        private readonly List<LayoutSet> _LayoutSets = new List<LayoutSet>();
        private LayoutDictionary(string sourceXml)
        {
            _sourceXml = sourceXml;
            // The MD5 digest is 16 bytes; BitConverter writes them as "9E-10-…" and removing the
            // dashes leaves 32 upper-case hex characters.
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sourceXml));
                _UniqueID = BitConverter.ToString(hash).Replace("-","");
            }
        }
        public string SourceXml { get { return _sourceXml; } }
        public string UniqueID { get { return _UniqueID; } }

        public LayoutSet LookupLayoutSet(string remoteAccessID)
        {
            if (remoteAccessID == null) 
                throw new ArgumentNullException("remoteAccessID");

            if (remoteAccessID.Length <= 0) 
                throw new ArgumentOutOfRangeException("remoteAccessID.Length <= 0");

            foreach (var layoutSet in _LayoutSets)
            {
                // Sets without an AccessId are matched by Name, and the comparison ignores case;
                // the first matching set in document order is returned.
                if ((layoutSet.AccessID ?? layoutSet.Name).ToUpper() == remoteAccessID.ToUpper())
                    return layoutSet;
            }
            return null;
        }

        // Return LayoutDictionary for given XML source.
        public static LayoutDictionary Create(String xmlSource)
        {
            XElement rootEle = XElement.Parse(xmlSource);
            LayoutDictionary l = new LayoutDictionary(xmlSource);
            // Only direct LayoutSet children of the root are read; a LayoutSet element without a
            // Name attribute throws inside the LayoutSet constructor.
            foreach (var layoutSetEle in rootEle.Elements("LayoutSet"))
            {
                l._LayoutSets.Add(new LayoutSet(layoutSetEle));
            }
            return l;
        }
    }
}
