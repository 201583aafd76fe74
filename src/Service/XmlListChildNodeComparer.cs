using System;
using System.Collections.Generic;
using PortablePersonality.Protocol;
using System.Xml;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Comparer used in sorting list items by comparing the value of a given 'info' element
    /// </summary>
    internal class XmlListChildNodeComparer : IComparer<XmlNode>
    {
        /// <summary>
        /// key Witch the info element will be searched
        /// </summary>
        private string m_sortKey;

        /// <summary>
        /// The Sort/Merge mode the comparer is used with
        /// </summary>
        private PpMergeMode m_mergeMode;

        //Deny default constructor
        private XmlListChildNodeComparer()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public XmlListChildNodeComparer(string sortKey, PpMergeMode mergeMode)
        {
            m_sortKey = sortKey;
            m_mergeMode = mergeMode;
        }

        /// <summary>
        /// Compares elements for sorting purpose
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public int Compare(XmlNode left, XmlNode right)
        {
            //an array with the strings to compare
            string[] toSortString = new string[2] { "", "" };

            //pair of elements to treat
            XmlNode[] toCheck = new XmlNode[2] { left, right };
            
            //loop for each element in pair    
            for (int i = 0; i < 2; i++)
            {
                //compare info _only_ on list and item elements
                if (toCheck[i].LocalName == "item" || toCheck[i].LocalName == "list")
                {
                    //list and item elements have childnodes, go through them
                    foreach (XmlNode childNode in toCheck[i].ChildNodes)
                    {
                        //if they are info elements, check if their attribute id value is the one we're looking for
                        if (childNode.LocalName == "info")
                        {
                            // The id match ignores case, and an info child without an id attribute
                            // throws here.
                            if (0 == String.Compare(childNode.Attributes["id"].Value, m_sortKey, true))
                            {
                                //if are equal, add their value to a string to compare later, if it has values
                                if (childNode.HasChildNodes)
                                    toSortString[i] = childNode.FirstChild.Value;
                                // Only the first matching info child counts; any later one with
                                // the same id is ignored.
                                break; //exit foreach loop
                            }
                        }
                    }
                }
                else
                {
                    //compare info first
                    if (toCheck[i].LocalName == "info")
                    {
                        // A bare info node is compared by its own value, while any other element
                        // name keeps an empty string.
                        if (0 == String.Compare(toCheck[i].Attributes["id"].Value, m_sortKey, true))
                        {
                            //if equal, add to string to compare, in case we found it
                            if (toCheck[i].HasChildNodes)
                                toSortString[i] = toCheck[i].FirstChild.Value;
                        }
                    }
                }
            }



            //compare the found info element values according to the merge mode; the descending
            //modes compare the right value to the left, so larger values sort first
            bool descending = m_mergeMode == PpMergeMode.IntegerDescending || m_mergeMode == PpMergeMode.FloatingPointDescending
                || m_mergeMode == PpMergeMode.AlphabeticalDescending || m_mergeMode == PpMergeMode.BooleanDescending;
            String firstParameter = toSortString[descending ? 1 : 0];
            String secondParameter = toSortString[descending ? 0 : 1];
            switch (m_mergeMode)
            {
                case PpMergeMode.IntegerAscending:
                case PpMergeMode.IntegerDescending:
                case PpMergeMode.FloatingPointAscending:
                case PpMergeMode.FloatingPointDescending:
                    //if we need to compare integers or floating point numbers we parse to double and return a double compare
                    double double1;
                    double double2;
                    try
                    {
                        double1 = double.Parse(firstParameter);
                        double2 = double.Parse(secondParameter);
                    }
                    catch (FormatException)
                    {
                        // A missing info element leaves its entry empty, and an empty or
                        // non-numeric value fails to parse here, so one bad node aborts the whole
                        // sort.
                        throw new ArgumentException("Cannot parse sort key to number");
                    }
                    return double1.CompareTo(double2);
                case PpMergeMode.AlphabeticalAscending:
                case PpMergeMode.AlphabeticalDescending:
                    //if we need to compare alphabetical entries we return a string insesitive case compare
                    return String.Compare(firstParameter, secondParameter, true);
                case PpMergeMode.BooleanAscending:
                case PpMergeMode.BooleanDescending:
                case PpMergeMode.Boolean:
                    //as expected we parse to bool and return a bool compare if we want to compare booleans
                    bool boolean1;
                    bool boolean2;
                    try
                    {
                        // An empty value from a node without the key also fails here and becomes
                        // an ArgumentException.
                        boolean1 = bool.Parse(firstParameter);
                        boolean2 = bool.Parse(secondParameter);
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentException("Cannot parse sort key to Boolean");
                    }
                    return boolean1.CompareTo(boolean2);
                default:
                    // Any merge mode not listed above cannot be used for sorting.
                    throw new ArgumentException("Merge mode incompatible with sort key");
            }
        }
    }
}
