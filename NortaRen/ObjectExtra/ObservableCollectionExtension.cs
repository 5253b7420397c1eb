/*
 * Adds each item of objs in turn through Add, so observers get one CollectionChanged notification
 * per item. A null objs adds nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NortaRen.ObjectExtra
{
    public static class ObservableCollectionExtension
    {
        public static void AddRange<T>(this ObservableCollection<T> self, IEnumerable<T> objs)
        {
            if (objs != null)
            {
                foreach (T obj in objs)
                {
                    self.Add(obj);
                }
            }
        }
    }
}
