namespace CommonLibrary.Lib.Common
{
    public static class Document
    {
        /// <summary>
        /// word를 포함하는 항목들. 앞쪽에서 찾은 것, 그 다음 짧은 것이 먼저.
        /// </summary>
        public static List<string> Sort(List<string> arr, string word)
        {
            return arr.Where(s => s.Contains(word)).OrderBy(s => s.IndexOf(word)).ThenBy(s => s.Length).ToList();
        }
    }
}
