using System;
using System.Collections.Generic;
using System.Linq;

namespace Interrogator
{
    /// <summary>
    /// This is a static class containing extension functions used throughout the code.
    /// </summary>
    public static class Utilities
    {
        ///<summary>
        //Expands windows environment variables within a string.
        ///</summary>
        public static string ExpandEnvironmentVariables(string name)
        {


            // Only the first %NAME% pair is expanded; any later pairs are left as they are.
            int start_idx = name.IndexOf('%');
            // A '%' as the last character cannot open a pair, so the string comes back unchanged.
            if (start_idx >= 0 && start_idx < name.Length - 1)
            {
                int end_idx = name.IndexOf('%', start_idx + 1);
                if (end_idx < 0)
                    return name;

                // Keeps both '%' marks so Replace swaps out the whole token, for example "%TEMP%"
                // in "%TEMP%\x".
                string raw_env_var = name.Substring(start_idx, end_idx - start_idx + 1);

                //Remove the environment variable markings to look up the value of the variable
                string trimmed_env_var = raw_env_var.Trim(new char[] { '%' });

                try
                {

                    // Machine variables are checked first; user variables are used only when the
                    // machine value is missing or empty, or the lookup throws. A name defined in
                    // neither is left as it is.
                    string env_var = System.Environment.GetEnvironmentVariable(trimmed_env_var, EnvironmentVariableTarget.Machine);
                    //If we didn't find it, check the user specific environment variables
                    if (String.IsNullOrEmpty(env_var))
                    {
                        string user_env_var = System.Environment.GetEnvironmentVariable(trimmed_env_var, EnvironmentVariableTarget.User);
                        // Replace changes every copy of the same token in the string, not only the
                        // first.
                        return name.Replace(raw_env_var, user_env_var ?? raw_env_var);
                    }
                    else
                    {
                        return name.Replace(raw_env_var, env_var);

                    }
                }
                catch (Exception)
                {
                    //Maybe something wasn't read properly. See if the variable exists in user space.
                    try
                    {
                        string env_var = System.Environment.GetEnvironmentVariable(trimmed_env_var, EnvironmentVariableTarget.User);
                        // If this lookup also fails, the outer catch swallows it and the input
                        // comes back unchanged.
                        return name.Replace(raw_env_var, env_var ?? raw_env_var);
                    }
                    catch (Exception)
                    { 
                    
                    }
                }

            }

            return name;
        }


        /// <summary>
        /// Case-insensitive matching lowercases both strings with the current culture.
        /// </summary>
        public static bool Contains(this string str, string searchText, bool ignoreCase)
        {
            if (ignoreCase)
            {
                string searchTextIgnCase = searchText.ToLower();
                string strIgnCase = str.ToLower();
                return strIgnCase.Contains(searchTextIgnCase);
            }
            else
                return str.Contains(searchText);
        }

        /// <summary>
        /// True if any element contains searchText as a substring, not only on an exact element
        /// match.
        /// </summary>
        public static bool Contains(this List<string> strList, string str, bool ignoreCase)
        {
            foreach (string s in strList)
            {
                if (Contains(s, str, ignoreCase))
                    return true;
            }
            return false;
        }

        public static bool Contains(this string[] strList, string str, bool ignoreCase)
        {
            foreach (string s in strList)
            {
                if (Contains(s, str, ignoreCase))
                    return true;
            }
            return false;
        }


        #region WinObjtools -  parsing the xmlOutput to retrive the percentage
        //the percentage is used or updating the Progress Window 
        public static int GetPercentageValue(String xmlOutput)
        {
            // Reads the digits between "Percentage='" and the next quote; for "Percentage='45'" it
            // returns 45, and 0 when the tag or its closing quote is absent.
            int percentageValue, start, end;
            String partialString = "";
            start = xmlOutput.IndexOf("Percentage='");
            if (start != -1)
            {
                // 12 is the length of "Percentage='".
                partialString = xmlOutput.Substring(start + 12);
                end = partialString.IndexOf("'");
                // Convert.ToInt16 throws if the text is not a number or falls outside the Int16
                // range.
                percentageValue = end < 0 ? 0 : Convert.ToInt16(partialString.Substring(0, end));
            }
            else
            {
                percentageValue = 0; //default
            }
            return percentageValue;
        }

        #endregion
    }
}
