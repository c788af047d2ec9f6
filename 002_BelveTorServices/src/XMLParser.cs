using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace BelveTor.Services
{
    /// <summary>
    /// Thin wrapper over a forward-only XmlReader; every read method returns false or an empty
    /// value until Open has been called.
    /// </summary>
    public class XMLParser
    {
        private XmlReader _XMLReader = null;

        private XmlReaderSettings _XMLReaderSettings = new XmlReaderSettings();

        public XMLParser()
        {
            // Comments, processing instructions and whitespace are skipped so that a read always
            // lands on elements or text.
            _XMLReaderSettings.IgnoreComments = true;
            _XMLReaderSettings.IgnoreProcessingInstructions = true;
            _XMLReaderSettings.IgnoreWhitespace = true;
        }

        public void Open(MemoryStream xmlMemoryStream)
        {
            if (xmlMemoryStream == null)
            {
                throw new ArgumentNullException("xmlMemoryStream");
            }
            // Opening again replaces the reader without closing the previous one.
            _XMLReader = XmlReader.Create(xmlMemoryStream, _XMLReaderSettings);
        }

        public void Close()
        {
            if (_XMLReader != null)
            {
                _XMLReader.Close();
                _XMLReader = null;
            }
        }

        // Establishes reader position at requested section of XML document
        // Subelements are specified by adding a forward slash to a subsection
        // Search is case insensitive
        public bool ReadToSubElement(String SearchString)
        {
            if (_XMLReader == null)
            {
                return false;
            }

            // The path is consumed one segment at a time, e.g. "A/B/C" yields A, then B, then C.
            string SearchTarget = SearchString;
            string PieceTarget;

            int loc;
            int depth = 0;

            while (true)
            {
                loc = SearchTarget.IndexOf('/');

                // A leading slash gives loc 0, so the whole string including the slash is searched
                // as one name.
                if (loc > 0)
                {
                    PieceTarget = SearchTarget.Substring(0, loc);
                    SearchTarget = SearchTarget.Remove(0, loc + 1);
                }
                else
                {
                    PieceTarget = SearchTarget;
                    SearchTarget = "";
                }

                // Find information as subelement or at same depth as last attempt 
                if (depth <= 0)
                {
                    // The first segment may be anywhere ahead in the document; later segments must
                    // be descendants of the element just found.
                    if (!_XMLReader.ReadToFollowing(PieceTarget))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!_XMLReader.ReadToDescendant(PieceTarget))
                    {
                        return false;
                    }
                }

                // Nothing should be nested between comments and tags
                if (_XMLReader.NodeType != XmlNodeType.Element)
                {
                    return false;
                }

                // The reader matches names exactly, so this upper-case comparison only rejects a
                // mismatch and never widens the match.
                if (_XMLReader.Name.ToUpper() != PieceTarget.ToUpper())
                {
                    return false;
                }

                if (SearchTarget.Length <= 0)
                {
                    return true;
                }

                // Any segment after the first switches the search to descendants of the current
                // element.
                depth++;
            }
        }

        // Must be at the start of element node tag ( read to subelement )
        // Readies the reader for next iteration of loop 
        public bool ReadToFollowing(string FollowingName)
        {
            if (_XMLReader == null)
            {
                return false;
            }

            return _XMLReader.ReadToFollowing(FollowingName);
        }

        // Readies the reader for next iteration of loop 
        public bool ReadToNextSibling(string SiblingName)
        {
            if (_XMLReader == null)
            {
                return false;
            }

            return _XMLReader.ReadToNextSibling(SiblingName);
        }

        // Reads ahead from the current position - for example reading to reach the start of attributes
        public bool ReadToNextNode()
        {
            if (_XMLReader == null)
            {
                return false;
            }

            // The result of Read is ignored, so this reports true even at the end of the document.
            _XMLReader.Read();
            return true;
        }

        public string GetAttributeValue(string AttributeID)
        {
            // Missing attributes, a closed reader or a non-element position all yield an empty
            // string, never null.
            string AttributeValue = ""; // Default for when no attributes available to read

            if (_XMLReader == null)
            {
                return AttributeValue;
            }

            if (_XMLReader.NodeType != XmlNodeType.Element)
            {
                return AttributeValue;
            }

            AttributeValue = _XMLReader[AttributeID];

            if (AttributeValue == null)
            {
                AttributeValue = "";
            }

            return AttributeValue;
        }


    }
}
