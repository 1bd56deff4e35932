/*
 * Orders objectives by ascending Priority and breaks ties with string.CompareTo on Key; when
 * either objective is null it reports the pair as equal.
 */
using System.Collections.Generic;

namespace TorviVia
{
    public class ObjectiveComparor : IComparer<Objective>
    {
        public int Compare(Objective first, Objective second)
        {
            if(first != null &&
                second != null)
            {
                if(first.Priority == second.Priority)
                {
                    return first.Key.CompareTo(second.Key);
                }
                else if(first.Priority > second.Priority)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
