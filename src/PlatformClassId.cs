/*
 * Holds one class id entry with its name, families, sub-families, module name, values and service
 * values. It offers a case-insensitive search across those fields, a check for differing values, a
 * one-line text export, and a static helper that collapses a string list whose items all match.
 * ToString writes families, sub-families, class id, name, module name, values and service values
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Interrogator
{
    public class PlatformClassId
    {
        public string Name { get; set; }

        public string ClassId { get; set; }

        public List<string> Families { get; set; }

        public List<string> SubFamilies { get; set; }

        public string ModuleName { get; set; }

        public List<string> Values { get; set; }

        public List<string> serviceValue { get; set; }

        public bool Contains(string str)
        {
            // Uses the case-insensitive Contains extensions in Utilities; a list matches when any
            // element contains str as a substring.
            if (Name.Contains(str, true) || ClassId.Contains(str, true)
                    || Families.Contains(str, true) || SubFamilies.Contains(str, true)
                    || ModuleName.Contains(str, true) || Values.Contains(str, true)
                    || serviceValue.Contains(str, true))
                return true;
            else
                return false;

        }

        public bool HasDifference()
        {
            if (Values == null || Values.Count == 0)
                return false;

            bool retVal = false;
            string firstItem = Values[0];

            // Each value is compared with the one before it, ignoring case, so A, a, B gives true
            // on reaching B while x, X gives false; the first pass compares Values[0] with itself.
            foreach (string str in Values)
            {
                if (string.Compare(firstItem, str, true) != 0)
                {
                    retVal = true;
                    break;
                }
                
                firstItem = str;
            }

            return retVal;
        }

        public override string ToString()
        {
            //Targets are exported to Catalog in this format
            //TargetFamily;TargetSubFamily,ClassId,ModuleName,<TargetId--CSV>,<ServiceRegistry-CSV>

            StringBuilder strBuilder = new StringBuilder();
            // Lists end with a comma and separate items with semicolons, except serviceValue,
            // whose items are comma-separated with no trailing comma; an empty list writes
            // nothing, not even its comma. Families F1, F2, SubFamilies S, ClassId C, Name N,
            // ModuleName M, Values v1, v2 and serviceValue s1, s2 give F1;F2,S,C,N,M,v1;v2,s1,s2.
            for (int i = 0; i < Families.Count; i++)
            {
                if(i != Families.Count - 1)
                    strBuilder.AppendFormat("{0};", Families[i]);
                else
                    strBuilder.AppendFormat("{0},", Families[i]);
            }

            for (int i = 0; i < SubFamilies.Count; i++)
            {
                if (i != SubFamilies.Count - 1)
                    strBuilder.AppendFormat("{0};", SubFamilies[i]);
                else
                    strBuilder.AppendFormat("{0},", SubFamilies[i]);
            }
            strBuilder.AppendFormat("{0},", ClassId);
            strBuilder.AppendFormat("{0},", Name);
            strBuilder.AppendFormat("{0},", ModuleName);
            for (int i = 0; i < Values.Count; i++)
            {
                if (i != Values.Count - 1)
                    strBuilder.AppendFormat("{0};", Values[i]);
                else
                    strBuilder.AppendFormat("{0},", Values[i]);
            }

            for(int i = 0; i < serviceValue.Count;i++)
            {
                if(i != serviceValue.Count - 1)
                    strBuilder.AppendFormat("{0},",serviceValue[i]);
                else
                    strBuilder.AppendFormat("{0}", serviceValue[i]);
            }

            return strBuilder.ToString();
        }

        public static bool RemoveDuplicates(List<string> strList)
        {
            if (strList != null)
            {
                if (strList.Count > 1)
                {

                    string firstItem = strList[0];

                    Predicate<string> pred = delegate(string str)
                    {
                        if (string.Compare(firstItem, str, true) == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    };


                    List<string> resultList = strList.FindAll(pred);

                    // Only when every item equals the first, ignoring case, is the list cut to its
                    // first item and true returned, so x, X, x becomes x; a list with any
                    // differing item, a single item, or null stays as it is and gives false.
                    if (resultList.Count == strList.Count)
                    {

                        strList.RemoveRange(1, strList.Count - 1);
                        return true;
                    }





                }
            }

            return false;
        }




    }
}
