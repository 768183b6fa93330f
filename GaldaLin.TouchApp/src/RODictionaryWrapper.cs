using System;
using System.Collections.Generic;
using System.Collections;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// An <see cref="T:IReadOnlyDictionary<T>"/> wrapped around an 
    /// <see cref="T:IDictionary{T}"/> to allow readonly access to an
    /// editable dictionary reference.
    /// 
    /// Useful for privitization of internal reference dictionaries, 
    /// especially in libraries with versions that do not support <c>IReadOnlyDictionary</c>.
    /// </summary>
    public class RODictionaryWrapper<Tkey, Tvalue> : IReadOnlyDictionary<Tkey, Tvalue>
    {
        /// <summary>
        /// The inner dictionary to wrap.
        /// </summary>
        protected IDictionary<Tkey, Tvalue> mDict;

        /// <summary>
        /// Initializes a new instance of the <see cref="RODictionaryWrapper{Tkey, TValue}"/> class
        /// with the specified inner <see cref="IDictionary{TKey, TValue}"/>
        /// that will be wrapped to provide readonly dictionary access.
        /// </summary>
        /// <param name="dict">Inner dictionary to wrap.</param>
        public RODictionaryWrapper(IDictionary<Tkey, Tvalue> dict)
        {
            if (dict == null)
                throw new ArgumentNullException("dict");
            // The wrapped dictionary is held by reference, so later changes to it show through
            // this view.
            mDict = dict;
        }

        /// <summary>Determines whether the IReadOnlyDictionary<TKey,TValue> contains an element that has the specified key.</summary>
        /// <param name="key">The key to locate.</param>
        /// <returns>true if the IReadOnlyDictionary<TKey,TValue> contains an element that has the specified key; otherwise, false.</returns>
        public bool ContainsKey(Tkey key)
        {
            return mDict.ContainsKey(key);
        }

        /// <summary>Gets an enumerable collection that contains the keys in the read-only dictionary.</summary>
        /// <returns>An enumerable collection that contains the keys in the read-only dictionary.</returns>
        public IEnumerable<Tkey> Keys
        {
            get { return mDict.Keys; }
        }

        /// <summary>Gets the value that is associated with the specified key.</summary>
        /// <param name="key">The key to locate.</param>
        /// <param name="value"> When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter. </param>
        /// <returns>true if the object that implements IReadOnlyDictionary<TKey,TValue> contains an element that has the specified key; otherwise, false.</returns>
        public bool TryGetValue(Tkey key, out Tvalue value)
        {
            return mDict.TryGetValue(key, out value);
        }

        /// <summary>Gets an enumerable collection that contains the values in the read-only dictionary.</summary>
        /// <returns>An enumerable collection that contains the values in the read-only dictionary.</returns>
        public IEnumerable<Tvalue> Values
        {
            get { return mDict.Values; }
        }

        /// <summary>Gets the element that has the specified key in the read-only dictionary.</summary>
        /// <param name="key">The key to locate.</param>
        /// <returns>The element that has the specified key in the read-only dictionary.</returns>
        public Tvalue this[Tkey key]
        {
            // This throws KeyNotFoundException for a missing key, the same as the inner
            // dictionary.
            get { return mDict[key]; }
        }

        /// <summary>Gets the number of elements in the collection.</summary>
        /// <returns>The number of elements in the collection.</returns>
        public int Count
        {
            get { return mDict.Count; }
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<KeyValuePair<Tkey, Tvalue>> GetEnumerator()
        {
            return mDict.GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through a collection.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)mDict).GetEnumerator();
        }
    }
}
