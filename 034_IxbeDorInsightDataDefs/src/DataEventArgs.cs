/*
 * A generic event argument that carries a single value, fixed at construction and exposed
 * read-only through Data.
 */
using System;

namespace IxbeDor.Insight.DataDefs
{
    public class DataEventArgs<T> : EventArgs
    {
        private readonly T _data;

        public DataEventArgs(T data)
        {
            _data = data;
        }

        public T Data
        {
            get { return _data; }
        }
    }
}
