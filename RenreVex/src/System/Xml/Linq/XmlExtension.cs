/*
 * Wildcard filters over an element's direct child elements and attributes, plus a root-first path
 * for any XML node, built by walking parent links.
 */
using System.Collections.Generic;

using System.Linq;

using System.Xml.Linq;



namespace System.Xml.Linq
{
    public static class XmlExtension

    {

        public static IEnumerable<XElement> MatchElementsWithWildcard(this XElement elem, string wildcard)

        {

            // Only the local name is tested, so namespaces are ignored; matching is
            // case-insensitive through MatchByWildcard.
            return elem.Elements().Where(e => e.Name.LocalName.MatchByWildcard(wildcard));

        }



        public static IEnumerable<XAttribute> MatchAttributesWithWildcard(this XElement elem, string wildcard)

        {

            return elem.Attributes().Where(e => e.Name.LocalName.MatchByWildcard(wildcard));

        }



        public static IEnumerable<XObject> Tracing(this XObject xobj)

        {

            while (xobj != null)

            {

                yield return xobj;

                // Parent is an element, so the walk ends at the root element and never yields the
                // XDocument.
                xobj = xobj.Parent;

            }

        }

        public static string GetPath(this XObject xobj, string separator = ".")

        {

            return xobj.Tracing().Reverse().Select(n =>

            {

                if (n is XAttribute attr)

                {

                    // Name.ToString writes a namespace as {uri}name; e.g. attribute id on b inside
                    // a gives "a.b.id".
                    return attr.Name.ToString();

                }

                if (n is XElement ele)

                {

                    return ele.Name.ToString();

                }

                return n.ToString();

            }).Join(separator);

        }



    }

}
