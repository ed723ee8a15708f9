/*
 * Splits a string on an exact separator and hands out the pieces in order.
 */
using System;

namespace GarvoVan
{
    public class StringTokenizer
    {
        private string[] _tokens;
        private int _index = 0;

        public StringTokenizer(string str, string token)
        {
            // StringSplitOptions.None keeps empty pieces, so "a  b" split on a space gives "a", ""
            // and "b".
            _tokens = str.Split(new string[] { token }, StringSplitOptions.None);
            _index = 0;
        }

        public string nextToken()
        {
            // Past the last piece it returns an empty string rather than throwing.
            if(_index >= _tokens.Length)
            {
                return string.Empty;
            }
            return _tokens[_index++];
        }
    }
}
