/*
 * Turns two times into a sequence of DateTime values one minute apart, starting at the start time.
 * One method includes the end and the other stops one minute before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure
{
    public static class DateTimeEnumerable
    {
        public static IEnumerable<DateTime> RangeInMinutes(DateTime start, DateTime end)
        {
            if(end <= start)
            {
                throw new ArgumentException("End time should be greater then start time.");
            }

            // The cast drops any partial minute, and the +1 keeps the end: 10:00 to 10:03 gives
            // 10:00 through 10:03, while 10:00 to 10:02:30 gives 10:00, 10:01 and 10:02.
            return Enumerable.Range(0, (int)end.Subtract(start).TotalMinutes + 1)
              .Select(m => start.AddMinutes(m));
        }    
        
        public static IEnumerable<DateTime> NewRangeInMinutes(DateTime start, DateTime end)
        {
            if(end <= start)
            {
                throw new ArgumentException("End time should be greater then start time.");
            }

            // Without the +1, the end is left out: 10:00 to 10:03 gives 10:00, 10:01 and 10:02.
            return Enumerable.Range(0, (int)end.Subtract(start).TotalMinutes)
              .Select(m => start.AddMinutes(m));
        }
    }    
}
