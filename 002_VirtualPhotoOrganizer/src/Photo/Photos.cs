/*
 * Holds an ordered list of Photo objects that callers can address by index, through typed wrappers
 * over CollectionBase's List. It can also produce a copy whose entries are newly built Photo
 * objects.
 */
namespace VirtualPhotoOrganizer.Photo {
    
    using System;
    using System.Collections;
    using System.IO;
    
    public class Photos : CollectionBase, ICloneable {
        public int Add(Photo p) {
                return List.Add(p);
        }
        
        public void Insert(int index, Photo p) {
            List.Insert(index, p);
        }

        public void Remove(Photo p) {
            List.Remove(p);
        }

        public void RemoveAt(int index) {
            List.RemoveAt(index);
        }
        
        public bool Contains(Photo p) {
            return List.Contains(p);
        }
        
        public int IndexOf(Photo p) {
            return List.IndexOf(p);
        }
      
        public void CopyTo(Photo[] array, int index) {
            List.CopyTo(array, index);
        }
        
        public Photo this[int index]{
            get{
                return (Photo)List[index];
            }
            set{
                List[index] = value;
            }
        }

        /// <summary>
        /// Builds a new collection in the same order, constructing a fresh Photo from each entry's
        /// path, thumbnail, title, description, time taken, guid and sort number. Adding, removing
        /// or replacing entries in the copy therefore leaves this collection's membership
        /// unchanged.
        /// </summary>
        public object Clone()
        {
            Photos photos = new Photos();
            foreach (Photo ph in this)
            {
                photos.Add(new Photo(ph.Path, ph.Thumbnail,ph.Title, ph.Description, ph.TimeTaken, ph.PhotoGuid, ph.SortNum));
            }
            return photos;
        }
    }
}
