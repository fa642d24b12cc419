/*
 * Adds an extension that copies any sequence into a new ObservableCollection and throws
 * ArgumentNullException when the source is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zallevia.CPX.Control
{
    public static class Extensions
    {
        #region ObservableCollection

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            return new ObservableCollection<T>(source);
        }

        #endregion
    }
}
