/*
 * Splits a bracketed RAPID aggregate literal into its top-level elements. A nested bracketed
 * element stays whole, and commas inside it are not treated as separators. For "[1, [2,3] ,4]" the
 * result is "1", "[2,3]" and "4". When provideFormat is true, the whitespace before and after each
 * element is captured separately so the original layout can be rebuilt.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    class RapidValue
    {
        #region Parse Value methods
        public static FormatDataSupportCollection GetSubValues(string srcData, bool provideFormat)
        {
            FormatDataSupportCollection returnVal = new FormatDataSupportCollection();
            string s = srcData.TrimStart();
            s = s.TrimEnd();
            // Drops the first and last characters of the trimmed input, expected to be the outer
            // brackets. "[]" leaves an empty string and gives an empty collection.
            s = s.Substring(1, s.Length - 2);

            char[] charsToTrim = { '[', ']' };

            while (s.Length > 0)
            {
                string temp = s;

                s = temp.TrimStart();

                string tempKeepFormat = string.Empty;
                if (provideFormat && temp.Length != s.Length)
                    tempKeepFormat = temp.Substring(0, temp.Length - s.Length);

                // With no comma left, the rest of the text is the last element.
                int indexOfSeperator = s.IndexOf(',');
                string returnString;
                if (indexOfSeperator == -1)
                {
                    returnString = s;
                }
                else
                {
                    returnString = s.Substring(0, indexOfSeperator);

                    //If it starts with a [, it's a sub array
                    if (returnString.StartsWith("["))
                    {
                        // Counts bracket depth from the opening '[' until it returns to zero, then
                        // cuts at the first comma after the matching ']'. For "[2,3] ,4" the
                        // element becomes "[2,3] ".
                        int tempLevel = 1;
                        for (int i = 1; i < s.Length; i++)
                        {
                            int tempInt = s.IndexOfAny(charsToTrim, i);
                            i = tempInt;
                            switch (s[i])
                            {
                                case '[':
                                    {
                                        tempLevel++;
                                        break;
                                    }
                                case ']':
                                    {
                                        tempLevel--;
                                        if (tempLevel == 0)
                                        {
                                            indexOfSeperator = s.IndexOf(",", i);
                                            if (indexOfSeperator == -1)
                                            {
                                                returnString = s;
                                            }
                                            else
                                            {
                                                returnString = s.Substring(0, indexOfSeperator);
                                            }
                                            i = s.Length;
                                        }
                                        break;
                                    }
                                default:    //If neither break
                                    break;
                            }
                            
                        }
                    }
                }

                // temp2 keeps the untrimmed element so its length matches the text in s when
                // advancing.
                string temp2 = returnString;
                returnString = temp2.TrimEnd();

                string tempKeepFormat2 = string.Empty;
                if (provideFormat && temp2.Length != returnString.Length)
                    tempKeepFormat2 = temp2.Substring(returnString.Length);

                FormatDataSupport fds = new FormatDataSupport(returnString, tempKeepFormat, tempKeepFormat2);
                returnVal.Add(fds);

                // If the element used all the remaining text, there is no separator to skip.
                // Otherwise the element and its comma are removed.
                if (s == temp2)
                    break;
                else
                    s = s.Substring(temp2.Length + 1);
            }
            
            return returnVal;
        }
        #endregion
    }
}
