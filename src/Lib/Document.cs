/*
 * Fills a ListBox with the search result for word and returns, row by row, each shown string's
 * index in the source list.
 */
using CommonLibrary.Lib.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinFormsLibrary.Lib
{
    public static class Document
    {
        public static int[] SearchWord(this ListBox listBox, List<string> arr, string word)
        {
            listBox.Items.Clear();

            List<string> result = CommonLibrary.Lib.Common.Document.Sort(arr, word);
            List<int> idList = new List<int>();
            foreach (string s in result)
            {
                // IndexOf gives the first match, so duplicates in arr share one index.
                idList.Add(arr.IndexOf(s));
                listBox.Items.Add(s);
            }

            return idList.ToArray();
        }
    }
}
