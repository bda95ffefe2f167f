using System.Text.RegularExpressions;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
    class Search
    {
        /// <summary>
        /// One hit: the album a photo was found in, paired with the photo itself.
        /// </summary>
        public struct SearchResult
        {
            public Album Album;
            public Photo.Photo Photo;
        }

        /// <summary>
        /// Flags choosing which photo fields are tested against the pattern; MatchCase turns off
        /// IgnoreCase.
        /// </summary>
        public struct SearchType
        {
            public bool Title;
            public bool Description;
            public bool TimeTaken;
            public bool Path;
            public bool MatchCase;
        }

        public delegate void SearchResultUpdate(SearchResult sr);
        public delegate void SearchEndedDelegate();

        public SearchResultUpdate ResultUpdate;
        public SearchEndedDelegate SearchEnded;

        private SearchDialog Sd;
        private OperationAbort Abort = new OperationAbort();
        private Regex SearchExpr;

        private AlbumCollection TargetAlbums;
        private SearchType SType;


        public Search(SearchDialog sd, string pattern, AlbumCollection searchAlbums,
            SearchType sType)
        {
            // initialise search objects
            Sd = sd;
            // The pattern is compiled once here, so an invalid regex throws from the constructor
            // rather than during the search.
            RegexOptions rxOpts;
            if (sType.MatchCase == true)
            {
                rxOpts = RegexOptions.None;
            }
            else
            {
                rxOpts = RegexOptions.IgnoreCase;
            }
            TargetAlbums = searchAlbums;
            SType = sType;
            SearchExpr = new Regex(pattern, rxOpts);

            // set up end search event
            Sd.EndSearchNow += Sd_EndSearchNow;
        }

        /// <summary>
        /// Runs when the dialog asks to stop; the loop only sees the flag at its next photo.
        /// </summary>
        private void Sd_EndSearchNow()
        {
            Abort.Value = true;
        }

        /// <summary>
        /// Walks every photo of every album in order, reporting each match and finally signalling
        /// the end. Both paths, abort and finish, send SearchEnded exactly once.
        /// </summary>
        public void ExecuteSearch()
        {
            SearchResult r;
            foreach (Album a in TargetAlbums)
            {
                foreach (Photo.Photo p in a.Photos)
                {
                    // Pumps pending window messages so the stop request can arrive while the loop
                    // is running.
                    System.Windows.Forms.Application.DoEvents();

                    // do we need to end?
                    if (Abort.Value == true)
                    {
                        // yep, talk to ourselves so we don't try to talk to someone who's dying
                        Sd.InvokeDelegateAsync(SearchEnded, null);
                        return;
                    }

                    // check if we have a match
                    if ((SType.Title && SearchExpr.IsMatch(p.Title)) ||
                        (SType.Description && SearchExpr.IsMatch(p.Description)) ||
                        (SType.TimeTaken && SearchExpr.IsMatch(p.TimeTaken.ToString())) ||
                        (SType.Path && SearchExpr.IsMatch(p.Path)))
                    {
                        // yep, notify search dialog that we have a result
                        r.Album = a;
                        r.Photo = p;
                        // send it asynchronously so the search thread doesn't hang if
                        // the dialog hangs when it's loading a thumbnail in the thread
                        // and there's a message pump issue
                        Sd.InvokeDelegateAsync(ResultUpdate, r);
                    }
                }
            }
            // notify search dialog that we're done so it can update the GUI
            Sd.InvokeDelegateAsync(SearchEnded, null);
        }
    }
}
