/*
 * Holds the paging cursor of one server response (id, count, total and next), which Parser fills
 * and Reader turns into the next request.
 */
using System;

namespace Normero.ProfileHandling
{
    public class Profile
    {
        public string id;
        public uint count;
        public uint total;
        public string next;

        public Profile Copy()
        {
            Profile np = new Profile();
            np.id = this.id;
            np.count = this.count;
            np.total = this.total;
            np.next = this.next;
            return np;
        }

        /// <summary>
        /// Strings are reset to empty rather than null, so callers can test .Length without a null
        /// check.
        /// </summary>
        public void Clear()
        {
            this.id = "";
            this.count = 0;
            this.total = 0;
            this.next = "";
        }

        public Profile()
        {
            Clear();
        }

        public override string ToString()
        {
            return String.Format("id: {0} count: {1} total: {2} next: {3}", id, count, total, next);
        }
    }
}
