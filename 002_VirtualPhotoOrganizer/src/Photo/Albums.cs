/*
 * Keeps an ordered list of Album objects that callers can address by index. Each typed member
 * forwards to the List view inherited from CollectionBase, so callers never cast.
 */
namespace VirtualPhotoOrganizer.Photo {
    using System;
    using System.Collections;
    

    internal class Albums : CollectionBase {
        public int Add(Album a) {
            // Returns the zero-based index the album was stored at, which equals the Count before
            // the call.
            return List.Add(a);
        }
        
        public void Insert(int index, Album a) {
            List.Insert(index, a);
        }

        public void Remove(Album a) {
            // Removes only the first matching entry if the album appears more than once.
            List.Remove(a);
        }

        public void RemoveAt(int index) {
            List.RemoveAt(index);
        }
        
        public bool Contains(Album a) {
            return List.Contains(a);
        }
        
        public int IndexOf(Album a) {
            return List.IndexOf(a);
        }
      
        public void CopyTo(Album[] array, int index) {
            List.CopyTo(array, index);
        }
        
        public Album this[int index]{
            get{
                return (Album)List[index];
            }
            set{
                List[index] = value;
            }
        }
    }    
}
